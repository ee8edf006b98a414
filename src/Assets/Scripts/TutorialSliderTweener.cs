/*
 * Moves the tutorial hint panel. Awake records its starting local y as the hidden position.
 * SlideDown eases the panel 200 units below that. SlideUp waits 4 realtime seconds for reading,
 * eases it back and then deactivates it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialSliderTweener : MonoBehaviour
{
    public static TutorialSliderTweener Instance { get; private set; }

    private const float SLIDE_DISTANCE = 200f;
    private const float HINT_READ_TIME = 4f;

    [SerializeField]
    private Transform panel;
    private float hiddenY;

    void Awake()
    {
        Instance = this;
        // Read once, so later slides always return to this y.
        hiddenY = panel.localPosition.y;
    }

    public void ShowHint(string key)
    {
        panel.Find("Text").GetComponent<Text>().text = LocalizationText.GetText(key);
    }

    public void SlideDown()
    {
        // This cancels a pending slide-up and kills any running move, so two tweens never drive
        // the panel at once.
        StopAllCoroutines();
        panel.DOKill();
        panel.gameObject.SetActive(true);
        panel.DOLocalMoveY(hiddenY - SLIDE_DISTANCE, 0.5f).SetEase(Ease.OutBack);
    }

    public void SlideUp()
    {
        StopAllCoroutines();
        StartCoroutine(SlideUpAfterReading());
    }

    IEnumerator SlideUpAfterReading()
    {
        yield return new WaitForSecondsRealtime(HINT_READ_TIME);
        panel.DOKill();
        panel.DOLocalMoveY(hiddenY, 0.5f).SetEase(Ease.InBack);
        // The wait is 0.6 seconds, slightly longer than the 0.5-second tween, so deactivation
        // comes after the move ends.
        yield return new WaitForSecondsRealtime(0.6f);
        panel.gameObject.SetActive(false);
    }
}
