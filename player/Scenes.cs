// The four scenes, built in code: every object, field, child and array the scripts look up.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    // 0: loading screen and the objects kept across scenes (SaveManager first: others read saves in Awake).
    public static void StartScene()
    {
        // Both hooks are nulled here. The main scene points them at GameManager's touch sounds,
        // and the two mini-game scenes point them at SfxManager.
        B.Sound = B.SliderSound = null;
        B.Add<SaveManager>("SaveManager");
        // The AudioManager object carries an AudioSource and gets its two theme clips, main and
        // minigame, right after creation.
        var am = B.Obj("AudioManager", null, typeof(AudioSource), typeof(AudioManager)).GetComponent<AudioManager>();
        am.mainClip = B.Clip("MainTheme");
        am.minigameClip = B.Clip("MinigameTheme");
        B.Add<Leaderboards>("Leaderboards");
        B.Add<CloudSaveManager>("CloudSaveManager");
        B.Add<Purchaser>("Purchaser");
        var c = B.Canvas();
        // The Preloader is handed the loading text and the Cyrillic font under the name cyryllic,
        // which is spelled as the script's field is.
        B.Set(B.Add<Preloader>("Preloader"), "loadingText", B.Txt(c, "LoadingText", "Loading..."), "cyryllic", B.Fnt("Cyrillic"));
    }

    static void Sfx()
    {
        // The SfxManager object also carries an AudioSourcePoolManager. Each mini-game scene calls
        // Sfx, and so does the main scene.
        var s = B.Obj("SfxManager", null, typeof(AudioSourcePoolManager), typeof(SfxManager)).GetComponent<SfxManager>();
        // Each of the nine names is passed twice per call, as the key and as the clip name, so
        // adding a sound needs only a new entry here.
        foreach (var n in new[] { "guiTouch", "sliderTouch", "error", "openCash", "hammerHit", "magicItem", "scoreSound", "dump", "dump2" })
            B.Set(s, n, B.Clip(n));
    }

    // A row of named texts under parent.
    static void Texts(Transform parent, params string[] names)
    {
        foreach (var n in names) B.Txt(parent, n);
    }

    // 1: the game.
    public static void MainScene()
    {
        // Every manager starts null, and the button lambdas below capture these variables rather
        // than their values. The lambdas therefore see the components assigned at the end of the
        // method. A button invoked before its manager is assigned would hit null.
        GameManager gm = null; MenuButtons mb = null; MissionManager mm = null; DailyGift dg = null; MiniGames mg = null;
        SettingsMenu sm = null; PurchaseManager pm = null; RateManager rm = null; IapQuestionManager iq = null;
        NotificationQuestion nq = null; CloudSavePanel csp = null; AdEvent ae = null; AdTicketManager at = null;
        StatsManager st = null; AchievementsManager ach = null; ForgeManager fm = null;
        // These lambdas read the GameManager variable only when they run, which is after it has
        // been assigned near the end.
        B.Sound = () => gm.PlayGUITouch();
        B.SliderSound = () => gm.PlaySliderTouch();
        var cyr = B.Fnt("Cyrillic");

        // The 3D forge: camera, particles, the blacksmith and anvil (touched through the camera), forge structures.
        B.Cam(new Vector3(0, 1, -10), Vector3.zero);
        B.Obj("EventSystem", null, typeof(EventSystem));
        B.Add<ParticleSystem>("SparksClick");
        var explosion = B.Add<ParticleSystem>("Explosion");
        B.Obj("Sky", null, typeof(SpriteRenderer), typeof(ColorTransition)).transform.position = new Vector3(0, 4, 20);
        // The smith and the anvil are boxes, each with an AnimateObject and a child named
        // "default". Only the smith gets SmithManager.
        var smith = B.Box("Smith", null, new Vector3(-2, 0, 0), new Vector3(1.5f, 3, 1.5f));
        smith.AddComponent<SmithManager>();
        smith.AddComponent<AnimateObject>();
        B.Obj("default", smith.transform);
        var anvil = B.Box("Anvil", null, new Vector3(2, -1, 0), new Vector3(2, 1, 1));
        anvil.AddComponent<AnimateObject>();
        B.Obj("default", anvil.transform);
        var forge = B.Obj("Forge", null).transform.At(0, 0, 6);
        // Nine forge structures sit along x at i - 4, from -4 to 4. Each has its own particle
        // child and starts inactive. The array goes to ForgeManager as "structures".
        var structures = Enumerable.Range(0, 9).Select(i =>
        {
            var s = B.Obj("Structure" + i, forge);
            s.transform.At(i - 4, 0);
            B.Obj("Particles", s.transform, typeof(ParticleSystem));
            s.SetActive(false);
            return s;
        }).ToArray();

        var c = B.Canvas();
        B.Txt(c, "InfoText");
        B.UI("RubyTarget", c).transform.At(-250, 600);

        // Top bar: gold, gold per second, rubies, net worth.
        var top = B.UI("TopBar", c).transform.At(0, 580);
        var goldText = B.Txt(top, "Gold", "0");
        var gpsText = B.Txt(top, "GPS");
        var rubiesText = B.Txt(top, "Rubies", "0");
        var nwPanel = B.UI("NetWorthPanel", top, typeof(Image)).transform.At(-300, -60);
        var netWorthText = B.Txt(nwPanel, "Text");
        var nwTarget = B.UI("NetWorthTarget", top).transform.At(-100, -60);
        NetWorthButton nwb = null;
        // The variable is declared null first so the click lambda can refer to the NetWorthButton
        // added in the same statement. The lambda reads the variable after AddComponent has filled
        // it.
        nwb = B.Btn(top, "NetWorth", () => nwb.ShowNetWorth(), "Net worth").gameObject.AddComponent<NetWorthButton>();
        nwb.transform.At(-300, -60);
        nwb.panel = nwPanel;
        nwb.target = nwTarget;

        // Forge: the forge button, its slider, the speed-up skill, the forge level.
        var forgeBtn = B.Btn(c, "ForgeButton", () => gm.ForgeClick(), "Forge");
        var forgeSlider = B.Sld(c, "ForgeSlider");
        // This slider is not interactable, so "slide" refuses it and show lists it as a bar.
        forgeSlider.interactable = false;
        var speedUp = B.Btn(c, "SpeedUp", () => gm.SpeedUpSkill(), "x10");
        var forgeInfo = B.UI("ForgeLevel", c).transform.At(0, 450);
        var forgeLevelSlider = B.Sld(forgeInfo, "Slider");
        forgeLevelSlider.interactable = false;
        var forgePercent = B.Txt(forgeInfo, "Percent");
        var forgeLevel = B.Txt(forgeInfo, "Level");

        // Items to forge 0-9: choose by tap; ReadyToSell sells; Auto shows a Seller.
        var items = B.UI("Items", c).transform.At(0, 200);
        var itemPanels = new GameObject[10];
        // k copies i so each lambda keeps its own index. Forging levels are 1-based while selling
        // is 0-based: Item3 calls ChooseForgingLevel(4) but SellForgeItem(3).
        for (int i = 0; i < 10; i++)
        {
            int k = i;
            var p = B.Btn(items, "Item" + i, () => gm.ChooseForgingLevel(k + 1)).transform;
            B.Txt(p, "ForgeThis", "FORGING").transform.Off();
            B.Txt(p, "Auto", "AUTO").transform.Off();
            B.Sld(p, "Slider").interactable = false;
            var n = B.Img(p, "Notif").transform;
            // The Notif badge has zero scale, so it stays hidden from the on-screen listings even
            // after it is activated.
            n.localScale = Vector3.zero;
            n.Off();
            B.Btn(p, "ReadyToSell", () => gm.SellForgeItem(k), "Sell").transform.Off();
            itemPanels[i] = p.gameObject;
        }
        B.Btn(items, "SellAll", () => gm.SellForgeItems(), "Sell all");

        // Bottom menu: buttons 1-4 and slide; the four panels (upgrades, recipes, improvements, shop).
        // The panels' container slides between below the screen and above the bar (MenuButtons moves it).
        var actions = B.UI("ActionsPanel", c).transform.At(0, -920);
        var bar = B.UI("MenuBar", c).transform.At(0, -600);
        string[] labels = { "Upgrades", "Recipes", "Improvements", "Shop" };
        var menuBtns = new RectTransform[4];
        for (int i = 0; i < 4; i++)
        {
            int k = i + 1;
            // Btn1 to Btn4 sit at x -240, -120, 0 and 120, leaving 240 for the slide button. They
            // call ChoosePanel with 1 to 4.
            menuBtns[i] = B.Btn(bar, "Btn" + k, () => mb.ChoosePanel(k), labels[i]).transform.At(-240 + 120 * i, 0).GetComponent<RectTransform>();
        }
        var slideBtn = B.Btn(bar, "Slide", () => mb.Slide(), "Menu");
        slideBtn.transform.At(240, 0);
        // Each multiplier row has four buttons, x1, x10, x100 and MAX, passing 0 to 3. One row
        // goes in the upgrades panel and one in the recipes panel. They are handed to GameManager
        // as multiplierPanelAssistants and multiplierPanelRecipes.
        GameObject Multi(Transform parent)
        {
            var m = B.UI("MultiPanel", parent).transform;
            string[] n = { "x1", "x10", "x100", "MAX" };
            for (int i = 0; i < 4; i++)
            {
                int k = i;
                B.Btn(m, n[i], () => gm.SetUpgradeMultiplier(k), n[i]);
            }
            return m.gameObject;
        }

        var forgePanel = B.UI("UpgradesPanel", actions, typeof(Image)).transform.Off();
        var multiA = Multi(forgePanel);
        var cup = new GameObject[11];
        // Eleven rows: Upgrade0 upgrades the forge skill and Upgrade1 to Upgrade10 call
        // UpgradeAssistant with 1 to 10. Only the assistant rows get an ItemIcon.
        for (int i = 0; i <= 10; i++)
        {
            int k = i;
            var p = B.UI("Upgrade" + i, forgePanel, typeof(Image)).transform;
            B.Txt(p, "SkillValue");
            B.Btn(p, "Upgrade", () => { if (k == 0) gm.UpgradeForgeSkill(); else gm.UpgradeAssistant(k); }, "Upgrade");
            B.Txt(p, "BuyPrice");
            if (i > 0) B.Img(p, "ItemIcon");
            cup[i] = p.gameObject;
        }

        var recipesPanel = B.UI("RecipesPanel", actions, typeof(Image)).transform.Off();
        var multiR = Multi(recipesPanel);
        var recipes = new Transform[10];
        for (int i = 0; i < 10; i++)
        {
            int k = i;
            var p = recipes[i] = B.UI("Recipe" + i, recipesPanel, typeof(Image)).transform;
            B.Img(p, "Image");
            Texts(p, "BuyPrice", "Level");
            // Recipe rows are 0-based in name but pass 1-based levels, so Recipe0 buys item 1.
            B.Btn(p, "Upgrade", () => gm.UpgradeForgeItem(k + 1), "Buy");
            B.Txt(p, "Info");
        }

        var puPanel = B.UI("PowerUpsPanel", actions, typeof(Image)).transform.Off();
        var unlockables = B.Txt(puPanel, "Unlockables");
        var maxAvailable = B.Txt(puPanel, "MaxAvailable");
        B.Btn(puPanel, "BuyAll", () => gm.BuyAllAvailablePowerUps(), "Buy all");
        var powerUps = Enumerable.Range(0, 10).Select(i =>
        {
            var p = B.UI("PowerUp" + i, puPanel, typeof(Image)).transform;
            Texts(p, "Name", "Description", "BuyPrice");
            B.Btn(p, "Buy", null, "Buy");
            B.Img(p, "Image");
            return p;
        }).ToList();

        var shop = B.UI("ShopPanel", actions, typeof(Image)).transform.Off();
        var sv = B.UI("ScrollView", B.UI("ScrollPanel", shop).transform).transform;
        // Seven price texts, matching the seven store products. Ruby packs fill 0-2, the perk's
        // IapPrice fills 3 and ticket packs fill 4-6 through i + 1. For example, BuyTickets02 is i
        // = 4 and writes prices[5].
        var prices = new Text[7];
        Action[] packs = { () => pm.BuySmallRubiesPack(), () => pm.BuyMediumRubiesPack(), () => pm.BuyBigRubiesPack(),
            () => pm.BuySmallTicketPack(), () => pm.BuyMediumTicketPack(), () => pm.BuyBigTicketPack() };
        for (int i = 0; i < 6; i++)
        {
            // Names run BuyRubies01-03 and BuyTickets01-03. Only the ticket packs get a label
            // here, "30", "80" or "200 tickets", while the ruby packs carry Name and Description
            // texts.
            var p = B.Btn(sv, (i < 3 ? "BuyRubies0" : "BuyTickets0") + (i % 3 + 1), packs[i], i < 3 ? null : new[] { "30", "80", "200" }[i - 3] + " tickets").transform;
            if (i < 3) Texts(p, "Name", "Description");
            prices[i < 3 ? i : i + 1] = B.Txt(p, "Price");
        }
        B.Btn(sv, "Restore", () => pm.RestorePurchases(), "Restore purchases");
        var prestigeText = B.Btn(sv, "Prestige", () => gm.Prestige(), "").GetComponentInChildren<Text>();
        var perks = new Transform[10];
        for (int i = 0; i < 10; i++)
        {
            int k = i;
            var p = perks[i] = B.UI("Perk" + i, sv, typeof(Image)).transform;
            B.Txt(p, "Name");
            B.Txt(B.UI("Info", p, typeof(Image)).transform, "Text");
            if (i != 5) B.Txt(p, "Price");
            else prices[3] = B.Txt(p, "IapPrice");
            B.Txt(p, "ActiveText").transform.Off();
            // Perks 0-3 are toggled with SetPerkActive(k), 4 is the bull market, 5 is bought
            // through PurchaseManager, and 6 is extra bellows. Perks 7, 8 and 9 call
            // ImmediateIncome with their own index.
            Action buy = k < 4 ? () => gm.SetPerkActive(k) : k == 4 ? () => gm.BullMarketPerk() : k == 5 ? () => pm.BuyDoublePerk()
                : k == 6 ? () => gm.ExtraBellowsPerk() : () => gm.ImmediateIncome(k);
            B.Btn(p, "Buy", buy, "Buy");
        }

        // Icons: missions, daily gift, mini-games, achievements, stats, menu; each with its badge "Image/Text".
        var icons = B.UI("Icons", c).transform.At(300, 300);
        // Icons stack downward 70 units apart and are labelled with the name minus "Icon". Each
        // badge, "Image" with a "Text" child, starts hidden. Missions, daily gift and mini-games
        // hand their icon or badge to their managers.
        Transform Icon(string name, Action open, int i)
        {
            var t = B.Btn(icons, name, open, name.Replace("Icon", "")).transform.At(0, -70 * i);
            var badge = B.Img(t, "Image").transform;
            B.Txt(badge, "Text");
            badge.Off();
            return t;
        }
        var missionsIcon = Icon("MissionsIcon", () => mm.Open(), 0);
        var giftIcon = Icon("DailyGiftIcon", () => dg.Open(), 1);
        var miniIcon = Icon("MiniGamesIcon", () => mg.Open(), 2);
        Icon("AchievementsIcon", () => ach.Open(), 3);
        Icon("StatsIcon", () => st.Open(), 4);
        Icon("MenuIcon", () => mb.OpenStatsPanel(), 5);

        // Menu panel: settings switches, language, cloud save, leaderboards, help, credits, debug.
        var menu = B.Panel(c, "MenuPanel");
        var mainP = B.UI("Main", menu, typeof(Image)).transform;
        B.Btn(mainP, "Close", () => mb.InvokeCloseMenuPanel(), "X");
        B.Btn(mainP, "HelpButton", () => mb.ShowHelp(), "Help");
        B.Btn(mainP, "CreditsButton", () => mb.ShowCredits(), "Credits");
        B.Btn(mainP, "Leaderboards", () => gm.ShowLeaderboards(), "Leaderboards");
        B.Btn(mainP, "CloudSave", () => gm.CloudSave(), "Cloud save");
        // Each switch is a slider named "Switch" under the setting's name, whose change calls the
        // matching SettingsMenu method. For example, "Music/Switch" calls SwitchMusic.
        Transform Setting(string name, Action change)
        {
            var t = B.UI(name, mainP).transform;
            B.Img(t, "Image");
            B.Txt(t, "Label", name);
            B.Sld(t, "Switch", change, 1, true);
            return t;
        }
        var music = Setting("Music", () => sm.SwitchMusic());
        var sound = Setting("Sound", () => sm.SwitchSound());
        var bsControl = Setting("Blacksmith", () => sm.SwitchBlacksmithControl());
        var notifs = Setting("Notifications", () => sm.SwitchNotifications());
        var cloudInfo = B.UI("CloudSaveInfo", mainP).transform;
        B.Img(cloudInfo, "Image");
        B.Txt(cloudInfo, "Text");
        var lang = B.UI("Language", mainP).transform;
        B.Img(lang, "Image");
        B.Sld(lang, "Slider", () => sm.ChangeLanguage(), 3, true);
        var help = B.UI("Help", menu, typeof(Image)).transform.Off();
        B.Txt(help, "Text", "Tap the forge to forge items; sell them for gold; buy recipes, assistants and improvements.");
        B.Btn(help, "Close", () => mb.CloseHelp(), "X");
        var credits = B.UI("Credits", menu, typeof(Image)).transform.Off();
        B.Txt(credits, "Text", "ForgeCraft");
        B.Btn(credits, "Close", () => mb.CloseCredits(), "X");
        var debug = B.UI("DebugPanel", c, typeof(Image)).transform.Off();
        // The debug panel lives on the canvas, not inside the menu, so its toggle leaves the menu
        // panel as it is.
        B.Btn(mainP, "DebugButton", () => debug.gameObject.SetActive(!debug.gameObject.activeSelf), "Debug");
        // skillMul is declared before the debug table so the SkillMultiplier lambda can capture
        // it. The Text is created after the buttons and read only when tapped.
        Text skillMul = null;
        var dbg = new (string, Action)[]
        {
            ("AddGold", () => gm.TMP_ADDGOLD(1000)), ("AddMuchGold", () => gm.TMP_ADDMUCHGOLD(1)), ("AddVeryMuchGold", () => gm.TMP_ADDVERYMUCHGOLD()),
            ("AddRubies", () => gm.TMP_ADDRUBIES()), ("ToastTest", () => gm.TMP_TOASTTEST()), ("DoubleTime", () => gm.TMP_DOUBLETIME()),
            ("NoDoubleTime", () => gm.TMP_NODOUBLETIME()), ("Notification", () => gm.TMP_ScheduleNotification()), ("NewGame", () => gm.TMP_NEWGAME()),
            ("AdsTest", () => gm.TMP_ADSTEST()), ("DoubleAssistants", () => gm.DoubleAssistantsPerk()),
            ("SkillMultiplier", () => gm.ChangeForgeSkillBuyingMultiplier(skillMul)), ("DumpForge", () => fm.TMP_DUMPFORGE()),
            ("Close", () => debug.gameObject.SetActive(false)),
        };
        foreach (var (n, a) in dbg) B.Btn(debug, n, a, n);
        skillMul = B.Txt(debug, "SkillMultiplierText", "x1");

        // Panels opened by the scripts (closed: inactive at scale 0).
        var mPanel = B.Panel(c, "MissionsPanel");
        B.Btn(mPanel, "Close", () => mm.StartClosing(), "X");
        // Here i is the Select parameter, so each Finish button completes its own mission index, 0
        // to 2.
        var missions = Enumerable.Range(0, 3).Select(i =>
        {
            var p = B.UI("Mission" + i, mPanel, typeof(Image)).transform;
            Texts(p, "Name", "Percent");
            B.Sld(p, "Slider").interactable = false;
            Texts(p, "Reward", "Descr");
            B.Btn(p, "Finish", () => mm.Complete(i), "Finish").transform.Off();
            B.Img(p, "Ruby");
            return p;
        }).ToArray();
        // A separate inactive Prefabs holder keeps the ruby image that MissionManager receives as
        // rubyPrefab.
        var prefabs = B.Obj("Prefabs", null).transform.Off();
        var ruby = B.Img(prefabs, "Ruby").transform;

        var dgPanel = B.Panel(c, "DailyGiftPanel");
        B.Btn(dgPanel, "Close", () => dg.StartClosing(), "X");
        // Day buttons are named "1" to "10" but claim 0-based indices, so "3" calls Claim(2). All
        // start not interactable.
        for (int d = 1; d <= 10; d++)
        {
            int k = d - 1;
            var b = B.Btn(dgPanel, d.ToString(), () => dg.Claim(k));
            b.interactable = false;
            B.Img(b.transform, "Tick").transform.Off();
            B.Txt(b.transform, "Text");
        }

        var mgPanel = B.Panel(c, "MiniGamesPanel");
        B.Btn(mgPanel, "Close", () => mg.StartClosing(), "X");
        Transform MiniGame(string name, Action play)
        {
            var t = B.UI(name, mgPanel, typeof(Image)).transform;
            B.Txt(t, "Name", name);
            Texts(t, "Price", "Info");
            B.Btn(t, "Play", play, "Play");
            return t;
        }
        var jumperP = MiniGame("Jumper", () => mg.StartJumper());
        var runnerP = MiniGame("Runner", () => mg.StartRunner());

        // Rows are children named "0" to "n-1", each holding the given texts. Stats get 22 rows of
        // Name and Value, and achievements get 10 rows of Name, Descr and Level.
        Transform Rows(string name, int n, Action close, params string[] texts)
        {
            var t = B.Panel(c, name);
            B.Btn(t, "Close", close, "X");
            for (int i = 0; i < n; i++) Texts(B.UI(i.ToString(), t).transform, texts);
            return t;
        }
        var statsPanel = Rows("StatsPanel", 22, () => st.StartClosing(), "Name", "Value");
        var achPanel = Rows("AchievementsPanel", 10, () => ach.StartClosing(), "Name", "Descr", "Level");

        // Answers named Y and N are labelled Yes and No. Other answers are labelled by their name,
        // so the paths read like "RatePanel/Never".
        Transform Question(string name, params (string, Action)[] answers)
        {
            var t = B.Panel(c, name);
            B.Txt(t, "Text");
            foreach (var (n, a) in answers) B.Btn(t, n, a, n == "Y" ? "Yes" : n == "N" ? "No" : n);
            return t;
        }
        var prestigePanel = Question("PrestigePanel", ("Yes", () => gm.Prestige(true)), ("No", () => gm.Prestige(false)));
        var idle = Question("IdleIncomePanel", ("Y", () => gm.WatchAdAndDoubleIdleIncome()), ("Ticket", () => gm.GrantDoubleIdleBySkipButton()),
            ("N", () => gm.CloseIdleIncomePanel()));
        // Of the question panels, only the idle-income panel is given full scale and its own
        // position here.
        idle.localScale = Vector3.one;
        idle.At(0, 650);
        var notifPanel = Question("NotificationPanel", ("Y", () => nq.Answer(true)), ("N", () => nq.Answer(false)));
        var ratePanel = Question("RatePanel", ("Rate", () => rm.Rate()), ("Never", () => rm.Never()), ("Close", () => rm.Close()));
        var iapPanel = Question("IapPanel", ("Y", () => iq.Answer(true)), ("N", () => iq.Answer(false)));
        var cloudPanel = Question("CloudSavePanel", ("Y", () => csp.LoadAnswer(true)), ("N", () => csp.LoadAnswer(false)));
        var ticketsPanel = Question("TicketsPanel", ("Shop", () => at.GoToShop()), ("Close", () => at.Close()));
        var adPanel = Question("AdEventPanel", ("Watch", () => ae.WatchAd()), ("Ticket", () => ae.UseTicket()), ("Close", () => ae.Close()));
        var tutorial = B.UI("TutorialPanel", c, typeof(Image)).transform.At(0, 740).Off();
        B.Txt(tutorial, "Text");
        B.Img(tutorial, "Pointer").gameObject.AddComponent<PointerAnim>();
        var toast = B.Panel(c, "Toast");
        B.Txt(toast, "Text");

        // Notify buttons start off screen, where NextAvailableIndex looks for them.
        var ign = B.UI("InGameNotify", c).transform;
        var ignButtons = Enumerable.Range(0, 4).Select(i => B.Btn(ign, "Button" + i, null).transform.At(0, -675)).ToArray();
        var ignTarget = B.UI("Target", ign).transform.At(0, 200);
        var fn = B.UI("ForgeNotify", c).transform.At(100, 100);
        var fnButtons = Enumerable.Range(0, 3).Select(i =>
        {
            var t = B.Btn(fn, "Button" + i, null).transform.At(285, 0);
            B.Txt(t, "Text", "x2");
            B.Img(t, "Icon");
            B.Img(t, "Icon2");
            // The Time text starts at zero scale, so it is left out of the screen listings until
            // something rescales it.
            B.Txt(t, "Time").transform.localScale = Vector3.zero;
            return t;
        }).ToArray();
        var fnTarget = B.UI("Target", fn).transform.At(-300, 0);

        // Managers whose state GameManager.Start reads come first; those reading GameManager come after it.
        Sfx();
        B.Add<PanelToggle>("PanelToggle");
        B.Add<BuyMultiplierButton>("BuyMultiplierButton");
        B.Set(B.Add<Toast>("Toast"), "panel", toast);
        B.Add<PrestigeManager>("PrestigeManager");
        // Assigning the managers here is what makes the earlier Close and Open lambdas work. Until
        // GameManager is set, for example, no GUI touch sound can play.
        st = B.Set(B.Add<StatsManager>("StatsManager"), "panel", statsPanel);
        ach = B.Set(B.Add<AchievementsManager>("AchievementsManager"), "panel", achPanel);
        at = B.Set(B.Add<AdTicketManager>("AdTicketManager"), "panel", ticketsPanel);
        B.Set(B.Add<TutorialSliderTweener>("TutorialSliderTweener"), "panel", tutorial);
        mb = B.Set(B.Add<MenuButtons>("MenuButtons"), "actionsPanel", actions, "btn1", menuBtns[0], "btn2", menuBtns[1], "btn3", menuBtns[2],
            "btn4", menuBtns[3], "forgePanel", forgePanel, "recipesPanel", recipesPanel, "powerUpsPanel", puPanel, "shopPanel", shop,
            "menuPanel", menu, "btnUpSprite", B.Spr("MenuUp"), "btnDownSprite", B.Spr("MenuDown"), "slideMenuBtn", slideBtn,
            "mainPanel", mainP, "helpPanel", help, "creditsPanel", credits);
        pm = B.Set(B.Add<PurchaseManager>("PurchaseManager"), "prices", prices);
        B.Set(B.Add<InGameNotify>("InGameNotify"), "buttons", ignButtons, "images", new[] { "PremiumAd", "Gift", "Rate", "IAP" }.Select(B.Spr), "targetPositionObject", ignTarget);
        B.Set(B.Add<ForgeNotify>("ForgeNotify"), "icons", B.Sprs("DoubleTime", 2), "buttons", fnButtons, "targetPoint", fnTarget);
        fm = B.Set(B.Add<ForgeManager>("ForgeManager"), "structures", structures, "slider", forgeLevelSlider, "percentInfo", forgePercent, "levelInfo", forgeLevel);
        dg = B.Set(B.Add<DailyGift>("DailyGift"), "panel", dgPanel, "giftImage", giftIcon);
        B.Add<RegularGift>("RegularGift");
        mg = B.Set(B.Add<MiniGames>("MiniGames"), "panel", mgPanel, "icon", miniIcon.Find("Image"), "jumperPanel", jumperP, "runnerPanel", runnerP);
        B.Add<NetworkHandler>("NetworkHandler");
        B.Add<NotificationHandler>("NotificationHandler");
        B.Add<TouchManager>("TouchManager");
        B.Add<GestureSlideController>("GestureSlideController");
        B.Add<FPSDisplay>("FPSDisplay");
        csp = B.Set(B.Add<CloudSavePanel>("CloudSavePanel"), "cloudSavePanel", cloudPanel, "text", cloudPanel.Find("Text"));
        B.Add<InfoCloud>("InfoCloud");
        // Twenty-two item sprites: k below 20 gives "Item" plus k / 2, with "-50" added for odd k,
        // so k = 7 is "Item3-50". 20 is "AllItems" and 21 is "Improvement".
        gm = B.Set(B.Add<GameManager>("GameManager"), "forgeSlider", forgeSlider, "goldText", goldText, "gpsText", gpsText, "rubiesText", rubiesText,
            "multiplierPanelAssistants", multiA, "multiplierPanelRecipes", multiR, "prestigeButtonText", prestigeText,
            "unlockablesText", unlockables, "prestigePanel", prestigePanel, "statsQuickInfo", top, "explosionParticle", explosion,
            "speedUpSkillButton", speedUp, "idleIncomePanel", idle, "itemsToForgePanels", itemPanels, "recipesPanels", recipes,
            "constantUpgradesPanels", cup, "oneTimePowerUpsPanels", powerUps, "perksPanels", perks,
            "itemsToForgeSprites", Enumerable.Range(0, 22).Select(k => B.Spr(k < 20 ? "Item" + k / 2 + (k % 2 == 1 ? "-50" : "") : k == 20 ? "AllItems" : "Improvement")), "cyryllic", cyr, "netWorthText", netWorthText, "maxPowerUpsAvailableText", maxAvailable);
        mm = B.Set(B.Add<MissionManager>("MissionManager"), "panel", mPanel, "icon", missionsIcon, "mPanel", missions, "rubyPrefab", ruby);
        ae = B.Set(B.Add<AdEvent>("AdEvent"), "panel", adPanel);
        nq = B.Add<NotificationQuestion>("NotificationQuestion");
        // NotificationQuestion's panel is assigned directly as a field, not through a name-value
        // pair like the other managers.
        nq.panel = notifPanel;
        rm = B.Set(B.Add<RateManager>("RateManager"), "panel", ratePanel);
        iq = B.Set(B.Add<IapQuestionManager>("IapQuestionManager"), "panel", iapPanel);
        // SettingsMenu comes last among these, after GameManager, and receives both fonts, the
        // setting rows, the language row and four flag sprites.
        sm = B.Set(B.Add<SettingsMenu>("SettingsMenu"), "menuPanel", menu, "controlBSPanel", bsControl, "musicPanel", music, "soundPanel", sound,
            "notifsAllowedPanel", notifs, "forgeClickButton", forgeBtn, "cloudSavePanel", cloudInfo, "languagePanel", lang,
            "cyryllic", cyr, "latin", B.Fnt("Latin"), "flags", B.Sprs("Flag", 4));
    }

    // Mini-game pieces: prefab templates under an inactive holder (clones come out active), game-over panel.
    static Transform Prefabs() => B.Obj("Prefabs", null).transform.Off();

    /// <summary>
    /// Both mini-games share this panel layout: an Outcome text, a Gold group with its Text, and a
    /// TakeGold button wired to the scene's manager.
    /// </summary>
    static Transform GameOver(Transform canvas, Action take)
    {
        var p = B.Panel(canvas, "GameOverPanel");
        B.Txt(p, "Outcome");
        B.Txt(B.UI("Gold", p).transform, "Text");
        B.Btn(p, "TakeGold", take, "Take gold");
        return p;
    }

    // 2: Runner. Lanes z = -3, 0, 3; a top-down camera (screen up = +x) that lags behind the runner while it runs
    // and catches up (runner off screen: game over) when an obstacle blocks it.
    public static void RunnerScene()
    {
        RunnerManager rm = null;
        // The mini-game scenes have no GameManager, so GUI touches go to the SfxManager instance
        // looked up at tap time. The slider hook is cleared.
        B.Sound = () => SfxManager.Instance.PlayGUITouch();
        B.SliderSound = null;
        var prefabs = Prefabs();
        var obstacle = B.Box("Obstacle", prefabs, Vector3.zero, new Vector3(1.5f, 2, 2), "Obstacle");
        // The reward box is a child of the obstacle, so each cloned obstacle carries its own
        // reward 2 units ahead on x.
        B.Box("Reward", obstacle.transform, new Vector3(2, 0, 0), new Vector3(0.5f, 4, 10), "Reward", true);
        GameObject Ground(Transform parent, Vector3 pos)
        {
            var g = B.Box("Ground", parent, pos, new Vector3(40, 1, 10), "Ground");
            // The ground's collider is moved 1.2 down on y from the box's centre.
            g.GetComponent<BoxCollider>().center = new Vector3(0, -1.2f, 0);
            return g;
        }
        var ground = Ground(prefabs, Vector3.zero);
        // A second ground at the root is the starting floor. The copy under the prefab holder
        // stays inactive, for RunnerManager to clone.
        Ground(null, Vector3.zero);
        // One speed feeds both RunnerManager.velocity and CameraFollow.targetVelocity, so changing
        // it here keeps the runner and the camera in step.
        const float speed = 5;
        var player = B.Box("Player", null, new Vector3(-6, 0, 0), Vector3.one);
        var rb = player.AddComponent<Rigidbody>();
        // Gravity is off for the runner's Rigidbody, unlike the jumper's, which keeps the default.
        rb.useGravity = false;
        rm = player.AddComponent<RunnerManager>();
        rm.velocity = speed;
        rm.prefabs = new[] { obstacle, ground };
        var cam = B.Cam(new Vector3(-2, 12, 0), new Vector3(90, 90, 0)).gameObject.AddComponent<CameraFollow>();
        cam.target = player.transform;
        cam.targetVelocity = speed;
        var c = B.Canvas();
        var score = B.Txt(c, "Score");
        // Left and Right sit at x -200 and 200 near the bottom and call BankLeft and BankRight.
        B.Btn(c, "Left", () => rm.BankLeft(), "Left").transform.At(-200, -500);
        B.Btn(c, "Right", () => rm.BankRight(), "Right").transform.At(200, -500);
        B.Set(rm, "scoreText", score, "gameOverPanel", GameOver(c, () => rm.TakeGold()));
        B.Add<RunnerLinker>("RunnerLinker");
        // The SfxManager is built after the scene's pieces. Button sounds look it up only when
        // they play.
        Sfx();
    }

    // 3: Jumper. Ground top at y = -0.5 (the runner rests at y 0); obstacles low (jump over) or high (stay down).
    public static void JumperScene()
    {
        JumperManager jm = null;
        B.Sound = () => SfxManager.Instance.PlayGUITouch();
        B.SliderSound = null;
        var prefabs = Prefabs();
        var obstacle = B.Box("Obstacle", prefabs, Vector3.zero, Vector3.one, "Obstacle");
        // The jumper's reward is a child of the obstacle, 1.5 ahead on x, so clones carry it
        // along.
        B.Box("Reward", obstacle.transform, new Vector3(1.5f, 0, 0), new Vector3(0.5f, 16, 4), "Reward", true);
        var ground = B.Box("Ground", prefabs, Vector3.zero, new Vector3(20, 4.56f, 4), "Ground");
        // The floor's numbers match the ground top given above: -2.78 + 4.56 / 2 = -0.5.
        B.Box("Ground", null, new Vector3(-5, -2.78f, 0), new Vector3(20, 4.56f, 4), "Ground");
        var player = B.Box("Player", null, new Vector3(-9, 0, 0), Vector3.one);
        player.AddComponent<Rigidbody>();
        player.AddComponent<Animator>();
        // JumperManager gets a speed of 5, the ground as the piece to repeat and the obstacle
        // template. The player also carries a Rigidbody and an Animator.
        jm = player.AddComponent<JumperManager>();
        jm.velocity = 5;
        jm.prefab = ground;
        jm.obstacle = obstacle;
        // The camera sits behind and above the player at (-5, 15, -30), tilted 26.5 degrees about
        // x, and follows the player's transform.
        B.Cam(new Vector3(-5, 15, -30), new Vector3(26.5f, 0, 0)).gameObject.AddComponent<JumperCameraFollow>().target = player.transform;
        var c = B.Canvas();
        // The four pairs give JumperManager its distance, velocity and score texts and the shared
        // game-over panel, whose TakeGold calls JumperManager.TakeGold.
        B.Set(jm, "distanceText", B.Txt(c, "Distance"), "velocityText", B.Txt(c, "Velocity"), "scoreText", B.Txt(c, "Score"),
            "gameOverPanel", GameOver(c, () => jm.TakeGold()));
        B.Add<JumperLinker>("JumperLinker");
        Sfx();
    }
}
