/*
 * Slides notification buttons in from the right into a row beside targetPoint and back out to the
 * left. SwipeIn takes the first parked button that GameManager allows and places it 80 units past
 * targetPoint for each button already visible. It also schedules the button's removal after the
 * remaining double-profit time. SwipeOut sends a button off to the left, shifts the visible
 * buttons to its right by 50 units, and parks it back at the right edge 1.5 seconds later so
 * NextAvailableIndex can pick it again. Tapping a button shows the remaining double-profit time
 * for three seconds.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;

public class ForgeNotify : MonoBehaviour
{
    public int buttonsVisible { get; private set; }

    [SerializeField]
    Sprite[] icons = null;
    [SerializeField]
    Transform[] buttons = null;
    [SerializeField]
    Transform targetPoint = null;

    /// <summary>
    /// Scale for the x positions; Start sets it to 1.
    /// </summary>
    float RATIO;

    /// <summary>
    /// One flag per button, true while that button is in the row.
    /// </summary>
    bool[] onScreenButtons;

    public static ForgeNotify Instance { get; private set; }
    private void Awake()
    {
        // If there is not already an instance of this class, set it to this.
        if (Instance == null)
        {
            Instance = this;
        }
        //If an instance already exists, destroy whatever this object is to enforce the singleton.
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Blocks new taps while a time display is running.
    /// </summary>
    bool clickAvaiable;

    private void Start()
    {
        clickAvaiable = true;
        onScreenButtons = new bool[buttons.Length];
        RATIO = 1;

        buttonsVisible = 0;
    }

    // index: the button to swipe out; -1 takes the first one on screen
    public IEnumerator WaitForSwipeOut(float time, int index = -1)
    {
        if(buttonsVisible <= 0)
        {
            
            yield return null;
        }
        yield return new WaitForSecondsRealtime(time);
        // With the default index, the first button still on screen is used; if none is, IndexOf
        // returns -1 and nothing is removed.
        if (index < 0) index = System.Array.IndexOf(onScreenButtons, true);
        // The button may already have left through another call, so it is removed only while it is
        // still marked on screen.
        if (buttonsVisible > 0 && index >= 0 && onScreenButtons[index])
        {
            SwipeOut(index);
        }
    }

    private int NextAvailableIndex()
    {
        for(int i = 0; i < buttons.Length; i++)
        {
            // Parked buttons sit at x 285 * RATIO, past this 270 * RATIO bound; the method returns
            // -1 when no button is both parked and allowed.
            if (buttons[i].localPosition.x >= 270 * RATIO)
            {
                if (GameManager.Instance.forgeSwipeAllowed[i])
                    return i;
            }
        }
        return -1;
    }

    public void SwipeIn()
    {
        int id = NextAvailableIndex();

        if(id == -1)
        { return; }

        // The wait lasts the current doubleProfitTime in real seconds, e.g. 28800 after an
        // eight-hour reward.
        StartCoroutine(WaitForSwipeOut(GameManager.Instance.doubleProfitTime, id));
        
        // With two buttons already visible, the new one lands 160 units to the right of
        // targetPoint.
        buttons[id].DOLocalMove(new Vector2(targetPoint.localPosition.x + buttonsVisible * 80, 0), 1).SetEase(Ease.OutBack);
        onScreenButtons[id] = true;


        // This copy is what the click handler captures.
        int temp = id;
        // Clearing first keeps handlers left from an earlier use of this button from firing again.
        buttons[id].GetComponent<Button>().onClick.RemoveAllListeners();
        buttons[id].GetComponent<Button>().onClick.AddListener(() => {

            SfxManager.Instance.PlayGUITouch();
           
        });

        buttons[id].GetComponent<Button>().onClick.AddListener(() => {

            ShowTime(temp);

        });


        buttonsVisible++;
    }

    public IEnumerator DelayedSwipeIn(System.Func<object> obj)
    {
        // Waits until the callback returns a non-null value, then slides a button in.
        yield return new WaitUntil(() =>{ return obj() != null; });

        SwipeIn();
    }

    private void SwipeLeft(int index)
    {
        buttons[index].DOLocalMove(new Vector2(buttons[index].localPosition.x - 50, buttons[index].localPosition.y), 1);
    }

    private IEnumerator YieldSwipeLeft(int index)
    {
        yield return new WaitForSeconds(0.2f);

        // Retries every 0.2 seconds while the button is below y -75, and only then moves it 50
        // units left.
        if (buttons[index].localPosition.y < -75)
        {
            StartCoroutine(YieldSwipeLeft(index));
        }
        else
            buttons[index].DOLocalMove(new Vector2(buttons[index].localPosition.x - 50, buttons[index].localPosition.y), 1);
    }

    public void SwipeOut(int index)
    {
        buttons[index].DOLocalMove(new Vector2(-240 - 45, buttons[index].localPosition.y), 1).SetEase(Ease.InBack);

        onScreenButtons[index] = false;

        for (int i = 0; i < buttons.Length; i++)
        {
            if (index == i)
                continue;

            // Only visible buttons to the right of the removed one close the gap; those right of x
            // -185 go through the delayed move.
            if (buttons[i].localPosition.x > buttons[index].localPosition.x && onScreenButtons[i])
            {
                if (buttons[i].localPosition.x > -140 - 45)
                {
                    StartCoroutine(YieldSwipeLeft(i));
                }
                else
                    SwipeLeft(i);
            }
                
        }

        buttonsVisible--;

        StartCoroutine(RelocateButton(index));
    }

    public IEnumerator RelocateButton(int index)
    {
        // Waits past the 1 second exit tween before parking the button.
        yield return new WaitForSecondsRealtime(1.5f);
        // The button goes back to the parked x, where NextAvailableIndex treats it as free.
        buttons[index].localPosition = new Vector2(285 * RATIO, 0);
    }

    public void ShowTime(int index)
    {
        if (!clickAvaiable)
            return;
       
        clickAvaiable = false;

        StartCoroutine(TimeDelay(index));

        StartCoroutine(TimeCounter(index));
    }

    IEnumerator TimeCounter(int index)
    {
        int cnt = 3;
        int time = 0;
        // Three updates a second apart match the three seconds TimeDelay keeps the time visible.
        while (cnt-- > 0)
        {
            time = Mathf.RoundToInt(GameManager.Instance.doubleProfitTime);  
            // Splits the seconds into hours, minutes and seconds, so 3725 shows as 01:02:05.
            int h = time / 3600;
            time -= h * 3600;
            int m = time / 60;
            time -= m * 60;
            int s = time;

            buttons[index].Find("Time").GetComponent<Text>().text = h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2");

            yield return new WaitForSecondsRealtime(1);
        }

    }

    IEnumerator TimeDelay(int index)
    {
       
        // Hides the text and both icons, and grows the time label in their place.
        buttons[index].Find("Text").DOScale(0, 0.5f);
        buttons[index].Find("Icon").DOScale(0, 0.5f);
        buttons[index].Find("Icon2").DOScale(0, 0.5f);
        
        buttons[index].Find("Time").DOScale(1, 0.5f);

        yield return new WaitForSecondsRealtime(3);

        buttons[index].Find("Time").DOScale(0, 0.5f);
      
        buttons[index].Find("Icon").DOScale(1, 0.5f);
        buttons[index].Find("Icon2").DOScale(1, 0.5f);
        buttons[index].Find("Text").DOScale(1, 0.5f);

        // Taps are accepted again only after the display has been restored.
        clickAvaiable = true;
    }
}
