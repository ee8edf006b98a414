/*
 * Runs the core loop of an idle forging game as a scene singleton. Start builds or restores the
 * run (recipes, assistants, sellers, perks, power-ups). Update then advances assistant forging and
 * auto-selling each frame, and ForgeClick turns taps into forged items and gold. Purchase methods
 * check gold or rubies, move spent gold into netWorth, then call the Refresh methods to redraw
 * texts. State is split between instance fields and statics shared with other managers; SaveGame,
 * LoadGame and DeletePrestigeData mirror it through SaveManager keys. Prestige saves, sets a flag,
 * deletes run keys and reloads the scene, so Start takes the after-prestige branch.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Other scripts reach this object through Instance, and many also read or write the public static
/// fields directly. Those statics survive a scene reload, so every setup path below assigns them
/// explicitly.
/// </summary>
public class GameManager : MonoBehaviour
{
    [SerializeField]
    private Slider forgeSlider;
    [SerializeField]
    private Text goldText, gpsText, rubiesText;
    [SerializeField]
    private GameObject multiplierPanelAssistants, multiplierPanelRecipes;
    [SerializeField]
    private Text prestigeButtonText, unlockablesText;
    [SerializeField]
    private Transform prestigePanel;
    [SerializeField]
    private Transform statsQuickInfo;
    [SerializeField]
    private ParticleSystem explosionParticle;
    [SerializeField]
    private Button speedUpSkillButton;
    [SerializeField]
    private Transform idleIncomePanel;
    [SerializeField]
    private GameObject[] itemsToForgePanels;
    [SerializeField]
    private Transform[] recipesPanels;
    [SerializeField]
    private GameObject[] constantUpgradesPanels;
    [SerializeField]
    private List<Transform> oneTimePowerUpsPanels;
    [SerializeField]
    private Transform[] perksPanels;
    [SerializeField]
    private Sprite[] itemsToForgeSprites;
    [SerializeField]
    private Font cyryllic;
    [SerializeField]
    private Text netWorthText;
    [SerializeField]
    private Text maxPowerUpsAvailableText;

    private Text[] forgedCounterTexts = new Text[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];

    /// <summary>
    /// Per-tier count of forged items, kept as float because fast auto-selling in Update adds
    /// fractions of an item each frame. It is persisted under 0-based keys ForgedCounter0 to
    /// ForgedCounter9 and zeroed on a new game or after prestige.
    /// </summary>
    public static float[] forgedCounter = new float[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
    /// <summary>
    /// Total number of one-time power-ups in the current list. It is set after the list is built or
    /// loaded and is only shown as the denominator of the unlockables counter.
    /// </summary>
    private int POWERUPS_QUANTITY;
    /// <summary>
    /// Sizes both the perks array and ownedSellers. Code indexes ownedSellers with item tiers, so
    /// tier i's seller lives at ownedSellers[i].
    /// </summary>
    const int PERKS_QUANTITY = 10;
    /// <summary>
    /// The tier that player taps feed. It is restored from CurrentlyForgedLevel in Start and saved
    /// back in SaveGame.
    /// </summary>
    private ForgeCraftEnumerations.ForgingLevel currentlyForgedLevel;
    /// <summary>
    /// Prestige multiplier shared with other managers. It is 1 on a fresh game and is reloaded from
    /// the PrestigeModifier string after a prestige or a normal load.
    /// </summary>
    public static double prestigeModifier;
    /// <summary>
    /// Minimum of gold plus netWorth before Prestige opens its confirmation panel. It starts at
    /// 10e12 (that is 1e13) and is multiplied by prestigeModifier * 2 each time a prestige is
    /// confirmed.
    /// </summary>
    public double prestigeThreshold { get; private set; }
    /// <summary>
    /// Set only at the end of Start, so OnApplicationPause neither saves nor pays idle income while
    /// state is still being built.
    /// </summary>
    private bool gameInitialized;
    public Perk[] perks;
    /// <summary>
    /// Each forge-skill level costs 1.2 times the previous one. The same constant is also reused as
    /// the price factor for tier index 7 in the item power-up table.
    /// </summary>
    const double PLAYER_FORGE_SKILL_PRICE_MULTIPLIER = 1.2d;
    /// <summary>
    /// Amount of forge skill added per purchased level, and the starting skill on a fresh run.
    /// </summary>
    public static readonly double PlayerForgeSkillBaseSkill = (20);
    /// <summary>
    /// Cost of the first forge-skill level on a fresh run.
    /// </summary>
    public static readonly double PlayerForgeSkillBasePrice = (10);
    /// <summary>
    /// One flag per tier; true means finished items of that tier are sold automatically instead of
    /// waiting for a manual sell.
    /// </summary>
    private bool[] ownedSellers;
    /// <summary>
    /// The "ForgeThis" marker under the currently chosen tier panel; ChooseForgingLevel hides the
    /// old one before showing the new one, so only one is visible.
    /// </summary>
    private GameObject actualForgeItemButton;
    /// <summary>
    /// Held so ForgeClick can stop the pending fade and start a fresh one, which keeps the tap
    /// slider visible while the player keeps tapping.
    /// </summary>
    private IEnumerator sliderFadeOutCoroutine;
    private RectTransform mainCanvas;
    /// <summary>
    /// Holds the last computed idle payout so the double-idle rewards (ad or ticket) can credit
    /// exactly the same amount a second time.
    /// </summary>
    private double idleGold;

    private double playerForgeSkillValueField;
    private double playerForgeSkillValuePowerUpsMultiplier;
    /// <summary>
    /// Effective tap power: the base skill bought with gold multiplied by the product of all bought
    /// PlayerForgeSkill power-ups. For example, base 100 with power-ups 3 and 2 gives 600.
    /// </summary>
    private double playerForgeSkillValue
    {
        get { return playerForgeSkillValueField * playerForgeSkillValuePowerUpsMultiplier; }
    }
    /// <summary>
    /// Price of the next single forge-skill level; it grows by PLAYER_FORGE_SKILL_PRICE_MULTIPLIER
    /// per level bought.
    /// </summary>
    private double playerForgeSkillPrice;
    private double playerForgeSkillLevel;
    public ForgeCraftEnumerations.UpgradeMultiplier currentUpgradeMultiplier;

    /// <summary>
    /// Count of bought one-time power-ups. It is recounted from the list on setup and load, and
    /// incremented by BuyPowerUp.
    /// </summary>
    private short unlockablesBought;

    /// <summary>
    /// Sum of the base rates of all hired assistants, whether or not their tier has a seller,
    /// without perk multipliers. CountGoldPerSec rebuilds it.
    /// </summary>
    public static double GoldPerSecondWithoutSellers { get; set; }

    /// <summary>
    /// First Escape press sets it; a second press within two real seconds saves and quits.
    /// </summary>
    private bool quitAllowed;

    public static GameManager Instance { get; private set; }

    /// <summary>
    /// Cached totals for the MAX buy multiplier, filled by CountItemPrice every half second while
    /// the MAX refresher runs. The purchase methods spend these cached values instead of
    /// recomputing them.
    /// </summary>
    public static double[] AssistantPricesWhileMaxMultiplier = new double[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
    public static int[] AssistantRepsWhileMaxMultiplier = new int[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
    public static double[] RecipePricesWhileMaxMultiplier = new double[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
    public static int[] RecipeRepsWhileMaxMultiplier = new int[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];

    /// <summary>
    /// Per tier, true while the tier has not yet raised its "ready to sell" notice for the current
    /// full slider. It is cleared when the notice appears and set again when the item is sold or
    /// finished by tap, so each full slider is counted once.
    /// </summary>
    [HideInInspector]
    public bool[] forgeSwipeAllowed;

    public ForgeItem[] itemsToForge { get; private set; }
    public Assistant[] ownedAssistants { get; private set; }

    /// <summary>
    /// Localized recipe names used in power-up descriptions. They are filled only when the first
    /// entry is empty or null, so they stay cached across scene reloads.
    /// </summary>
    public static string[] forgeItemNames = new string[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];

    /// <summary>
    /// Number of Bull Market perk levels bought. It is persisted and carried through prestige.
    /// </summary>
    public static int bullMarketModifier;
    /// <summary>
    /// Number of Extra Bellows perk levels bought. It is persisted and carried through prestige,
    /// and buying a level also makes the prestige manager recompute its modifier.
    /// </summary>
    public static int extraBellowsModifier;

    /// <summary>
    /// Gold per second from tiers with a seller, without the device perks, double profit or
    /// speed-up; the on-screen value can be higher.
    /// </summary>
    public double goldPerSec { get; private set; }
    public double gold { get; private set; }
    /// <summary>
    /// Remaining seconds of doubled income. Update counts it down only at normal time scale; it is
    /// saved and loaded as a float.
    /// </summary>
    public float doubleProfitTime { get; set; }
    public int rubies { get; set; }
    /// <summary>
    /// Running total of gold spent on purchases; every purchase adds its price here, so gold plus
    /// netWorth is the player's total worth.
    /// </summary>
    public double netWorth { get; set; }

    /// <summary>
    /// Cached MAX-mode totals for the player's forge skill, filled by CountAssistantsMaxPrices.
    /// </summary>
    public static double PlayerForgeSkillPriceWhileMaxMultiplier;
    public static int PlayerForgeSkillRepsWhileMaxMultiplier;
    /// <summary>
    /// Handle of the running MAX refresher, kept so SetUpgradeMultiplier can stop it; null means
    /// none is running.
    /// </summary>
    public static Coroutine MaxRefresherCoroutine { get; set; }

    //Setting up instance and language
    void Awake()
    {
        //If no leaderboards exists, we're starting at MainMenuScene, so we go back
        if (Leaderboards.Instance == null)
        {
            // LoadScene only schedules the change, so the rest of Awake still runs for this frame.
            SceneManager.LoadScene(0);
        }

        // Keeps the first instance as the singleton; a later duplicate destroys its own
        // GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // For Russian and Ukrainian, every Text gets the Cyrillic font before any text is drawn.
        if (LocalizationText.GetLanguage() == "Russian" || LocalizationText.GetLanguage() == "Ukrainian")
        {
            Text[] objs;
            // Resources.FindObjectsOfTypeAll also returns inactive objects, so hidden panels get
            // the font too.
            objs = (Text[])Resources.FindObjectsOfTypeAll(typeof(Text));
            foreach (Text tmp in objs)
            {
                tmp.font = cyryllic;
            }
        }
    }

    //Game initialization
    void Start()
    {
        // The "Gold" key exists only in a normal save. DeletePrestigeData removes it, so after a
        // prestige the prestige_load flag selects the second branch, and with neither key present
        // the game starts fresh.
        if (SaveManager.HasKey("Gold"))
        {
            LoadGame();
        }
        else if (SaveManager.HasKey("prestige_load"))
        {
            AfterPrestigeGameSetup();
        }
        else
        {
            FirstGameSetup();
        }

        // Cleared because the static handle can point to a coroutine of the previous scene's
        // instance after a reload.
        MaxRefresherCoroutine = null;

        // Read after the setup branch; after a prestige the key has been deleted, so the default 0
        // selects the first tier.
        currentlyForgedLevel = (ForgeCraftEnumerations.ForgingLevel)SaveManager.GetInt("CurrentlyForgedLevel", 0);
        // Each tier panel has a "ForgeThis" child marking the tier that taps forge; only the
        // chosen tier's marker is shown.
        actualForgeItemButton = itemsToForgePanels[(int)currentlyForgedLevel].transform.Find("ForgeThis").gameObject;
        actualForgeItemButton.SetActive(true);
        // The coroutine is created but not started; ForgeClick stops and restarts it, so it can be
        // stopped before it has ever run.
        sliderFadeOutCoroutine = SliderPreFadeOut();
        // The tap slider starts fully transparent and only becomes visible when ForgeClick paints
        // it white.
        foreach (Image image in forgeSlider.GetComponentsInChildren<Image>())
        {
            image.color = new Color(1f, 1f, 1f, 0f);
        }

        // Unlocked tiers with a seller show their "Auto" badge; locked tiers get a non-interactive
        // panel and a hidden slider until UpgradeForgeItem unlocks them.
        for (int i = 0; i < itemsToForgePanels.Length; i++)
        {
            if (itemsToForge[i].Unlocked)
            {
                if (ownedSellers[i])
                {
                    itemsToForgePanels[i].transform.Find("Auto").gameObject.SetActive(true);
                }
            }
            else
            {
                itemsToForgePanels[i].GetComponent<Button>().interactable = false;
                itemsToForgePanels[i].transform.Find("Slider").gameObject.SetActive(false);
            }
        }

        // Reapplies the saved buy multiplier. A value above 2 goes to MAX mode, which starts the
        // refresher only if the recipes or forge panel is open.
        SetUpgradeMultiplier((int)currentUpgradeMultiplier);
        BuyMultiplierButton.OnStartShuffle(multiplierPanelAssistants.transform, (int)currentUpgradeMultiplier);
        BuyMultiplierButton.OnStartShuffle(multiplierPanelRecipes.transform, (int)currentUpgradeMultiplier);


        // The gold text refreshes once per second, which is why AddGold calls from Update skip
        // their own refresh. Net worth and prestige checks run every three seconds.
        InvokeRepeating("RefreshGold", 0, 1f);
        InvokeRepeating("RefreshNetWorthInfo", 0, 3f);
        RefreshPlayerForgeSkill();
        RefreshPrestigeButton();
        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; ++i)
        {
            RefreshAssistant(i);
            RefreshRecipeButtonsTexts(i);
        }
        // Shows the current multiplier, for example "x10" on a fresh run. The reload coroutine
        // replaces it with a countdown while a cooldown is left.
        speedUpSkillButton.GetComponentInChildren<Text>().text = string.Format("x{0}", SpeedUpSkillData.Multiplier);
        if (!SpeedUpSkillData.Available)
        {
            speedUpSkillButton.interactable = false;
        }
        // A cooldown carried over from a save keeps the button disabled, and the countdown
        // resumes.
        if (SpeedUpSkillData.TimeLeft > 0f)
        {
            StartCoroutine(ReloadSpeedUpSkill());
            speedUpSkillButton.interactable = false;
        }
        // The canvas rect is needed by ForgeClick to place the income cloud at the touch point.
        mainCanvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

        quitAllowed = false;

        gameInitialized = true;

        //Initialization of swipe bools
        forgeSwipeAllowed = new bool[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; ++i)
        {
            forgeSwipeAllowed[i] = true;
        }

        //Prices aren't realoaded on Purchaser's OnEnable method at first time, so we do it here, if there's Purchaser script on scene
        if (FindObjectOfType<Purchaser>() != null)
        {
            FindObjectOfType<Purchaser>().ReloadPrices();
        }
        AudioManager.instance.PlayMainClip();

        NotificationHandler.CancelAllNotifications();

        // A linker object left by the jumper mini-game carries its results into this scene. Gold
        // arrives after two seconds, together with a toast, and stats, missions and achievements
        // are updated. The linker is then destroyed so the reward is not paid again.
        var jumperLinker = GameObject.Find("JumperLinker");
        if (jumperLinker != null)
        {
            StartCoroutine(DelayedAddGold(JumperLinker.wonGold, 2f));
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("WonGold"), NumbersTools.Format(JumperLinker.wonGold)), 2f);

            StartCoroutine(MissionManager.Instance.OnJumperGameOver(JumperLinker.score, JumperLinker.distance));
            StartCoroutine(StatsManager.OnJumperGameOver(JumperLinker.score, JumperLinker.speed));
            // The achievement receives the higher of the stored best score and this game's score.
            StartCoroutine(AchievementsManager.Instance.OnJumperGameOver(StatsManager.jumperMaxScore > JumperLinker.score ? StatsManager.jumperMaxScore : JumperLinker.score));

            ++StatsManager.miniGamesPlayed;
            StatsManager.jumperDistanceCovered += (int)JumperLinker.distance;
            Destroy(jumperLinker);
        }

        // Same hand-over as for the jumper, for the runner mini-game.
        var runnerLinker = GameObject.Find("RunnerLinker");
        if (runnerLinker != null)
        {
            StartCoroutine(DelayedAddGold(RunnerLinker.wonGold, 2f));
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("WonGold"), NumbersTools.Format(RunnerLinker.wonGold)), 2f);

            StartCoroutine(MissionManager.Instance.OnRunnerGameOver(RunnerLinker.score, RunnerLinker.distance));
            StartCoroutine(StatsManager.OnRunnerGameOver(RunnerLinker.score));
            StartCoroutine(AchievementsManager.Instance.OnRunnerGameOver(StatsManager.runnerMaxScore > RunnerLinker.score ? StatsManager.runnerMaxScore : RunnerLinker.score));

            ++StatsManager.miniGamesPlayed;
            StatsManager.runnerDistanceCovered += (int)RunnerLinker.distance;
            Destroy(runnerLinker);
        }

        // Final refresh so every counter shows the state built above.
        RefreshForge();
        RefreshRecipes();
        RefreshGold();
        RefreshRubies();
    }

    //Ticking
    void Update()
    {
        // Each frame, every tier with a hired assistant advances its slider. Assistant speed is
        // multiplied by 3 when perks[1] is active and by 7777 when perks[3] is active, so with
        // both active the factor is 23331.
        for (int i = 0; i < itemsToForge.Length; i++)
        {
            int devicesMul = 1;
            if (perks[1].IsActive)
            {
                devicesMul *= 3;
            }
            if (perks[3].IsActive)
            {
                devicesMul *= 7777;
            }
            if (ownedAssistants[i].Hired)
            {
                // Compares work per second with durability. For example, skill 20 on durability
                // 100 fills 0.2 of the slider per second, one item every five seconds. If the
                // skill exceeds the durability the slider would fill more than once per second, so
                // the other branch pays continuously instead.
                if ((ownedAssistants[i].ForgeSkill * devicesMul) <= itemsToForge[i].Durability)   //After hit will be more or equal 100%
                {
                    // Time.deltaTime scales with Time.timeScale, so the speed-up skill makes
                    // sliders fill faster.
                    itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value += (float)((ownedAssistants[i].ForgeSkill * devicesMul) / itemsToForge[i].Durability) * Time.deltaTime;
                    if (itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value >= 1)
                    {
                        // With a seller the full slider resets and the sale is credited at once,
                        // doubled while double profit lasts. AddGold is told it runs in Update so
                        // the gold text is left to the once-per-second refresh.
                        if (ownedSellers[i])
                        {
                            itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value = 0;
                            if (doubleProfitTime > 0)
                            {
                                AddGold(itemsToForge[i].SellPrice, false, true, true);
                            }
                            else
                            {
                                AddGold(itemsToForge[i].SellPrice, false, false, true);
                            }
                            // Items sold this way are counted as whole items.
                            forgedCounter[i]++;
                        }
                        else if (forgeSwipeAllowed[i])
                        {
                            // Without a seller the item waits for a manual sell: the notice pops
                            // in and the flag is cleared, so the item is counted only once. The
                            // slider stays full until SellForgeItem or a finishing tap resets it.
                            itemsToForgePanels[i].transform.Find("Notif").gameObject.SetActive(true);
                            itemsToForgePanels[i].transform.Find("ReadyToSell").gameObject.SetActive(true);
                            itemsToForgePanels[i].transform.Find("Notif").DOScale(1f, 0.5f).SetEase(Ease.OutBack);
                            ++forgedCounter[i];
                            forgeSwipeAllowed[i] = false;
                        }
                    }
                }
                else
                {
                    // For fast tiers with a seller, income is paid per frame as a fraction of
                    // items. For example, skill 300, durability 100 and sell price 5 give 3 items
                    // and 15 gold per second. The slider is pinned at full.
                    if (ownedSellers[i])
                    {
                        itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value = 1;
                        if (doubleProfitTime > 0)
                        {
                            AddGold((((ownedAssistants[i].ForgeSkill * devicesMul) / itemsToForge[i].Durability) * itemsToForge[i].SellPrice) * Time.deltaTime, false, true, true);
                        }
                        else
                        {
                            AddGold((((ownedAssistants[i].ForgeSkill * devicesMul) / itemsToForge[i].Durability) * itemsToForge[i].SellPrice) * Time.deltaTime, false, false, true);
                        }
                        // Adds the same fraction of an item to the counter, which is why
                        // forgedCounter is a float.
                        forgedCounter[i] += (float)((ownedAssistants[i].ForgeSkill * devicesMul) / itemsToForge[i].Durability) * Time.deltaTime;
                    }
                    else
                    {
                        // A fast tier without a seller cannot sell by itself, so it behaves like
                        // the slow case: the slider fills and then raises a single notice.
                        itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value += (float)((ownedAssistants[i].ForgeSkill * devicesMul) / itemsToForge[i].Durability) * Time.deltaTime;
                        if (itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value >= 1)
                        {
                            if (forgeSwipeAllowed[i])
                            {
                                itemsToForgePanels[i].transform.Find("Notif").gameObject.SetActive(true);
                                itemsToForgePanels[i].transform.Find("ReadyToSell").gameObject.SetActive(true);
                                itemsToForgePanels[i].transform.Find("Notif").DOScale(1f, 0.5f).SetEase(Ease.OutBack);
                                ++forgedCounter[i];
                                forgeSwipeAllowed[i] = false;
                            }
                        }
                    }
                }
            }
        }

        // The double-profit countdown pauses while the speed-up skill changes the time scale;
        // SpeedUpSkill charges that duration up front instead.
        if (doubleProfitTime > 0 && Time.timeScale == 1)
        {
            doubleProfitTime -= Time.deltaTime;
        }

        // The first Escape press only warns and opens a two-second real-time window; a second
        // press inside the window saves and quits.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!quitAllowed)
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("QuitInfo"), 2f);
                quitAllowed = true;
                StartCoroutine(DisableQuit());
            }
            else
            {
                SaveGame();
                Application.Quit();
            }
        }
    }

    //When focus is lost, save game; when back - count gold
    void OnApplicationPause(bool pauseStatus)
    {
        // Going to background saves the game after scheduling the local notifications for the
        // absence. The double-profit notice is scheduled only while doubled income is still
        // running.
        if (pauseStatus && gameInitialized)
        {
            SaveManager.DeleteKey("AlreadyAsked");
            SaveManager.DeleteKey("AlreadyAskedIAP");
            if (doubleProfitTime > 0f)
            {
                NotificationHandler.SendDoubleTimeOverNotif();
            }
            NotificationHandler.SendDailyGiftNotif();
            NotificationHandler.SendOneDayIdleNotif();
            NotificationHandler.SendTwoDaysIdleNotif();
            NotificationHandler.SendWeekIdleNotif();
            SaveGame();
        }
        else if (!pauseStatus && gameInitialized)
        {
            // On return, IdleTimer reports the seconds spent away. The payout starts after a delay
            // in PrepareIdleIncome, and the rate is recalculated now.
            double idleTime = IdleTimer.GetIdleTime();

            StartCoroutine(PrepareIdleIncome(idleTime));
            CountGoldPerSec();

            // The speed-up cooldown also runs while away. For example, 600 seconds left and 900
            // seconds away clears it to 0, while 900 left and 600 away leaves 300.
            if (SpeedUpSkillData.TimeLeft <= idleTime) SpeedUpSkillData.TimeLeft = 0;
            else SpeedUpSkillData.TimeLeft -= (float)idleTime;
        }
    }

    #region MainMethods

    /// <summary>
    /// Builds a brand-new run: only the first recipe starts unlocked at level 1, no assistant is
    /// hired and no seller owned. All statics, stats and ad tickets are zeroed, because statics
    /// keep their values across scene reloads. It then generates the power-up list and perks,
    /// computes the income rate and starts the tutorial.
    /// </summary>
    private void FirstGameSetup()
    {
        itemsToForge = new ForgeItem[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        // The first tier is created unlocked at level 1; every other tier starts locked at level
        // 0.
        itemsToForge[0] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level01, true, 1);
        itemsToForge[1] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level02, false, 0);
        itemsToForge[2] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level03, false, 0);
        itemsToForge[3] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level04, false, 0);
        itemsToForge[4] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level05, false, 0);
        itemsToForge[5] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level06, false, 0);
        itemsToForge[6] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level07, false, 0);
        itemsToForge[7] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level08, false, 0);
        itemsToForge[8] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level09, false, 0);
        itemsToForge[9] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level10, false, 0);

        ownedAssistants = new Assistant[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        ownedAssistants[0] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level01);
        ownedAssistants[1] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level02);
        ownedAssistants[2] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level03);
        ownedAssistants[3] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level04);
        ownedAssistants[4] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level05);
        ownedAssistants[5] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level06);
        ownedAssistants[6] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level07);
        ownedAssistants[7] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level08);
        ownedAssistants[8] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level09);
        ownedAssistants[9] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level10);

        // Sized by PERKS_QUANTITY but indexed by tier everywhere else.
        ownedSellers = new bool[PERKS_QUANTITY];
        for(int i = 0; i < ownedSellers.Length; i++)
        {
            ownedSellers[i] = false;
        }

        // Skill 20 at price 10, level 1.
        playerForgeSkillValueField = PlayerForgeSkillBaseSkill;
        playerForgeSkillValuePowerUpsMultiplier = 1;
        playerForgeSkillPrice = PlayerForgeSkillBasePrice;
        playerForgeSkillLevel = 1;
        
        gold = 0;
        rubies = 0;
        doubleProfitTime = 0;
        netWorth = 0;
        currentUpgradeMultiplier = ForgeCraftEnumerations.UpgradeMultiplier.x1;

        //Static variables has to bo zeroed manually
        prestigeModifier = 1;
        // 10e12 is 1e13, so the first prestige needs a worth of ten trillion.
        prestigeThreshold = 10e12;

        // The speed-up skill starts unavailable with a 30-second duration, a x10 multiplier and a
        // 1800-second (30-minute) cooldown. The first SpeedUpSkillUpgrade power-up makes it
        // available.
        SpeedUpSkillData.Available = false;
        SpeedUpSkillData.Duration = 30f;
        SpeedUpSkillData.Multiplier = 10f;
        SpeedUpSkillData.ReloadTime = 1800f;
        SpeedUpSkillData.TimeLeft = 0f;

        //Static variables has to bo zeroed manually
        bullMarketModifier = 0;
        // Perk levels bought with rubies start at zero on a new game.
        extraBellowsModifier = 0;

        //Static variables has to bo zeroed manually
        for (int i = 0; i < forgedCounter.Length; i++)
        {
            forgedCounter[i] = 0;
        }

        //Zeroing stats
        StatsManager.taps = 0;
        StatsManager.mostNetWorth = 0;
        StatsManager.overallGold = 0;
        StatsManager.overallRubies = 0;
        StatsManager.powerUpsBought = 0;
        StatsManager.assistantsUpgradesBought = 0;
        StatsManager.recipesUpgradesBought = 0;
        StatsManager.playerForgeSkillUpgrades = 0;
        StatsManager.regularGiftsReceived = 0;
        StatsManager.premiumGiftsReceived = 0;
        StatsManager.totalPrestiges = 0;
        StatsManager.totalMagicItemsForged = 0;
        StatsManager.missionsCompleted = 0;
        StatsManager.miniGamesPlayed = 0;
        StatsManager.jumperMaxScore = 0;
        StatsManager.jumperMaxSpeed = 0;
        StatsManager.jumperDistanceCovered = 0;
        StatsManager.runnerMaxScore = 0;
        StatsManager.runnerDistanceCovered = 0;
        StatsManager.totalForgeUpgrades = 0;
        StatsManager.totalSkillUses = 0;
        StatsManager.totalTimeSpent = 0;

        //Zero ad tickets quantity
        AdTicketManager.Instance.SetQuantity(0);

        // PowerUpsSetup and PerksSetup build the data; the paired Refresh calls fill the panels.
        PowerUpsSetup();    //And refresh
        RefreshPowerUps();
        PerksSetup();       //And refresh
        RefreshPerks();

        // Needs perks, which PerksSetup has just created, so it must run after it.
        CountGoldPerSec();
        // The tutorial starts only on a fresh game; its later steps are gated by Tutorial keys
        // elsewhere in this class.
        TutorialManager.FirstStep();
        TutorialSliderTweener.Instance.SlideDown();
    }

    private void AfterPrestigeGameSetup()
    {
        // Rebuilds a run after prestige. Run progress (recipes, assistants, sellers, skill, gold,
        // net worth) starts over, while rubies, double profit, prestige values, perk levels, stats
        // and ad tickets are read back from the save. The speed-up skill resets. The save written
        // just before the reload supplies these values.
        Toast.Instance.ShowToast(LocalizationText.GetText("PrestigeSuccess"), 3f);
        // Resets the time scale in case the prestige happened while the speed-up skill was
        // running.
        Time.timeScale = 1f;

        itemsToForge = new ForgeItem[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        itemsToForge[0] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level01, true, 1);
        itemsToForge[1] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level02, false, 0);
        itemsToForge[2] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level03, false, 0);
        itemsToForge[3] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level04, false, 0);
        itemsToForge[4] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level05, false, 0);
        itemsToForge[5] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level06, false, 0);
        itemsToForge[6] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level07, false, 0);
        itemsToForge[7] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level08, false, 0);
        itemsToForge[8] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level09, false, 0);
        itemsToForge[9] = new ForgeItem(ForgeCraftEnumerations.ForgingLevel.Level10, false, 0);

        ownedAssistants = new Assistant[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        ownedAssistants[0] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level01);
        ownedAssistants[1] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level02);
        ownedAssistants[2] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level03);
        ownedAssistants[3] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level04);
        ownedAssistants[4] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level05);
        ownedAssistants[5] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level06);
        ownedAssistants[6] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level07);
        ownedAssistants[7] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level08);
        ownedAssistants[8] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level09);
        ownedAssistants[9] = new Assistant(ForgeCraftEnumerations.ForgingLevel.Level10);

        ownedSellers = new bool[PERKS_QUANTITY];
        for (int i = 0; i < ownedSellers.Length; i++)
        {
            ownedSellers[i] = false;
        }

        playerForgeSkillValueField = PlayerForgeSkillBaseSkill;
        playerForgeSkillValuePowerUpsMultiplier = 1;
        playerForgeSkillPrice = PlayerForgeSkillBasePrice;
        playerForgeSkillLevel = 1;

        gold = 0;
        // Rubies survive prestige, unlike gold.
        rubies = SaveManager.GetInt("Rubies", rubies);
        // Double-profit time left survives prestige as well.
        doubleProfitTime = SaveManager.GetFloat("DoubleProfitTime", 0);
        netWorth = 0;
        currentUpgradeMultiplier = ForgeCraftEnumerations.UpgradeMultiplier.x1;

        //Static variables has to bo loaded manually
        prestigeModifier = System.Convert.ToDouble(SaveManager.GetString("PrestigeModifier", null));
        prestigeThreshold = Convert.ToDouble(SaveManager.GetString("PrestigeThreshold", null));

        // The speed-up skill returns to its starting state, because its upgrades were part of the
        // deleted power-up list.
        SpeedUpSkillData.Available = false;
        SpeedUpSkillData.Duration = 30f;
        SpeedUpSkillData.Multiplier = 10f;
        SpeedUpSkillData.ReloadTime = 1800f;
        SpeedUpSkillData.TimeLeft = 0f;

        //Static variables has to bo loaded manually
        bullMarketModifier = SaveManager.GetInt("BullMarketModifier", 0);
        extraBellowsModifier = SaveManager.GetInt("ExtraBellowsModifier", 0);

        if (doubleProfitTime > 0)
        {
            // If double profit is still running, the swipe-in of the double-profit banner is
            // started through a coroutine.
            StartCoroutine(ForgeNotify.Instance.DelayedSwipeIn(() => forgeSwipeAllowed));
        }

        //Static variables has to bo zeroed manually
        for (int i = 0; i < forgedCounter.Length; i++)
        {
            // Forged counters restart at zero for the new run.
            forgedCounter[i] = 0;
        }

        //Stats
        StatsManager.taps = SaveManager.GetInt("StatsTaps", 0);
        // Stats are restored one by one from the same keys SaveGame writes.
        StatsManager.mostNetWorth = Convert.ToDouble(SaveManager.GetString("StatsMostNetWorth", null));
        StatsManager.overallGold = Convert.ToDouble(SaveManager.GetString("StatsOverallGold", null));
        StatsManager.overallRubies = SaveManager.GetInt("StatsOverallRubies", 0);
        StatsManager.powerUpsBought = SaveManager.GetInt("StatsPowerUpsBought", 0);
        StatsManager.assistantsUpgradesBought = SaveManager.GetInt("StatsAssistantsUpgradesBought", 0);
        StatsManager.playerForgeSkillUpgrades = SaveManager.GetInt("StatsPlayerForgeSkill", 0);
        StatsManager.recipesUpgradesBought = SaveManager.GetInt("StatsRecipesUpgradesBought", 0);
        StatsManager.regularGiftsReceived = SaveManager.GetInt("StatsRegularGifts", 0);
        StatsManager.premiumGiftsReceived = SaveManager.GetInt("StatsPremiumGifts", 0);
        StatsManager.totalPrestiges = SaveManager.GetInt("StatsPrestiges", 0);
        StatsManager.totalMagicItemsForged = SaveManager.GetInt("StatsMagicItems", 0);
        StatsManager.missionsCompleted = SaveManager.GetInt("StatsMissions", 0);
        StatsManager.miniGamesPlayed = SaveManager.GetInt("StatsMiniGames", 0);
        StatsManager.jumperMaxScore = SaveManager.GetInt("StatsJumperScore", 0);
        StatsManager.jumperMaxSpeed = SaveManager.GetFloat("StatsJumperSpeed", 0);
        StatsManager.jumperDistanceCovered = SaveManager.GetInt("StatsJumperDistance", 0);
        StatsManager.runnerMaxScore = SaveManager.GetInt("StatsRunnerScore", 0);
        StatsManager.runnerDistanceCovered = SaveManager.GetInt("StatsRunnerDistance", 0);
        StatsManager.totalForgeUpgrades = SaveManager.GetInt("StatsForgeUpgrades", 0);
        StatsManager.totalSkillUses = SaveManager.GetInt("StatsSkillUses", 0);
        StatsManager.totalTimeSpent = SaveManager.GetInt("StatsTimeSpent", 0);

        AdTicketManager.Instance.SetQuantity(SaveManager.GetInt("AdTicketsQuantity", 0));

        // DeletePrestigeData emptied the stored power-up list, so a fresh one is generated here,
        // just as on a new game.
        PowerUpsSetup();    //And refresh
        RefreshPowerUps();
        PerksSetup();       //And refresh
        RefreshPerks();

        CountGoldPerSec();

        //Restore doubled prices for recipes
        if (SaveManager.HasKey("DoublePricesPerkActive"))
        {
            // The doubled-prices perk key survives prestige. Passing true reapplies the perk
            // without writing the key or saving again.
            DoublePricesPerk(true);
        }

        // Removing the flag makes the next launch, after the save below writes Gold, go through
        // LoadGame.
        SaveManager.DeleteKey("prestige_load");

        // Saving is deferred until the other managers exist, because SaveGame reads their
        // singletons.
        StartCoroutine(WaitForComponentsAndSaveGame());
    }

    //Save all game data
    public void SaveGame()
    {
        // Keys use 1-based tier numbers, for example ItemsToForge1UpgradeLevel for tier 0. Only
        // unlocked tiers write their full state; the "Unlocked" key marks them for LoadGame.
        for (int i = 0; i < itemsToForge.Length; i++)
        {
            if (itemsToForge[i].Unlocked)
            {
                SaveManager.SetInt(string.Format("ItemsToForge{0}UpgradeLevel", i + 1), itemsToForge[i].UpgradeLevel);
                SaveManager.SetString(string.Format("ItemsToForge{0}SellPrice", i + 1), itemsToForge[i].SellPriceSet.ToString());
                SaveManager.SetString(string.Format("ItemsToForge{0}BuyPrice", i + 1), itemsToForge[i].BuyPriceSet.ToString());
                SaveManager.SetString(string.Format("ItemsToForge{0}DurabilityPowerUpsMultiplier", i + 1), itemsToForge[i].DurabilityPowerUpsMultiplier.ToString());
                SaveManager.SetString(string.Format("ItemsToForge{0}BuyPricePowerUpsMultiplier", i + 1), itemsToForge[i].BuyPricePowerUpsMultiplier.ToString());
                SaveManager.SetString(string.Format("ItemsToForge{0}Unlocked", i + 1), "true");
                SaveManager.SetFloat(string.Format("ItemsToForge{0}SliderValue", i + 1), itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value);
            }
            // The sell-price multiplier is saved for locked tiers too, because the all-items
            // sell-price power-up also multiplies locked tiers.
            SaveManager.SetString(string.Format("ItemsToForge{0}SellPricePowerUpsMultiplier", i + 1), itemsToForge[i].SellPricePowerUpsMultiplier.ToString());

        }

        // Only hired assistants are saved; LoadGame recreates the others as unhired defaults.
        for (int i = 0; i < ownedAssistants.Length; i++)
        {
            if (ownedAssistants[i].Hired)
            {
                SaveManager.SetString(string.Format("OwnedAssistants{0}ForgeSkill", i + 1), ownedAssistants[i].ForgeSkillSet.ToString());
                SaveManager.SetString(string.Format("OwnedAssistants{0}UpgradePrice", i + 1), ownedAssistants[i].UpgradePriceSet.ToString());
                SaveManager.SetString(string.Format("OwnedAssistants{0}ForgeSkillPowerUpsMultiplier", i + 1), ownedAssistants[i].ForgeSkillPowerUpsMultiplier.ToString());
                SaveManager.SetString(string.Format("OwnedAssistants{0}UpgradePricePowerUpsMultiplier", i + 1), ownedAssistants[i].UpgradePricePowerUpsMultiplier.ToString());
                SaveManager.SetInt(string.Format("OwnedAssistants{0}AssistantLevel", i + 1), ownedAssistants[i].AssistantLevel);
                SaveManager.SetString(string.Format("OwnedAssistants{0}Hired", i + 1), "true");
            }

        }

        // Unowned sellers have their key deleted, because LoadGame treats the mere presence of the
        // key as ownership.
        for (int i = 0; i < ownedSellers.Length; i++)
        {
            if (ownedSellers[i])
            {
                SaveManager.SetString("OwnedSellers" + (i + 1), "true");
            }
            else
            {
                SaveManager.DeleteKey("OwnedSellers" + (i + 1));
            }
        }

        // Activity is stored as key presence. For a perk that is still running, the seconds left
        // and the turn-off date parts are stored. IdleIncome reads Perk2TimeLeft and Perk4TimeLeft
        // to pay the device perks during absence.
        for (int i = 0; i < perks.Length; i++)
        {
            if (perks[i].IsActive)
            {
                SaveManager.SetString(string.Format("Perk{0}Active", i + 1), "true");
            }
            else
            {
                SaveManager.DeleteKey(string.Format("Perk{0}Active", i + 1));
            }
            // A perk whose turn-off date has passed, or that has no valid date, gets its timer
            // keys deleted. PerksSetup then builds it without a restored date.
            if (perks[i].CorrectDateExists() && perks[i].TurnOffDate > DateTime.Now)
            {
                double timeLeft = (perks[i].TurnOffDate - DateTime.Now).TotalSeconds;
                SaveManager.SetString(string.Format("Perk{0}TimeLeft", i + 1), timeLeft.ToString());
                SaveManager.SetInt(string.Format("Perk{0}Year", i + 1), perks[i].TurnOffDate.Year);
                SaveManager.SetInt(string.Format("Perk{0}Month", i + 1), perks[i].TurnOffDate.Month);
                SaveManager.SetInt(string.Format("Perk{0}Day", i + 1), perks[i].TurnOffDate.Day);
                SaveManager.SetInt(string.Format("Perk{0}Hour", i + 1), perks[i].TurnOffDate.Hour);
                SaveManager.SetInt(string.Format("Perk{0}Minute", i + 1), perks[i].TurnOffDate.Minute);
                SaveManager.SetInt(string.Format("Perk{0}Second", i + 1), perks[i].TurnOffDate.Second);
            }
            else
            {
                SaveManager.DeleteKey(string.Format("Perk{0}TimeLeft", i + 1));
                SaveManager.DeleteKey(string.Format("Perk{0}Year", i + 1));
                SaveManager.DeleteKey(string.Format("Perk{0}Month", i + 1));
                SaveManager.DeleteKey(string.Format("Perk{0}Day", i + 1));
                SaveManager.DeleteKey(string.Format("Perk{0}Hour", i + 1));
                SaveManager.DeleteKey(string.Format("Perk{0}Minute", i + 1));
                SaveManager.DeleteKey(string.Format("Perk{0}Second", i + 1));
            }
        }

        // Each mission slot is saved with 1-based keys, and an empty slot has all of its keys
        // removed.
        for (int i = 0; i < MissionManager.MISSIONS_NUMBER; i++)
        {
            if (MissionManager.Instance.currentMissions[i] != null)
            {
                // Only these three mission types carry a starting value and an index; other types
                // get those keys deleted so no stale values remain.
                if (MissionManager.Instance.currentMissions[i].Type == ForgeCraftEnumerations.MissionType.ReachGPS
                    || MissionManager.Instance.currentMissions[i].Type == ForgeCraftEnumerations.MissionType.ReachNetWorth
                    || MissionManager.Instance.currentMissions[i].Type == ForgeCraftEnumerations.MissionType.UpgradeTo)
                {
                    SaveManager.SetString(string.Format("Mission{0}StartingValue", i + 1), MissionManager.Instance.currentMissions[i].StartingValue.ToString());
                    SaveManager.SetInt(string.Format("Mission{0}Index", i + 1), MissionManager.Instance.currentMissions[i].Index);
                }
                else
                {
                    SaveManager.DeleteKey(string.Format("Mission{0}StartingValue", i + 1));
                    SaveManager.DeleteKey(string.Format("Mission{0}Index", i + 1));
                }
                SaveManager.SetInt(string.Format("Mission{0}Type", i + 1), (int)MissionManager.Instance.currentMissions[i].Type);
                SaveManager.SetString(string.Format("Mission{0}Threshold", i + 1), MissionManager.Instance.currentMissions[i].Threshold.ToString());
                SaveManager.SetInt(string.Format("Mission{0}NameStringIndex", i + 1), MissionManager.Instance.currentMissions[i].NameStringIndex);
                SaveManager.SetInt(string.Format("Mission{0}Reward", i + 1), MissionManager.Instance.currentMissions[i].Reward);
                SaveManager.SetString(string.Format("Mission{0}ActualValue", i + 1), MissionManager.Instance.currentMissions[i].ActualValue.ToString());
                SaveManager.SetInt(string.Format("Mission{0}ID", i + 1), MissionManager.Instance.currentIDs[i]);
            }
            else
            {
                SaveManager.DeleteKey(string.Format("Mission{0}Type", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}Threshold", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}NameStringIndex", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}Reward", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}ActualValue", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}StartingValue", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}Index", i + 1));
                SaveManager.DeleteKey(string.Format("Mission{0}ID", i + 1));
            }
        }

        // Achievement keys are 0-based and saved for as many entries as there are tiers.
        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; ++i)
        {
            SaveManager.SetInt(string.Format("Achievement{0}Level", i), AchievementsManager.Instance.achievements[i].level);
            SaveManager.SetString(string.Format("Achievement{0}Value", i), AchievementsManager.Instance.achievements[i].value.ToString());
        }

        SaveManager.SetString("PlayerForgeSkill", playerForgeSkillValueField.ToString());
        SaveManager.SetString("PlayerForgeSkillPowerUpsMultiplier", playerForgeSkillValuePowerUpsMultiplier.ToString());
        SaveManager.SetString("PlayerForgeSkillPrice", playerForgeSkillPrice.ToString());
        SaveManager.SetString("PlayerForgeSkillLevel", playerForgeSkillLevel.ToString());
        SaveManager.SetString("Gold", gold.ToString());
        SaveManager.SetInt("Rubies", rubies);
        SaveManager.SetFloat("DoubleProfitTime", doubleProfitTime);
        SaveManager.SetString("NetWorth", netWorth.ToString());
        SaveManager.SetInt("CurrentUpgradeMultiplier", (int)currentUpgradeMultiplier);

        // The prestige values are saved every time, so the values carried into the next run come
        // from this save.
        SaveManager.SetString("PrestigeModifier", prestigeModifier.ToString());
        SaveManager.SetString("PrestigeThreshold", prestigeThreshold.ToString());

        // The speed-up skill's upgrades and remaining cooldown are saved; availability is stored
        // as key presence.
        SaveManager.SetFloat("SpeedUpDuration", SpeedUpSkillData.Duration);
        SaveManager.SetFloat("SpeedUpMultiplier", SpeedUpSkillData.Multiplier);
        SaveManager.SetFloat("SpeedUpReloadTime", SpeedUpSkillData.ReloadTime);
        SaveManager.SetFloat("SpeedUpCooldown", SpeedUpSkillData.TimeLeft);
        if (SpeedUpSkillData.Available) SaveManager.SetString("SpeedUpAvailable", "true");
        else SaveManager.DeleteKey("SpeedUpAvailable");
        

        SaveManager.SetInt("BullMarketModifier", bullMarketModifier);
        SaveManager.SetInt("ExtraBellowsModifier", extraBellowsModifier);

        //DailyGift indicators
        SaveManager.SetInt("GiftClaimedDay", DailyGift.giftClaimedDay);
        SaveManager.SetInt("GiftLevel", DailyGift.giftLevel);
        //Regular gift timer
        SaveManager.SetInt("RegularGiftTimer", RegularGift.timer);

        //Missions
        SaveManager.SetInt("MissionsDispensed", MissionManager.missionsDispensed);
        // Mission dispensing state and per-name counters are saved so the mission sequence
        // continues after a restart.
        SaveManager.SetInt("MissionsNextTypeQueueIndicator", MissionManager.nextTypeQueueIndicator);
        for (int i = 0; i < MissionManager.namesCounter.Length; i++)
        {
            SaveManager.SetInt("MissionNamesCounter" + i, MissionManager.namesCounter[i]);
        }

        //Time 
        SaveManager.SetString("LastSavedUptime", IdleTimer.GetElapsedTime().ToString());

        //Settings
        if (SettingsMenu.music)
            SaveManager.SetString("MusicSet", "true");
        else
            SaveManager.DeleteKey("MusicSet");
        // Settings flags are stored as key presence: the key is written when on and deleted when
        // off.
        if (SettingsMenu.sound)
            SaveManager.SetString("SoundSet", "true");
        else
            SaveManager.DeleteKey("SoundSet");
        if (SettingsMenu.bsControl)
            SaveManager.SetString("BlacksmithControlSet", "true");
        else
            SaveManager.DeleteKey("BlacksmithControlSet");
        if (SettingsMenu.notificationsAllowed)
            SaveManager.SetString("NotificationsAllowedSet", "true");
        else
            SaveManager.DeleteKey("NotificationsAllowedSet");

        // Remaining free mini-game plays are saved, together with whether the ad event has an ad
        // ready.
        SaveManager.SetInt("FreeJumper", MiniGames.freeJumperPlays);
        SaveManager.SetInt("FreeRunner", MiniGames.freeRunnerPlays);
        if (AdEvent.adAvailable)
            SaveManager.SetString("AdEventAdAvailable", "true");
        else
            SaveManager.DeleteKey("AdEventAdAvailable");

        //Current Time
        DateTime currTime = DateTime.Now;
        // Local wall-clock time of the save, stored as separate parts.
        SaveManager.SetInt("ExitTimeSecond", currTime.Second);
        SaveManager.SetInt("ExitTimeMinute", currTime.Minute);
        SaveManager.SetInt("ExitTimeHour", currTime.Hour);
        SaveManager.SetInt("ExitTimeDay", currTime.Day);
        SaveManager.SetInt("ExitTimeMonth", currTime.Month);
        SaveManager.SetInt("ExitTimeYear", currTime.Year);

        //Magic items indicator
        SaveManager.SetInt(string.Format("Forge{0}UpgradeLevel", 1), ForgeManager.forgeLevel);
        //Magic items upgraded in this session
        SaveManager.SetInt("CurrentlyForgedLevel", (int)currentlyForgedLevel);
        // Forge upgrade progress for this run is saved together with the chosen tier.
        SaveManager.SetInt("ItemsUpgradedOnThisRun", ForgeManager.itemsUpgradedOnThisRun);
        SaveManager.SetInt("ForgeUpgradeFactor", ForgeManager.upgradeFactor);

        // Forged counters are saved per tier with 0-based keys.
        for (int i = 0; i < forgedCounter.Length; i++)
        {
            SaveManager.SetFloat("ForgedCounter" + i, forgedCounter[i]);
        }

        //Stats
        SaveManager.SetInt("StatsTaps", StatsManager.taps);
        SaveManager.SetString("StatsMostNetWorth", StatsManager.mostNetWorth.ToString());
        SaveManager.SetString("StatsOverallGold", StatsManager.overallGold.ToString());
        SaveManager.SetInt("StatsOverallRubies", StatsManager.overallRubies);
        SaveManager.SetInt("StatsPowerUpsBought", StatsManager.powerUpsBought);
        SaveManager.SetInt("StatsAssistantsUpgradesBought", StatsManager.assistantsUpgradesBought);
        SaveManager.SetInt("StatsPlayerForgeSkill", StatsManager.playerForgeSkillUpgrades);
        SaveManager.SetInt("StatsRecipesUpgradesBought", StatsManager.recipesUpgradesBought);
        SaveManager.SetInt("StatsRegularGifts", StatsManager.regularGiftsReceived);
        SaveManager.SetInt("StatsPremiumGifts", StatsManager.premiumGiftsReceived);
        SaveManager.SetInt("StatsPrestiges", StatsManager.totalPrestiges);
        SaveManager.SetInt("StatsMagicItems", StatsManager.totalMagicItemsForged);
        SaveManager.SetInt("StatsMissions", StatsManager.missionsCompleted);
        SaveManager.SetInt("StatsMiniGames", StatsManager.miniGamesPlayed);
        SaveManager.SetInt("StatsJumperScore", StatsManager.jumperMaxScore);
        SaveManager.SetFloat("StatsJumperSpeed", StatsManager.jumperMaxSpeed);
        SaveManager.SetInt("StatsJumperDistance", StatsManager.jumperDistanceCovered);
        SaveManager.SetInt("StatsRunnerScore", StatsManager.runnerMaxScore);
        SaveManager.SetInt("StatsRunnerDistance", StatsManager.runnerDistanceCovered);
        SaveManager.SetInt("StatsForgeUpgrades", StatsManager.totalForgeUpgrades);
        SaveManager.SetInt("StatsSkillUses", StatsManager.totalSkillUses);
        SaveManager.SetInt("StatsTimeSpent", StatsManager.totalTimeSpent);

        // Ad tickets are stored as a plain count.
        SaveManager.SetInt("AdTicketsQuantity", AdTicketManager.Instance.GetQuantity());

        //Finally save all
        SaveManager.Save();
    }

    //Loading game data
    private void LoadGame()
    {
        // Restores a normal save. Unlocked tiers and hired assistants are rebuilt from their keys,
        // the others get defaults. Scalars, statics and stats are then parsed, idle income is
        // scheduled, and the power-up list is taken as stored rather than regenerated. Perks are
        // rebuilt last, and the income rate is recalculated.
        itemsToForge = new ForgeItem[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        for (int i = 0; i < itemsToForge.Length; i++)
        {
            // The "Unlocked" key is the marker that the other tier keys were written.
            if (SaveManager.HasKey(string.Format("ItemsToForge{0}Unlocked", i + 1)))
            {
                itemsToForge[i] = new ForgeItem((ForgeCraftEnumerations.ForgingLevel)i, SaveManager.GetInt(string.Format("ItemsToForge{0}UpgradeLevel", i + 1), 0), Convert.ToDouble(SaveManager.GetString(string.Format("ItemsToForge{0}SellPrice", i + 1), null)), Convert.ToDouble(SaveManager.GetString(string.Format("ItemsToForge{0}BuyPrice", i + 1), null)), true, Convert.ToDouble(SaveManager.GetString(string.Format("ItemsToForge{0}DurabilityPowerUpsMultiplier", i + 1), null)), Convert.ToDouble(SaveManager.GetString(string.Format("ItemsToForge{0}SellPricePowerUpsMultiplier", i + 1), null)), Convert.ToDouble(SaveManager.GetString(string.Format("ItemsToForge{0}BuyPricePowerUpsMultiplier", i + 1), null)));
                // Restores the partly filled slider so forging continues where it stopped.
                itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value = SaveManager.GetFloat(string.Format("ItemsToForge{0}SliderValue", i + 1), 0);

                // Each tier has two sprites: index i*2 below upgrade level 50 and i*2+1 from level
                // 50 on. For example, tier 3 at level 50 uses sprite 7.
                if (itemsToForge[i].UpgradeLevel < 50)
                {
                    itemsToForgePanels[i].GetComponent<Image>().sprite = itemsToForgeSprites[i * 2];
                    recipesPanels[i].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[i * 2];
                    // constantUpgradesPanels[0] belongs to the player's forge skill, so tier i's
                    // assistant panel is i+1.
                    constantUpgradesPanels[i + 1].transform.Find("ItemIcon").GetComponent<Image>().sprite = itemsToForgeSprites[i * 2];
                }
                else
                {
                    itemsToForgePanels[i].GetComponent<Image>().sprite = itemsToForgeSprites[i * 2 + 1];
                    recipesPanels[i].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[i * 2 + 1];
                    constantUpgradesPanels[i + 1].transform.Find("ItemIcon").GetComponent<Image>().sprite = itemsToForgeSprites[i * 2 + 1];
                }
            }
            else
            {
                // A locked tier is recreated at level 0. Its sell-price multiplier is restored
                // separately because it may have been raised by all-items power-ups; "1" is the
                // default when no key exists.
                itemsToForge[i] = new ForgeItem((ForgeCraftEnumerations.ForgingLevel)i, false, 0);
                itemsToForge[i].SellPricePowerUpsMultiplier = Convert.ToDouble(SaveManager.GetString(string.Format("ItemsToForge{0}SellPricePowerUpsMultiplier", i + 1), "1"));
            }
        }

        ownedAssistants = new Assistant[Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY];
        for (int i = 0; i < ownedAssistants.Length; i++)
        {
            // Hired assistants come back with skill, price, level and their power-up multipliers;
            // the rest start unhired.
            if (SaveManager.HasKey(string.Format("OwnedAssistants{0}Hired", i + 1)))
            {
                ownedAssistants[i] = new Assistant((ForgeCraftEnumerations.ForgingLevel)i, Convert.ToDouble(SaveManager.GetString(string.Format("OwnedAssistants{0}ForgeSkill", i + 1), null)), Convert.ToDouble(SaveManager.GetString(string.Format("OwnedAssistants{0}UpgradePrice", i + 1), null)), SaveManager.GetInt(string.Format("OwnedAssistants{0}AssistantLevel", i + 1), 0), Convert.ToDouble(SaveManager.GetString(string.Format("OwnedAssistants{0}ForgeSkillPowerUpsMultiplier", i + 1), null)), Convert.ToDouble(SaveManager.GetString(string.Format("OwnedAssistants{0}UpgradePricePowerUpsMultiplier", i + 1), null)), true);
            }
            else
            {
                ownedAssistants[i] = new Assistant((ForgeCraftEnumerations.ForgingLevel)i);
            }
        }

        ownedSellers = new bool[PERKS_QUANTITY];
        for (int i = 0; i < ownedSellers.Length; i++)
        {
            // Ownership is the presence of the key, matching SaveGame deleting the key for unowned
            // sellers.
            ownedSellers[i] = SaveManager.HasKey("OwnedSellers" + (i + 1));
        }

        // These keys are always written by SaveGame, and the "Gold" key that led here is written
        // in the same save.
        playerForgeSkillValueField = Convert.ToDouble(SaveManager.GetString("PlayerForgeSkill", null));
        playerForgeSkillValuePowerUpsMultiplier = Convert.ToDouble(SaveManager.GetString("PlayerForgeSkillPowerUpsMultiplier", null));
        playerForgeSkillPrice = Convert.ToDouble(SaveManager.GetString("PlayerForgeSkillPrice", null));
        playerForgeSkillLevel = Convert.ToDouble(SaveManager.GetString("PlayerForgeSkillLevel", null));
        gold = Convert.ToDouble(SaveManager.GetString("Gold", null));
        doubleProfitTime = SaveManager.GetFloat("DoubleProfitTime", 0);
        rubies = SaveManager.GetInt("Rubies", rubies);
        netWorth = Convert.ToDouble(SaveManager.GetString("NetWorth", null));
        // The enum is restored from its int; Start applies it through SetUpgradeMultiplier.
        currentUpgradeMultiplier = (ForgeCraftEnumerations.UpgradeMultiplier)SaveManager.GetInt("CurrentUpgradeMultiplier", 0);

        //Static variables has to be loaded manually
        prestigeModifier = System.Convert.ToDouble(SaveManager.GetString("PrestigeModifier", null));
        prestigeThreshold = Convert.ToDouble(SaveManager.GetString("PrestigeThreshold", null));

        // The speed-up skill's upgraded values come from the save; availability is key presence.
        SpeedUpSkillData.Duration = SaveManager.GetFloat("SpeedUpDuration", 0);
        SpeedUpSkillData.Multiplier = SaveManager.GetFloat("SpeedUpMultiplier", 0);
        SpeedUpSkillData.ReloadTime = SaveManager.GetFloat("SpeedUpReloadTime", 0);
        SpeedUpSkillData.TimeLeft = SaveManager.GetFloat("SpeedUpCooldown", 0);
        SpeedUpSkillData.Available = SaveManager.HasKey("SpeedUpAvailable");

        //Static variables has to bo loaded manually
        bullMarketModifier = SaveManager.GetInt("BullMarketModifier", 0);
        extraBellowsModifier = SaveManager.GetInt("ExtraBellowsModifier", 0);

        //Static variables has to bo loaded manually
        for (int i = 0; i < forgedCounter.Length; i++)
        {
            // Counters are read from 0-based keys, with 0 when a key is missing.
            forgedCounter[i] = SaveManager.GetFloat("ForgedCounter" + i, 0);
        }

        //Stats
        StatsManager.taps = SaveManager.GetInt("StatsTaps", 0);
        StatsManager.mostNetWorth = Convert.ToDouble(SaveManager.GetString("StatsMostNetWorth", null));
        StatsManager.overallGold = Convert.ToDouble(SaveManager.GetString("StatsOverallGold", null));
        StatsManager.overallRubies = SaveManager.GetInt("StatsOverallRubies", 0);
        StatsManager.powerUpsBought = SaveManager.GetInt("StatsPowerUpsBought", 0);
        StatsManager.assistantsUpgradesBought = SaveManager.GetInt("StatsAssistantsUpgradesBought", 0);
        StatsManager.playerForgeSkillUpgrades = SaveManager.GetInt("StatsPlayerForgeSkill", 0);
        StatsManager.recipesUpgradesBought = SaveManager.GetInt("StatsRecipesUpgradesBought", 0);
        StatsManager.regularGiftsReceived = SaveManager.GetInt("StatsRegularGifts", 0);
        StatsManager.premiumGiftsReceived = SaveManager.GetInt("StatsPremiumGifts", 0);
        StatsManager.totalPrestiges = SaveManager.GetInt("StatsPrestiges", 0);
        StatsManager.totalMagicItemsForged = SaveManager.GetInt("StatsMagicItems", 0);
        StatsManager.missionsCompleted = SaveManager.GetInt("StatsMissions", 0);
        StatsManager.miniGamesPlayed = SaveManager.GetInt("StatsMiniGames", 0);
        StatsManager.jumperMaxScore = SaveManager.GetInt("StatsJumperScore", 0);
        StatsManager.jumperMaxSpeed = SaveManager.GetFloat("StatsJumperSpeed", 0);
        StatsManager.jumperDistanceCovered = SaveManager.GetInt("StatsJumperDistance", 0);
        StatsManager.runnerMaxScore = SaveManager.GetInt("StatsRunnerScore", 0);
        StatsManager.runnerDistanceCovered = SaveManager.GetInt("StatsRunnerDistance", 0);
        StatsManager.totalForgeUpgrades = SaveManager.GetInt("StatsForgeUpgrades", 0);
        StatsManager.totalSkillUses = SaveManager.GetInt("StatsSkillUses", 0);
        StatsManager.totalTimeSpent = SaveManager.GetInt("StatsTimeSpent", 0);

        // Ad tickets are restored from their saved count.
        AdTicketManager.Instance.SetQuantity(SaveManager.GetInt("AdTicketsQuantity", 0));

        //Free gold after continuing
        double idleTime = IdleTimer.GetIdleTime();
        // Idle income for the time since the last save is paid after a short delay. The speed-up
        // cooldown is shortened by the same idle time.
        StartCoroutine(PrepareIdleIncome(idleTime));
        if (SpeedUpSkillData.TimeLeft <= idleTime) SpeedUpSkillData.TimeLeft = 0;
        else SpeedUpSkillData.TimeLeft -= (float)idleTime;

        //Assigning powerups
        unlockablesBought = (short)(from p in SaveManager._saveData.PowerUps where p.IsBought select p).Count();
        // The power-up list comes from the save data, so the counts are taken from it instead of
        // rebuilding it.
        POWERUPS_QUANTITY = SaveManager._saveData.PowerUps.Count;
        // The name table is needed by ChangePowerUpsLanguage, which cycles names within each
        // power-up group.
        SetupPowerUpNamesArrays();
        RefreshUnlockablesText();
        //Refreshing panels
        RefreshPowerUps();
        // Perks must exist before CountGoldPerSec, which reads perks[1] and perks[3].
        PerksSetup();       //And refresh
        RefreshPerks();

        CountGoldPerSec();
    }

    private static List<string[]> powerUpNamesArrays;
    /// <summary>
    /// Builds one array of localized names per power-up group, with keys such as PowerUpName2-1 to
    /// PowerUpName2-10 for the group of 10. The array lengths are the number of distinct names in
    /// each group; ChangePowerUpsLanguage wraps its name counters at these lengths.
    /// </summary>
    private void SetupPowerUpNamesArrays()
    {
        powerUpNamesArrays = new List<string[]>();
        powerUpNamesArrays.Add(new string[1]);  //PlayerForgeSkill
        powerUpNamesArrays.Add(new string[10]);  //Seller
        powerUpNamesArrays.Add(new string[9]);  //AssistantSkillMultiplier
        powerUpNamesArrays.Add(new string[10]);  //AssistantPriceMultiplier
        powerUpNamesArrays.Add(new string[9]);  //SellPriceMultiplier
        powerUpNamesArrays.Add(new string[5]);  //DurabilityMultiplier
        powerUpNamesArrays.Add(new string[5]);  //SpeedUpSkillUpgrade
        powerUpNamesArrays.Add(new string[9]);  //ItemBuyPriceMultiplier

        for (int type = 0; type < powerUpNamesArrays.Count; ++type)
        {
            for (int stringId = 0; stringId < powerUpNamesArrays[type].Length; ++stringId)
            {
                powerUpNamesArrays[type][stringId] = LocalizationText.GetText(string.Format("PowerUpName{0}-{1}", type + 1, stringId + 1));
            }
        }
    }

    #endregion MainMethods

    #region GameLogic

    /// <summary>
    /// Credits gold and reports it to stats and missions. Double profit multiplies by 2 and a magic
    /// item by the tier-count constant, and both can apply together; for example 100 with double
    /// profit credits 200. Calls from Update pass inUpdate to skip the text refresh, which
    /// RefreshGold already does once per second.
    /// </summary>
    public void AddGold(double value, bool magicItemForged = false, bool doubleTimeProfit = false, bool inUpdate = false)
    {
        int magicVal = 1;
        if (doubleTimeProfit)
        {
            magicVal *= 2;
        }
        if (magicItemForged)
        {
            // A magic item multiplies the payout by the tier-count constant.
            magicVal *= Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY;
        }
        gold += value * magicVal;
        StatsManager.overallGold += value * magicVal;
        MissionManager.Instance.OnGoldMade(value * magicVal);
        if (!inUpdate)
        {
            RefreshGold();
        }
    }

    /// <summary>
    /// Same crediting as AddGold, but returns the amount actually credited so ForgeClick can show
    /// it in the income cloud.
    /// </summary>
    public double ReturnAddedGold(double value, bool magicItemForged = false, bool doubleTimeProfit = false, bool inUpdate = false)
    {
        int magicVal = 1;
        if (doubleTimeProfit)
        {
            magicVal *= 2;
        }
        if (magicItemForged)
        {
            magicVal *= Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY;
        }
        gold += value * magicVal;
        StatsManager.overallGold += value * magicVal;
        MissionManager.Instance.OnGoldMade(value * magicVal);
        if (!inUpdate)
        {
            RefreshGold();
        }
        return value * magicVal;
    }

    /// <summary>
    /// No balance check happens here; every caller compares gold with the price first.
    /// </summary>
    public void SubtractGold(double value)
    {
        gold -= value;
        MissionManager.Instance.OnGoldSpend(value);
        RefreshGold();
    }

    /// <summary>
    /// Removes the keys of the current run before the prestige reload: unlocked tiers, hired
    /// assistants, all sellers, the power-up list, forge-skill values, gold, net worth, the
    /// speed-up skill, forge upgrade state and exit time. Keys it leaves, such as Rubies,
    /// PrestigeModifier, stats, perk levels and missions, carry into the next run, where
    /// AfterPrestigeGameSetup reads them.
    /// </summary>
    public void DeletePrestigeData()
    {
        Debug.Log("DeletePrestigeData");

        for (int i = 0; i < itemsToForge.Length; i++)
        {
            if (itemsToForge[i].Unlocked)
            {
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}UpgradeLevel", i + 1));
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}SellPrice", i + 1));
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}BuyPrice", i + 1));
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}Unlocked", i + 1));
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}DurabilityPowerUpsMultiplier", i + 1));
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}BuyPricePowerUpsMultiplier", i + 1));
                SaveManager.DeleteKey(string.Format("ItemsToForge{0}SliderValue", i + 1));
            }
            // The sell-price multiplier key is removed for every tier, because SaveGame writes it
            // for locked tiers too.
            SaveManager.DeleteKey(string.Format("ItemsToForge{0}SellPricePowerUpsMultiplier", i + 1));
        }

        for (int i = 0; i < ownedAssistants.Length; i++)
        {
            if (ownedAssistants[i].Hired)
            {
                SaveManager.DeleteKey(string.Format("OwnedAssistants{0}ForgeSkill", i + 1));
                SaveManager.DeleteKey(string.Format("OwnedAssistants{0}UpgradePrice", i + 1));
                SaveManager.DeleteKey(string.Format("OwnedAssistants{0}AssistantLevel", i + 1));
                SaveManager.DeleteKey(string.Format("OwnedAssistants{0}ForgeSkillPowerUpsMultiplier", i + 1));
                SaveManager.DeleteKey(string.Format("OwnedAssistants{0}UpgradePricePowerUpsMultiplier", i + 1));
                SaveManager.DeleteKey(string.Format("OwnedAssistants{0}Hired", i + 1));
            }
        }

        // Seller keys are removed for every tier, owned or not.
        for (int i = 0; i < ownedSellers.Length; i++)
        {
            SaveManager.DeleteKey("OwnedSellers" + (i + 1));
        }

        // Clearing the list in memory means the next save writes an empty list, and
        // AfterPrestigeGameSetup generates a new one.
        SaveManager._saveData.PowerUps.Clear();

        // Deleting "Gold" is what keeps Start from taking the normal load path after the reload.
        SaveManager.DeleteKey("PlayerForgeSkill");
        SaveManager.DeleteKey("PlayerForgeSkillPrice");
        SaveManager.DeleteKey("Gold");
        SaveManager.DeleteKey("NetWorth");
        SaveManager.DeleteKey("CurrentUpgradeMultiplier");

        SaveManager.DeleteKey("SpeedUpDuration");
        SaveManager.DeleteKey("SpeedUpMultiplier");
        SaveManager.DeleteKey("SpeedUpReloadTime");
        SaveManager.DeleteKey("SpeedUpCooldown");
        SaveManager.DeleteKey("SpeedUpAvailable");

        SaveManager.DeleteKey("RegularGiftTimer");

        SaveManager.DeleteKey(string.Format("Forge{0}UpgradeLevel", 1));
        SaveManager.DeleteKey("ItemsUpgradedOnThisRun");
        SaveManager.DeleteKey("CurrentlyForgedLevel");
        SaveManager.DeleteKey("ForgeUpgradeFactor");

        SaveManager.DeleteKey("ExitTimeSecond");
        SaveManager.DeleteKey("ExitTimeMinute");
        SaveManager.DeleteKey("ExitTimeHour");
        SaveManager.DeleteKey("ExitTimeDay");
        SaveManager.DeleteKey("ExitTimeMonth");
        SaveManager.DeleteKey("ExitTimeYear");

        // The deletions are flushed at once, because the scene reload follows immediately.
        SaveManager.Save();
    }

    /// <summary>
    /// Worth counts gold held plus gold already spent on purchases, since purchases add their price
    /// to netWorth.
    /// </summary>
    public double GetWorth()
    {
        return gold + netWorth;
    }

    public double GetPrestigeModif()
    {
        return prestigeModifier;
    }

    /// <summary>
    /// Polls every 0.1 real seconds until all manager singletons exist. It then waits for the end
    /// of the frame and saves, because SaveGame reads every one of them.
    /// </summary>
    public IEnumerator WaitForComponentsAndSaveGame()
    {
        while (MissionManager.Instance == null || AchievementsManager.Instance == null || DailyGift.Instance == null || RegularGift.Instance == null ||
            MissionManager.Instance == null || ForgeManager.Instance == null || MiniGames.Instance == null || AdTicketManager.Instance == null)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        // Waiting one more frame lets the managers finish their own setup before their data is
        // saved.
        yield return new WaitForEndOfFrame();
        SaveGame();
    }
    #endregion GameLogic

    #region Economy

    /// <summary>
    /// The 2.5-second wait gives the scene time to settle before the payout panel or toast appears.
    /// After paying, a recount of the rate is scheduled for when the remaining double-profit time
    /// runs out.
    /// </summary>
    private IEnumerator PrepareIdleIncome(double idleTime)
    {
        yield return new WaitForSeconds(2.5f);
        IdleIncome(idleTime);
        // IdleIncome has already set doubleProfitTime to the time left after the absence, so the
        // recount happens when that time ends.
        StartCoroutine(DelayedRefreshGps(doubleProfitTime));
    }

    /// <summary>
    /// Delays a reward so it lands after the scene has loaded, as used for mini-game winnings.
    /// </summary>
    private IEnumerator DelayedAddGold(double value, float delay)
    {
        yield return new WaitForSeconds(delay);
        AddGold(value);
    }

    /// <summary>
    /// Closes the two-second window in which a second Escape press quits.
    /// </summary>
    private IEnumerator DisableQuit()
    {
        yield return new WaitForSecondsRealtime(2f);
        quitAllowed = false;
    }

    /// <summary>
    /// Uses real time, so the time scale of the speed-up skill does not shorten the wait.
    /// </summary>
    private IEnumerator DelayedRefreshGps(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        CountGoldPerSec();
    }

    /// <summary>
    /// Pays for time away. Only tiers that have both a hired assistant and a seller earn. Absence
    /// is capped at seven days, then split into seconds with and without double profit. Seconds
    /// covered by the saved device perks are paid one second at a time with their multipliers, and
    /// the rest at the base rate. The result is credited once and announced.
    /// </summary>
    private void IdleIncome(double idleTime)
    {
        //if player closed the game for long time, nullify idle time to 7 days (7d*24h*60m*60s = 604800s)
        if (idleTime > 604800) idleTime = 604800;

        //Zero the idle gold to accumulate it again
        idleGold = 0;

        //Now count idle income
        double perk2Time = 0;
        // Perk2TimeLeft is the saved time left of perks[1], the x3 device perk; Perk4TimeLeft
        // belongs to perks[3], the x7777 one.
        if (SaveManager.HasKey("Perk2TimeLeft"))
        {
            perk2Time = Convert.ToDouble(SaveManager.GetString("Perk2TimeLeft", null));
        }

        double perk4Time = 0;
        if (SaveManager.HasKey("Perk4TimeLeft"))
        {
            perk4Time = Convert.ToDouble(SaveManager.GetString("Perk4TimeLeft", null));
        }

        Debug.Log("Idletime: " + idleTime);
        Debug.Log("DoubleProfitTime: " + doubleProfitTime);
        Debug.Log("Perk time left: " + perk2Time);

        bool showIdleIncomePanel = false;
        // The panel with the double-income offer appears only after at least 900 seconds (15
        // minutes) away; shorter absences get a toast.
        if (idleTime >= 900)
        {
            showIdleIncomePanel = true;
        }

        // Splits the absence into doubled and normal seconds. With 100 seconds of double profit
        // over an absence of 300, idleTime becomes 200 normal seconds and 100 doubled ones remain.
        // With 500 seconds of double profit over 300 away, all 300 are doubled, 200 are kept for
        // later and idleTime becomes 0.
        float remainingDoubleProfitTime = 0f;
        if (doubleProfitTime > 0)
        {
            if (doubleProfitTime <= idleTime)
            {
                idleTime -= doubleProfitTime;
            }
            else
            {
                remainingDoubleProfitTime = doubleProfitTime - (float)idleTime;
                doubleProfitTime = (float)idleTime;
                idleTime = 0;
            }
        }
        // perks[2] runs out during the absence in the same way, losing the idle seconds from its
        // timer.
        if (perks[2].TimeLeft > 0)
        {
            if (perks[2].TimeLeft <= idleTime)
            {
                perks[2].TimeLeft = 0;
            }
            else
            {
                perks[2].TimeLeft -= (int)idleTime;
            }
        }

        //Let's do the loops; the single-perk loops go on from the seconds the combined loop has paid
        int paid = 0;
        // Pays the seconds in which both device perks ran, at x3*7777 = x23331, using up doubled
        // seconds before normal ones. paid records how many seconds this loop covered, so the two
        // single-perk loops start after them.
        for (; paid < perk2Time && (paid < perk4Time && (idleTime > 0 || doubleProfitTime > 0)); paid++)
        {
            if (doubleProfitTime > 0)
            {
                for (int a = 0; a < ownedAssistants.Length; a++)
                {
                    if (ownedAssistants[a].Hired && ownedSellers[a])
                    {
                        // Per second, a tier earns skill times multiplier divided by durability
                        // items, times the sell price, doubled here.
                        idleGold += (2 * (ownedAssistants[a].ForgeSkill * 3 * 7777) / itemsToForge[a].Durability) * itemsToForge[a].SellPrice;
                    }
                }
                // Each loop pass consumes exactly one second, from the doubled pool while it
                // lasts.
                doubleProfitTime--;

            }
            else
            {
                for (int a = 0; a < ownedAssistants.Length; a++)
                {
                    if (ownedAssistants[a].Hired && ownedSellers[a])
                    {
                        idleGold += ((ownedAssistants[a].ForgeSkill * 3 * 7777) / itemsToForge[a].Durability) * itemsToForge[a].SellPrice;
                    }
                }
                idleTime--;
            }

        }
        // Continues from the seconds already paid, up to perk4Time, at x7777 only. If perks[1]
        // outlasted perks[3], the combined loop reached perk4Time and this loop does nothing.
        for (int i = paid; i < perk4Time && (idleTime > 0 || doubleProfitTime > 0); i++)
        {
            if (doubleProfitTime > 0)
            {
                for (int a = 0; a < ownedAssistants.Length; a++)
                {
                    if (ownedAssistants[a].Hired && ownedSellers[a])
                    {
                        idleGold += (2 * (ownedAssistants[a].ForgeSkill * 7777) / itemsToForge[a].Durability) * itemsToForge[a].SellPrice;
                    }
                }
                doubleProfitTime--;
            }
            else
            {
                for (int a = 0; a < ownedAssistants.Length; a++)
                {
                    if (ownedAssistants[a].Hired && ownedSellers[a])
                    {
                        idleGold += ((ownedAssistants[a].ForgeSkill * 7777) / itemsToForge[a].Durability) * itemsToForge[a].SellPrice;
                    }
                }
                idleTime--;
            }
        }
        // Same as above for the x3 perk. For example, with perk2Time 30 and perk4Time 10, the
        // combined loop pays 10 seconds, this loop pays 20, and the remaining seconds go to the
        // base-rate sum below.
        for (int i = paid; i < perk2Time && (idleTime > 0 || doubleProfitTime > 0); i++)
        {
            if (doubleProfitTime > 0)
            {
                for (int a = 0; a < ownedAssistants.Length; a++)
                {
                    if (ownedAssistants[a].Hired && ownedSellers[a])
                    {
                        idleGold += (2 * (ownedAssistants[a].ForgeSkill * 3) / itemsToForge[a].Durability) * itemsToForge[a].SellPrice;
                    }
                }
                doubleProfitTime--;
            }
            else
            {
                for (int a = 0; a < ownedAssistants.Length; a++)
                {
                    if (ownedAssistants[a].Hired && ownedSellers[a])
                    {
                        idleGold += ((ownedAssistants[a].ForgeSkill * 3) / itemsToForge[a].Durability) * itemsToForge[a].SellPrice;
                    }
                }
                idleTime--;
            }
        }
        // Whatever time remains is paid at the base rate in one step: doubled seconds count twice,
        // normal seconds once.
        for (int a = 0; a < ownedAssistants.Length; a++)
        {
            if (ownedAssistants[a].Hired && ownedSellers[a])
            {
                idleGold += (doubleProfitTime * 2) * ((ownedAssistants[a].ForgeSkill / itemsToForge[a].Durability) * itemsToForge[a].SellPrice);
                idleGold += idleTime * ((ownedAssistants[a].ForgeSkill / itemsToForge[a].Durability) * itemsToForge[a].SellPrice);
            }
        }

        // Restores the double-profit time that outlasts the absence. If double profit ended during
        // the absence, this is 0.
        doubleProfitTime = remainingDoubleProfitTime;

        Debug.Log("DoubleProfitTime after: " + doubleProfitTime);


        // The double-profit banner slides in while doubled time remains, and slides out if it is
        // showing and the time is gone.
        if (doubleProfitTime > 0)
        {
            ForgeNotify.Instance.SwipeIn();
        }
        else
        {
            if (ForgeNotify.Instance.buttonsVisible > 0)
            {
                StartCoroutine(ForgeNotify.Instance.WaitForSwipeOut(0.1f));
            }
        }

        // Nothing is announced when no tier earned anything.
        if (idleGold > 0)
        {
            AddGold(idleGold);
            // Long absences get the offer panel. Its "Y" button stays disabled until a rewarded ad
            // is ready.
            if (showIdleIncomePanel)
            {
                ShowIdleIncomePanel(string.Format(LocalizationText.GetText("IdleIncome"), NumbersTools.Format(idleGold)) + "!\n" + LocalizationText.GetText("DoubleIdleIncomeQuestion"));
                StartCoroutine(WaitForAdAvailable());
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DoubleIdle Proposition");
            }
            else
            {
                Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("IdleIncome"), NumbersTools.Format(idleGold)), 4f);
            }
        }
        
    }

    /// <summary>
    /// Shows a not-ready label on the "Y" button and polls the ad every half real second. Once an
    /// ad is available it restores the normal label and enables the button.
    /// </summary>
    private IEnumerator WaitForAdAvailable()
    {
        idleIncomePanel.Find("Y").GetComponentInChildren<Text>().text = LocalizationText.GetText("NotReadyKey");
        idleIncomePanel.Find("Y").GetComponentInChildren<Text>().fontSize = 10;
        idleIncomePanel.Find("Y").GetComponent<Button>().interactable = false;
        while (!Heyzap.HZIncentivizedAd.IsAvailable())
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }
        idleIncomePanel.Find("Y").GetComponentInChildren<Text>().text = LocalizationText.GetText("Yes");
        idleIncomePanel.Find("Y").GetComponentInChildren<Text>().fontSize = 18;
        idleIncomePanel.Find("Y").GetComponent<Button>().interactable = true;
        print("ADISNOWAVAILABLE");
    }

    /// <summary>
    /// The panel slides to y 0 from where CloseIdleIncomePanelUtil parked it.
    /// </summary>
    private void ShowIdleIncomePanel(string message)
    {
        idleIncomePanel.gameObject.SetActive(true);
        idleIncomePanel.Find("Text").GetComponent<Text>().text = message;
        idleIncomePanel.DOLocalMoveY(0f, 0.5f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Starts the rewarded ad and closes the panel. GrantDoubleIdleIncome pays the same amount
    /// again.
    /// </summary>
    public void WatchAdAndDoubleIdleIncome()
    {
        AdManager.ShowRewardedAd("doubleIdle");
        CloseIdleIncomePanel();
    }

    /// <summary>
    /// Credits idleGold a second time, so the total payout is doubled.
    /// </summary>
    public void GrantDoubleIdleIncome()
    {
        AddGold(idleGold);
        Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("DoubleIdleIncomeGranted"), NumbersTools.Format(idleGold)), 3f);
    }

    /// <summary>
    /// An ad ticket can replace watching the ad. Without a ticket, the tickets panel opens instead
    /// and the idle panel stays open.
    /// </summary>
    public void GrantDoubleIdleBySkipButton()
    {
        if (AdTicketManager.Instance.UseTicket())
        {
            AddGold(idleGold);
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("DoubleIdleIncomeGranted"), NumbersTools.Format(idleGold)), 2f);
            CloseIdleIncomePanel();
        }
        else
        {
            AdTicketManager.Instance.ShowTicketsPanel();
        }
    }

    /// <summary>
    /// Slides the panel down to y -650 with a back ease. The helper then hides it and moves it
    /// above the screen.
    /// </summary>
    public void CloseIdleIncomePanel()
    {
        idleIncomePanel.DOLocalMoveY(-650f, 0.5f).SetEase(Ease.InBack);
        StartCoroutine(CloseIdleIncomePanelUtil());
    }

    /// <summary>
    /// Waits 0.6 seconds, just longer than the 0.5-second tween, so the panel is not hidden
    /// mid-slide.
    /// </summary>
    private IEnumerator CloseIdleIncomePanelUtil()
    {
        yield return new WaitForSeconds(0.6f);
        idleIncomePanel.gameObject.SetActive(false);
        // Parking the panel at y 650 means the next ShowIdleIncomePanel slides it down from above.
        idleIncomePanel.transform.localPosition = new Vector3(0f, 650f, 0f);
    }

    /// <summary>
    /// Pairs multipliers with prices in order, so the first PlayerForgeSkill power-up triples tap
    /// power for 25000 gold. There are 17 entries in each queue; AffectedIndex -1 marks power-ups
    /// that belong to no tier.
    /// </summary>
    private void SetupPlayerForgeSkillPowerUps()
    {
        Queue<int> playerForgeSkillValuesQueue = new Queue<int>(new int[] { 3, 2, 3, 3, 2, 2, 2, 3, 2, 2, 2, 4, 4, 6, 6, 4, 3 });
        Queue<double> playerForgeSkillPricesQueue = new Queue<double>(new double[] { 25000f, 1e6, 1e7, 1e8, 2.5e9, 1e10, 5e10, 2.5e11, 1e12, 5e12, 5e13, 5e14, 1e16, 5e17, 1e20, 5e23, 2.5e26 });

        // Stops when either queue is empty, so a length mismatch drops the extra entries.
        while (playerForgeSkillValuesQueue.Count > 0 && playerForgeSkillPricesQueue.Count > 0)
        {
            SaveManager._saveData.PowerUps.Add(new PowerUp(ForgeCraftEnumerations.PowerUpType.PlayerForgeSkill, playerForgeSkillPricesQueue.Dequeue(), playerForgeSkillValuesQueue.Dequeue(), -1, false));
        }
    }

    /// <summary>
    /// Adds 17 speed-up upgrades with value 0. BuyPowerUp ignores the value and either enables the
    /// skill or adds 2.5 to its multiplier.
    /// </summary>
    private void SetupSpeedUpSkillUpgrades()
    {
        var speedUpSkillPricesQueue = new Queue<double>(new double[] { 7.7e4, 7.7777e5, 7.7777e6, 7.7777e8, 7.7777e9, 7.7777e11, 7.7777e12, 7.7777e14, 7.7777e15, 7.7777e17,
            7.7777e18, 7.7777e20, 7.7777e21, 7.7777e23, 7.7777e24, 7.7777e26, 7.7777e27 });

        while (speedUpSkillPricesQueue.Count > 0)
        {
            SaveManager._saveData.PowerUps.Add(new PowerUp(ForgeCraftEnumerations.PowerUpType.SpeedUpSkillUpgrade, speedUpSkillPricesQueue.Dequeue(), 0, -1, false));
        }
    }

    /// <summary>
    /// One seller per tier, priced at ten times the tier's base cost.
    /// </summary>
    private void SetupAutoSellers()
    {
        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; i++)
        {
            SaveManager._saveData.PowerUps.Add(new PowerUp(ForgeCraftEnumerations.PowerUpType.Seller, ForgeItem.baseCost[i] * 10d, -1, i, false));
        }
    }

    /// <summary>
    /// A fixed seed makes the random item power-ups identical each time they are generated.
    /// Reseeding from Environment.TickCount afterwards restores varied randomness for the rest of
    /// the game.
    /// </summary>
    private void SetupItemsPowerups()
    {
        UnityEngine.Random.InitState(1337);
        AddItemsPowerups();
        UnityEngine.Random.InitState(Environment.TickCount);
    }

    /// <summary>
    /// Adds one power-up of the given type per tier. The price is the tier's base cost, times
    /// ForgeItem.PRICE_MULTIPLIER to the power recipeLevel, times a tier discount; the value is
    /// uniform between minValue and maxValue.
    /// </summary>
    private void AddItemsPowerups(ForgeCraftEnumerations.PowerUpType type, double minValue, double maxValue, double recipeLevel)
    {
        double recipeMultiplier = Math.Pow(ForgeItem.PRICE_MULTIPLIER, recipeLevel);

        for (int i = 0; i < itemsToForge.Length; i++)
        {
            // The tier discount drops 5% per tier, for example 0.9 for tier 2.
            double forgeLevelMultiplier = 1 - i * 0.05;
            double value = UnityEngine.Random.value * (maxValue - minValue) + minValue;
            SaveManager._saveData.PowerUps.Add(new PowerUp(type, ForgeItem.baseCost[i] * recipeMultiplier * forgeLevelMultiplier, value, i, false));
        }
    }

    /// <summary>
    /// Generates the random per-tier power-ups. For each tier, a level index starts at 5 and jumps
    /// by 10, 15 or 20 per entry; the price follows the recipe price curve at that level. A random
    /// type gets a value that grows with the jump size. Entries keep coming until the price passes
    /// 10e94 (1e95).
    /// </summary>
    private void AddItemsPowerups()
    {
        double price = 0;
        double value = 0;
        int index = 0;
        // Each tier's level index starts from this offset before the first random jump.
        int levelDifference = 5;
        int randomLevelDifference = 0;
        // Price factor per tier, indexed by tier, so exactly ten tiers are expected.
        double[] priceMultipliers = { 2, 1.8, 1.7, 1.6, 1.5, 1.4, 1.3, PLAYER_FORGE_SKILL_PRICE_MULTIPLIER, 1.1, 1.0 };
        // Two types raise output (skill, sell price) and three lower costs or durability
        // (assistant price, durability, recipe buy price).
        Enum[] types = { ForgeCraftEnumerations.PowerUpType.AssistantPriceMultiplier, ForgeCraftEnumerations.PowerUpType.AssistantSkillMultiplier,
            ForgeCraftEnumerations.PowerUpType.DurabilityMultiplier, ForgeCraftEnumerations.PowerUpType.ItemBuyPriceMultiplier, ForgeCraftEnumerations.PowerUpType.SellPriceMultiplier };

        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; i++)
        {
            // Grows while prices stay low and shrinks in a high band, which makes value bonuses
            // stronger or weaker along the tier's sequence.
            double forgeLevelMultiplier = 1;
            double priceBaseMultiplier = 1.0349;
            index = levelDifference;

            do
            {
                //Recipe level difference randomization
                randomLevelDifference = RandomLevelDifference();
                // For example, jumps of 10, 15 and 20 put the first three entries at levels 15, 30
                // and 50.
                index += randomLevelDifference;

                //Random type
                ForgeCraftEnumerations.PowerUpType type = (ForgeCraftEnumerations.PowerUpType)types[UnityEngine.Random.Range(0, types.Length)];

                // Same formula as the recipe price at level index, scaled by the tier's factor.
                price = ForgeItem.baseCost[i] * Math.Pow(ForgeItem.PRICE_MULTIPLIER, index) * priceMultipliers[i];

                // Prices below 51 are skipped. In a do-while, continue goes to the loop condition,
                // so a cheap entry just draws the next level.
                if (price < 51)
                {
                    continue;
                }
                else if (price > 1e95)
                {
                    // A price above 1e95 jumps to the condition, which is then false and ends the
                    // tier's loop.
                    continue;
                }

                // Stays 1 unless the jump size matches one of the three compared values, in which
                // case the warning below logs the entry.
                value = 1;

                switch (type)
                {
                    case ForgeCraftEnumerations.PowerUpType.AssistantSkillMultiplier:
                    case ForgeCraftEnumerations.PowerUpType.SellPriceMultiplier:
                        // Larger jumps give larger boosts: the largest jump gives about 2.5 to 3.
                        // The boost is then scaled by forgeLevelMultiplier.
                        if (randomLevelDifference == Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY)
                        {
                            value = UnityEngine.Random.Range(1.25f, 1.5f);
                        }
                        else if (randomLevelDifference == (Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY + 5))
                        {
                            value = UnityEngine.Random.Range(1.75f, 2.0f);
                        }
                        else if (randomLevelDifference == (Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY + 10))
                        {
                            value = UnityEngine.Random.Range(2.5f, 3f);
                        }
                        // For example, after three cheap entries forgeLevelMultiplier is 1.0349^3,
                        // about 1.108, so a 1.5 boost becomes about 1.66.
                        value *= forgeLevelMultiplier;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.AssistantPriceMultiplier:
                    case ForgeCraftEnumerations.PowerUpType.DurabilityMultiplier:
                    case ForgeCraftEnumerations.PowerUpType.ItemBuyPriceMultiplier:
                        // Cost and durability types get factors below 1, again smaller for larger
                        // jumps.
                        if (randomLevelDifference == Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY)
                        {
                            value = UnityEngine.Random.Range(0.8f, 0.75f);
                        }
                        else if (randomLevelDifference == (Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY + 5))
                        {
                            value = UnityEngine.Random.Range(0.6f, 0.55f);
                        }
                        else if (randomLevelDifference == (Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY + 10))
                        {
                            value = UnityEngine.Random.Range(0.5f, 0.45f);
                        }
                        // Dividing moves these factors further below 1 as forgeLevelMultiplier
                        // grows.
                        value /= forgeLevelMultiplier;
                        break;
                }

                // Logs entries that ended with no effect.
                if (value == 1)
                {
                    Debug.LogWarning(string.Format("New Powerup: Tier {0}, LevelDifference {1}, Price {2}", i, randomLevelDifference, NumbersTools.Format(price)));
                }

                SaveManager._saveData.PowerUps.Add(new PowerUp(type, price, value, i, false));

                // The multiplier grows by 3.49% per entry below 10e32 (1e33) and shrinks by the
                // same rate between 10e60 and 10e74 (1e61 and 1e75).
                if (price < 10e32)
                {
                    forgeLevelMultiplier *= priceBaseMultiplier;
                }
                if (price > 10e60 && price < 10e74)
                {
                    forgeLevelMultiplier /= priceBaseMultiplier;
                }

            } while (price < 10e94);
        }
    }

    /// <summary>
    /// Picks a weighted random level difference: 10, 15 or 20, with weights 4, 3 and 2.
    /// </summary>
    /// <returns>Random level difference from first recipe in powerup</returns>
    private int RandomLevelDifference()
    {
        // Weights sum to 9, and the draw is 0 to 8. Draws 0 to 3 give 10, 4 to 6 give 15 and 7 to
        // 8 give 20.
        int[] weights = { 4, 3, 2 };
        int totalWeight = weights.Sum();
        int RandomNumber = UnityEngine.Random.Range(0, totalWeight);
        int startingRange = 0;
        int nLevels = 0;

        foreach (int weight in weights)
        {
            ++nLevels;
            startingRange += weight;
            // The n-th weight band yields 5 + 5n.
            if (RandomNumber < startingRange)
            {
                return (5 + (nLevels * 5));
            }
        }

        // The draws always fall inside a band, so this return is only a fallback.
        return Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY;
    }

    /// <summary>
    /// Adds 17 fixed power-ups that multiply the sell price of every tier, pairing prices with
    /// values in order. Their first entry doubles all sell prices for 1.23e9 gold.
    /// </summary>
    private void SetupAllPricesPowerups()
    {
        var allPricesPowerupPrices = new Queue<double>(new double[] { 1.23e9, 1.23e24, 3.21e27, 1.23e30, 1.23e36, 3.21e39, 1.23e42, 68.212e42, 3.21e45, 1.23e48,
            5.43e74, 3.21e75, 5.43e76, 1.23e78, 1.23e81, 8.78e82, 8.78e84 });
        var allPricesPowerupValues = new Queue<double>(new double[] { 2, 1.5, 1.25, 1.33, 1.62, 2.83, 2.63, 2.97, 2.58, 1.5, 3.02, 3.33, 1.99, 3.45, 1.52, 1.5, 4 });

        while (allPricesPowerupPrices.Count > 0 && allPricesPowerupValues.Count > 0)
        {
            SaveManager._saveData.PowerUps.Add(new PowerUp(ForgeCraftEnumerations.PowerUpType.AllItemsSellPriceMultiplier, allPricesPowerupPrices.Dequeue(), allPricesPowerupValues.Dequeue(), -1, false));
        }
    }

    /// <summary>
    /// Replaces the power-up list with a freshly generated one. It then localizes names, counts
    /// bought entries and sorts the list by price.
    /// </summary>
    private void PowerUpsSetup()
    {
        // Any previous list is discarded, so sellers and upgrades start unbought.
        SaveManager._saveData.PowerUps = new List<PowerUp>();

        SetupAutoSellers();
        SetupPlayerForgeSkillPowerUps();
        SetupSpeedUpSkillUpgrades();
        SetupItemsPowerups();

        SetupAllPricesPowerups();

        SetupPowerUpNamesArrays();
        // Names are assigned before sorting; each entry keeps its own strings, so the sort does
        // not mix them up.
        ChangePowerUpsLanguage();   //Just setting up strings

        unlockablesBought = (short)(from p in SaveManager._saveData.PowerUps where p.IsBought select p).Count();
        // The list is then sorted by ascending price. RefreshPowerUps shows the cheapest unbought
        // entries first, and BuyAllAvailablePowerUps stops at the first one it cannot afford.
        POWERUPS_QUANTITY = SaveManager._saveData.PowerUps.Count;
        //sort by price
        SaveManager._saveData.PowerUps = (from p in SaveManager._saveData.PowerUps orderby p.Price select p).ToList();
        RefreshUnlockablesText();
    }

    /// <summary>
    /// Creates the perks. The timed ones (indices 0 to 3) are restored with their saved turn-off
    /// date when one exists, and running timers restart. The level-based perks read their active
    /// key. Indices 7 to 9 are the one-shot income purchases, with durations of 2, 6 and 18 hours.
    /// </summary>
    private void PerksSetup()
    {
        perks = new Perk[PERKS_QUANTITY];

        // The saved turn-off hour only exists while the perk was still running at save time, so it
        // decides which constructor is used.
        if (SaveManager.HasKey("Perk1Hour"))
        {
            perks[0] = new Perk(LocalizationText.GetText("PerkName0"), 50, LocalizationText.GetText("PerkDescr0"), 6 * 3600, SaveManager.HasKey("Perk1Active"), SaveManager.GetInt("Perk1Year", 0), SaveManager.GetInt("Perk1Month", 0), SaveManager.GetInt("Perk1Day", 0), SaveManager.GetInt("Perk1Hour", 0), SaveManager.GetInt("Perk1Minute", 0), SaveManager.GetInt("Perk1Second", 0));
        }
        else
        {
            perks[0] = new Perk(LocalizationText.GetText("PerkName0"), 50, LocalizationText.GetText("PerkDescr0"), 6 * 3600, SaveManager.HasKey("Perk1Active"));
        }
        if (SaveManager.HasKey("Perk2Hour"))
        {
            perks[1] = new Perk(LocalizationText.GetText("PerkName1"), 100, LocalizationText.GetText("PerkDescr1"), 2 * 3600, SaveManager.HasKey("Perk2Active"), SaveManager.GetInt("Perk2Year", 0), SaveManager.GetInt("Perk2Month", 0), SaveManager.GetInt("Perk2Day", 0), SaveManager.GetInt("Perk2Hour", 0), SaveManager.GetInt("Perk2Minute", 0), SaveManager.GetInt("Perk2Second", 0));
        }
        else
        {
            perks[1] = new Perk(LocalizationText.GetText("PerkName1"), 100, LocalizationText.GetText("PerkDescr1"), 2 * 3600, SaveManager.HasKey("Perk2Active"));
        }
        if (SaveManager.HasKey("Perk3Hour"))
        {
            perks[2] = new Perk(LocalizationText.GetText("PerkName2"), 150, LocalizationText.GetText("PerkDescr2"), 24 * 3600, SaveManager.HasKey("Perk3Active"), SaveManager.GetInt("Perk3Year", 0), SaveManager.GetInt("Perk3Month", 0), SaveManager.GetInt("Perk3Day", 0), SaveManager.GetInt("Perk3Hour", 0), SaveManager.GetInt("Perk3Minute", 0), SaveManager.GetInt("Perk3Second", 0));
        }
        else
        {
            perks[2] = new Perk(LocalizationText.GetText("PerkName2"), 150, LocalizationText.GetText("PerkDescr2"), 24 * 3600, SaveManager.HasKey("Perk3Active"));
        }
        if (SaveManager.HasKey("Perk4Hour"))
        {
            perks[3] = new Perk(LocalizationText.GetText("PerkName3"), 177, LocalizationText.GetText("PerkDescr3"), 14 * 1, SaveManager.HasKey("Perk4Active"), SaveManager.GetInt("Perk4Year", 0), SaveManager.GetInt("Perk4Month", 0), SaveManager.GetInt("Perk4Day", 0), SaveManager.GetInt("Perk4Hour", 0), SaveManager.GetInt("Perk4Minute", 0), SaveManager.GetInt("Perk4Second", 0));
        }
        else
        {
            perks[3] = new Perk(LocalizationText.GetText("PerkName3"), 177, LocalizationText.GetText("PerkDescr3"), 14 * 1, SaveManager.HasKey("Perk4Active"));
        }
        // Restarts the countdown text of each timed perk that is still active.
        for (int i = 0; i < 4; i++)
        {
            if (perks[i].IsActive)
            {
                perksPanels[i].Find("ActiveText").gameObject.SetActive(true);
                StartCoroutine(perks[i].PerkTimer(perksPanels[i].Find("ActiveText").GetComponent<Text>(), perks[i].TimeLeft));
            }
        }
        // Bull Market costs 250 rubies per level and has no duration; its level lives in
        // bullMarketModifier.
        perks[4] = new Perk(LocalizationText.GetText("PerkName4"), 250, LocalizationText.GetText("PerkDescr4"), 0, SaveManager.HasKey("Perk5Active"));
        // Doubled prices has price 0 and is activated through DoublePricesPerk. RefreshPerks skips
        // its price label.
        perks[5] = new Perk(LocalizationText.GetText("PerkName5"), 0, LocalizationText.GetText("PerkDescr5"), 0, SaveManager.HasKey("DoublePricesPerkActive"));
        if (perks[5].IsActive)
        {
            perksPanels[5].Find("ActiveText").gameObject.SetActive(true);
            perksPanels[5].Find("ActiveText").GetComponent<Text>().text = LocalizationText.GetText("ActivatedKey");
        }
        // Extra Bellows costs 500 rubies per level; its level lives in extraBellowsModifier.
        perks[6] = new Perk(LocalizationText.GetText("PerkName6"), 500, LocalizationText.GetText("PerkDescr6"), 0, SaveManager.HasKey("Perk7Active"));
        // These are used by ImmediateIncome, which pays Duration seconds of income. They are never
        // active.
        perks[7] = new Perk(LocalizationText.GetText("PerkName7"), 20, LocalizationText.GetText("PerkDescr7"), 2 * 3600, false);
        perks[8] = new Perk(LocalizationText.GetText("PerkName8"), 50, LocalizationText.GetText("PerkDescr8"), 6 * 3600, false);
        perks[9] = new Perk(LocalizationText.GetText("PerkName9"), 100, LocalizationText.GetText("PerkDescr9"), 18 * 3600, false);
    }

    /// <summary>
    /// Re-reads each perk's name and description for the current language, then redraws the panels.
    /// </summary>
    public void ChangePerksLanguage()
    {
        for (int i = 0; i < PERKS_QUANTITY; i++)
        {
            perks[i].SetStrings(LocalizationText.GetText("PerkName" + i), LocalizationText.GetText("PerkDescr" + i));
        }
        RefreshPerks();
    }
    /// <summary>
    /// Assigns localized names and descriptions to unbought power-ups. Each type belongs to a name
    /// group, and consecutive entries of a group take the group's names in turn. A counter wraps
    /// back to 1 when it passes the group's array length. Descriptions are format strings filled
    /// with tier names, Roman tier numbers or values.
    /// </summary>
    public void ChangePowerUpsLanguage()
    {
        // Recipe names are loaded once and reused, since the array is static.
        if (forgeItemNames[0] == string.Empty || forgeItemNames[0] == null)
        {
            for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; i++)
            {
                forgeItemNames[i] = LocalizationText.GetText("RecipeName" + (i+1));
            }
        }

        string fName = string.Empty;
        string fDescr = string.Empty;
        // One running name counter per group, starting at name 1.
        int[] counter = { 1, 1, 1, 1, 1, 1, 1, 1 };
        foreach (PowerUp p in SaveManager._saveData.PowerUps)
        {
            // Bought entries keep the strings they already have.
            if (!p.IsBought)
            {
                fDescr = LocalizationText.GetText(p.Type.ToString() + "Descr");
                // The group number is the type's enum value plus one, matching the PowerUpName
                // keys.
                int nameGroup = ((int)p.Type + 1);

                switch (p.Type)
                {
                    case ForgeCraftEnumerations.PowerUpType.PlayerForgeSkill:
                        fDescr = string.Format(fDescr, NumbersTools.Format(p.Value));
                        if (counter[5] > powerUpNamesArrays[5].Length) counter[5] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.Seller:
                        fDescr = string.Format(fDescr, forgeItemNames[p.AffectedIndex]);
                        if (counter[0] > powerUpNamesArrays[0].Length) counter[0] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.AssistantSkillMultiplier:
                        fDescr = string.Format(fDescr, ToRoman(p.AffectedIndex), NumbersTools.Format(p.Value));
                        if (counter[1] > powerUpNamesArrays[1].Length) counter[1] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.AssistantPriceMultiplier:
                        fDescr = string.Format(fDescr, ToRoman(p.AffectedIndex), NumbersTools.Format(p.Value));
                        if (counter[2] > powerUpNamesArrays[2].Length) counter[2] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.SellPriceMultiplier:
                        fDescr = string.Format(fDescr, forgeItemNames[p.AffectedIndex], NumbersTools.Format(p.Value));
                        if (counter[3] > powerUpNamesArrays[3].Length) counter[3] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.DurabilityMultiplier:
                        fDescr = string.Format(fDescr, forgeItemNames[p.AffectedIndex], NumbersTools.Format(p.Value));
                        if (counter[4] > powerUpNamesArrays[4].Length) counter[4] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.SpeedUpSkillUpgrade:
                        if (counter[6] > powerUpNamesArrays[6].Length) counter[6] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.ItemBuyPriceMultiplier:
                        fDescr = string.Format(fDescr, forgeItemNames[p.AffectedIndex], NumbersTools.Format(p.Value));
                        if (counter[7] > powerUpNamesArrays[7].Length) counter[7] = 1;
                        break;
                    case ForgeCraftEnumerations.PowerUpType.AllItemsSellPriceMultiplier:
                        fDescr = string.Format(fDescr, NumbersTools.Format(p.Value));
                        // The all-items multiplier has no name group of its own and takes its
                        // names from group 4.
                        nameGroup = 4;
                        if (counter[3] > powerUpNamesArrays[3].Length) counter[3] = 1;
                        break;
                }
                // Uses the group's current counter and then advances it.
                fName = LocalizationText.GetText(string.Format("PowerUpName{0}-{1}", nameGroup, counter[nameGroup - 1]++));
                // Seller names contain a placeholder for the Roman tier number.
                if (p.Type == ForgeCraftEnumerations.PowerUpType.Seller)
                {
                    fName = string.Format(fName, ToRoman(p.AffectedIndex));
                }
                p.SetStrings(fName, fDescr);
            }
        }
        RefreshPowerUps();
    }

    private string ToRoman(int i)
    {
        switch (i)
        {
            case 0: return "I";
            case 1: return "II";
            case 2: return "III";
            case 3: return "IV";
            case 4: return "V";
            case 5: return "VI";
            case 6: return "VII";
            case 7: return "VIII";
            case 8: return "IX";
            case 9: return "X";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Sells a block of time for rubies: it pays the perk's Duration seconds of base income from
    /// every hired assistant, whether or not the tier has a seller and without device perks or
    /// doubling. The purchase requires at least one hired assistant, and the game is saved
    /// afterwards.
    /// </summary>
    public void ImmediateIncome(int index)
    {
        bool atLeastOneAssistantHired = false;

        for (int i = 0; i < ownedAssistants.Length; i++)
        {
            if (ownedAssistants[i].Hired)
            {
                atLeastOneAssistantHired = true;
                break;
            }
        }

        // Rubies are not taken when nothing would be earned.
        if (!atLeastOneAssistantHired)
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NoAssistants"), 2f);
            SfxManager.Instance.PlayErrorSound();
            return;
        }

        if (rubies >= perks[index].Price)
        {
            rubies -= perks[index].Price;
            RefreshRubies();
            double income = 0;
            for (int i = 0; i < ownedAssistants.Length; i++)
            {
                if (ownedAssistants[i].Hired)
                {
                    // For example, one assistant with skill 20 on durability 100 and sell price 5
                    // earns 1 gold per second, so a 7200-second perk pays 7200.
                    income += perks[index].Duration * ((ownedAssistants[i].ForgeSkill / itemsToForge[i].Durability) * itemsToForge[i].SellPrice);
                }
            }
            AddGold(income);
            // The duration is shown in hours, so 7200 seconds reads as 2.
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("ImmediateIncome"), perks[index].Duration / 3600f, NumbersTools.Format(income)), 3f);
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughRubies"), 2f);
            SfxManager.Instance.PlayErrorSound();
        }
        // Saves even after a failed ruby check.
        SaveGame();
    }

    /// <summary>
    /// Activates a timed perk for rubies. The turn-off date is now plus the duration, and a
    /// countdown runs on the perk's panel. The perk at index 2 also starts 86400 seconds of double
    /// profit. Skill texts and the income rate are redrawn afterwards because the device perks
    /// change them.
    /// </summary>
    public void SetPerkActive(int index)
    {
        if (perks[index].IsActive)
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("AlreadyActive"), 2f);
            return;
        }

        // Indices 1 and 3 multiply assistant speed, so buying them without any hired assistant is
        // refused.
        if (index == 3 || index == 1)
        {
            bool atLeastOneAssistantHired = false;

            for (int i = 0; i < ownedAssistants.Length; i++)
            {
                if (ownedAssistants[i].Hired)
                {
                    atLeastOneAssistantHired = true;
                    break;
                }
            }

            if (!atLeastOneAssistantHired)
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("NoAssistants"), 2f);
                SfxManager.Instance.PlayErrorSound();
                return;
            }
        }

        if (rubies >= perks[index].Price)
        {
            rubies -= perks[index].Price;
            RefreshRubies();
            perks[index].IsActive = true;
            // SaveGame stores this date's parts and the remaining seconds, which PerksSetup and
            // IdleIncome read back.
            perks[index].TurnOffDate = DateTime.Now.AddSeconds(perks[index].Duration);
            RefreshPerks();
            perksPanels[index].Find("ActiveText").gameObject.SetActive(true);

            // The perk's timer is reset to its full duration before the countdown coroutine
            // starts.
            perks[index].TimeLeft = (int)perks[index].Duration;
            StartCoroutine(perks[index].PerkTimer(perksPanels[index].Find("ActiveText").GetComponent<Text>(), perks[index].TimeLeft));
            // Double profit is set to exactly one day, and the income rate is recounted when that
            // day ends in real time.
            if (index == 2)
            {
                doubleProfitTime = 86400;
                ForgeNotify.Instance.SwipeIn();
                StartCoroutine(DelayedRefreshGps(86400));
            }
            RefreshPlayerForgeSkill();
            for (int i = 0; i < ownedAssistants.Length; i++)
            {
                RefreshAssistant(i);
            }
            CountGoldPerSec();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughRubies"), 2f);
            SfxManager.Instance.PlayErrorSound();
        }
        SaveGame();
    }

    /// <summary>
    /// Marks the doubled-prices perk active, labels its panel and redraws recipes and income. The
    /// key is written and the game saved only on first activation; after prestige the key already
    /// exists.
    /// </summary>
    public void DoublePricesPerk(bool afterPrestige = false)
    {
        perks[5].IsActive = true;
        perksPanels[5].Find("ActiveText").gameObject.SetActive(true);
        perksPanels[5].Find("ActiveText").GetComponent<Text>().text = LocalizationText.GetText("ActivatedKey");
        if (!afterPrestige)
        {
            SaveManager.SetString("DoublePricesPerkActive", "true");
            SaveGame();
        }
        RefreshRecipes();
        CountGoldPerSec();
    }

    /// <summary>
    /// Doubles the base skill of every hired assistant once. Assistants hired later are not doubled
    /// here.
    /// </summary>
    public void DoubleAssistantsPerk()
    {
        perks[6].IsActive = true;
        SaveManager.SetString("DoubleAssistantsPerkActive", "true");
        for (int i = 0; i < ownedAssistants.Length; i++)
        {
            if (ownedAssistants[i].Hired)
            {
                ownedAssistants[i].ForgeSkillSet *= 2;
                RefreshAssistant(i);
            }
        }
        SaveGame();
    }

    /// <summary>
    /// Buys one more Bull Market level for 250 rubies; levels stack in bullMarketModifier.
    /// </summary>
    public void BullMarketPerk()
    {
        if (rubies >= perks[4].Price)
        {
            rubies -= perks[4].Price;
            RefreshRubies();
            perks[4].IsActive = true;
            Toast.Instance.ShowToast(LocalizationText.GetText("SuccessKey"), 2f);
            bullMarketModifier++;
            // The level label appears with the first level and is then updated with each purchase.
            if (bullMarketModifier == 1)
            {
                perksPanels[4].Find("ActiveText").gameObject.SetActive(true);
            }
            perksPanels[4].Find("ActiveText").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Level"), bullMarketModifier);
            SaveGame();
            RefreshRecipes();
            CountGoldPerSec();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughRubies"), 2f);
            SfxManager.Instance.PlayErrorSound();
        }
    }

    /// <summary>
    /// Buys one more Extra Bellows level for 500 rubies.
    /// </summary>
    public void ExtraBellowsPerk()
    {
        if (rubies >= perks[6].Price)
        {
            rubies -= perks[6].Price;
            RefreshRubies();
            perks[6].IsActive = true;
            Toast.Instance.ShowToast(LocalizationText.GetText("SuccessKey"), 2f);
            extraBellowsModifier++;
            if (extraBellowsModifier == 1)
            {
                perksPanels[6].Find("ActiveText").gameObject.SetActive(true);
            }
            perksPanels[6].Find("ActiveText").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Level"), extraBellowsModifier);
            SaveGame();
            // Extra Bellows feeds into the prestige modifier, so the prestige button text is
            // recalculated.
            PrestigeManager.Instance.RefreshPrestigeModifier();
            RefreshRecipes();
            RefreshPrestigeButton();
            CountGoldPerSec();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughRubies"), 2f);
            SfxManager.Instance.PlayErrorSound();
        }
    }

    /// <summary>
    /// Writes the total cost of buying repeats levels in a row into the price label. Each level
    /// costs its multiplier times the one before, so 3 levels at price p cost p + p*m + p*m^2.
    /// </summary>
    private void UpdatePrice(int index, int repeats, string parentPanel)
    {
        double basePrice = 0;
        double price = 0;
        Text textObj = null;

        // For assistants, index is tier + 2, so the assistant is at index - 2 and its panel at
        // index - 1, after the forge-skill panel.
        if (parentPanel == "PowerUpsPanel")
        {
            basePrice = ownedAssistants[index - 2].UpgradePrice;
            price = ownedAssistants[index - 2].UpgradePrice;
            textObj = constantUpgradesPanels[index - 1].transform.Find("BuyPrice").GetComponentInChildren<Text>();
            for (int i = 1; i < repeats; i++)
            {
                basePrice *= Assistant.PRICE_MULTIPLIER;
                price += basePrice;
            }
        }
        else if (parentPanel == "RecipesPanel")
        {
            // For recipes, index is tier + 1.
            basePrice = itemsToForge[index - 1].BuyPrice;
            price = itemsToForge[index - 1].BuyPrice;
            textObj = recipesPanels[index - 1].Find("BuyPrice").GetComponentInChildren<Text>();
            for (int i = 1; i < repeats; i++)
            {
                basePrice *= ForgeItem.PRICE_MULTIPLIER;
                price += basePrice;
            }
        }
        else
        {
            Debug.LogError(string.Format("Unexpected parentPanel: {0}", parentPanel));
            return;
        }

        textObj.text = NumbersTools.Format(price);
    }

    /// <summary>
    /// Shows the cost of repeats forge-skill levels. For example, price 10 for 3 levels gives 10 +
    /// 12 + 14.4 = 36.4.
    /// </summary>
    private void UpdatePlayerForgeSkillPrice(int repeats)
    {
        double basePrice = playerForgeSkillPrice;
        double price = playerForgeSkillPrice;
        for (int i = 1; i < repeats; i++)
        {
            basePrice *= PLAYER_FORGE_SKILL_PRICE_MULTIPLIER;
            price += basePrice;
        }
        constantUpgradesPanels[0].transform.Find("BuyPrice").GetComponentInChildren<Text>().text = string.Empty + NumbersTools.Format(price);
    }

    /// <summary>
    /// Recalculates income rates. The displayed rate counts tiers with a seller and includes device
    /// perks, double profit and, when asked, the speed-up multiplier. goldPerSec, which missions
    /// and achievements receive, leaves all of those out. GoldPerSecondWithoutSellers counts every
    /// hired assistant at base rate.
    /// </summary>
    public void CountGoldPerSec(bool speedUpSkill = false)
    {
        double result = 0;
        double resultNoDI = 0;
        GoldPerSecondWithoutSellers = 0;
        // Device perks: x3 from perks[1] and x7777 from perks[3].
        int devicesMul = 1;
        if (perks[1].IsActive)
        {
            devicesMul *= 3;
        }
        if (perks[3].IsActive)
        {
            devicesMul *= 7777;

        }
        for (int i = 0; i < itemsToForge.Length; i++)
        {
            if (ownedAssistants[i].Hired)
            {
                if (ownedSellers[i])
                {
                    // A tier earns skill / durability items per second times the sell price. For
                    // example, skill 20, durability 100 and price 5 give 1 gold per second.
                    result += (ownedAssistants[i].ForgeSkill * devicesMul / itemsToForge[i].Durability) * itemsToForge[i].SellPrice;
                    resultNoDI += (ownedAssistants[i].ForgeSkill / itemsToForge[i].Durability) * itemsToForge[i].SellPrice;
                }
                // Counted for every hired assistant, seller or not.
                GoldPerSecondWithoutSellers += (ownedAssistants[i].ForgeSkill / itemsToForge[i].Durability) * itemsToForge[i].SellPrice;
            }
        }
        if (doubleProfitTime > 0)
            result *= 2;
        // Only the displayed value includes the speed-up skill; SpeedUpSkill passes true, and
        // EndSpeedUpSkill recounts without it.
        if (speedUpSkill)
            result *= SpeedUpSkillData.Multiplier;
        RefreshGoldPerSec(result);
        goldPerSec = resultNoDI;

        MissionManager.Instance.OnGPSChanged(resultNoDI);
        AchievementsManager.Instance.OnGPSChanged(resultNoDI);
    }

    #endregion Economy

    #region ReloadingTextsOnScreen

    /// <summary>
    /// Called every second by InvokeRepeating and after most gold changes outside Update.
    /// </summary>
    public void RefreshGold()
    {
        goldText.text = string.Format("{0}", NumbersTools.Format(gold));
    }

    /// <summary>
    /// Runs every three seconds. It updates the worth text and reports worth to stats, missions and
    /// achievements. The first time prestige becomes possible in this run, the prestige button
    /// blinks and a toast appears.
    /// </summary>
    public void RefreshNetWorthInfo()
    {
        netWorthText.text = NumbersTools.Format(netWorth + gold);
        StatsManager.OnNetWorthChange(netWorth + gold);

        MissionManager.Instance.OnNetWorthChanged(netWorth + gold);
        AchievementsManager.Instance.OnNetWorthChanged(StatsManager.mostNetWorth);

        // The flag on MenuButtons keeps the blink and toast to once per run.
        if (PrestigeManager.Instance.CanPrestige() && !MenuButtons.Instance.prestigeBlinkOnCurrentRun)
        {
            MenuButtons.Instance.prestigeBlinkOnCurrentRun = true;
            StartCoroutine(MenuButtons.Instance.PrestigeButtonBlink(5, 1));
            Toast.Instance.ShowToast(LocalizationText.GetText("PrestigeIncrease"), 3.5f);
        }
    }

    /// <summary>
    /// Rubies are shown as a plain integer.
    /// </summary>
    public void RefreshRubies()
    {
        rubiesText.text = string.Format("{0}", rubies);
    }

    private void RefreshGoldPerSec(double value)
    {
        gpsText.text = string.Format("{0}/{1}", NumbersTools.Format(value), "s");
    }

    /// <summary>
    /// Redraws the forge-skill panel: level and tap power (tripled while perks[0] is active, as in
    /// ForgeClick), the multiplier label and the price. MAX mode uses the cached totals instead.
    /// </summary>
    public void RefreshPlayerForgeSkill()
    {
        if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
        {
            RefreshMaxPlayerForgeSkill(PlayerForgeSkillRepsWhileMaxMultiplier, PlayerForgeSkillPriceWhileMaxMultiplier);
            return;
        }

        if (perks[0].IsActive)
        {
            constantUpgradesPanels[0].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), playerForgeSkillLevel, NumbersTools.Format(playerForgeSkillValue * 3));
        }
        else
        {
            constantUpgradesPanels[0].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), playerForgeSkillLevel, NumbersTools.Format(playerForgeSkillValue));
        }
        string tmp = currentUpgradeMultiplier.ToString();
        // Parses the digits after the leading "x", so "x10" gives 10 repeats.
        int repeats = Convert.ToInt16(tmp.Substring(1, tmp.Length - 1));
        constantUpgradesPanels[0].transform.Find("Upgrade").GetComponentInChildren<Text>().text = string.Format(LocalizationText.GetText("Upgr") + "\n{0}", currentUpgradeMultiplier.ToString());

        UpdatePlayerForgeSkillPrice(repeats);
    }

    /// <summary>
    /// Shows the MAX-mode reps as "x" plus the count, and the cached total price.
    /// </summary>
    public void RefreshMaxPlayerForgeSkill(int reps, double totalPrice)
    {
        if (perks[0].IsActive)
        {
            constantUpgradesPanels[0].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), playerForgeSkillLevel, NumbersTools.Format(playerForgeSkillValue * 3));
        }
        else
        {
            constantUpgradesPanels[0].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), playerForgeSkillLevel, NumbersTools.Format(playerForgeSkillValue));
        }
        constantUpgradesPanels[0].transform.Find("Upgrade").GetComponentInChildren<Text>().text = string.Format(LocalizationText.GetText("Upgr") + "\n{0}", "x" + reps);
        constantUpgradesPanels[0].transform.Find("BuyPrice").GetComponentInChildren<Text>().text = string.Empty + NumbersTools.Format(totalPrice);
    }

    /// <summary>
    /// Shows the marker of the tier that taps forge.
    /// </summary>
    public void RefreshForge()
    {
        actualForgeItemButton.SetActive(true);
    }

    /// <summary>
    /// Redraws every recipe panel: price, level, multiplier label and stats for unlocked tiers, and
    /// buy labels with dashes for locked ones. MAX mode uses the cached totals.
    /// </summary>
    public void RefreshRecipes()
    {
        // MAX mode shows the reps and total price computed from current gold.
        if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
        {
            for (int i = 0; i < itemsToForge.Length; ++i)
            {
                if (itemsToForge[i].Unlocked)
                {
                    string tmp = "x" + RecipeRepsWhileMaxMultiplier[i];
                    recipesPanels[i].Find("BuyPrice").GetComponentInChildren<Text>().text = NumbersTools.Format(RecipePricesWhileMaxMultiplier[i]);
                    recipesPanels[i].Find("Level").GetComponentInChildren<Text>().text = string.Format(LocalizationText.GetText("Level"), itemsToForge[i].UpgradeLevel);
                    recipesPanels[i].Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Upgrade") + tmp;
                    recipesPanels[i].Find("Info").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Durability") + ": {0}\n" + LocalizationText.GetText("SellPrice") + ": {1}", NumbersTools.Format(itemsToForge[i].Durability), NumbersTools.Format(itemsToForge[i].SellPrice));

                }
                else
                {
                    recipesPanels[i].Find("BuyPrice").GetComponentInChildren<Text>().text = NumbersTools.Format(itemsToForge[i].BuyPrice);
                    recipesPanels[i].Find("Level").GetComponentInChildren<Text>().text = string.Format(LocalizationText.GetText("Level"), itemsToForge[i].UpgradeLevel);
                    recipesPanels[i].Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Buy") + "\n" + LocalizationText.GetText("Recipe");
                    recipesPanels[i].Find("Info").GetComponent<Text>().text = LocalizationText.GetText("Durability") + ": ---\n" + LocalizationText.GetText("SellPrice") + ": ---";
                }
            }

            return;
        }

        // Multiplier name such as "x10", used for the repeat count and the button label.
        string tmp2 = currentUpgradeMultiplier.ToString();

        for (int i = 0; i < recipesPanels.Length; i++)
        {
            if (itemsToForge[i].Unlocked)
            {
                // Recipe panel index is tier + 1 for UpdatePrice.
                UpdatePrice(i + 1, Convert.ToInt16(tmp2.Substring(1, tmp2.Length - 1)), "RecipesPanel");
                recipesPanels[i].Find("Level").GetComponentInChildren<Text>().text = string.Format(LocalizationText.GetText("Level"), itemsToForge[i].UpgradeLevel);
                recipesPanels[i].Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Upgrade") + tmp2;
                recipesPanels[i].Find("Info").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Durability") + ": {0}\n" + LocalizationText.GetText("SellPrice") + ": {1}", NumbersTools.Format(itemsToForge[i].Durability), NumbersTools.Format(itemsToForge[i].SellPrice));
            }
            else
            {
                recipesPanels[i].Find("BuyPrice").GetComponentInChildren<Text>().text = NumbersTools.Format(itemsToForge[i].BuyPrice);
                recipesPanels[i].Find("Level").GetComponentInChildren<Text>().text = string.Format(LocalizationText.GetText("Level"), itemsToForge[i].UpgradeLevel);
                recipesPanels[i].Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Buy") + "\n" + LocalizationText.GetText("Recipe");
                recipesPanels[i].Find("Info").GetComponent<Text>().text = LocalizationText.GetText("Durability") + ": ---\n" + LocalizationText.GetText("SellPrice") + ": ---";
            }
        }
    }

    /// <summary>
    /// Redraws one assistant panel: an unhired assistant shows "Hire" at price 0, a hired one its
    /// level, its speed with device perks and the cost for the current multiplier. MAX mode
    /// delegates to the overload with cached values.
    /// </summary>
    public void RefreshAssistant(int level)
    {
        if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
        {
            RefreshAssistant(level, AssistantRepsWhileMaxMultiplier[level], AssistantPricesWhileMaxMultiplier[level]);
            return;
        }

        int devicesMul = 1;
        if (perks[1].IsActive)
        {
            devicesMul *= 3;
        }
        if (perks[3].IsActive)
        {
            devicesMul *= 7777;
        }
        // Hiring is free, so the price label shows 0.
        if (!ownedAssistants[level].Hired)
        {
            constantUpgradesPanels[level + 1].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), 0, "---");
            constantUpgradesPanels[level + 1].transform.Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Hire");
            constantUpgradesPanels[level + 1].transform.Find("BuyPrice").GetComponentInChildren<Text>().text = "0";
            return;
        }

        string tmp = currentUpgradeMultiplier.ToString();
        constantUpgradesPanels[level + 1].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), ownedAssistants[level].AssistantLevel, NumbersTools.Format(ownedAssistants[level].ForgeSkill * devicesMul));
        constantUpgradesPanels[level + 1].transform.Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Upgr") + "\n" + tmp;
        // The tier is passed as tier + 2, which UpdatePrice maps back.
        UpdatePrice(level + 2, Convert.ToInt16(tmp.Substring(1, tmp.Length - 1)), "PowerUpsPanel");
    }

    /// <summary>
    /// MAX-mode version of the panel redraw using reps and a total price computed elsewhere.
    /// </summary>
    public void RefreshAssistant(int tier, int reps, double totalPrice)
    {
        int devicesMul = 1;
        if (perks[1].IsActive)
        {
            devicesMul *= 3;
        }
        if (perks[3].IsActive)
        {
            devicesMul *= 7777;
        }
        if (!ownedAssistants[tier].Hired)
        {
            constantUpgradesPanels[tier + 1].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), 0, "---");
            constantUpgradesPanels[tier + 1].transform.Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Hire");
            constantUpgradesPanels[tier + 1].transform.Find("BuyPrice").GetComponentInChildren<Text>().text = "0";
            return;
        }

        string tmp = "x" + reps;
        constantUpgradesPanels[tier + 1].transform.Find("SkillValue").GetComponent<Text>().text = string.Format(LocalizationText.GetText("SkillValue"), ownedAssistants[tier].AssistantLevel, NumbersTools.Format(ownedAssistants[tier].ForgeSkill * devicesMul));
        constantUpgradesPanels[tier + 1].transform.Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Upgr") + "\n" + tmp;
        constantUpgradesPanels[tier + 1].transform.Find("BuyPrice").GetComponentInChildren<Text>().text = NumbersTools.Format(totalPrice);
    }

    /// <summary>
    /// Fills the one-time power-up panels with the cheapest unbought entries in list order and
    /// wires each Buy button to its list index. Panels left over, up to 10, show dashes and a
    /// disabled button.
    /// </summary>
    private void RefreshPowerUps()
    {
        int filledPanels = 0;
        int panelIndex = 0;
        // Stops when the panels run out, so only as many offers as there are panels are shown.
        for (int i = 0; i < SaveManager._saveData.PowerUps.Count && panelIndex < oneTimePowerUpsPanels.Count; i++)
        {
            if (!SaveManager._saveData.PowerUps[i].IsBought)
            {
                //Name and description are loaded on language choosing, because we wanted to display affected forge levels
                oneTimePowerUpsPanels[panelIndex].Find("Name").GetComponent<Text>().text = SaveManager._saveData.PowerUps[i].Name;
                oneTimePowerUpsPanels[panelIndex].Find("Description").GetComponent<Text>().text = SaveManager._saveData.PowerUps[i].Description;
                oneTimePowerUpsPanels[panelIndex].Find("BuyPrice").GetComponentInChildren<Text>().text = string.Empty + NumbersTools.Format(SaveManager._saveData.PowerUps[i].Price);

                // Old listeners are removed first; otherwise every refresh would add another
                // purchase handler to the same button.
                oneTimePowerUpsPanels[panelIndex].Find("Buy").GetComponent<Button>().onClick.RemoveAllListeners();
                // The for-loop variable is shared by all iterations, so a copy is taken and each
                // listener buys its own entry.
                int captured = i;
                oneTimePowerUpsPanels[panelIndex].Find("Buy").GetComponent<Button>().onClick.AddListener(delegate { BuyPowerUp(captured); });

                oneTimePowerUpsPanels[panelIndex].Find("Buy").GetComponent<Button>().onClick.AddListener(delegate { SfxManager.Instance.PlayGUITouch(); });

                // Tier power-ups show the tier's sprite, switching at upgrade level 50 as
                // elsewhere.
                if (SaveManager._saveData.PowerUps[i].AffectedIndex >= 0 && SaveManager._saveData.PowerUps[i].AffectedIndex < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY)
                {
                    if (itemsToForge[SaveManager._saveData.PowerUps[i].AffectedIndex].UpgradeLevel < 50)
                    {
                        oneTimePowerUpsPanels[panelIndex].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[SaveManager._saveData.PowerUps[i].AffectedIndex * 2];
                    }
                    else
                    {
                        oneTimePowerUpsPanels[panelIndex].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[SaveManager._saveData.PowerUps[i].AffectedIndex * 2 + 1];
                    }

                }
                else if (SaveManager._saveData.PowerUps[i].Type == ForgeCraftEnumerations.PowerUpType.AllItemsSellPriceMultiplier)
                {
                    // The second-to-last sprite is used for all-items power-ups, the last for
                    // power-ups with no tier.
                    oneTimePowerUpsPanels[panelIndex].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[itemsToForgeSprites.Length - 2];
                }
                else
                {
                    oneTimePowerUpsPanels[panelIndex].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[itemsToForgeSprites.Length - 1];
                }
                ++panelIndex;
            }
            // After the loop this equals the number of panels filled.
            filledPanels = panelIndex;
        }
        // Assumes ten panels for the clearing loop.
        for (int i = filledPanels; i < 10; i++)
        {
            oneTimePowerUpsPanels[i].Find("Name").GetComponent<Text>().text = "---";
            oneTimePowerUpsPanels[i].Find("Description").GetComponent<Text>().text = "---";
            oneTimePowerUpsPanels[i].Find("BuyPrice").GetComponentInChildren<Text>().text = "---";
            oneTimePowerUpsPanels[i].Find("Buy").GetComponent<Button>().interactable = false;
            oneTimePowerUpsPanels[i].Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[itemsToForgeSprites.Length - 1];
        }
    }

    /// <summary>
    /// Writes names, descriptions and prices into the perk panels and shows the level labels of the
    /// stacked perks. The doubled-prices perk at index 5 has no price label.
    /// </summary>
    public void RefreshPerks()
    {
        for (int i = 0; i < perksPanels.Length; i++)
        {
            perksPanels[i].Find("Name").GetComponent<Text>().text = perks[i].Name;
            perksPanels[i].Find("Info").GetComponentInChildren<Text>().text = perks[i].Description;
            if (i != 5)
                perksPanels[i].Find("Price").GetComponent<Text>().text = perks[i].Price.ToString();
        }
        // Stacked perks show their level once at least one level is bought.
        if (bullMarketModifier > 0)
        {
            perksPanels[4].Find("ActiveText").gameObject.SetActive(true);
            perksPanels[4].Find("ActiveText").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Level"), bullMarketModifier);
        }
        if (extraBellowsModifier > 0)
        {
            perksPanels[6].Find("ActiveText").gameObject.SetActive(true);
            perksPanels[6].Find("ActiveText").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Level"), extraBellowsModifier);
        }

    }

    /// <summary>
    /// Shows bought over total, for example "12/150".
    /// </summary>
    private void RefreshUnlockablesText()
    {
        unlockablesText.text = string.Format("{0}/{1}", unlockablesBought, POWERUPS_QUANTITY);
    }

    /// <summary>
    /// Redraws only the recipe button label, using the multiplier name for unlocked tiers and a buy
    /// label for locked ones.
    /// </summary>
    public void RefreshRecipeButtonsTexts(int level)
    { 
        if (itemsToForge[level].Unlocked)
        {
            recipesPanels[level].Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Upgrade") + currentUpgradeMultiplier.ToString();
        }
        else
        {
            recipesPanels[level].Find("Upgrade").GetComponentInChildren<Text>().text = LocalizationText.GetText("Buy") + "\n" + LocalizationText.GetText("Recipe");
        }
    }

    /// <summary>
    /// Shows the bonus the prestige manager currently offers.
    /// </summary>
    public void RefreshPrestigeButton()
    {
        prestigeButtonText.text = string.Format(LocalizationText.GetText("PrestigeEarningsBonus"), NumbersTools.Format(PrestigeManager.Instance.CurrentBenefit));
    }

    #endregion

    #region MenuHandling

    /// <summary>
    /// Opens the prestige confirmation when worth reaches the threshold. The shown reward is
    /// prestigeModifier times worth in trillions; for example, modifier 1 and worth 2e13 show 20.
    /// </summary>
    public void Prestige()
    {
        // Refused below the threshold, with the threshold shown in the toast.
        if ((netWorth + gold) < prestigeThreshold)
        {
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("PrestigeMin"), NumbersTools.Format(prestigeThreshold)), 2f);
            SfxManager.Instance.PlayErrorSound();
            return;
        }  
        CancelInvoke("ClosePrestigePanel");   //Just in case, if player touches prestige 2 times in 0.5s, because panel would disapear too quick. This shouldn't ever happened.
        // The reward is modifier times worth divided by 1e12.
        double prestigeResult = prestigeModifier * ((netWorth + gold) / 1e12);
        prestigePanel.Find("Text").GetComponent<Text>().text = string.Format(LocalizationText.GetText("PrestigeWarning"), NumbersTools.Format(prestigeResult));
        prestigePanel.gameObject.SetActive(true);
        prestigePanel.DOScale(1f, 0.35f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Handles the confirmation answer. Yes applies the prestige, raises the threshold, saves,
    /// flags the reload, deletes run data and reloads the scene; no shrinks the panel and hides it
    /// half a second later.
    /// </summary>
    public void Prestige(bool answer)
    {
        if (answer)
        {
            PrestigeManager.Instance.AddPrestige();

            // For example, threshold 1e13 with modifier 1 becomes 2e13.
            prestigeThreshold *= prestigeModifier * 2;

            StatsManager.totalPrestiges++;
            AchievementsManager.Instance.OnPrestige();

            // Saving must come before the deletion, so that rubies, stats and prestige values
            // carried into the next run are written.
            SaveGame();
            // The flag makes Start run AfterPrestigeGameSetup after the reload.
            SaveManager.SetString("prestige_load", "true");
            DeletePrestigeData();
            // Reloads the current scene, so Awake and Start run again on a new instance.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        else
        {
            prestigePanel.DOScale(0, 0.35f).SetEase(Ease.InBack);
            // Matches the 0.35-second shrink tween; Prestige cancels this call if the panel is
            // reopened in the meantime.
            Invoke("ClosePrestigePanel", 0.5f);
        }

    }

    private void ClosePrestigePanel()
    {
        prestigePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles a tap on the forge. The tap slider mirrors the chosen tier's slider and both advance
    /// by tap power over durability, tripled while perks[0] is active. Reaching the top completes
    /// an item, which may be magic, and credits gold. The counter, tutorial, missions and effects
    /// update, and the fade timer restarts.
    /// </summary>
    public void ForgeClick()
    {
        StatsManager.taps++;
        MissionManager.Instance.OnTap();
        AchievementsManager.Instance.OnTap();

        // The tap slider copies the tier's slider first, so tapping continues progress made by the
        // assistant.
        forgeSlider.value = itemsToForgePanels[(int)currentlyForgedLevel].GetComponentInChildren<Slider>().value;
        float oldForgeValue = forgeSlider.value;
        float forgeValueAdded;
        // For example, tap power 20 on durability 100 adds 0.2 per tap, so five taps finish an
        // item.
        if (perks[0].IsActive)
        {
            forgeValueAdded = (float)(playerForgeSkillValue * 3 / itemsToForge[(int)currentlyForgedLevel].Durability);
            forgeSlider.value += (float)(playerForgeSkillValue * 3 / itemsToForge[(int)currentlyForgedLevel].Durability);
            itemsToForgePanels[(int)currentlyForgedLevel].GetComponentInChildren<Slider>().value += (float)(playerForgeSkillValue * 3 / itemsToForge[(int)currentlyForgedLevel].Durability);
        }
        else
        {
            forgeValueAdded = (float)(playerForgeSkillValue / itemsToForge[(int)currentlyForgedLevel].Durability);
            forgeSlider.value += (float)(playerForgeSkillValue / itemsToForge[(int)currentlyForgedLevel].Durability);
            itemsToForgePanels[(int)currentlyForgedLevel].GetComponentInChildren<Slider>().value += (float)(playerForgeSkillValue / itemsToForge[(int)currentlyForgedLevel].Durability);
        }
        // Counts the item when this tap carries the slider from below 0.99 to 1 or more; a slider
        // that was already nearly full is not counted again.
        if ((oldForgeValue + forgeValueAdded >= 1) && (oldForgeValue < 0.99f))
        {
            forgedCounter[(int)currentlyForgedLevel]++;
        }

        // 0.999 leaves room for float rounding after repeated additions.
        if (forgeSlider.value >= 0.999f)
        {
            if (!SaveManager.HasKey("Tutorial1")) TutorialManager.SecondStep();
            bool magicItem = false;
            forgeSlider.value = 0;
            // Range(1, 101) with ints returns 1 to 100, so only 100 makes a magic item, a 1-in-100
            // chance.
            int random = UnityEngine.Random.Range(1, 101);
            if (random >= 100)
            {
                magicItem = true;
            }

            itemsToForgePanels[(int)currentlyForgedLevel].transform.Find("ReadyToSell").gameObject.SetActive(false);
            StartCoroutine(NotifHideUtil((int)currentlyForgedLevel));
            // Finishing by tap clears the notice and re-arms it for the next full slider.
            forgeSwipeAllowed[(int)currentlyForgedLevel] = true;

            if (magicItem)
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("MagicItem"), 1.5f);
                SfxManager.Instance.PlayMagicItemSound();
                explosionParticle.Play();
                StatsManager.totalMagicItemsForged++;
            }

            // Magic and double profit multiply together in ReturnAddedGold.
            double added;
            if (doubleProfitTime > 0)
            {
                added = ReturnAddedGold(itemsToForge[(int)currentlyForgedLevel].SellPrice, magicItem, true);
            }
            else
            {
                added = ReturnAddedGold(itemsToForge[(int)currentlyForgedLevel].SellPrice, magicItem);
            }

            // The tutorial advances once the player has 50 gold at this step, and skips ahead if
            // the first tier already has a seller.
            if (SaveManager.HasKey("Tutorial3") && !SaveManager.HasKey("Tutorial4") && gold >= 50)
            {
                TutorialManager.FifthStep();
                TutorialSliderTweener.Instance.SlideUp();

                if (ownedSellers[0])
                {
                    TutorialManager.SixthStep();
                }
            }

            SfxManager.Instance.PlayHammerHit();
            MissionManager.Instance.OnItemForged();

            // The income cloud appears above the touch point, 50 units up, or at the canvas origin
            // when no touch is active.
            if (Input.touchCount > 0)
            {
                Vector3 touchWorldPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                Vector2 tmpVector = InfoCloud.WorldToCanvasPosition(mainCanvas, Camera.main, touchWorldPosition);
                tmpVector += (Vector2.up * 50);
                InfoCloud.ShowIncomeCloud(NumbersTools.Format(added), tmpVector);
                InfoCloud.ShowSparkles();
            }
            else
            {
                InfoCloud.ShowIncomeCloud(NumbersTools.Format(added), Vector2.zero);
                InfoCloud.ShowSparkles();
            }

            // The tier's slider is emptied so the assistant starts the next item.
            itemsToForgePanels[(int)currentlyForgedLevel].GetComponentInChildren<Slider>().value = 0;

        }

        //Hidding slider
        if (playerForgeSkillValue < itemsToForge[(int)currentlyForgedLevel].Durability)
        {
            // The slider is made visible only when one tap cannot finish an item; with tap power
            // at or above durability it stays hidden.
            foreach (Image image in forgeSlider.GetComponentsInChildren<Image>())
            {
                image.color = Color.white;
            }
        }
        // Restarting the fade means the slider disappears 1.5 seconds after the last tap.
        StopCoroutine(sliderFadeOutCoroutine);
        sliderFadeOutCoroutine = SliderPreFadeOut();
        StartCoroutine(sliderFadeOutCoroutine);
    }

    /// <summary>
    /// Sets x1, x10 or x100 from 0, 1 or 2; larger values select MAX. It updates the toggle
    /// buttons, stops the MAX refresher and redraws all prices and labels.
    /// </summary>
    public void SetUpgradeMultiplier(int value)
    {
        // Values above 2 are handled by SetMaxUpgradeMultiplier.
        if (value > 2)
        {
            SetMaxUpgradeMultiplier();
            return;
        }

        currentUpgradeMultiplier = (ForgeCraftEnumerations.UpgradeMultiplier)value;
        // The previous multiplier wraps, so 0 points back to MAX (3). Its buttons are the ones
        // shuffled.
        ForgeCraftEnumerations.UpgradeMultiplier previousMultiplier = (ForgeCraftEnumerations.UpgradeMultiplier)(value == 0 ? 3 : value - 1);
        BuyMultiplierButton.Shuffle(multiplierPanelAssistants.transform.Find(previousMultiplier.ToString()));
        BuyMultiplierButton.Shuffle(multiplierPanelRecipes.transform.Find(previousMultiplier.ToString()));

        // Leaving MAX stops the refresher so it no longer overwrites prices.
        if (MaxRefresherCoroutine != null)
        {
            StopCoroutine(MaxRefresherCoroutine);
            MaxRefresherCoroutine = null;
        }

        RefreshRecipes();
        RefreshPlayerForgeSkill();
        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; ++i)
        {
            RefreshAssistant(i);
            RefreshRecipeButtonsTexts(i);
        }
    }

    /// <summary>
    /// Enters MAX mode, where each buy spends as many levels as gold allows. A refresher recomputes
    /// the totals every half second for whichever panel is open.
    /// </summary>
    public void SetMaxUpgradeMultiplier()
    {
        currentUpgradeMultiplier = ForgeCraftEnumerations.UpgradeMultiplier.MAX;
        ForgeCraftEnumerations.UpgradeMultiplier previousMultiplier = ForgeCraftEnumerations.UpgradeMultiplier.x100;
        BuyMultiplierButton.Shuffle(multiplierPanelAssistants.transform.Find(previousMultiplier.ToString()));
        BuyMultiplierButton.Shuffle(multiplierPanelRecipes.transform.Find(previousMultiplier.ToString()));

        // A refresher that is already running is kept. With neither the recipes nor the forge
        // panel open, none starts.
        if (MaxRefresherCoroutine == null)
        {
            if (MenuButtons.Instance.IsRecipesPanelActive())
            {
                MaxRefresherCoroutine = StartCoroutine(MaxUpgradeMultiplierRefresher(refreshAssistants: false));
            }
            else if (MenuButtons.Instance.IsForgePanelActive())
            {
                MaxRefresherCoroutine = StartCoroutine(MaxUpgradeMultiplierRefresher(refreshAssistants: true));
            }
        }
    }

    /// <summary>
    /// Counts how many consecutive levels current gold buys and what they cost in total. For
    /// example, base price 10, growth 1.2 and 40 gold buy 10, 12 and 14.4, which is 3 reps for
    /// 36.4, leaving 3.6 below the next 17.28.
    /// </summary>
    public double CountItemPrice(double baseExponent, double basePrice, double ownedGold, out int reps)
    {
        double returnPrice = 0;
        double actualPrice = basePrice;
        reps = 0;

        // With too little gold, reps is 0 and the single price is returned, so callers that
        // compare gold to price reject the purchase.
        if (ownedGold < basePrice)
        {
            return basePrice;
        }

        // Each step takes the current price from gold and raises the next price by the growth
        // factor.
        for (; (ownedGold - actualPrice) >= 0; ownedGold -= actualPrice, actualPrice *= baseExponent)
        {
            ++reps;
            returnPrice += actualPrice;
        }

        return returnPrice;
    }

    /// <summary>
    /// Recomputes MAX totals for every recipe from current gold, then redraws the recipes.
    /// </summary>
    public void CountRecipesMaxPrices()
    {
        for (int i = 0; i < itemsToForgePanels.Length; ++i)
        {
            RecipePricesWhileMaxMultiplier[i] = CountItemPrice(ForgeItem.PRICE_MULTIPLIER, itemsToForge[i].BuyPrice, gold, out RecipeRepsWhileMaxMultiplier[i]);
        }
        RefreshRecipes();
    }

    /// <summary>
    /// Recomputes MAX totals for the player's forge skill and every assistant, then redraws their
    /// panels.
    /// </summary>
    public void CountAssistantsMaxPrices()
    {
        PlayerForgeSkillPriceWhileMaxMultiplier = CountItemPrice(PLAYER_FORGE_SKILL_PRICE_MULTIPLIER, playerForgeSkillPrice, gold, out PlayerForgeSkillRepsWhileMaxMultiplier);
        for (int i = 0; i < ownedAssistants.Length; ++i)
        {
            AssistantPricesWhileMaxMultiplier[i] = CountItemPrice(Assistant.PRICE_MULTIPLIER, ownedAssistants[i].UpgradePrice, gold, out AssistantRepsWhileMaxMultiplier[i]);
            RefreshAssistant(i, AssistantRepsWhileMaxMultiplier[i], AssistantPricesWhileMaxMultiplier[i]);
        }
        RefreshMaxPlayerForgeSkill(PlayerForgeSkillRepsWhileMaxMultiplier, PlayerForgeSkillPriceWhileMaxMultiplier);
    }

    /// <summary>
    /// Runs until SetUpgradeMultiplier stops it, recomputing every half real second so MAX totals
    /// follow income.
    /// </summary>
    public IEnumerator MaxUpgradeMultiplierRefresher(bool refreshAssistants)
    {
        if (refreshAssistants)
        {
            while (true)
            {
                CountAssistantsMaxPrices();
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
        else
        {
            while (true)
            {
                CountRecipesMaxPrices();
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
    }

    /// <summary>
    /// Buys unbought power-ups in list order while a local copy of gold covers their prices. Tier
    /// power-ups are skipped when IsAvailable rejects them for the tier's hired and unlocked state.
    /// The toast reports how many were bought.
    /// </summary>
    public void BuyAllAvailablePowerUps()
    {
        // A local gold copy tracks what remains after each purchase; BuyPowerUp itself still
        // checks and subtracts the real gold.
        double tmpGold = gold;
        int boughtAmount = 0;
        PowerUp p;
        for (int i = 0; i < SaveManager._saveData.PowerUps.Count; i++)
        {
            p = SaveManager._saveData.PowerUps[i];
            if (p.IsBought)
            {
                continue;
            }

            // The list is sorted by price, so the first unaffordable entry means no later one is
            // affordable.
            if (tmpGold < p.Price)
            {
                break;
            }

            // Global power-ups (index -1) need no tier check.
            if (p.AffectedIndex >= 0 && p.AffectedIndex < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY)
            {
                if (p.IsAvailable(ownedAssistants[p.AffectedIndex].Hired, itemsToForge[p.AffectedIndex].Unlocked))
                {
                    BuyPowerUp(i);
                    ++boughtAmount;
                    tmpGold -= SaveManager._saveData.PowerUps[i].Price;
                }
            }
            else
            {
                BuyPowerUp(i);
                ++boughtAmount;
                tmpGold -= SaveManager._saveData.PowerUps[i].Price;
            }
        }
        Toast.Instance.ShowToast(boughtAmount > 0 ? string.Format(LocalizationText.GetText("BoughtImprovements"), boughtAmount) : LocalizationText.GetText("NoImprovementsAvailable"), 2.5f);
    }

    /// <summary>
    /// Selects the tier for taps from a 1-based level, moving the marker. An unexpected level logs
    /// an error and keeps the previous tier.
    /// </summary>
    public void ChooseForgingLevel(int level)
    {
        actualForgeItemButton.SetActive(false);
        switch (level)
        {
            case 1:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level01;
                break;
            case 2:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level02;
                break;
            case 3:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level03;
                break;
            case 4:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level04;
                break;
            case 5:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level05;
                break;
            case 6:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level06;
                break;
            case 7:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level07;
                break;
            case 8:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level08;
                break;
            case 9:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level09;
                break;
            case 10:
                currentlyForgedLevel = ForgeCraftEnumerations.ForgingLevel.Level10;
                break;
            // The previous tier stays selected and its marker is shown again.
            default:
                Debug.LogError("Warning: actualForgeItem equals null!");
                break;
        }

        actualForgeItemButton = itemsToForgePanels[(int)currentlyForgedLevel].transform.Find("ForgeThis").gameObject;
        actualForgeItemButton.SetActive(true);
    }

    /// <summary>
    /// Sells every tier whose slider is full.
    /// </summary>
    public void SellForgeItems()
    {
        for (int i = 0; i < itemsToForgePanels.Length; i++)
        {
            if (itemsToForgePanels[i].transform.Find("Slider").GetComponent<Slider>().value >= 1)
            {
                SellForgeItem(i);
            }
        }
    }

    /// <summary>
    /// Sells one finished item: the slider is emptied, the notice hidden, the tier re-armed and its
    /// price credited, doubled during double profit.
    /// </summary>
    public void SellForgeItem(int index)
    {
        itemsToForgePanels[index].GetComponentInChildren<Slider>().value = 0;
        itemsToForgePanels[index].transform.Find("ReadyToSell").gameObject.SetActive(false);
        StartCoroutine(NotifHideUtil(index));
        // Re-arms the tier so the next full slider raises its notice again.
        forgeSwipeAllowed[index] = true;
        if (doubleProfitTime > 0)
        {
            AddGold(itemsToForge[index].SellPrice, false, true);
        }
        else
        {
            AddGold(itemsToForge[index].SellPrice);
        }
        // AddGold already refreshes the text here, so this is a second refresh.
        RefreshGold();
        SfxManager.Instance.PlayOpenCashSound();
    }

    /// <summary>
    /// Shrinks the notice over 0.35 seconds and deactivates it after 0.5.
    /// </summary>
    private IEnumerator NotifHideUtil(int index)
    {
        Transform tmpTransform = itemsToForgePanels[index].transform.Find("Notif").transform;
        // Stops any running scale tween on the notice, such as its pop-in, so the shrink is not
        // overridden.
        tmpTransform.DOKill();
        tmpTransform.DOScale(0f, 0.35f).SetEase(Ease.InBack);
        yield return new WaitForSeconds(0.5f);
        itemsToForgePanels[index].transform.Find("Notif").gameObject.SetActive(false);
    }

    /// <summary>
    /// Cycles the label x1, x10, x100 and back to x1, showing the matching price.
    /// </summary>
    public void ChangeForgeSkillBuyingMultiplier(Text multiplierText)
    {
        if (multiplierText.text == "x1")
        {
            multiplierText.text = "x10";
            UpdatePlayerForgeSkillPrice(10);
        }
        else if (multiplierText.text == "x10")
        {
            multiplierText.text = "x100";
            UpdatePlayerForgeSkillPrice(100);
        }
        else if (multiplierText.text == "x100")
        {
            multiplierText.text = "x1";
            UpdatePlayerForgeSkillPrice(1);
        }
    }

    /// <summary>
    /// Buys forge-skill levels for the current multiplier. Each level adds 20 skill and raises the
    /// price by 1.2. For example, x10 from price 10 costs about 259.6, adds 200 skill and leaves
    /// the next price near 61.9. MAX mode uses the cached reps and total.
    /// </summary>
    public void UpgradeForgeSkill()
    {
        double singlePrice = playerForgeSkillPrice;
        double price = playerForgeSkillPrice;
        int reps = 0;
        // In MAX mode, cached reps of 0 come with the single price, which gold cannot cover, so
        // nothing is bought.
        if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
        {
            reps = PlayerForgeSkillRepsWhileMaxMultiplier;
            price = PlayerForgeSkillPriceWhileMaxMultiplier;
        }
        else
        {
            // Same geometric sum as UpdatePlayerForgeSkillPrice.
            string tmp = currentUpgradeMultiplier.ToString();
            reps = Convert.ToInt16(tmp.Substring(1, tmp.Length - 1));
            for (int i = 1; i < reps; i++)
            {
                singlePrice *= PLAYER_FORGE_SKILL_PRICE_MULTIPLIER;
                price += singlePrice;
            }

        }
        // A tutorial step fires on the first upgrade made after the first tutorial step.
        if (gold >= price)
        {
            if (!SaveManager.HasKey("Tutorial2") && SaveManager.HasKey("Tutorial1"))
            {
                TutorialManager.ThirdStep();
            }

            SubtractGold(price);
            // Spent gold moves into netWorth, so worth is unchanged by buying.
            netWorth += price;
            // Advances skill and price one level at a time so the final price matches buying the
            // levels singly.
            for (int i = 0; i < reps; i++)
            {
                playerForgeSkillValueField += PlayerForgeSkillBaseSkill;
                playerForgeSkillPrice *= PLAYER_FORGE_SKILL_PRICE_MULTIPLIER;
            }
            playerForgeSkillLevel += reps;
            StatsManager.playerForgeSkillUpgrades += reps;

            // In MAX mode the totals are recomputed from the reduced gold; otherwise the panel is
            // redrawn.
            if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
            {
                CountAssistantsMaxPrices();
            }
            else
            {
                RefreshPlayerForgeSkill();
            }
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughGold"), 2f);
            SfxManager.Instance.PlayErrorSound();
        }
    }

    /// <summary>
    /// Takes a 1-based tier. A locked recipe is refused. An unhired assistant is hired for free. A
    /// hired one is upgraded for the current multiplier's total cost, or the cached MAX total. The
    /// panel and income rate are then redrawn.
    /// </summary>
    public void UpgradeAssistant(int level)
    {
        if (itemsToForge[level - 1].Unlocked)
        {
            // Hiring costs nothing and counts as one assistant upgrade for stats.
            if (!ownedAssistants[level - 1].Hired)
            {
                ownedAssistants[level - 1].Hire();
                StatsManager.assistantsUpgradesBought++;

                // Hiring changes the MAX totals, so they are recomputed.
                if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                {
                    CountAssistantsMaxPrices();
                }

                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, string.Format("Assistant tier {0} hired", level));

                if (SaveManager.HasKey("Tutorial2") && !SaveManager.HasKey("Tutorial3") && level - 1 == 0)
                {
                    TutorialManager.FourthStep();
                }
            }
            else
            {
                // Same geometric sum as the displayed price, using the assistant's growth factor.
                int reps = 0;
                double singlePrice = ownedAssistants[level - 1].UpgradePrice;
                double price = ownedAssistants[level - 1].UpgradePrice;
                if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                {
                    price = AssistantPricesWhileMaxMultiplier[level-1];
                    reps = AssistantRepsWhileMaxMultiplier[level - 1];
                }
                else
                {
                    string tmp = currentUpgradeMultiplier.ToString();
                    reps = Convert.ToInt16(tmp.Substring(1, tmp.Length - 1));
                    for (int i = 1; i < reps; i++)
                    {
                        singlePrice *= Assistant.PRICE_MULTIPLIER;
                        price += singlePrice;
                    }
                }

                // Upgrades go one at a time, so each raises the price that the next level starts
                // from.
                if (gold >= price)
                {
                    if (SaveManager.HasKey("Tutorial2") && !SaveManager.HasKey("Tutorial3") && level - 1 == 0)
                    {
                        TutorialManager.FourthStep();
                    }

                    SubtractGold(price);
                    netWorth += price;

                    for (int i = 0; i < reps; i++)
                    {
                        ownedAssistants[level - 1].Upgrade();
                    }
                    StatsManager.assistantsUpgradesBought += reps;

                    if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                    {
                        CountAssistantsMaxPrices();
                    }
                }
                else
                {
                    Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughGold"), 2f);
                    SfxManager.Instance.PlayErrorSound();
                }
            }
            // Redrawn whether or not the purchase succeeded.
            RefreshAssistant(level - 1);
            CountGoldPerSec();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("LockedNoRecipe"), 2.5f);
            SfxManager.Instance.PlayErrorSound();
        }
    }

    /// <summary>
    /// Buys one power-up by its list index. Assistant power-ups need the tier's assistant hired,
    /// and tier item power-ups need the recipe unlocked. With enough gold the price moves to
    /// netWorth, the entry is marked bought and its effect applies. Afterwards the panels are
    /// refilled and the stats counted.
    /// </summary>
    public void BuyPowerUp(int powerUpIndex)
    {
        int unlockableIndex = powerUpIndex;
        bool bought = false;
        ForgeCraftEnumerations.PowerUpType powerUpId = SaveManager._saveData.PowerUps[unlockableIndex].Type;

        // Assistant multipliers apply to a hired assistant only.
        if (powerUpId == ForgeCraftEnumerations.PowerUpType.AssistantSkillMultiplier ||
            powerUpId == ForgeCraftEnumerations.PowerUpType.AssistantPriceMultiplier)
        {
            if (!ownedAssistants[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].Hired)
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("HireFirst"), 2f);
                SfxManager.Instance.PlayErrorSound();
                return;
            }
        }

        // Item multipliers and sellers apply to an unlocked recipe only.
        if (powerUpId == ForgeCraftEnumerations.PowerUpType.ItemBuyPriceMultiplier ||
            powerUpId == ForgeCraftEnumerations.PowerUpType.DurabilityMultiplier ||
            powerUpId == ForgeCraftEnumerations.PowerUpType.SellPriceMultiplier ||
            powerUpId == ForgeCraftEnumerations.PowerUpType.Seller)
        {
            if (!itemsToForge[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].Unlocked)
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("RecipeFirst"), 2f);
                SfxManager.Instance.PlayErrorSound();
                return;
            }
        }

        if (gold >= SaveManager._saveData.PowerUps[unlockableIndex].Price)
        {
            SubtractGold(SaveManager._saveData.PowerUps[unlockableIndex].Price);
            // The price is added to netWorth, as with every purchase.
            netWorth += SaveManager._saveData.PowerUps[unlockableIndex].Price;
            // Marked bought before the effect is applied; RefreshPowerUps then skips it.
            SaveManager._saveData.PowerUps[unlockableIndex].IsBought = true;

            switch (powerUpId)
            {
                case ForgeCraftEnumerations.PowerUpType.Seller:
                    if (SaveManager.HasKey("Tutorial4") && !SaveManager.HasKey("Tutorial5") && SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex == 0)
                    {
                        TutorialManager.SixthStep();
                    }
                    // Owning a seller switches the tier to auto-selling and shows its badge.
                    ownedSellers[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex] = true;
                    RefreshForge();
                    CountGoldPerSec();
                    itemsToForgePanels[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].transform.Find("Auto").gameObject.SetActive(true);
                    break;
                case ForgeCraftEnumerations.PowerUpType.AssistantSkillMultiplier:
                    ownedAssistants[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].ForgeSkillPowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    RefreshAssistant(SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex);
                    CountGoldPerSec();
                    break;
                case ForgeCraftEnumerations.PowerUpType.AssistantPriceMultiplier:
                    ownedAssistants[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].UpgradePricePowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    RefreshAssistant(SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex);
                    break;
                case ForgeCraftEnumerations.PowerUpType.SellPriceMultiplier:
                    itemsToForge[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].SellPricePowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    RefreshRecipes();
                    CountGoldPerSec();
                    break;
                case ForgeCraftEnumerations.PowerUpType.DurabilityMultiplier:
                    itemsToForge[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].DurabilityPowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    RefreshRecipes();
                    CountGoldPerSec();
                    break;
                case ForgeCraftEnumerations.PowerUpType.PlayerForgeSkill:
                    playerForgeSkillValuePowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    RefreshPlayerForgeSkill();
                    break;
                case ForgeCraftEnumerations.PowerUpType.SpeedUpSkillUpgrade:
                    // The first speed-up upgrade makes the skill available at its current
                    // multiplier. Every later one adds 2.5, so from x10 the sequence is x10,
                    // x12.5, x15.
                    if (!SpeedUpSkillData.Available)
                    {
                        SpeedUpSkillData.Available = true;
                        speedUpSkillButton.interactable = true;
                    }
                    else
                    {
                        // The multiplier becomes the time scale when the skill is used.
                        SpeedUpSkillData.Multiplier += 2.5f;
                    }
                    speedUpSkillButton.GetComponentInChildren<Text>().text = string.Format("x{0}", SpeedUpSkillData.Multiplier);
                    break;
                case ForgeCraftEnumerations.PowerUpType.ItemBuyPriceMultiplier:
                    itemsToForge[SaveManager._saveData.PowerUps[unlockableIndex].AffectedIndex].BuyPricePowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    RefreshRecipes();
                    break;
                case ForgeCraftEnumerations.PowerUpType.AllItemsSellPriceMultiplier:
                    // Applies to every tier, locked ones included, which is why SaveGame persists
                    // this multiplier for locked tiers.
                    foreach (var item in itemsToForge)
                    {
                        item.SellPricePowerUpsMultiplier *= SaveManager._saveData.PowerUps[unlockableIndex].Value;
                    }
                    RefreshRecipes();
                    CountGoldPerSec();
                    break;
                default:
                    Debug.LogError("Not recognized PowerUpId: " + powerUpId);
                    break;
            }

            bought = true;
            ++unlockablesBought;
            RefreshPowerUps();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughGold"), 2f);
            SfxManager.Instance.PlayErrorSound();
        }

        // Stats and missions count only completed purchases.
        if (bought)
        {
            ++StatsManager.powerUpsBought;
            MissionManager.Instance.OnUnlockableBought();
            RefreshUnlockablesText();
        }
    }

    /// <summary>
    /// Takes a 1-based tier. An unlocked recipe is upgraded by the current multiplier's reps, each
    /// rep also counted as a forge upgrade. The tier's sprites switch at level 50. A locked recipe
    /// is unlocked at its buy price; if it is higher than the current tier, it becomes the tier
    /// that taps forge.
    /// </summary>
    public void UpgradeForgeItem(int level)
    {
        if (itemsToForge[level - 1].Unlocked)
        {
            int reps = 0;
            double singlePrice = itemsToForge[level - 1].BuyPrice;
            double price = itemsToForge[level - 1].BuyPrice;
            // MAX mode spends the cached totals; otherwise the same geometric sum as the displayed
            // price.
            if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
            {
                price = RecipePricesWhileMaxMultiplier[level - 1];
                reps = RecipeRepsWhileMaxMultiplier[level - 1];
            }
            else
            {
                string tmp = currentUpgradeMultiplier.ToString();
                reps = Convert.ToInt16(tmp.Substring(1, tmp.Length - 1));
                for (int i = 1; i < reps; i++)
                {
                    singlePrice *= ForgeItem.PRICE_MULTIPLIER;
                    price += singlePrice;
                }
            }

            if (gold >= price)
            {
                SubtractGold(price);
                // The price is added to netWorth, as with every purchase.
                netWorth += price;

                for (int i = 0; i < reps; i++)
                {
                    itemsToForge[level - 1].Upgrade();
                    ForgeManager.Instance.OnItemUpgraded();
                }

                StatsManager.recipesUpgradesBought += reps;

                // Crossing level 50 changes this tier's sprite in the power-up panels too, so they
                // are refilled. For example, going from 45 to 55 with x10 passes the check because
                // 55 - 10 is below 50.
                if ((itemsToForge[level - 1].UpgradeLevel >= 50) && ((itemsToForge[level - 1].UpgradeLevel - reps) < 50))
                {
                    RefreshPowerUps();
                }

                // Sprite i*2 below level 50, i*2+1 from 50 on; the assistant panel for 1-based
                // level is constantUpgradesPanels[level].
                if (itemsToForge[level - 1].UpgradeLevel < 50)
                {
                    itemsToForgePanels[level - 1].GetComponent<Image>().sprite = itemsToForgeSprites[(level - 1) * 2];
                    recipesPanels[level - 1].transform.Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[(level - 1) * 2];
                    constantUpgradesPanels[level].transform.Find("ItemIcon").GetComponent<Image>().sprite = itemsToForgeSprites[(level - 1) * 2];
                }
                else
                {
                    itemsToForgePanels[level - 1].GetComponent<Image>().sprite = itemsToForgeSprites[(level - 1) * 2 + 1];
                    recipesPanels[level - 1].transform.Find("Image").GetComponent<Image>().sprite = itemsToForgeSprites[(level - 1) * 2 + 1];
                    constantUpgradesPanels[level].transform.Find("ItemIcon").GetComponent<Image>().sprite = itemsToForgeSprites[(level - 1) * 2 + 1];
                }

                MissionManager.Instance.OnItemUpgraded(itemsToForge[level - 1].UpgradeLevel, level - 1);
                if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                {
                    CountRecipesMaxPrices();
                }
                else
                {
                    RefreshRecipes();
                }
                CountGoldPerSec();

                if (SaveManager.HasKey("Tutorial5") && !SaveManager.HasKey("Tutorial6") && level - 1 == 0)
                {
                    TutorialManager.SeventhStep();
                }
            }
            else
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughGold"), 2f);
                SfxManager.Instance.PlayErrorSound();
            }
        }
        else
        {
            // Unlocking costs the single buy price regardless of the multiplier.
            if (gold >= itemsToForge[level - 1].BuyPrice)
            {
                SubtractGold(itemsToForge[level - 1].BuyPrice);
                netWorth += itemsToForge[level - 1].BuyPrice;
                RefreshGold();
                itemsToForge[level - 1].Unlock();
                RefreshForge();
                itemsToForgePanels[level - 1].transform.Find("Slider").gameObject.SetActive(true);
                itemsToForgePanels[level - 1].GetComponent<Button>().interactable = true;
                // Only a higher tier takes over the forge; unlocking a lower one leaves the choice
                // alone.
                if (level - 1 > (int)currentlyForgedLevel)
                {
                    ChooseForgingLevel(level);   //When unlocking next item, we want it to forge
                }

                StatsManager.recipesUpgradesBought++;
                ForgeManager.Instance.OnItemUpgraded();
                MissionManager.Instance.OnItemUpgraded(1, level - 1);   //Level 1

                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, string.Format("Recipe {0} unlocked", level));

                if (currentUpgradeMultiplier == ForgeCraftEnumerations.UpgradeMultiplier.MAX)
                {
                    CountRecipesMaxPrices();
                }
                else
                {
                    RefreshRecipes();
                }
                CountGoldPerSec();
            }
            else
            {
                Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughGold"), 2f);
                SfxManager.Instance.PlayErrorSound();
            }

        }
    }

    /// <summary>
    /// Speeds the game up by setting the time scale to the skill's multiplier for its duration in
    /// real seconds. The button is disabled and the cooldown starts. The displayed rate includes
    /// the multiplier until the skill ends. The skill's duration is taken off the double-profit
    /// time.
    /// </summary>
    public void SpeedUpSkill()
    {
        StatsManager.totalSkillUses++;
        // Time.deltaTime grows with the time scale, so Update fills assistant sliders faster.
        Time.timeScale = SpeedUpSkillData.Multiplier;
        speedUpSkillButton.interactable = false;
        CountGoldPerSec(true);
        // Uses real time, so the sped-up clock does not shorten the skill.
        StartCoroutine(EndSpeedUpSkill(SpeedUpSkillData.Duration));
        SpeedUpSkillData.TimeLeft = SpeedUpSkillData.ReloadTime;
        StartCoroutine(ReloadSpeedUpSkill());
        // Update's double-profit countdown pauses while the time scale is not 1, so the skill's
        // duration is subtracted here in one step.
        doubleProfitTime -= SpeedUpSkillData.Duration;

        AchievementsManager.Instance.OnSkillUse();
        MissionManager.Instance.OnSkillUse();
    }

    /// <summary>
    /// Waits in real time, then restores the normal rate display and time scale.
    /// </summary>
    private IEnumerator EndSpeedUpSkill(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        CountGoldPerSec();
        Time.timeScale = 1;
    }

    /// <summary>
    /// Shows the cooldown as minutes and seconds, counting down one real second per step. It then
    /// re-enables the button and shows the multiplier again.
    /// </summary>
    private IEnumerator ReloadSpeedUpSkill()
    {
        if (!SpeedUpSkillData.Available)
            yield return null;

        // TimeLeft is lowered by one after each real second, so 1800 shows "30:00" first.
        while (SpeedUpSkillData.TimeLeft > 0)
        {
            // For example, 125 seconds left gives 2 minutes and 5 seconds, shown "02:05".
            int timeLeft = (int)SpeedUpSkillData.TimeLeft;
            int min = timeLeft / 60;
            timeLeft -= min * 60;
            int sec = timeLeft;

            speedUpSkillButton.GetComponentInChildren<Text>().text = string.Format("{0}:{1}", min.ToString("D2"), sec.ToString("D2"));

            yield return new WaitForSecondsRealtime(1f);
            SpeedUpSkillData.TimeLeft -= 1;
        }
        speedUpSkillButton.interactable = true;
        speedUpSkillButton.GetComponentInChildren<Text>().text = string.Format("x{0}", SpeedUpSkillData.Multiplier);
    }

    /// <summary>
    /// Waits 1.5 real seconds before fading. ForgeClick stops this coroutine on every tap, so the
    /// wait restarts.
    /// </summary>
    private IEnumerator SliderPreFadeOut()
    {
        yield return new WaitForSecondsRealtime(1.5f);
        StartCoroutine(SliderFadeOut());
    }

    /// <summary>
    /// Lowers the alpha of every slider image by 0.15 every 1/32 real second until the first image
    /// is nearly transparent; from full alpha that takes seven steps.
    /// </summary>
    private IEnumerator SliderFadeOut()
    {
        yield return new WaitForSecondsRealtime(0.03125f);
        foreach (Image image in forgeSlider.GetComponentsInChildren<Image>())
        {
            // Alpha can drop below zero on the last step; the check below ends the loop once it
            // does.
            image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a - 0.15f);
        }
        if (forgeSlider.GetComponentInChildren<Image>().color.a >= 0.001f)
        {
            StartCoroutine(SliderFadeOut());
        }

    }
    /// <summary>
    /// Opens the leaderboard UI when a Leaderboards object exists in the scene, otherwise only
    /// logs.
    /// </summary>
    public void ShowLeaderboards()
    {
        if (FindObjectOfType<Leaderboards>() != null)
        {
            FindObjectOfType<Leaderboards>().ShowLeaderboardUI();
        }
        else
        {
            Debug.Log("Leaderboards object null");
        }
    }

    /// <summary>
    /// Starts a sign-in through the Leaderboards object, used here for cloud saves.
    /// </summary>
    public void CloudSave()
    {
        if (FindObjectOfType<Leaderboards>() != null)
        {
            FindObjectOfType<Leaderboards>().LogIn();
        }
        else
        {
            Debug.Log("Leaderboards object null");
        }
    }

    #endregion

    /// <summary>
    /// Wrapper so UI buttons can play the touch sound through this object.
    /// </summary>
    public void PlayGUITouch()
    {
        SfxManager.Instance.PlayGUITouch();
    }

    /// <summary>
    /// Plays the slider sound only after the settings setup is done.
    /// </summary>
    public void PlaySliderTouch()
    {
        if (SettingsMenu.setupDone)
        {
            SfxManager.Instance.PlaySliderTouch();
        }
    }

    #region TemporaryCodes

    /// <summary>
    /// Test helper that credits gold directly.
    /// </summary>
    public void TMP_ADDGOLD(int amount)
    {
        AddGold(amount);
        RefreshGold();
    }
    public void TMP_ADDMUCHGOLD(int loops)
    {
        AddGold(10e14);
    }

    /// <summary>
    /// Test helper that adds 10e62 gold.
    /// </summary>
    public void TMP_ADDVERYMUCHGOLD()
    {
        AddGold(10e62);
        RefreshGold();
    }

    public void TMP_TOASTTEST()
    {
        Toast.Instance.ShowToast("" + UnityEngine.Random.Range(0f, 100f), 3f);
    }

    /// <summary>
    /// Test helper that starts 15 seconds of double profit with the banner and a recount when it
    /// ends.
    /// </summary>
    public void TMP_DOUBLETIME()
    {
        doubleProfitTime = 15;  //15s
        ForgeNotify.Instance.SwipeIn();
        Toast.Instance.ShowToast("Done - dt", 1f);
        CountGoldPerSec();
        StartCoroutine(DelayedRefreshGps(15));
    }

    /// <summary>
    /// Test helper that ends double profit at once.
    /// </summary>
    public void TMP_NODOUBLETIME()
    {
        doubleProfitTime = 0;
        Toast.Instance.ShowToast("Done - no dt", 1f);
        CountGoldPerSec();
    }

    /// <summary>
    /// Test helper that adds 5000 rubies.
    /// </summary>
    public void TMP_ADDRUBIES()
    {
        rubies += 5000;
        RefreshRubies();
    }

    /// <summary>
    /// Test helper that schedules a local notification with the given text.
    /// </summary>
    public void TMP_ScheduleNotification(string title, string message)
    {
        NotificationHandler.SheduleNotification(title, message, 5);
    }
    public void TMP_ScheduleNotification()
    {
        NotificationHandler.SheduleNotification("MyClicker - Notification", "Test", 5);
    }

    /// <summary>
    /// Deletes every saved key and reloads the scene, so Start finds no keys and runs
    /// FirstGameSetup.
    /// </summary>
    public void TMP_NEWGAME()
    {
        SaveManager.DeleteAll();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Opens the ad mediation test suite of the Heyzap library.
    /// </summary>
    public void TMP_ADSTEST()
    {
        Heyzap.HeyzapAds.ShowMediationTestSuite();
    }
    #endregion
}
