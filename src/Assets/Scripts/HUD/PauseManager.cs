/*
 * Runs the pause panel. It wires its toggles and buttons once in Awake and relays each event
 * through public Action fields that other code assigns. Every button first starts hiding the panel
 * and then raises its action. SetActivePausePanel fades and scales the panel in or out with one
 * DOTween sequence, which is killed and rebuilt on each call. isHiding marks an outgoing animation
 * so that a reopen during the fade is still accepted.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    [SerializeField]
    private Toggle toggleSound;
    [SerializeField]
    private Toggle toggleMusic;
    [SerializeField]
    private Button buttonResume;
    [SerializeField]
    private Button buttonRestart;
    [SerializeField]
    private Button buttonMenu;
    [SerializeField]
    private Transform[] tfScale;
    [SerializeField]
    private Image imagePause;
    [SerializeField]
    private Image imageBG;

    /// <summary>
    /// Each action defaults to an empty delegate, so the handlers invoke it without a null check.
    /// Assigning null would make those invocations throw.
    /// </summary>
    public Action<bool> OnToggleMusic_ValueChanged = (a) => { };
    public Action<bool> OnToggleSound_ValueChanged = (a) => { };
    public Action OnButtonResume_Clicked = () => { };
    public Action OnButtonRestart_Clicked = () => { };
    public Action OnButtonMenu_Clicked = () => { };

    private Sequence sequence;
    private bool isHiding;

    /// <summary>
    /// When SetActivePausePanel assigns isOn with a changed value, the Unity toggles raise
    /// onValueChanged, so opening the panel can also fire the toggle actions.
    /// </summary>
    private void Awake()
    {
        toggleMusic.onValueChanged.AddListener(HandleToggleMusic_ValueChanged);
        toggleSound.onValueChanged.AddListener(HandleToggleSound_ValueChanged);
        buttonResume.onClick.AddListener(HandleButtonResume_Clicked);
        buttonRestart.onClick.AddListener(HandleButtonRestart_Clicked);
        buttonMenu.onClick.AddListener(HandleButtonMenu_Clicked);
    }

    private void HandleButtonMenu_Clicked()
    {
        SetActivePausePanel(false);
        OnButtonMenu_Clicked();
    }

    private void HandleButtonRestart_Clicked()
    {
        SetActivePausePanel(false);
        OnButtonRestart_Clicked();
    }

    private void HandleButtonResume_Clicked()
    {
        SetActivePausePanel(false);
        OnButtonResume_Clicked();
    }

    private void HandleToggleSound_ValueChanged(bool isOn)
    {
        OnToggleSound_ValueChanged(isOn);
    }

    private void HandleToggleMusic_ValueChanged(bool isOn)
    {
        OnToggleMusic_ValueChanged(isOn);
    }

    /// <summary>
    /// Also sets the toggles from isOnSound/isOnMusic when showing. The early return treats a
    /// visible panel that is not hiding as shown, so a panel mid-hide can be reopened, while a
    /// second hide request is ignored.
    /// </summary>
    public void SetActivePausePanel(bool active, bool isOnSound = false, bool isOnMusic = false)
    {
        if (active == (gameObject.activeInHierarchy && !isHiding))
        {
            return;
        }
        // Killing the old sequence drops its OnComplete. A hide interrupted by a reopen therefore
        // never deactivates the object.
        sequence?.Kill();
        sequence = DOTween.Sequence();
        isHiding = !active;
        // Buttons are disabled as soon as hiding starts, so they cannot be clicked again during
        // the fade.
        buttonResume.interactable = buttonRestart.interactable = buttonMenu.interactable = active;
        if (active)
        {
            gameObject.SetActive(true);
            toggleMusic.isOn = isOnMusic;
            toggleSound.isOn = isOnSound;

            imagePause.SetAlpha(0);
            imageBG.SetAlpha(0);

            // The pause image fades to full alpha and the background to half, while every listed
            // transform grows from 0 to 1, all over 0.5s.
            sequence.Append(imagePause.DOFade(1, 0.5f));
            sequence.Join(imageBG.DOFade(0.5f, 0.5f));
            foreach (var tf in tfScale)
            {
                tf.localScale = Vector3.zero;
                sequence.Join(tf.DOScale(1, 0.5f));
            }
        }
        else
        {
            // A 0.25s pause, then a 0.5s fade and shrink. After that, isHiding clears and the
            // object is deactivated.
            sequence.AppendInterval(0.25f);
            sequence.Append(imagePause.DOFade(0, 0.5f));
            sequence.Join(imageBG.DOFade(0, 0.5f));
            foreach (var tf in tfScale)
            {
                sequence.Join(tf.DOScale(0, 0.5f));
            }
            sequence.OnComplete(() =>
            {
                isHiding = false;
                gameObject.SetActive(false);
            });
        }
        // Independent update makes the sequence run regardless of Time.timeScale.
        sequence.SetUpdate(true);
    }
}
