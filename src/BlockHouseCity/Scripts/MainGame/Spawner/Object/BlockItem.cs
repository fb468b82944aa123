/*
 * Controls one dropped block. On its first hit with another Block it plays a sound, fires
 * OnTrigger and puffs smoke. Update then watches it settle, reports OnBlock_Falled once it drops
 * below the height set by CheckY, and snaps small leftover tilts to level. A GroundCheck child
 * reports landing points, and GetPoint returns the largest. Update also records per-frame
 * transforms after StartRecord and replays them backwards after StartRewind. Wings, smoke and
 * SetStatic cover the flying, landing and frozen states.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;

public class StoreTransform
{
	public Vector3 position;
	public Vector3 rotation;
}

public class BlockItem : MonoBehaviour
{

	public Action OnBlock_Falled = () => { };
	public Action OnTrigger = () => { };

	public HouseLevelBlock HouseLevelBlock;
	public SpriteRenderer[] Wings;
	public SpriteRenderer[] Smokes;
	public Sprite[] SpriteWings;
	public SpriteRenderer ImageDisplay;

	public Transform TFCheckLeft;
	public Transform TFCheckRight;
	[SerializeField] private GroundCheck groundCheck;
	[SerializeField] private Transform tfCheckY;
	public float Height;

	public bool IsAmplitudeIncreasing = false;
	public bool IsBonusBlock;

	public bool IsStopShake = false;
	public bool IsTriggered = false;

	[SerializeField] private GameObject[] childObject;
	private Tween[] tweenAnimationWings;
	private bool isChecking = false;
	private float yBelowBlock;
	private List<int> listPointTrigger;
	private Vector3 lastRotation;

	private bool isStaticBlock = false;

	private Rigidbody2D rigidbody2d;
	private Collider2D collider2d;

	private List<StoreTransform> storeTransform;
	private bool isRecording = false;
	private bool isRewind = false;
	private bool isFalled = false;
	public Vector2 velocity;
	private bool currentMoving = false;

	private void Awake()
	{
		isStaticBlock = false;
		IsStopShake = false;
		isRewind = false;
		isFalled = false;
		isRecording = false;
		isChecking = false;
		IsTriggered = false;
		listPointTrigger = new List<int>();

		rigidbody2d = GetComponent<Rigidbody2D>();
		collider2d = GetComponent<Collider2D>();
		storeTransform = new List<StoreTransform>();

		for (int i = 0; i < Smokes.Length; i++)
			Smokes[i].enabled = false;

		for (int i = 0; i < Wings.Length; i++)
			Wings[i].enabled = false;
	}

	private void Start()
	{
		groundCheck.OnPointTrigger += HandlePointTrigger;
	}

	private void HandlePointTrigger(int point)
	{
		listPointTrigger.Add(point);
		// Update recomputes IsStopShake every frame while checking, so this value may be replaced
		// on the next frame.
		IsStopShake = true;
	}

	private void OnCollisionEnter2D(Collision2D other)
	{
		// IsTriggered makes this fire once per drop; Respawn clears it so the block can trigger
		// again.
		if (IsTriggered == false && other.gameObject.CompareTag("Block") == true)
		{
			IsTriggered = true;
			SingletonBehaviour<SoundManager>.Instance.PlaySfxInCoroutine("effect_drop");
			OnTrigger();
			PlaySmoke();
		}
	}

	private void Update()
	{
		if (isFalled == false && IsTriggered == true)
		{
			if (isChecking == true && rigidbody2d)
			{
				velocity = rigidbody2d.velocity;

				// localRotation.z is a quaternion component, not degrees. A value of 0.5 is about
				// a 60° tilt, so the block counts as settled when it is nearly still and tilted
				// under about 60°.
				IsStopShake = Mathf.Abs(velocity.x) < 0.1f &&
				Mathf.Abs(velocity.y) < 0.1f &&
				Mathf.Abs(transform.localRotation.z) < 0.5f;

				// Dropping below yBelowBlock + Height counts as a fall. Clearing isChecking makes
				// it report only once, and the points it earned are discarded.
				if (transform.localPosition.y < yBelowBlock + Height)
				{
					isFalled = true;
					isChecking = false;

					OnBlock_Falled();
					listPointTrigger.Clear();
				}
			}

			if (transform.eulerAngles.z != 0)
			{
				// lastRotation changes only when the angles change, so equality here means the
				// block stopped rotating. A leftover tilt under about 5.7° (quaternion z of 0.05)
				// is then snapped flat, except while the game is paused.
				if (lastRotation == transform.eulerAngles)
				{
					if (Mathf.Abs(transform.localRotation.z) < 0.05f && Time.timeScale != 0)
					{
						transform.eulerAngles = Vector3.zero;
						if (rigidbody2d != null && rigidbody2d.bodyType != RigidbodyType2D.Static)
						{
							rigidbody2d.velocity = Vector2.zero;
						}
					}
				}
				else
				{
					lastRotation = transform.eulerAngles;
				}
			}
		}

		if (isRecording)
		{
			// Newest frame goes to index 0. Rewind consumes index 0 each frame, so it plays the
			// motion backwards one recorded frame per Update and calls StopRewind when the list
			// runs out.
			storeTransform.Insert(0, new StoreTransform()
			{
				position = transform.position,
				rotation = transform.eulerAngles
			});
		}

		if (isRewind)
		{
			if (storeTransform.IsNullOrEmpty())
			{
				StopRewind();
			}
			else
			{
				transform.position = storeTransform[0].position;
				transform.eulerAngles = storeTransform[0].rotation;
				storeTransform.RemoveAt(0);
			}
		}
	}

	public void CheckY(float yBelowBlock)
	{
		this.yBelowBlock = yBelowBlock;
		isChecking = true;
	}

	public void StopCheck()
	{
		isChecking = false;
	}

	public void StartRecord()
	{
		storeTransform.Clear();
		isRewind = false;
		isRecording = true;
	}

	public void StopRecord()
	{
		isRecording = false;
	}

	public void StartRewind(bool isCurrentMoving = false)
	{
		// Blocks marked by PlayWing, or with a static body, are not rewound. Kinematic mode stops
		// physics from fighting the replayed positions.
		if (!isStaticBlock && rigidbody2d != null && rigidbody2d.bodyType != RigidbodyType2D.Static)
		{
			currentMoving = isCurrentMoving;
			isRecording = false;
			isRewind = true;
			rigidbody2d.isKinematic = true;
		}
	}

	public void StopRewind()
	{
		isRewind = false;
		storeTransform.Clear();
		transform.eulerAngles = Vector3.zero;
		// The body is left kinematic and asleep after a rewind, so it does not fall until its
		// kinematic flag or body type is changed.
		if (rigidbody2d && rigidbody2d.bodyType != RigidbodyType2D.Static)
		{
			rigidbody2d.velocity = Vector2.zero;
			rigidbody2d.isKinematic = true;
			rigidbody2d.Sleep();
		}
	}

	public int GetPoint()
	{
		// Turning off the ground check freezes the score. Bonus blocks score 0; otherwise the
		// highest triggered point wins. For example, [10, 30, 20] sorts to [10, 20, 30] and
		// returns 30, and an empty list returns 0.
		groundCheck.gameObject.SetActive(false);

		if (IsBonusBlock)
		{
			return 0;
		}

		if (listPointTrigger != null && listPointTrigger.Count > 0)
		{
			listPointTrigger.Sort();
			return listPointTrigger[listPointTrigger.Count - 1];
		}

		return 0;
	}

	public void Respawn()
	{
		transform.eulerAngles = Vector3.zero;
		rigidbody2d.velocity = Vector2.zero;
		isFalled = false;
		IsTriggered = false;
		groundCheck.gameObject.SetActive(true);
	}

	public void PlayWing()
	{
		// Marks the block so StartRewind skips it. The tween array is created lazily with one slot
		// per wing, and old tweens are killed before restarting so flaps never stack.
		isStaticBlock = true;
		IsTriggered = false;
		if (tweenAnimationWings.IsNullOrEmpty())
		{
			tweenAnimationWings = new Tween[this.Wings.Length];
		}
		for (int i = 0; i < Wings.Length; i++)
		{
			if (tweenAnimationWings[i] != null)
			{
				tweenAnimationWings[i].Kill();
				tweenAnimationWings[i] = null;
			}
			Wings[i].enabled = true;
			tweenAnimationWings[i] = Wings[i].PlayAnimation(SpriteWings, 0.3f, -1);
		}
	}

	public void StopWing()
	{
		if (!tweenAnimationWings.IsNullOrEmpty())
		{
			for (int i = 0; i < Wings.Length; i++)
			{
				if (tweenAnimationWings[i] != null)
				{
					tweenAnimationWings[i].Kill();
					tweenAnimationWings[i] = null;
				}
				Wings[i].enabled = false;

			}
		}
	}

	public void PlaySmoke()
	{
		for (int i = 0; i < Smokes.Length; i++)
		{
			SpriteRenderer smoke = Smokes[i];
			Vector3 startPosition = smoke.transform.localPosition;
			// The smoke is moved to the block's parent so it stays put while the block moves. Its
			// position relative to the block is saved first because reparenting keeps the world
			// position. It fades out and grows from 0 to 1.4 times its scale over 1 second, then
			// is hidden and put back under the block with its original scale and position.
			smoke.transform.parent = this.transform.parent;
			smoke.transform.localEulerAngles = Vector3.zero;
			smoke.enabled = true;
			smoke.SetAlpha(255);
			smoke.DOFade(0, 1).SetEase(Ease.Linear);
			Vector3 startScale = smoke.transform.localScale;
			DOVirtual.Float(0, 1.4f, 1, tmp =>
			{
				smoke.transform.localScale = startScale * tmp;
			}).SetEase(Ease.Linear).OnComplete(() =>
			{
				smoke.enabled = false;
				smoke.transform.parent = this.transform;
				smoke.transform.localScale = startScale;
				smoke.transform.localPosition = startPosition;
			});
		}
	}

	public void SetStatic()
	{
		// Makes the block permanent scenery, removing its recorded history, physics, ground check,
		// smoke and wings.
		storeTransform.Clear();
		DestroyChildObject();

		if (rigidbody2d != null)
		{
			Destroy(rigidbody2d);
		}
		if (collider2d != null)
		{
			Destroy(collider2d);
		}
		for (int i = 0; i < Smokes.Length; i++)
		{
			Destroy(Smokes[i].gameObject);
		}
		for (int i = 0; i < Wings.Length; i++)
		{
			Destroy(Wings[i].gameObject);
		}
	}

	public float GetY()
	{
		return tfCheckY.position.y;
	}

	public void DestroyChildObject()
	{
		transform.eulerAngles = Vector3.zero;
		groundCheck.gameObject.SetActive(false);

		for (int i = 0; i < childObject.Length; i++)
		{
			if (childObject[i])
			{
				Destroy(childObject[i]);
			}
		}
		// An empty array makes repeat calls destroy nothing.
		childObject = new GameObject[0];
	}
}
