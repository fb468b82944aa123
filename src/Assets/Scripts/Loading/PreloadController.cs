/*
 * Plays a logo fade-and-pulse, then loads the main scene additively with activation held back.
 * After a pause it activates that scene, destroys this scene's camera and fades out the loading
 * canvas.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreloadController : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup canvasGroupLoading;

    [SerializeField]
    private Image imgLogo;

    [SerializeField]
    private string preloadSceneName;

    [SerializeField]
    private string mainSceneName;

    [SerializeField]
    private Camera camera;

    private bool readyToPlay;

    // Start is called before the first frame update
    private void Start()
    {
        imgLogo.SetAlpha(100);
        imgLogo.transform.localScale = Vector3.one;
        Sequence aniClipSequence = DOTween.Sequence();
        // Scale loops as a yoyo to 1.2 and back over the 1 s fade, and loading starts only when
        // the sequence completes.
        aniClipSequence.AppendInterval(0.5f)
           .Append(imgLogo.DOFade(1, 1).SetEase(Ease.Linear))
           .Join(imgLogo.transform.DOScale(1.2f, 0.75f).SetLoops(2, LoopType.Yoyo))
           .OnComplete(() => StartCoroutine(LoadMainScene()));
    }

    private IEnumerator LoadMainScene()
    {
        AsyncOperation async = SceneManager.LoadSceneAsync(mainSceneName, LoadSceneMode.Additive);
        async.allowSceneActivation = false;

        // With activation held, Unity's load progress stops at 0.9, so the 0.7 threshold is
        // reachable before activation is allowed.
        while (async.progress < 0.7)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(1f);
        
        async.allowSceneActivation = true;

        yield return async;

        // Destroying the loader camera after activation leaves rendering to the cameras in the
        // main scene.
        Destroy(camera);

        canvasGroupLoading.DOFade(0, 1).SetEase(Ease.Linear).OnComplete(() =>
        {
            Destroy(canvasGroupLoading.gameObject);
        });
    }
}
