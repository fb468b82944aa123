// Stand-in for Unity's components (UnityEngine, UnityEngine.UI, UnityEngine.Events, UnityEngine.SceneManagement).
// They keep their values and play state; no physics is simulated and nothing is drawn. An unmuted AudioSource
// writes "sound: <clip>" to the console in place of the speaker; scenes are built by the host's registered builders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Components here only store what game code sets and report it back, with sound, UI events and
    /// scene loads passed through the host's Engine.
    /// </summary>
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static,
    }

    public enum CollisionDetectionMode2D
    {
        Discrete,
        Continuous,
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public RigidbodyType2D bodyType;
        public CollisionDetectionMode2D collisionDetectionMode;
        public bool useAutoMass;
        public float mass = 1;
        public bool freezeRotation;
        public bool isAwake = true;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public void Sleep() => isAwake = false;
    }

    public class Collider2D : Behaviour
    {
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Every sprite is 100 by 100 in this stub, whatever its source; Unity takes the rect from
        /// the sprite's area in its texture.
        /// </summary>
        public Rect rect = new Rect(0, 0, 100, 100);
        public Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        public int currentState;
        /// <summary>
        /// This hash is a simple polynomial over the characters, so its values need not match
        /// Unity's.
        /// </summary>
        public static int StringToHash(string name) => name.Aggregate(17, (hash, c) => hash * 31 + c);
        /// <summary>
        /// The layer and normalized time are ignored in this stub; Unity uses them to choose the
        /// layer and the starting point of the state.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) => currentState = stateNameHash;
    }

    public class ParticleSystem : Component
    {
        public struct Burst
        {
            public float time;
            public short minCount, maxCount;
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public void SetBurst(int index, Burst burst) => system.bursts[index] = burst;
        }

        internal Dictionary<int, Burst> bursts = new Dictionary<int, Burst>();
        public bool isPlaying { get; private set; }
        public EmissionModule emission => new EmissionModule { system = this };
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        private bool muted, playing;
        private float endTime;

        public AudioClip clip;
        public bool loop;

        public bool isPlaying => playing && (loop || Time.unscaledTime < endTime);

        // Unmuting a playing clip makes it heard again.
        public bool mute
        {
            get => muted;
            set
            {
                bool heard = !muted;
                muted = value;
                if (!heard && !muted && isPlaying) Engine.Write("sound: " + clip.name);
            }
        }

        public void Play()
        {
            playing = true;
            endTime = Time.unscaledTime + clip.length;
            if (!muted) Engine.Write("sound: " + clip.name);
        }

        public void Stop() => playing = false;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => calls.ToList().ForEach(call => Engine.Guard(() => call()));
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => calls.ToList().ForEach(call => Engine.Guard(() => call(arg0)));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;

        public void SetNativeSize()
        {
            if (sprite != null && transform is RectTransform rectTransform) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on = true;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Func<GameObject>> scenes = new Dictionary<string, Func<GameObject>>();

        // The host registers how each scene is built: an inactive root that loading activates.
        public static void Register(string sceneName, Func<GameObject> build) => scenes[sceneName] = build;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // An unregistered name throws KeyNotFoundException here, and the mode is ignored, so
            // Single does not unload other scenes as it does in Unity.
            var operation = new AsyncOperation { build = scenes[sceneName] };
            Engine.loading.Add(operation);
            return operation;
        }
    }
}
