/*
 * Manages a pool of notification buttons that tween onto the screen as a stack and off again.
 * SwipeIn takes a free button and moves it into a slot 50 units below the last one. It also sets
 * the button's sprite and wires a click handler for the notification type. Each handler clears the
 * listeners, opens its feature and calls SwipeOut. SwipeOut slides the button aside, moves the
 * visible buttons below it up one slot and later parks it back in the free area for reuse.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InGameNotify : MonoBehaviour {
    public static InGameNotify Instance { get; private set; }

    [SerializeField]
    Transform[] buttons;

    [SerializeField]
    Sprite[] images;

    [SerializeField]
    RectTransform targetPositionObject;

    public enum NotificationType {
        PremiumAd = 0,
        Gift = 1,
        Rate = 2,
        IAP = 3
    }

    /// <summary>
    /// Scale applied to the parking positions; Start sets it to 1.
    /// </summary>
    float RATIO;

    /// <summary>
    /// Count of buttons on screen; it decides the vertical slot of the next SwipeIn.
    /// </summary>
    public int buttonsVisible { get; private set; }

    /// <summary>
    /// Parallel to buttons, marking which ones are shown so SwipeOut shifts only those.
    /// </summary>
    bool[] onScreenButtons;

    void Awake() {
        if (Instance == null) {
            Instance = this;
        }
        else if (Instance != this) {
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start() {
        onScreenButtons = new bool[buttons.Length];
        RATIO = 1f;
        buttonsVisible = 0;
    }

    /// <summary>
    /// A button counts as free when its local y is at or below -600*RATIO, the area RelocateButton
    /// parks it in. The method returns -1 when no button is free.
    /// </summary>
    int NextAvailableIndex() {
        for (int i = 0; i < buttons.Length; i++) {
            if (buttons[i].localPosition.y <= -600 * RATIO) {
                return i;
            }
        }
        return -1;
    }

    public void SwipeIn(NotificationType type) {
        int index = NextAvailableIndex();
        // With no free button the notification is dropped.
        if (index == -1)
            return;

        // Example: with two buttons visible, the new one moves over 2 seconds to the y of
        // targetPositionObject minus 100.
        buttons[index].DOLocalMove(new Vector2(0, targetPositionObject.localPosition.y - (buttonsVisible * 50)), 2);
        onScreenButtons[index] = true;

        int temp = index;

        buttons[index].GetComponent<Button>().onClick.AddListener(delegate {
            SfxManager.Instance.PlayGUITouch();
        });

        switch (type) {
            case NotificationType.PremiumAd:
                buttons[index].GetComponent<Button>().onClick.AddListener(delegate {
                    PremiumAd(temp);
                });
                break;
            case NotificationType.Gift:
                buttons[index].GetComponent<Button>().onClick.AddListener(delegate {
                    Gift(temp);
                });
                break;
            case NotificationType.Rate:
                buttons[index].GetComponent<Button>().onClick.AddListener(delegate {
                    Rate(temp);
                });
                break;
            case NotificationType.IAP:
                buttons[index].GetComponent<Button>().onClick.AddListener(delegate {
                    Iap(temp);
                });
                break;
            default:
                Debug.LogWarning("Not recognized type in SwipeIn: " + type.ToString());
                break;
        }
        // images is indexed by the enum value, so its order must match PremiumAd, Gift, Rate, IAP.
        buttons[index].GetComponent<Image>().sprite = images[(int)type];
        buttonsVisible++;
    }

    void SwipeUp(int index) {
        buttons[index].DOLocalMove(new Vector2(buttons[index].localPosition.x, buttons[index].localPosition.y + 50), 1);
    }

    /// <summary>
    /// Checks every 0.2 s until the button has risen to y -75 or above, for instance while it is
    /// still tweening in, then moves it up 50.
    /// </summary>
    IEnumerator YieldSwipeUp(int index) {
        yield return new WaitForSeconds(0.2f);

        if (buttons[index].localPosition.y < -75f) {
            StartCoroutine(YieldSwipeUp(index));
        }
        else {
            buttons[index].DOLocalMove(new Vector2(buttons[index].localPosition.x, buttons[index].localPosition.y + 50), 1);
        }
    }

    // SWIPE OUT //
    public void SwipeOut(int index) {
        buttons[index].DOLocalMove(new Vector2(60, buttons[index].localPosition.y), 1);
        onScreenButtons[index] = false;

        for (int i = 0; i < buttons.Length; i++) {
            if (index != i) {
                // Only visible buttons lower than the removed one move up, closing its gap.
                if (buttons[i].localPosition.y < buttons[index].localPosition.y && onScreenButtons[i]) { //Considering that buttons[0] should be on the top
                    if (buttons[i].localPosition.y < -75f) {
                        StartCoroutine(YieldSwipeUp(i));
                    }
                    else {
                        SwipeUp(i);
                    }
                }
            }
        }
        buttonsVisible--;
        // RelocateButton waits 1.5 s, longer than the 1 s slide-out, before snapping the button to
        // -675 so it counts as free again.
        StartCoroutine(RelocateButton(index));
    }

    public IEnumerator RelocateButton(int index) {
        yield return new WaitForSecondsRealtime(1.5f);
        buttons[index].localPosition = new Vector2(0, -675 * RATIO);

    }

    // CASES //
    public void PremiumAd(int index) {
        // Clearing the listeners stops handlers from piling up when a later SwipeIn reuses the
        // button.
        buttons[index].GetComponent<Button>().onClick.RemoveAllListeners();
        AdEvent.Instance.ShowAdEventPanel();
        SwipeOut(index);
        // The shared AdEvent flag is cleared after the panel has been shown.
        AdEvent.adAvailable = false;
    }

    public void Gift(int index) {
        buttons[index].GetComponent<Button>().onClick.RemoveAllListeners();
        RegularGift.Instance.GetGift();
        SwipeOut(index);
    }

    public void Rate(int index) {
        buttons[index].GetComponent<Button>().onClick.RemoveAllListeners();
        RateManager.Instance.Show();
        SwipeOut(index);
    }

    public void Iap(int index) {
        buttons[index].GetComponent<Button>().onClick.RemoveAllListeners();
        IapQuestionManager.Instance.Show();
        SwipeOut(index);
    }
}
