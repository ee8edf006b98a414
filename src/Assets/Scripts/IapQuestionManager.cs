/*
 * Offers a one-time in-app purchase prompt to players whose worth exceeds 100000. Start schedules
 * an IAP notification through InGameNotify. That button's handler calls Show, which saves a flag
 * so Start never schedules it again, then opens the question panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IapQuestionManager : MonoBehaviour {

    public static IapQuestionManager Instance { get; private set; }

    [SerializeField]
    Transform panel;

    void Awake() {
        Instance = this;
    }

    void Start() {
        if (!SaveManager.HasKey("AlreadyAskedIAP")) {
            if (GameManager.Instance.GetWorth() > 100000.0) {
                StartCoroutine(DelayedNotif());
            }
        }
    }

    IEnumerator DelayedNotif() {
        // The realtime wait of 120 to 300 seconds ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(Random.Range(120f, 300f));
        InGameNotify.Instance.SwipeIn(InGameNotify.NotificationType.IAP);
    }

    public void Show() {
        SaveManager.SetString("AlreadyAskedIAP", "true");
        PanelToggle.OpenPanel(panel, PanelToggle.TransformMode.Scale);
        panel.Find("Text").GetComponent<Text>().text = LocalizationText.GetText("BuyIAPQuestion");
    }

    /// <summary>
    /// Passing true opens the ruby shop before the panel closes.
    /// </summary>
    public void Answer(bool buy) {
        if (buy) {
            MenuButtons.Instance.ShopRubies();
        }
        Close();
    }

    public void Close() {
        PanelToggle.ClosePanel(panel, PanelToggle.TransformMode.Scale);
    }
}
