/*
 * Shows one message at a time on a single panel. ShowToast replaces the text, pops the panel in
 * with a scale tween and starts a realtime hide timer. A new toast therefore cuts the previous one
 * short. Hide turns the panel off and resets its scale to zero for the next pop.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Toast : MonoBehaviour
{
    public static Toast Instance { get; private set; }

    [SerializeField]
    private Transform panel;

    private Coroutine hideCoroutine;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void ShowToast(string message, float duration = 3f)
    {
        // This stops the old timer, so it cannot hide the new message before its own duration
        // ends.
        if (hideCoroutine != null)
        {
            StopCoroutine(hideCoroutine);
        }
        panel.Find("Text").GetComponent<Text>().text = message;
        panel.gameObject.SetActive(true);
        panel.DOScale(1, 0.2f).SetEase(Ease.OutBack);
        hideCoroutine = StartCoroutine(Hide(duration));
    }

    private IEnumerator Hide(float duration)
    {
        yield return new WaitForSecondsRealtime(duration);
        panel.gameObject.SetActive(false);
        panel.localScale = Vector3.zero;
        hideCoroutine = null;
    }
}
