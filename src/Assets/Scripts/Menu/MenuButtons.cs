/*
 * Drives the game's bottom menu: four tab buttons (btn1 to btn4), each tied to a content panel,
 * plus a sliding actions panel that DOTween moves up or down, and the settings, help and credits
 * overlays. Slide and ChoosePanel share the selection state (actualBtn, actualPanel,
 * menusPanelDown): ChoosePanel swaps the selected tab and calls Slide when the bar is lowered or
 * the selected tab is pressed again. While the forge or recipes panel is shown under the MAX
 * upgrade multiplier, a GameManager refresher coroutine runs and is held in the static
 * GameManager.MaxRefresherCoroutine. That coroutine is stopped when the bar goes down or a
 * power-ups or shop tab takes over. Other scripts reach the singleton set in Awake to start or
 * stop red and white blink loops on the tabs and to lock or unlock the buttons.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtons : MonoBehaviour
{
    public static MenuButtons Instance { get; private set; }

    void Awake()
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

    [SerializeField]
    private Transform actionsPanel;

    /// <summary>
    /// Set in Start from ratio; the actions panel tweens between these two world Y positions.
    /// </summary>
    private float actionsPanelDownPosY;
    private float actionsPanelUpPosY;
    private float menuButtonUpPosY;
    private float menuButtonDownPosY;
    private float ratio;
    /// <summary>
    /// sliding blocks Slide during its 0.35 s tween. iBlink, rBlink and pBlink keep each button's
    /// blink loop going while true.
    /// </summary>
    private bool rBlink, iBlink, pBlink, sliding;
    /// <summary>
    /// Handles kept so the matching Stop method can stop the blink coroutine.
    /// </summary>
    Coroutine improvementsBlink, recipesBlink, powerUpsBlink;
    [HideInInspector]
    public bool prestigeBlinkOnCurrentRun = false;

    [SerializeField]
    private RectTransform btn1;
    [SerializeField]
    private RectTransform btn2;
    [SerializeField]
    private RectTransform btn3;
    [SerializeField]
    private RectTransform btn4;

    [SerializeField]
    private GameObject forgePanel;
    [SerializeField]
    private GameObject recipesPanel;
    [SerializeField]
    private GameObject powerUpsPanel;
    [SerializeField]
    private GameObject shopPanel;

    [SerializeField]
    private GameObject menuPanel;

    /// <summary>
    /// Currently selected tab button and its panel; ChoosePanel changes them and Slide shows or
    /// hides the panel.
    /// </summary>
    private RectTransform actualBtn;
    private GameObject actualPanel;
    /// <summary>
    /// True while the actions panel sits at its lowered position.
    /// </summary>
    private bool menusPanelDown;

    [SerializeField]
    private Sprite btnUpSprite;
    [SerializeField]
    private Sprite btnDownSprite;
    [SerializeField]
    private Button slideMenuBtn;
    private bool slideUp;

    [SerializeField]
    private GameObject mainPanel;
    [SerializeField]
    private GameObject helpPanel;
    [SerializeField]
    private GameObject creditsPanel;

    // Use this for initialization
    void Start()
    {
        iBlink = false;
        rBlink = true;
        pBlink = false;
        slideUp = false;
        menusPanelDown = true;
        // The selection starts on the forge tab with the bar lowered.
        actualBtn = btn1;
        actualPanel = forgePanel;
        // Scales the layout offsets to screen height against an 800 px reference: on a 1600 px
        // screen ratio is 2, so the down Y is -350 and the up Y is 450.
        ratio = Screen.height / 800f;
        // Pack texts are filled after 3 s of real time.
        StartCoroutine(RefreshRubiesPackInfo(3f));
        prestigeBlinkOnCurrentRun = false;
        actionsPanelDownPosY = -175 * ratio;
        actionsPanelUpPosY = 225 * ratio;
        // A 0.01 s tween snaps the panel to the lowered position at start.
        actionsPanel.DOMoveY(actionsPanelDownPosY, 0.01f);
    }

    public void Slide()
    {
        // Calls made during the 0.35 s slide tween are ignored; SlidingController clears the lock
        // after exactly that long.
        if (sliding)
        {
            return;
        }

        StartCoroutine(SlidingController());

        if (menusPanelDown)
        {
            // The refresher starts only if none is running, only for forge (argument true) or
            // recipes (false), and only under the MAX multiplier.
            if (GameManager.MaxRefresherCoroutine == null)
            {
                if (actualPanel == forgePanel || actualPanel == recipesPanel)
                {
                    if (GameManager.Instance.currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                    {
                        GameManager.MaxRefresherCoroutine = StartCoroutine(GameManager.Instance.MaxUpgradeMultiplierRefresher(actualPanel == forgePanel ? true : false));
                    }
                }
            }

            if (actualPanel == forgePanel || actualPanel == recipesPanel)
            {
                // Multiplier buttons are placed using the panel's child named "MultiPanel", which
                // only forge and recipes are expected to have.
                BuyMultiplierButton.SetPositions(actualPanel.transform.Find("MultiPanel"));
            }

            slideUp = true;
            actualPanel.SetActive(true);
            menusPanelDown = false;

            // A Y offset of -20 marks the selected tab while the bar is up; 0 is its rest
            // position.
            actualBtn.localPosition = new Vector2(actualBtn.localPosition.x, -20);
            slideMenuBtn.GetComponent<Image>().sprite = btnDownSprite;

            actionsPanel.DOMoveY(actionsPanelUpPosY, 0.35f).SetEase(Ease.InExpo);
            // Gesture sliding is allowed only while the bar is raised.
            GestureSlideController.slideAvailable = true;
        }
        else
        {
            // The refresher is stopped whenever the bar goes down, because it runs only while a
            // forge or recipes panel is showing.
            if (GameManager.MaxRefresherCoroutine != null)
            {
                StopCoroutine(GameManager.MaxRefresherCoroutine);
                GameManager.MaxRefresherCoroutine = null;
            }

            slideUp = false;
            menusPanelDown = true;

            // The panel stays active until after the 0.35 s slide-down tween, so it remains
            // visible while it moves out.
            StartCoroutine(DeactivatePanel());

            actualBtn.localPosition = new Vector2(actualBtn.localPosition.x, 0);
            slideMenuBtn.GetComponent<Image>().sprite = btnUpSprite;

            actionsPanel.DOMoveY(actionsPanelDownPosY, 0.35f).SetEase(Ease.InExpo);
            GestureSlideController.slideAvailable = false;
        }
    }

    IEnumerator DeactivatePanel()
    {
        yield return new WaitForSeconds(0.5f);
        // The bar may have been raised again within the 0.5 s wait; in that case the panel must
        // stay visible.
        if (menusPanelDown)
        {
            actualPanel.SetActive(false);
        }
    }

    IEnumerator SlidingController()
    {
        sliding = true;
        yield return new WaitForSeconds(0.35f);
        sliding = false;
    }

    /// <summary>
    /// btnNumber 1 to 4 selects the forge, recipes, power-ups or shop panel. Any other value keeps
    /// the current selection, re-marks its button, shows its panel and raises the bar if it is
    /// down.
    /// </summary>
    public void ChoosePanel(int btnNumber)
    {
        // Clears the old tab's selected offset before the selection can change.
        if (actualBtn.localPosition != Vector3.zero)
        {
            actualBtn.localPosition = new Vector2(actualBtn.localPosition.x, 0);
        }

        switch (btnNumber)
        {
            case 1:
                // Pressing the tab that is already selected toggles the bar. The panel is
                // activated first so it is visible if Slide raises the bar.
                if (actualBtn == btn1)
                {
                    actualPanel.SetActive(true);
                    Slide();
                    return;
                }

                // Hides the outgoing panel before the selection switches.
                actualPanel.SetActive(false);

                actualBtn = btn1;
                actualPanel = forgePanel;

                BuyMultiplierButton.SetPositions(actualPanel.transform.Find("MultiPanel"));
                if (GameManager.Instance.currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                {
                    if (GameManager.MaxRefresherCoroutine == null)
                    {
                        GameManager.MaxRefresherCoroutine = StartCoroutine(GameManager.Instance.MaxUpgradeMultiplierRefresher(true));
                    }
                    else
                    {
                        // Any running refresher, for example one set up for recipes, is replaced
                        // with one for forge so only one runs at a time.
                        StopCoroutine(GameManager.MaxRefresherCoroutine);
                        GameManager.MaxRefresherCoroutine = StartCoroutine(GameManager.Instance.MaxUpgradeMultiplierRefresher(true));
                    }
                }
                break;
            case 2:
                if (actualBtn == btn2)
                {
                    actualPanel.SetActive(true);
                    Slide();
                    return;
                }

                actualPanel.SetActive(false);

                actualBtn = btn2;
                actualPanel = recipesPanel;
                BuyMultiplierButton.SetPositions(actualPanel.transform.Find("MultiPanel"));
                if (GameManager.Instance.currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                {
                    if (GameManager.MaxRefresherCoroutine == null)
                    {
                        GameManager.MaxRefresherCoroutine = StartCoroutine(GameManager.Instance.MaxUpgradeMultiplierRefresher(false));
                    }
                    else
                    {
                        StopCoroutine(GameManager.MaxRefresherCoroutine);
                        GameManager.MaxRefresherCoroutine = StartCoroutine(GameManager.Instance.MaxUpgradeMultiplierRefresher(false));
                    }
                }
                break;
            case 3:
                if (actualBtn == btn3)
                {
                    actualPanel.SetActive(true);
                    Slide();
                    return;
                }

                // Power-ups and shop have no multiplier, so the refresher is stopped.
                if (GameManager.MaxRefresherCoroutine != null)
                {
                    StopCoroutine(GameManager.MaxRefresherCoroutine);
                    GameManager.MaxRefresherCoroutine = null;
                }

                actualPanel.SetActive(false);

                actualBtn = btn3;
                actualPanel = powerUpsPanel;
                break;
            case 4:
                if (actualBtn == btn4)
                {
                    actualPanel.SetActive(true);
                    Slide();
                    return;
                }

                if (GameManager.MaxRefresherCoroutine != null)
                {
                    StopCoroutine(GameManager.MaxRefresherCoroutine);
                    GameManager.MaxRefresherCoroutine = null;
                }

                actualPanel.SetActive(false);

                actualBtn = btn4;
                actualPanel = shopPanel;
                break;
        }

        actualBtn.localPosition = new Vector2(actualBtn.localPosition.x, -20);
        actualPanel.SetActive(true);

        // Picking a new tab while the bar is down raises it. Slide then finds the refresher
        // already running and does not start a second one.
        if (menusPanelDown)
        {
            Slide();
        }
    }

    public void OpenStatsPanel()
    {
        menuPanel.SetActive(true);
        // Grows the settings panel with overshoot; InvokeCloseMenuPanel shrinks it back to scale
        // 0.
        menuPanel.transform.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Uses real time, so it is unaffected by Time.timeScale. For a = 2 it fills BuyRubies02's Name
    /// and Description with the texts for "RubyPackTitle2" and "RubyPackDescr2".
    /// </summary>
    public IEnumerator RefreshRubiesPackInfo(float time = 0.25f)
    {
        yield return new WaitForSecondsRealtime(time);

        Transform sv = shopPanel.transform.Find("ScrollPanel").Find("ScrollView");
        for (int a = 1; a <= 3; a++)
        {
            sv.Find("BuyRubies0" + a).Find("Name").GetComponent<Text>().text = LocalizationText.GetText("RubyPackTitle" + a);
            sv.Find("BuyRubies0" + a).Find("Description").GetComponent<Text>().text = LocalizationText.GetText("RubyPackDescr" + a);
        }
    }

    public void InvokeCloseMenuPanel()
    {
        menuPanel.transform.DOScale(0, 0.35f).SetEase(Ease.InBack);
        // Deactivation waits for the 0.35 s shrink tween to finish.
        Invoke("CloseMenuPanel", 0.35f);
    }
    void CloseMenuPanel()
    {
        menuPanel.SetActive(false);
    }

    public void ShowHelp()
    {
        mainPanel.SetActive(false);
        helpPanel.SetActive(true);
    }

    public void CloseHelp()
    {
        helpPanel.SetActive(false);
        mainPanel.SetActive(true);
    }

    public void ShowCredits()
    {
        mainPanel.SetActive(false);
        creditsPanel.SetActive(true);
    }

    public void CloseCredits()
    {
        creditsPanel.SetActive(false);
        mainPanel.SetActive(true);
    }

    /// <summary>
    /// Each call makes one 1 s red-then-white blink of btn4 and then starts the next call with
    /// current + 1 while current &lt; threshold. With threshold 3 it blinks three times; a
    /// threshold of 1 or less gives a single blink.
    /// </summary>
    public IEnumerator PrestigeButtonBlink(int threshold, int current = 1)
    {
        Image im = btn4.GetComponent<Image>();
        im.color = Color.red;
        yield return new WaitForSecondsRealtime(0.5f);
        im.color = Color.white;
        yield return new WaitForSecondsRealtime(0.5f);

        if (current < threshold)
        {
            StartCoroutine(PrestigeButtonBlink(threshold, ++current));
        }
    }

    public void ShopRubies()
    {
        // ChoosePanel(4) is skipped when the shop is already shown, because on the selected tab it
        // would slide the bar down.
        if (!shopPanel.activeSelf)
            ChoosePanel(4);

        // Scrolls the shop list to local Y 630 over 1 s.
        shopPanel.transform.Find("ScrollPanel").Find("ScrollView").DOLocalMoveY(630f, 1f);
    }

    public bool IsAnyPanelActive()
    {
        // A panel stays active for 0.5 s after the bar slides down, so this can still be true
        // during that window.
        return forgePanel.activeSelf || recipesPanel.activeSelf || powerUpsPanel.activeSelf || shopPanel.activeSelf;
    }

    public bool IsSettingsPanelActive()
    {
        return menuPanel.gameObject.activeSelf;
    }

    public bool IsForgePanelActive()
    {
        return forgePanel.activeSelf;
    }

    public bool IsRecipesPanelActive()
    {
        return recipesPanel.activeSelf;
    }

    public bool IsPowerUpsPanelActive()
    {
        return powerUpsPanel.activeSelf;
    }

    /// <summary>
    /// Starts a repeating blink on btn1 that continues until StopIBB clears iBlink.
    /// </summary>
    public void IBB()
    {
        improvementsBlink = StartCoroutine(ImprovementsButtonBlink());
        iBlink = true;
    }

    public void StopIBB()
    {
        // Clearing the flag ends the loop at its next check. The colour is set back to white
        // because the button may be red when stopped.
        iBlink = false;
        if (improvementsBlink != null)
        {
            StopCoroutine(improvementsBlink);
        }
        btn1.GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// One 1 s red and white cycle in real time, then a fresh copy starts while iBlink is still
    /// true; the same pattern drives btn2 and btn3 below.
    /// </summary>
    IEnumerator ImprovementsButtonBlink()
    {
        Image im = btn1.GetComponent<Image>();
        im.color = Color.red;
        yield return new WaitForSecondsRealtime(0.5f);
        im.color = Color.white;
        yield return new WaitForSecondsRealtime(0.5f);

        if (iBlink)
        {
            StartCoroutine(ImprovementsButtonBlink());
        }
    }

    public void RBB()
    {
        recipesBlink = StartCoroutine(RecipesButtonBlink());
        rBlink = true;
    }

    public void StopRBB()
    {
        rBlink = false;
        if (recipesBlink != null)
        {
            StopCoroutine(recipesBlink);
        }
        btn2.GetComponent<Image>().color = Color.white;
    }

    IEnumerator RecipesButtonBlink()
    {
        Image im = btn2.GetComponent<Image>();
        im.color = Color.red;
        yield return new WaitForSecondsRealtime(0.5f);
        im.color = Color.white;
        yield return new WaitForSecondsRealtime(0.5f);

        if (rBlink)
        {
            StartCoroutine(RecipesButtonBlink());
        }
    }

    public void PBB()
    {
        powerUpsBlink = StartCoroutine(PowerUpsButtonBlink());
        pBlink = true;
    }

    public void StopPBB()
    {
        pBlink = false;
        if (powerUpsBlink != null)
        {
            StopCoroutine(powerUpsBlink);
        }
        btn3.GetComponent<Image>().color = Color.white;
    }

    IEnumerator PowerUpsButtonBlink()
    {
        Image im = btn3.GetComponent<Image>();
        im.color = Color.red;
        yield return new WaitForSecondsRealtime(0.5f);
        im.color = Color.white;
        yield return new WaitForSecondsRealtime(0.5f);

        if (pBlink)
        {
            StartCoroutine(PowerUpsButtonBlink());
        }
    }

    /// <summary>
    /// Locks all four tabs and the slide button. The Enable methods below unlock them, either
    /// together or one at a time.
    /// </summary>
    public void DisableControlButtons()
    {
        btn1.GetComponent<Button>().interactable = false;
        btn2.GetComponent<Button>().interactable = false;
        btn3.GetComponent<Button>().interactable = false;
        btn4.GetComponent<Button>().interactable = false;

        slideMenuBtn.interactable = false;
    }

    /// <summary>
    /// Unlocks only the forge tab and the slide button.
    /// </summary>
    public void EnableAssistantsButton()
    {
        btn1.GetComponent<Button>().interactable = true;
        slideMenuBtn.interactable = true;
    }

    public void EnableRecipesButton()
    {
        btn2.GetComponent<Button>().interactable = true;
    }

    public void EnableImprovementsButton()
    {
        // btn3 is the tab that ChoosePanel maps to the power-ups panel.
        btn3.GetComponent<Button>().interactable = true;
    }

    public void EnableControlButtons()
    {
        btn1.GetComponent<Button>().interactable = true;
        btn2.GetComponent<Button>().interactable = true;
        btn3.GetComponent<Button>().interactable = true;
        btn4.GetComponent<Button>().interactable = true;

        slideMenuBtn.interactable = true;
    }
}
