/*
 * A button over a number that counts 1 to maxHeight and wraps back to 1, one step every
 * timeChangeHeight seconds, until the player presses it. Show activates the item and starts the
 * count. The press stops the count, locks the button and passes the number shown to
 * OnPickHeightItemCompleted.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PickHeightItem : MonoBehaviour
{
    [SerializeField]
    private Button btnPickHeight;
    [SerializeField]
    private Text txtHeight;
    [SerializeField]
    private int maxHeight;
    [SerializeField]
    private float timeChangeHeight;

    public Action<int> OnPickHeightItemCompleted = (a) => { };

    private int currentHeight;

    private void Awake()
    {
        btnPickHeight.onClick.AddListener(HandleBtnPickHeight_Clicked);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        btnPickHeight.interactable = true;
        StartCoroutine(RoutineChangeHeight());
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private IEnumerator RoutineChangeHeight()
    {
        while (true)
        {
            // With maxHeight 3 the count goes 0→1→2→3→1. currentHeight is never reset, so a later
            // Show continues from the last pick.
            currentHeight = currentHeight % maxHeight + 1;
            txtHeight.text = currentHeight.ToString();
            yield return new WaitForSeconds(timeChangeHeight);
        }
    }

    private void HandleBtnPickHeight_Clicked()
    {
        StopAllCoroutines();
        btnPickHeight.interactable = false;
        OnPickHeightItemCompleted(currentHeight);
    }
}
