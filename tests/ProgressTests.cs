/*
 * End-to-end tests of the game's progress features: tutorial, missions, daily and regular gifts,
 * double profit time, achievements, stats, menus, settings, blacksmith control and number
 * formatting. Each test builds its own Play world and drives it only through command lines a
 * player could type, such as tap, wait, slide, swipe and touch. It then reads screen text, button
 * states, saved keys and static counters. Most tests end with Relaunch, which pauses, optionally
 * edits the save, saves and starts the game again on the same data, then checks that the state
 * came back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressTests
{
    /// <summary>
    /// Path prefixes that tests finish with an index or child name, so Ms + "1/Descr" becomes
    /// Canvas/MissionsPanel/Mission1/Descr and Dg + "4" becomes the day-4 gift button.
    /// </summary>
    const string Forge = "tap Canvas/ForgeButton", Ms = "Canvas/MissionsPanel/Mission", Dg = "Canvas/DailyGiftPanel/",
        Ach = "Canvas/AchievementsPanel/", Main = "Canvas/MenuPanel/Main/", Act = "Canvas/ActionsPanel/";

    /// <summary>
    /// Builds an array of n identical lines for Play.Do's params, e.g. Times(30, Forge) is thirty
    /// forge taps in one call.
    /// </summary>
    static string[] Times(int n, string line) => Enumerable.Repeat(line, n).ToArray();

    /// <summary>
    /// Treats any "show" output that lacks the "not on screen" phrase as visible, so a wrong path
    /// reads as shown rather than hidden.
    /// </summary>
    static bool Shown(Play g, string path) => !g.Do("show " + path).Contains("not on screen");

    /// <summary>
    /// Reads the Button's interactable flag straight from the scene object instead of from printed
    /// output.
    /// </summary>
    static bool Interactable(Play g, string path) => g.Find(path).GetComponent<Button>().interactable;

    /// <summary>
    /// Closes only the main menu, so the debug panel stays open and later "tap
    /// Canvas/DebugPanel/..." lines reach its buttons.
    /// </summary>
    static void OpenDebug(Play g) => g.Do("tap Canvas/Icons/MenuIcon", "tap " + Main + "DebugButton", "tap " + Main + "Close");

    // The game goes to background (it saves) while the device's clock runs on; the test may edit the saved data; the game starts again.
    static void Relaunch(Play g, Action edit = null)
    {
        // The wait runs while paused, so the clock moves on after the background save.
        g.Do("pause", "wait 3");
        // Edits run after the pause and before the explicit Save, so they are what gets written to
        // the data folder the next launch reads.
        edit?.Invoke();
        SaveManager.Save();
        // Starts the game again on the same Data and Cloud folders.
        g.Launch();
    }

    // Plays the tutorial through; returns the hint and the enabled menu buttons (1-4, S) at the start and after each step.
    static List<string> Tutorial(Play g)
    {
        // Each entry pairs the tutorial hint with the enabled menu buttons, e.g. "... | 13S" means
        // Btn1, Btn3 and Slide are interactable.
        var seen = new List<string>();
        void Step(params string[] lines)
        {
            g.Do(lines);
            // Maps each letter to its MenuBar button ('S' is Slide) and keeps the letters whose
            // button is interactable, in 1234S order.
            var on = "1234S".Where((c, i) => Interactable(g, "Canvas/MenuBar/" + (c == 'S' ? "Slide" : "Btn" + c)));
            seen.Add(g.Text("Canvas/TutorialPanel") + " | " + string.Concat(on));
        }
        Step();
        Step(Times(30, Forge));
        Step("tap Canvas/MenuBar/Btn1", "tap " + Act + "UpgradesPanel/Upgrade0/Upgrade");
        Step("tap " + Act + "UpgradesPanel/Upgrade1/Upgrade");
        // Forges until the save holds Tutorial4. The 200-tap cap makes a stuck tutorial fail the
        // later assertion instead of looping forever.
        for (int i = 0; i < 200 && !SaveManager.HasKey("Tutorial4"); i++) g.Do(Forge);
        Step();
        Step("tap Canvas/MenuBar/Btn3", "tap " + Act + "PowerUpsPanel/PowerUp0/Buy");
        // Opens the Recipes panel once, so the loop below can tap its upgrade.
        g.Do("tap Canvas/MenuBar/Btn2");
        // Each round waits a second so the assistant and Seller earn gold, then tries the recipe
        // upgrade. It stops when Tutorial6 is saved or after 30 rounds.
        for (int i = 0; i < 30 && !SaveManager.HasKey("Tutorial6"); i++) g.Do("wait 1", "tap " + Act + "RecipesPanel/Recipe0/Upgrade");
        Step();
        return seen;
    }

    [Fact]
    public void Tutorial_steps_come_in_order_and_open_the_menus()
    {
        // Disposing at the end fails the test if any "Exception:" or "Error:" line was logged.
        using var g = new Play();
        Assert.Equal(new[]
        {
            "Welcome, smith! Tap the forge to forge your first item. | ",
            "Well done! Open the blinking menu and upgrade your forge skill. | 1S",
            "Great! Now hire your first assistant in the same panel. | 1S",
            "Your assistant forges for you. Keep forging until you have 50 gold. | 1S",
            "50 gold! Open the blinking Improvements menu and buy the first Seller. | 13S",
            "The Seller sells items for you. Now open the blinking Recipes menu and upgrade your first recipe. | 123S",
            "Tutorial complete! All menus are open now. Good luck, smith! | 1234S",
        }, Tutorial(g));
        // All six tutorial steps are stored as the string "true".
        Assert.All(Enumerable.Range(1, 6), i => Assert.Equal("true", SaveManager.GetString("Tutorial" + i)));
        // The finished hint stays up for a while; after five seconds its panel is gone.
        g.Do("wait 5");
        Assert.False(Shown(g, "Canvas/TutorialPanel"));
        // After the relaunch, the last menu stays unlocked and the tutorial does not come back.
        Relaunch(g);
        Assert.True(Interactable(g, "Canvas/MenuBar/Btn4"));
        Assert.False(Shown(g, "Canvas/TutorialPanel"));
    }

    [Fact]
    public void Missions_show_progress_pay_rubies_and_deal_the_next_mission()
    {
        using var g = new Play();
        // The debug panel is needed for AddGold, which adds 1K gold per tap.
        OpenDebug(g);
        g.Do("tap Canvas/Icons/MissionsIcon");
        // Three taps against a target of 1K: 3/1000 shows as 0.3% in slot 1.
        g.Do(Times(3, Forge));
        Assert.Equal("Tap 1K times\n3/1K", g.Text(Ms + "1/Descr"));
        Assert.Equal("0.3%", g.Text(Ms + "1/Percent"));
        g.Do("tap Canvas/DebugPanel/AddGold");
        Assert.Equal("Earn 2K gold\n1K/2K", g.Text(Ms + "0/Descr"));
        // The Finish button stays hidden while the mission is at 1K/2K.
        Assert.False(g.Find(Ms + "0/Finish").activeSelf);
        // The second AddGold reaches 2K, so the mission shows 100%, offers its 3-ruby reward and
        // the icon badge counts 1 claimable mission.
        g.Do("wait 2", "tap Canvas/DebugPanel/AddGold");
        Assert.Equal("100%", g.Text(Ms + "0/Percent"));
        Assert.Equal("3", g.Text(Ms + "0/Reward"));
        Assert.Equal("1", g.Text("Canvas/Icons/MissionsIcon/Image"));
        // Claiming toasts, pays the rubies, hides Finish and the badge, and deals a new mission
        // into the same slot 0.
        var said = g.Do("tap " + Ms + "0/Finish");
        Assert.Contains("Canvas/Toast/Text: Mission completed!", said);
        g.Do("wait 2");
        Assert.Equal("3", g.Text("Canvas/TopBar/Rubies"));
        Assert.False(g.Find(Ms + "0/Finish").activeSelf);
        Assert.False(g.Find("Canvas/Icons/MissionsIcon/Image").activeSelf);
        Assert.Equal("Buy 3 improvements\n0/3", g.Text(Ms + "0/Descr"));
        // The dealt mission, slot 1's tap count and the completed-missions count all survive a
        // relaunch.
        Relaunch(g);
        Assert.Equal("Buy 3 improvements\n0/3", g.Text(Ms + "0/Descr"));
        Assert.Equal("Tap 1K times\n3/1K", g.Text(Ms + "1/Descr"));
        Assert.Equal(1, StatsManager.missionsCompleted);
    }

    [Fact]
    public void Missions_unclaimed_stay_finished_and_past_the_list_are_dealt_in_turn_from_worth_and_count()
    {
        using var g = new Play();
        OpenDebug(g);
        // Reaches 2K gold so mission 0 is finished but left unclaimed across the relaunch.
        g.Do("tap Canvas/DebugPanel/AddGold", "wait 2", "tap Canvas/DebugPanel/AddGold");
        Relaunch(g, () =>
        {
            // Sets the dealt count to the length of the mission list, so the next mission is made
            // past the list.
            SaveManager.SetInt("MissionsDispensed", SaveManager._saveData.Missions.Count);
            // Together with the claim below, this makes 451 completed missions, the factor in the
            // target.
            SaveManager.SetInt("StatsMissions", 450);
            SaveManager.SetInt("MissionsNextTypeQueueIndicator", 3);
        });
        // The unclaimed mission is still finished after the relaunch, and the badge still shows
        // it.
        Assert.True(g.Find(Ms + "0/Finish").activeSelf);
        Assert.Equal("1", g.Text("Canvas/Icons/MissionsIcon/Image"));
        g.Do("tap Canvas/Icons/MissionsIcon", "tap " + Ms + "0/Finish", "wait 2");
        // the 4th type in turn: net worth 2K x 4 x 451/225 completed, counted from the worth now
        Assert.Equal("Reach a net worth of 16.03K\n2K/16.03K", g.Text(Ms + "0/Descr"));
        // Progress counts from the current worth: 2000 / 16035.6 = 12.47%.
        Assert.Equal("12.47%", g.Text(Ms + "0/Percent"));
        Assert.Equal("3", g.Text(Ms + "0/Reward"));
        Assert.Equal("3", g.Text("Canvas/TopBar/Rubies"));
        Relaunch(g);
        Assert.Equal("Reach a net worth of 16.03K\n2K/16.03K", g.Text(Ms + "0/Descr"));
        // Once the type at index 3 has been dealt, the saved indicator reads 0, so the turn starts
        // over.
        Assert.Equal(0, SaveManager.GetInt("MissionsNextTypeQueueIndicator"));
    }

    [Fact]
    public void Daily_gift_claimed_today_then_a_broken_streak_starts_at_day_1()
    {
        using var g = new Play();
        // A fresh game offers day 1 only: its badge shows 1, and later days are disabled.
        Assert.Equal("1", g.Text("Canvas/Icons/DailyGiftIcon/Image"));
        Assert.True(Interactable(g, Dg + "1"));
        Assert.False(Interactable(g, Dg + "2"));
        var said = g.Do("tap Canvas/Icons/DailyGiftIcon", "tap " + Dg + "1");
        Assert.Contains("Canvas/Toast/Text: Daily gift: 10 rubies!", said);
        Assert.Equal("10", g.Text("Canvas/TopBar/Rubies"));
        Assert.True(g.Find(Dg + "1/Tick").activeSelf);
        Assert.False(g.Find("Canvas/Icons/DailyGiftIcon/Image").activeSelf);
        Relaunch(g);
        // The claim is stored as a day of the year, and the level moves on to the next day.
        Assert.Equal(DateTime.Now.DayOfYear, SaveManager.GetInt("GiftClaimedDay"));
        Assert.Equal(2, SaveManager.GetInt("GiftLevel"));
        g.Do("wait 5");
        // Once today's gift is claimed, all ten day buttons are disabled.
        Assert.All(Enumerable.Range(1, 10), d => Assert.False(Interactable(g, Dg + d)));
        Assert.False(g.Find("Canvas/Icons/DailyGiftIcon/Image").activeSelf);
        // A claim three days ago breaks the streak, so the saved level 4 is ignored and day 1 is
        // offered.
        Relaunch(g, () => { SaveManager.SetInt("GiftClaimedDay", DateTime.Now.AddDays(-3).DayOfYear); SaveManager.SetInt("GiftLevel", 4); });
        Assert.Equal("1", g.Text("Canvas/Icons/DailyGiftIcon/Image"));
        Assert.True(Interactable(g, Dg + "1"));
        Assert.False(Interactable(g, Dg + "4"));
    }

    // daysAgo 0: the gift was claimed on last year's Dec 31 (day 365 or 366). Only yesterday's claim keeps the streak.
    [Theory]
    [InlineData(1, 10)]
    [InlineData(1, 4)]
    [InlineData(0, 4)]
    public void Daily_gift_streak_continues_only_from_yesterday(int daysAgo, int level)
    {
        var claimed = daysAgo > 0 ? DateTime.Today.AddDays(-daysAgo) : new DateTime(DateTime.Today.Year - 1, 12, 31);
        if (claimed.DayOfYear == DateTime.Today.DayOfYear) claimed = claimed.AddDays(-1); // on Dec 31 the day number alone reads as today
        // Only a claim dated exactly yesterday keeps the saved level. For example, on Jan 1 last
        // year's Dec 31 is yesterday, so level 4 stays; on any other date the expected day is 1.
        int day = claimed.DayOfYear, expected = claimed == DateTime.Today.AddDays(-1) ? level : 1;
        using var g = new Play();
        Relaunch(g, () => { SaveManager.SetInt("GiftClaimedDay", day); SaveManager.SetInt("GiftLevel", level); });
        Assert.Equal(expected.ToString(), g.Text("Canvas/Icons/DailyGiftIcon/Image"));
        // Only the expected day is enabled, and only the days before it show a tick.
        Assert.All(Enumerable.Range(1, 10), d => Assert.Equal(d == expected, Interactable(g, Dg + d)));
        Assert.All(Enumerable.Range(1, 10), d => Assert.Equal(d < expected, g.Find(Dg + d + "/Tick").activeSelf));
        g.Do("tap Canvas/Icons/DailyGiftIcon", "tap " + Dg + expected);
        // The expected day is 1, 4 or 10 here, worth 10, 50 or 250 rubies on a fresh game.
        Assert.Equal(new Dictionary<int, string> { [1] = "10", [4] = "50", [10] = "250" }[expected], g.Text("Canvas/TopBar/Rubies"));
        Relaunch(g);
        // Claiming day 10 wraps the level back to 1; any other day moves it up by one.
        Assert.Equal(expected == 10 ? 1 : expected + 1, SaveManager.GetInt("GiftLevel"));
    }

    [Fact]
    public void Regular_gift_comes_after_its_timer_and_a_tap_grants_it()
    {
        using var g = new Play();
        // No gift is shown at 115 seconds; by 123 seconds one has appeared.
        g.Do("wait 115");
        Assert.DoesNotContain("<Gift>", g.Do("show Canvas/InGameNotify"));
        g.Do("wait 8");
        // Picks whichever InGameNotify button carries the Gift marker, since the slot is not
        // fixed.
        var button = Regex.Match(g.Do("show Canvas/InGameNotify"), @"\[tap\] (Canvas/InGameNotify/Button\d) <Gift>").Groups[1].Value;
        Assert.NotEmpty(button);
        var said = g.Do("tap " + button);
        var gold = Regex.Match(said, @"Toast/Text: Gift: (.+) gold!");
        // The gift is random, so each of the three outcomes is checked by its toast.
        if (gold.Success)
        {
            // A gold gift lies between 900 and 1350 (180 to 270 times 5) on a fresh game.
            Assert.InRange(GameManager.Instance.gold, 180 * 5, 270 * 5);
            Assert.Equal(gold.Groups[1].Value, g.Text("Canvas/TopBar/Gold"));
        }
        else if (said.Contains("Gift: rubies x"))
            Assert.Matches(@"Toast/Text: Gift: rubies x([234])!", said);
        else
        {
            Assert.Contains("Toast/Text: Gift: double profit for 15 minutes!", said);
            Assert.True(Shown(g, "Canvas/ForgeNotify/Button0"));
        }
        g.Do("wait 3");
        Assert.DoesNotContain("<Gift>", g.Do("show Canvas/InGameNotify"));
        Assert.Equal(1, StatsManager.regularGiftsReceived);
        Relaunch(g);
        // A new countdown was saved, within five seconds of 120.
        Assert.InRange(SaveManager.GetInt("RegularGiftTimer"), 115, 120);
    }

    [Fact]
    public void Double_profit_time_shows_the_forge_notify_button_and_its_remaining_time()
    {
        using var g = new Play();
        OpenDebug(g);
        Assert.False(Shown(g, "Canvas/ForgeNotify/Button0"));
        // A second after the grant, forge notify button 0 appears.
        g.Do("tap Canvas/DebugPanel/DoubleTime", "wait 1");
        Assert.True(Shown(g, "Canvas/ForgeNotify/Button0"));
        // Tapping the button prints its remaining time, and a second later it has dropped by one.
        Assert.Contains("Canvas/ForgeNotify/Button0/Time: 00:00:13", g.Do("tap Canvas/ForgeNotify/Button0"));
        Assert.Contains("Canvas/ForgeNotify/Button0/Time: 00:00:12", g.Do("wait 1"));
        // A few seconds on, the time label hides and the button's text shows; after twelve more
        // seconds the button is gone.
        g.Do("wait 3");
        Assert.False(Shown(g, "Canvas/ForgeNotify/Button0/Time"));
        Assert.True(Shown(g, "Canvas/ForgeNotify/Button0/Text"));
        g.Do("wait 12");
        Assert.False(Shown(g, "Canvas/ForgeNotify/Button0"));
        // A second grant while button 0 is out comes on button 1, which goes when its time is up.
        g.Do("tap Canvas/DebugPanel/DoubleTime", "wait 5", "tap Canvas/DebugPanel/DoubleTime", "wait 1");
        Assert.True(Shown(g, "Canvas/ForgeNotify/Button1"));
        g.Do("wait 20");
        Assert.False(Shown(g, "Canvas/ForgeNotify/Button1"));
    }

    [Fact]
    public void Achievements_count_progress_reach_a_level_and_show_in_the_panel()
    {
        using var g = new Play();
        g.Do("tap Canvas/Icons/AchievementsIcon");
        Assert.Equal("Hammer Master", g.Text(Ach + "0/Name"));
        Assert.Equal("Level 0/5", g.Text(Ach + "0/Level"));
        // After 99 taps the first level needs 100; the hundredth tap reaches it.
        g.Do(Times(99, Forge));
        Assert.Equal("Anvil taps: 99/100", g.Text(Ach + "0/Descr"));
        // Reaching a level toasts it and raises the next target to 1K.
        Assert.Contains("Canvas/Toast/Text: Achievement reached: Hammer Master, level 1!", g.Do(Forge));
        Assert.Equal("Level 1/5", g.Text(Ach + "0/Level"));
        Assert.Equal("Anvil taps: 100/1K", g.Text(Ach + "0/Descr"));
        // After closing, the panel's rows are no longer on screen.
        g.Do("tap " + Ach + "Close", "wait 1");
        Assert.False(Shown(g, Ach + "0"));
        Relaunch(g);
        g.Do("tap Canvas/Icons/AchievementsIcon");
        Assert.Equal("Level 1/5", g.Text(Ach + "0/Level"));
    }

    [Fact]
    public void Stats_panel_shows_the_counts_and_keeps_them()
    {
        using var g = new Play();
        OpenDebug(g);
        g.Do(Times(5, Forge));
        g.Do("tap Canvas/DebugPanel/AddGold", "tap Canvas/Icons/StatsIcon");
        Assert.Equal("Taps", g.Text("Canvas/StatsPanel/0/Name"));
        Assert.Equal("5", g.Text("Canvas/StatsPanel/0/Value"));
        Assert.Equal("Gold earned", g.Text("Canvas/StatsPanel/2/Name"));
        Assert.Equal("1K", g.Text("Canvas/StatsPanel/2/Value"));
        // Stat row 21 is the play time as H:MM:SS; it must change after two seconds of waiting.
        var time = g.Text("Canvas/StatsPanel/21/Value");
        Assert.Matches(@"^0:00:\d\d$", time);
        g.Do("wait 2");
        Assert.NotEqual(time, g.Text("Canvas/StatsPanel/21/Value"));
        Relaunch(g);
        g.Do("tap Canvas/Icons/StatsIcon");
        Assert.Equal("5", g.Text("Canvas/StatsPanel/0/Value"));
        Assert.Equal("1K", g.Text("Canvas/StatsPanel/2/Value"));
    }

    [Fact]
    public void Menu_navigation_panels_slide_by_button_and_swipe_menu_panel_help_credits_net_worth()
    {
        using var g = new Play();
        Tutorial(g);
        // Each menu button shows its own panel and hides the other three.
        string[] panels = { "UpgradesPanel", "RecipesPanel", "PowerUpsPanel", "ShopPanel" };
        for (int i = 0; i < 4; i++)
        {
            g.Do("tap Canvas/MenuBar/Btn" + (i + 1), "wait 1");
            Assert.All(Enumerable.Range(0, 4), k => Assert.Equal(k == i, Shown(g, Act + panels[k])));
        }
        // Tapping the button of the panel already open hides it, and Slide opens it again.
        g.Do("tap Canvas/MenuBar/Btn4", "wait 1");
        Assert.False(Shown(g, Act + "ShopPanel"));
        g.Do("tap Canvas/MenuBar/Slide", "wait 1");
        Assert.True(Shown(g, Act + "ShopPanel"));
        // Settle is restored in finally, so a failure here does not change the timing of later
        // tests.
        float settle = Commands.Settle;
        Commands.Settle = 0.4f; // down and straight back up, before the half second the panel's hiding waits
        try { g.Do("tap Canvas/MenuBar/Slide", "tap Canvas/MenuBar/Slide"); }
        finally { Commands.Settle = settle; }
        g.Do("wait 1");
        // A quick second tap cancels the pending hide, and the panel stays.
        Assert.True(Shown(g, Act + "ShopPanel"));
        // A swipe from y 1000 to 300 hides the panel; the reverse swipe shows it again.
        g.Do("swipe 360 1000 360 300", "wait 1");
        Assert.False(Shown(g, Act + "ShopPanel"));
        g.Do("swipe 360 300 360 1000", "wait 1");
        Assert.True(Shown(g, Act + "ShopPanel"));
        // While the menu panel is open, the same swipe leaves the actions panel as it is.
        g.Do("tap Canvas/Icons/MenuIcon", "swipe 360 1000 360 300", "wait 1");
        Assert.True(Shown(g, Act + "ShopPanel"));
        // Help hides the main Close button; Credits shows the game's title; closing either brings
        // Close back.
        g.Do("tap " + Main + "HelpButton");
        Assert.True(Shown(g, "Canvas/MenuPanel/Help/Text"));
        Assert.False(Shown(g, Main + "Close"));
        g.Do("tap Canvas/MenuPanel/Help/Close", "tap " + Main + "CreditsButton");
        Assert.Equal("ForgeCraft", g.Text("Canvas/MenuPanel/Credits/Text"));
        Assert.True(Shown(g, "Canvas/MenuPanel/Credits/Text"));
        g.Do("tap Canvas/MenuPanel/Credits/Close");
        Assert.True(Shown(g, Main + "Close"));
        g.Do("tap " + Main + "Close", "wait 1");
        Assert.False(Shown(g, "Canvas/MenuPanel"));
        // Tapping net worth moves its panel to the target's position; three seconds later it is
        // back where it started.
        var panel = g.Find("Canvas/TopBar/NetWorthPanel").transform;
        var at = panel.position;
        g.Do("tap Canvas/TopBar/NetWorth", "wait 1");
        Assert.Equal(g.Find("Canvas/TopBar/NetWorthTarget").transform.position, panel.position);
        Assert.Matches(@"^\d+$", g.Text("Canvas/TopBar/NetWorthPanel/Text"));
        g.Do("wait 3");
        Assert.Equal(at, panel.position);
    }

    [Fact]
    public void Settings_switches_are_kept_across_a_relaunch_and_language_retitles_the_screen()
    {
        using var g = new Play();
        // Turns music and sound off and notifications on; the music source stops at once.
        g.Do("tap Canvas/Icons/MenuIcon", "slide " + Main + "Music/Switch 0", "slide " + Main + "Sound/Switch 0", "slide " + Main + "Notifications/Switch 1");
        Assert.False(g.Find("AudioManager").GetComponent<AudioSource>().isPlaying);
        // Slider value 1 retitles the screen in Polish, and the missions, gifts and achievements
        // texts follow.
        Assert.Contains("Canvas/ForgeLevel/Level: Poziom kuźni 1", g.Do("slide " + Main + "Language/Slider 1"));
        Assert.Equal("Dzień 1", g.Text(Dg + "1/Text"));
        Assert.Equal("Zarób 2K złota\n0/2K", g.Text(Ms + "0/Descr"));
        Assert.Equal("Mistrz młota", g.Text(Ach + "0/Name"));
        g.Do("slide " + Main + "Language/Slider 3");
        Assert.Equal("День 1", g.Text(Dg + "1/Text"));
        // Value 3 switches to Russian texts and to the Cyrillic font.
        Assert.Equal("Cyrillic", g.Find(Dg + "1/Text").GetComponent<Text>().font.name);
        Relaunch(g);
        // "show" lists each slide control with its value, so every setting can be checked after
        // the relaunch; Blacksmith keeps its default 0.
        var shown = g.Do("tap Canvas/Icons/MenuIcon", "show " + Main.TrimEnd('/'));
        foreach (var s in new[] { "Music/Switch = 0", "Sound/Switch = 0", "Notifications/Switch = 1", "Blacksmith/Switch = 0", "Language/Slider = 3" })
            Assert.Contains("[slide] " + Main + s, shown);
        Assert.False(g.Find("AudioManager").GetComponent<AudioSource>().isPlaying);
        Assert.Equal("День 1", g.Text(Dg + "1/Text"));
        Assert.Equal("Cyrillic", g.Find(Dg + "1/Text").GetComponent<Text>().font.name);
        g.Do("slide " + Main + "Music/Switch 1", "slide " + Main + "Language/Slider 0");
        Assert.True(g.Find("AudioManager").GetComponent<AudioSource>().isPlaying);
        Assert.Equal("Day 1", g.Text(Dg + "1/Text"));
        Assert.Equal("Latin", g.Find(Dg + "1/Text").GetComponent<Text>().font.name);
    }

    [Fact]
    public void Blacksmith_control_turns_the_forge_button_off_and_forges_on_touch_and_touched_objects_animate()
    {
        using var g = new Play();
        // The slider's value rises by 1/30 per counted tap, e.g. 3 taps give 0.1.
        var slider = g.Find("Canvas/ForgeSlider").GetComponent<Slider>();
        g.Do("tap Canvas/Icons/MenuIcon", "slide " + Main + "Blacksmith/Switch 1", "tap " + Main + "Close", "wait 1");
        Assert.Contains("refused: Canvas/ForgeButton is not interactable", g.Do(Forge));
        // With blacksmith control on, touching the smith counts as a tap even though the forge
        // button refuses.
        g.Do(Times(3, "touch Smith"));
        Assert.Equal(3, StatsManager.taps);
        Assert.Equal(0.1f, slider.value, 3);
        Relaunch(g);
        Assert.False(Interactable(g, "Canvas/ForgeButton"));
        // The slider is looked up again after the relaunch instead of reusing the earlier
        // reference.
        slider = g.Find("Canvas/ForgeSlider").GetComponent<Slider>();
        g.Do("touch Smith");
        Assert.Equal(4, StatsManager.taps);
        Assert.Equal(4 / 30f, slider.value, 3);
        var anvil = g.Find("Anvil/default").transform;
        // With Settle at 0, the check lands 0.1 seconds into the anvil's animation, while it is
        // still moved or turned.
        float settle = Commands.Settle;
        Commands.Settle = 0;
        try { g.Do("touch Anvil", "wait 0.1"); }
        finally { Commands.Settle = settle; }
        Assert.True(anvil.localPosition != Vector3.zero || anvil.localRotation != Quaternion.identity);
        // The anvil returns to rest, and touching it counted no tap.
        g.Do("wait 1");
        Assert.Equal(Vector3.zero, anvil.localPosition);
        Assert.Equal(4, StatsManager.taps);
        // With the switch off, touching the smith counts nothing and the forge button works again.
        g.Do("tap Canvas/Icons/MenuIcon", "slide " + Main + "Blacksmith/Switch 0", "tap " + Main + "Close", "wait 1", "touch Smith");
        Assert.Equal(4, StatsManager.taps);
        Assert.True(Interactable(g, "Canvas/ForgeButton"));
    }

    [Fact]
    public void Numbers_on_screen_use_short_scales_with_at_most_two_decimals()
    {
        using var g = new Play();
        Assert.Equal("0", g.Text("Canvas/TopBar/Gold"));
        OpenDebug(g);
        // Each AddGold adds 1K; three taps make a net worth of 3K.
        g.Do("tap Canvas/DebugPanel/AddGold");
        Assert.Equal("1K", g.Text("Canvas/TopBar/Gold"));
        g.Do("tap Canvas/DebugPanel/AddGold", "tap Canvas/DebugPanel/AddGold", "wait 3");
        Assert.Equal("3K", g.Text("Canvas/TopBar/NetWorthPanel/Text"));
        // the day-5 gift pays half the best net worth: 1.5K
        Relaunch(g, () => { SaveManager.SetInt("GiftClaimedDay", DateTime.Now.AddDays(-1).DayOfYear); SaveManager.SetInt("GiftLevel", 5); });
        // 3K already held plus the 1.5K gift shows as 4.5K.
        Assert.Contains("Canvas/Toast/Text: Daily gift: 1.5K gold!", g.Do("tap Canvas/Icons/DailyGiftIcon", "tap " + Dg + "5"));
        Assert.Equal("4.5K", g.Text("Canvas/TopBar/Gold"));
        OpenDebug(g);
        // Ten more taps give 14.5K, and ninety more give 104.5K; the half stays as one decimal.
        g.Do(Times(10, "tap Canvas/DebugPanel/AddGold"));
        Assert.Equal("14.5K", g.Text("Canvas/TopBar/Gold"));
        g.Do(Times(90, "tap Canvas/DebugPanel/AddGold"));
        Assert.Equal("104.5K", g.Text("Canvas/TopBar/Gold"));
        g.Do("tap Canvas/Icons/AchievementsIcon", "wait 3");
        Assert.Equal("Net worth: 104.5K/1M", g.Text(Ach + "2/Descr"));
        Assert.Equal("Total gold earned: 104.5K/10B", g.Text(Ach + "9/Descr"));
        // The larger debug grants reach the letter scales, shown as 1Q and 1ap, and achievement
        // targets use the same letters.
        g.Do("tap Canvas/DebugPanel/AddMuchGold", "wait 3");
        Assert.Equal("1Q", g.Text("Canvas/TopBar/Gold"));
        Assert.Equal("Net worth: 1Q/1aa", g.Text(Ach + "2/Descr"));
        Assert.Equal("Total gold earned: 1Q/100aa", g.Text(Ach + "9/Descr"));
        g.Do("tap Canvas/DebugPanel/AddVeryMuchGold");
        Assert.Equal("1ap", g.Text("Canvas/TopBar/Gold"));
    }
}
