// Service tests (mini-games, shop, game services, notices, small parts) and the rules under them.
using System;
using System.IO;
using System.Linq;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using MT = ForgeCraftEnumerations.MissionType;

/// <summary>
/// Each test drives a Play session through scripted UI steps such as tap, wait, pause, resume and
/// slide, then checks screen texts, saved keys and static counters. The helpers above the tests
/// either build saved state before a relaunch or steer a mini-game until it ends.
/// </summary>
public class ServicesTests
{
    /// <summary>
    /// Prefix for shop item paths; tests append relative names such as "BuyRubies01" or
    /// "Perk5/Buy".
    /// </summary>
    const string Shop = "Canvas/ActionsPanel/ShopPanel/ScrollPanel/ScrollView/";

    // Leaves the saved clock keys as a run that exited at `exit` with the device uptime `uptime` would have.
    static void LeftAt(DateTime exit, double uptime)
    {
        // Writes one ExitTime key per date part, so the exit moment is kept to whole seconds and
        // the milliseconds of `exit` are dropped.
        foreach (var (k, v) in new[] { ("Year", exit.Year), ("Month", exit.Month), ("Day", exit.Day), ("Hour", exit.Hour), ("Minute", exit.Minute), ("Second", exit.Second) })
            SaveManager.SetInt("ExitTime" + k, v);
        // Tests pass the current saved uptime (uptime moved on normally), 1e9 (saved uptime above
        // the current one) or the host uptime minus 10 (almost no uptime passed).
        SaveManager.SetString("LastSavedUptime", uptime.ToString());
        // Save must follow the Set calls so that the next Launch or resume reads these values.
        SaveManager.Save();
    }

    // Relaunches with mission slot 1 saved as `type` (as a run that reached that mission would have left it).
    static void MissionAhead(Play g, MT type, int threshold)
    {
        // Pausing first makes the running game write its save, so the mission keys written next
        // are not overwritten before Launch reads them.
        g.Do("pause");
        SaveManager.SetInt("Mission1Type", (int)type);
        SaveManager.SetString("Mission1Threshold", threshold.ToString());
        // Progress starts at "0", so after one play the missions panel shows the score alone, e.g.
        // 5 points give "5/60".
        SaveManager.SetString("Mission1ActualValue", "0");
        SaveManager.Save();
        g.Launch();
    }

    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Takes the last space-separated token of the score label, e.g. "Score: 7" gives 7; it throws
    /// if that token is not an integer.
    /// </summary>
    static int Score(Play g) => int.Parse(g.Text("Canvas/Score").Split(' ').Last());
    static Vector3 Player(Play g) => g.Find("Player").transform.position;
    /// <summary>
    /// Reads a private static "coroutines" collection by reflection and uses only its Count, to
    /// compare the number of running routines before and after a wait.
    /// </summary>
    static int Routines() => ((System.Collections.ICollection)typeof(Host).Assembly.GetType("UnityEngine.Engine")
        .GetField("coroutines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Count;
    /// <summary>
    /// Rescans the scene roots on every call and keeps only the positions of objects with the
    /// obstacle clone name.
    /// </summary>
    static Vector3[] Obstacles() => Host.Roots().Where(r => r.name == "Obstacle(Clone)").Select(r => r.transform.position).ToArray();

    // Runner: banks away from obstacles in its lane until it has scored `passes`, then runs on until one blocks it.
    static void Run(Play g, int passes)
    {
        // The cap of 3000 steps ends the loop if the game never ends; the loop also stops as soon
        // as the game-over panel shows.
        for (int i = 0; i < 3000 && !g.Find("Canvas/GameOverPanel").activeSelf; i++)
        {
            var p = Player(g);
            // A lane counts as clear only if z is within -3..3 and no obstacle lies within 1 of
            // that z with x from 2 behind the player to `ahead` in front. Example: player at x 10,
            // z 0; an obstacle at x 13, z 0.4 blocks when ahead is 4, because 13 < 14, but one at
            // x 15 does not.
            bool Clear(float z, float ahead) => z >= -3 && z <= 3 && !Obstacles().Any(q => Math.Abs(q.z - z) < 1 && q.x > p.x - 2 && q.x < p.x + ahead);
            // Dodges only while the score is below `passes` and the current lane is blocked within
            // 4. It taps Left (z + 3) if that lane is clear 9 ahead and otherwise taps Right
            // without checking. After that it only waits, so the next obstacle ends the run.
            g.Do(Score(g) < passes && !Clear(p.z, 4) ? (Clear(p.z + 3, 9) ? "tap Canvas/Left" : "tap Canvas/Right") : "wait 0.05");
        }
    }

    // Jumper: jumps over low obstacles until it has scored `passes`, then runs on until one stops it.
    static void Jump(Play g, int passes)
    {
        for (int i = 0; i < 3000 && !g.Find("Canvas/GameOverPanel").activeSelf; i++)
        {
            var p = Player(g);
            // An obstacle counts as low when it is below y 0 and 1 to 3.5 units ahead of the
            // player in x.
            bool low = Obstacles().Any(q => q.y < 0 && q.x > p.x + 1 && q.x < p.x + 3.5f);
            // Touches only while the player is on the ground (y < 0.01), so no jump is sent in
            // mid-air; once `passes` is reached it waits for the collision.
            g.Do(low && p.y < 0.01f && Score(g) < passes ? "touch Player" : "wait 0.05");
        }
    }

    // After Take gold: the prize on screen after its delay, the stats row and the mission's progress.
    static void BackInMain(Play g, int score, int prize, int statRow, string mission)
    {
        // The toast is read from the output of the same tap that leaves the mini-game scene.
        Assert.Contains($"Canvas/Toast/Text: You won {prize} gold!", g.Do("tap Canvas/GameOverPanel/TakeGold"));
        Assert.Equal("main", Scene);
        // The gold in the top bar is checked only after 2 seconds, because the prize is shown
        // after a delay.
        g.Do("wait 2");
        Assert.Equal(prize.ToString(), g.Text("Canvas/TopBar/Gold"));
        // 4997 is the 5000 rubies from AddRubies minus one 3-ruby play, so this helper assumes
        // exactly one paid play.
        Assert.Equal("4997", g.Text("Canvas/TopBar/Rubies"));
        g.Do("tap Canvas/Icons/StatsIcon");
        // Row 13 must read 1 after the single play, and `statRow` (17 for Runner, 14 for Jumper)
        // must hold the score.
        Assert.Equal("1", g.Text("Canvas/StatsPanel/13/Value"));
        Assert.Equal(score.ToString(), g.Text($"Canvas/StatsPanel/{statRow}/Value"));
        g.Do("tap Canvas/StatsPanel/Close", "tap Canvas/Icons/MissionsIcon");
        // The threshold is taken as the second word of the mission text: "Score 60 in Runner" with
        // a score of 5 must show "Score 60 in Runner\n5/60".
        Assert.Equal($"{mission}\n{score}/" + mission.Split(' ')[1], g.Text("Canvas/MissionsPanel/Mission0/Descr"));
    }

    [Fact]
    public void Runner_costs_3_rubies_then_banks_scores_and_pays_gold_back_in_main()
    {
        using var g = new Play();
        g.Do("tap Canvas/Icons/MiniGamesIcon");
        // A fresh game has no free plays and no rubies, so Play is refused and the scene stays
        // main.
        Assert.Equal("No free plays left.\nAnother play costs 3 rubies", g.Text("Canvas/MiniGamesPanel/Runner/Info"));
        Assert.Contains("Canvas/Toast/Text: Not enough rubies!", g.Do("tap Canvas/MiniGamesPanel/Runner/Play"));
        Assert.Equal("main", Scene);

        g.Debug("AddRubies");
        MissionAhead(g, MT.RunnerScore, 60);
        // Music is switched off before the mini-game; the end of the test checks that it plays
        // again.
        g.Do("tap Canvas/Icons/MenuIcon", "slide Canvas/MenuPanel/Main/Music/Switch 0", "tap Canvas/MenuPanel/Main/Close");
        g.Do("tap Canvas/Icons/MiniGamesIcon", "tap Canvas/MiniGamesPanel/Runner/Play");
        Assert.Equal("runner", Scene);
        // Reading 4997 from the save right after entering the scene shows that the cost is paid
        // and saved when the mini-game starts.
        Assert.Equal(4997, SaveManager.GetInt("Rubies"));
        // Two Left taps from z 0 end at 3, so the second tap stops at the edge lane; Right then
        // moves the player back to 0.
        g.Do("tap Canvas/Left", "tap Canvas/Left");
        Assert.Equal(3f, Player(g).z);
        g.Do("tap Canvas/Right");
        Assert.Equal(0f, Player(g).z);

        Run(g, 3);
        int score = Score(g);
        Assert.True(score >= 3, "scored " + score);
        Assert.Equal("Game over!", g.Text("Canvas/GameOverPanel/Outcome"));
        // Runner pays 24 gold per point, e.g. a score of 4 shows "Gold: 96".
        Assert.Equal($"Gold: {score * 24}", g.Text("Canvas/GameOverPanel/Gold"));
        // If the routine count changes by at most 2 over one second, the game over has started
        // once and is not started again every frame.
        int routines = Routines();
        g.Do("wait 1");
        Assert.InRange(Routines() - routines, -2, 2); // the game ends once, not again each frame
        BackInMain(g, score, score * 24, 17, "Score 60 in Runner");
        // The music muted through the mini-game plays again when switched on.
        g.Do("tap Canvas/MissionsPanel/Close", "tap Canvas/Icons/MenuIcon", "slide Canvas/MenuPanel/Main/Music/Switch 1");
        var music = g.Find("AudioManager").GetComponent<AudioSource>();
        Assert.True(music.isPlaying && music.volume > 0);
    }

    [Fact]
    public void Jumper_jumps_scores_and_pays_gold_back_in_main()
    {
        using var g = new Play();
        g.Debug("AddRubies");
        MissionAhead(g, MT.JumperScore, 20);
        g.Do("tap Canvas/Icons/MiniGamesIcon", "tap Canvas/MiniGamesPanel/Jumper/Play");
        Assert.Equal("jumper", Scene);
        g.Do("touch Player");
        Assert.True(Player(g).y > 2, "jumped to " + Player(g).y);

        Jump(g, 3);
        int score = Score(g);
        Assert.True(score >= 3, "scored " + score);
        Assert.Equal("Game over!", g.Text("Canvas/GameOverPanel/Outcome"));
        // Jumper pays 80 gold per point, e.g. a score of 3 shows "Gold: 240".
        Assert.Equal($"Gold: {score * 80}", g.Text("Canvas/GameOverPanel/Gold"));
        BackInMain(g, score, score * 80, 14, "Score 20 in Jumper");
    }

    [Fact]
    public void Shop_grants_only_paid_purchases_and_restore_brings_the_perk_back()
    {
        using var g = new Play();
        g.Tutorial();
        g.Do("tap Canvas/MenuBar/Btn4");
        Assert.Equal("$0.99", g.Text(Shop + "BuyRubies01/Price"));
        // While no product is marked paid, all three taps fail; only the rubies failure text is
        // checked, and the lines below confirm that the balances and the perk are unchanged.
        Assert.Contains("Product ruby_pack_small purchase Failed", g.Do("tap " + Shop + "BuyRubies01", "tap " + Shop + "BuyTickets01", "tap " + Shop + "Perk5/Buy"));
        Assert.Equal("0", g.Text("Canvas/TopBar/Rubies"));
        Assert.Equal(0, AdTicketManager.Instance.GetQuantity());
        Assert.False(g.Find(Shop + "Perk5/ActiveText").activeSelf);

        // Marks the three products as paid through the test hook; after this the same taps grant
        // what they sell.
        foreach (var id in new[] { Purchaser.productID_rubypack_small, Purchaser.productID_ticketspack_small, Purchaser.productID_perk_double })
            UM_InAppPurchaseManager.SetPaidForTest(id);
        Assert.Contains("Canvas/Toast/Text: You got 500 rubies!", g.Do("tap " + Shop + "BuyRubies01"));
        Assert.Equal("500", g.Text("Canvas/TopBar/Rubies"));
        Assert.Contains("Canvas/Toast/Text: You got 30 ad tickets!", g.Do("tap " + Shop + "BuyTickets01"));
        g.Do("tap " + Shop + "Perk5/Buy");
        Assert.Equal("Active", g.Text(Shop + "Perk5/ActiveText"));
        // With the perk active, the first recipe's info shows a sell price of 40.
        Assert.Equal("Durability: 600\nSell price: 40", g.Text("Canvas/ActionsPanel/RecipesPanel/Recipe0/Info"));
        // A second purchase of an active perk is refused with a toast.
        Assert.Contains("Canvas/Toast/Text: Already active", g.Do("tap " + Shop + "Perk5/Buy"));
        // The saved keys match the screen: 500 rubies, 30 tickets and the perk key present.
        Assert.Equal((500, 30, true), (SaveManager.GetInt("Rubies"), SaveManager.GetInt("AdTicketsQuantity"), SaveManager.HasKey("DoublePricesPerkActive")));

        // A second session in the same test, with only the perk marked paid, checks that Restore
        // brings the perk back while rubies stay 0.
        using var fresh = new Play();
        fresh.Tutorial();
        UM_InAppPurchaseManager.SetPaidForTest(Purchaser.productID_perk_double);
        fresh.Do("tap Canvas/MenuBar/Btn4", "tap " + Shop + "Restore");
        Assert.Equal("Active", fresh.Text(Shop + "Perk5/ActiveText"));
        Assert.True(fresh.Find(Shop + "Perk5/ActiveText").activeSelf);
        Assert.Equal("0", fresh.Text("Canvas/TopBar/Rubies"));
    }

    [Fact]
    public void Leaderboards_sign_in_at_start_and_show_the_submitted_scores()
    {
        using var g = new Play();
        // Sign-in happens during launch, so the log holds it before any tap.
        Assert.Contains("Game services: signed in as Local Player", g.Log);
        g.Do("tap Canvas/Icons/MenuIcon");
        Assert.Contains("Leaderboards: no scores yet", g.Do("tap Canvas/MenuPanel/Main/Leaderboards"));
        g.Do("tap Canvas/MenuPanel/Main/Close");
        g.Debug("AddGold");
        // The 3-second wait comes before the board is reopened; only the net worth board then
        // lists a score, and no prestige board is shown.
        g.Do("wait 3", "tap Canvas/Icons/MenuIcon");
        var shown = g.Do("tap Canvas/MenuPanel/Main/Leaderboards");
        Assert.Contains("Leaderboard netWorthLeaderboard: Local Player 1000", shown);
        Assert.DoesNotContain("prestigeLeaderboard", shown);
        g.Do("pause");
        g.Launch();
        // After a relaunch, the log reports that the player was signed in before.
        Assert.Contains("WasLoggedInBefore True", g.Log);
    }

    [Fact]
    public void Cloud_save_stores_a_snapshot_that_a_fresh_install_offers_and_loads()
    {
        using var g = new Play();
        g.Debug("AddGold", "AddRubies");
        g.Do("tap Canvas/Icons/MenuIcon");
        // Cloud save is already on in a new game, so the button only shows a toast.
        Assert.Contains("Canvas/Toast/Text: Cloud save is already on", g.Do("tap Canvas/MenuPanel/Main/CloudSave"));
        // Within 30 seconds a snapshot is saved, and a .snapshot file appears in the cloud folder.
        Assert.Contains("ActionGameSaveResult: Snapshot saved: ForgeCraft", g.Do("wait 30"));
        Assert.True(File.Exists(Path.Combine(g.Cloud, "ForgeCraft.snapshot")));
        Assert.Equal("Last cloud save: a few seconds ago", g.Text("Canvas/MenuPanel/Main/CloudSaveInfo/Text"));

        // A fresh session that shares the cloud folder starts at 0 gold and offers the snapshot
        // after a few seconds. Accepting it loads the data, and the relaunch below shows the
        // loaded data was also saved locally.
        using var fresh = new Play(null, g.Cloud);
        Assert.Equal("0", fresh.Text("Canvas/TopBar/Gold"));
        fresh.Do("wait 5");
        Assert.Contains("Rubies: 5000", fresh.Text("Canvas/CloudSavePanel/Text"));
        fresh.Do("tap Canvas/CloudSavePanel/Y", "wait 1");
        Assert.Equal(("1K", "5000"), (fresh.Text("Canvas/TopBar/Gold"), fresh.Text("Canvas/TopBar/Rubies")));
        fresh.Launch();
        Assert.Equal("1K", fresh.Text("Canvas/TopBar/Gold"));
    }

    [Fact]
    public void Notifications_are_scheduled_on_pause_only_when_allowed_and_the_question_allows_them()
    {
        using var g = new Play();
        g.Debug("AddMuchGold");
        // Before the player has answered the question, a pause schedules no notifications.
        Assert.DoesNotContain("Notification ", g.Do("pause"));
        g.Launch();
        g.Do("wait 10");
        // The question appears within 10 seconds of the relaunch, and answering yes also sets the
        // menu switch to 1.
        Assert.Equal("Allow notifications about gifts and idle income?", g.Text("Canvas/NotificationPanel/Text"));
        g.Do("tap Canvas/NotificationPanel/Y");
        Assert.Equal(1f, g.Find("Canvas/MenuPanel/Main/Notifications/Switch").GetComponent<Slider>().value);
        var paused = g.Do("pause");
        // Four notifications are expected: the daily gift and three more at 1, 2 and 7 days
        // (86400, 172800 and 604800 seconds).
        foreach (var n in new[] { "s: Daily gift: Your daily gift is waiting!", "in 86400 s: ", "in 172800 s: ", "in 604800 s: " })
            Assert.Contains(n, paused);
        Assert.Equal(4, Singleton<UM_NotificationController>.Instance.Pending.Count);

        // Switching notifications off clears the pending list at once; the next pause schedules
        // nothing, and the question is not asked again after a relaunch.
        g.Do("resume", "tap Canvas/Icons/MenuIcon", "slide Canvas/MenuPanel/Main/Notifications/Switch 0");
        Assert.Empty(Singleton<UM_NotificationController>.Instance.Pending);
        Assert.DoesNotContain("Notification ", g.Do("pause"));
        g.Launch();
        g.Do("wait 10");
        Assert.False(g.Find("Canvas/NotificationPanel").activeSelf);
    }

    // The in-game notify button on screen that shows `sprite` (buttons are taken in the order notices come), or null.
    static string Notice(Play g, string sprite) => Enumerable.Range(0, 4).Select(i => "Canvas/InGameNotify/Button" + i)
        .FirstOrDefault(p => g.Find(p).GetComponent<Image>().sprite?.name == sprite && g.Find(p).transform.localPosition.y > -600);

    static string TapNotice(Play g, string sprite)
    {
        // Fails with the sprite name when no visible button shows it; otherwise it returns the
        // output of the tap.
        var p = Notice(g, sprite);
        Assert.True(p != null, sprite + " notice missing");
        return g.Do("tap " + p);
    }

    [Fact]
    public void Rate_prompt_and_IAP_question_come_through_the_notify_buttons()
    {
        using var g = new Play();
        g.Debug("AddMuchGold");
        g.Do("pause");
        g.Launch();
        // Waits 300 seconds after the relaunch before the Rate notice is tapped.
        g.Do("wait 300");
        TapNotice(g, "Rate");
        Assert.Equal("Enjoying ForgeCraft? Please rate it!", g.Text("Canvas/RatePanel/Text"));
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=", g.Do("tap Canvas/RatePanel/Rate"));
        g.Do("tap Canvas/RatePanel/Close");
        Assert.False(g.Find("Canvas/RatePanel").activeSelf);

        TapNotice(g, "IAP");
        Assert.Equal("Support the forge and get rubies in the shop?", g.Text("Canvas/IapPanel/Text"));
        g.Do("tap Canvas/IapPanel/Y");
        Assert.True(g.Find("Canvas/ActionsPanel/ShopPanel").activeInHierarchy);
        Assert.False(g.Find("Canvas/IapPanel").activeSelf);

        g.Do("pause");
        g.Launch();
        g.Do("wait 300");
        // Once the rate prompt has been answered it does not come back after a relaunch, while the
        // IAP notice still does.
        Assert.Null(Notice(g, "Rate"));
        Assert.NotNull(Notice(g, "IAP"));
    }

    [Fact]
    public void Ad_tickets_skip_the_idle_income_ad_and_the_ad_event_gift()
    {
        using var g = new Play();
        g.Tutorial();
        g.Do("pause", "wait 1000", "resume", "wait 3");
        // A 1000-second pause earns 1K gold idle income (1 gold per second), and the panel offers
        // an ad to double it.
        Assert.Equal("While you were away you earned 1K gold!\nWatch an ad to double it?", g.Text("Canvas/IdleIncomePanel/Text"));
        // With no tickets, the ticket button opens the tickets panel instead of doubling.
        g.Do("tap Canvas/IdleIncomePanel/Ticket");
        Assert.StartsWith("You have 0 ad tickets.", g.Text("Canvas/TicketsPanel/Text"));
        Assert.True(g.Find("Canvas/TicketsPanel").activeSelf);

        UM_InAppPurchaseManager.SetPaidForTest(Purchaser.productID_ticketspack_small);
        g.Do("tap Canvas/TicketsPanel/Shop", "tap " + Shop + "BuyTickets01");
        double gold = GameManager.Instance.gold;
        Assert.Contains("Canvas/Toast/Text: Doubled! +1K gold", g.Do("tap Canvas/IdleIncomePanel/Ticket"));
        // After the 30-ticket pack, one ticket doubles the 1K; the range 1000..1001 allows one
        // extra gold besides the doubled amount.
        Assert.InRange(GameManager.Instance.gold - gold, 1000, 1001);
        Assert.StartsWith("You have 29 ad tickets.", g.Text("Canvas/TicketsPanel/Text"));

        g.Do("wait 300");
        TapNotice(g, "PremiumAd");
        Assert.Equal("Premium gift! Watch a short ad or use an ad ticket (you have 29) to claim it.", g.Text("Canvas/AdEventPanel/Text"));
        (int rubies, gold) = (GameManager.Instance.rubies, GameManager.Instance.gold);
        g.Do("tap Canvas/AdEventPanel/Ticket");
        Assert.StartsWith("You have 28 ad tickets.", g.Text("Canvas/TicketsPanel/Text"));
        // The gift may be either at least 10 rubies or at least 4500 gold, so the test accepts
        // either one.
        Assert.True(GameManager.Instance.rubies >= rubies + 10 || GameManager.Instance.gold >= gold + 4500);
        Assert.Equal(1, StatsManager.premiumGiftsReceived);

        g.Do("wait 300");
        TapNotice(g, "PremiumAd");
        // Watching the ad also grants the gift and leaves the tickets at 28.
        Assert.Contains("Heyzap: rewarded ad shown", g.Do("tap Canvas/AdEventPanel/Watch"));
        Assert.Equal(2, StatsManager.premiumGiftsReceived);
        Assert.StartsWith("You have 28 ad tickets.", g.Text("Canvas/TicketsPanel/Text"));
    }

    [Fact]
    public void Connectivity_check_finds_this_machine_offline()
    {
        using var g = new Play();
        // Waits 20 seconds before the connection result is read.
        g.Do("wait 20");
        Assert.False(NetworkHandler.isConnected);
    }

    [Fact]
    public void Small_parts_fps_label_sky_colours_tutorial_pointer_and_debug_panel()
    {
        using var g = new Play();
        g.Do("wait 2");
        // The label shows the frame time and the rate together: 1000 / 30 gives 33.3 ms.
        Assert.Equal("33.3 ms (30 fps)", Host.GuiLabels.Single());

        var pointer = g.Find("Canvas/TutorialPanel/Pointer").transform;
        // Samples the pointer 44 times, 0.05 s apart (2.2 s in all), and expects it to travel 19.5
        // to 20.5 units up and down.
        var ys = Enumerable.Range(0, 44).Select(i => { g.Do("wait 0.05"); return pointer.position.y; }).ToList();
        Assert.InRange(ys.Max() - ys.Min(), 19.5f, 20.5f);

        var sky = g.Find("Sky").GetComponent<SpriteRenderer>();
        Assert.Equal(Color.white, sky.color);
        // Waits up to 60 seconds for the sky to change from white, then checks that it keeps
        // changing over half a second.
        for (int i = 0; i < 60 && sky.color == Color.white; i++) g.Do("wait 1");
        var a = sky.color;
        g.Do("wait 0.5");
        Assert.NotEqual(Color.white, a);
        Assert.NotEqual(a, sky.color);

        g.Do("tap Canvas/Icons/MenuIcon", "tap Canvas/MenuPanel/Main/DebugButton");
        Assert.True(g.Find("Canvas/DebugPanel").activeSelf);
        g.Do("tap Canvas/DebugPanel/AddGold", "tap Canvas/DebugPanel/AddRubies");
        Assert.Equal(("1K", "5000"), (g.Text("Canvas/TopBar/Gold"), g.Text("Canvas/TopBar/Rubies")));
        // NewGame resets gold and rubies to 0 in the top bar.
        g.Do("tap Canvas/DebugPanel/NewGame");
        Assert.Equal(("0", "0"), (g.Text("Canvas/TopBar/Gold"), g.Text("Canvas/TopBar/Rubies")));
        g.Do("tap Canvas/MenuPanel/Main/DebugButton", "tap Canvas/DebugPanel/Close");
        Assert.False(g.Find("Canvas/DebugPanel").activeSelf);
    }

    [Fact]
    public void Idle_time_comes_from_the_uptime_when_it_moved_on_else_from_the_wall_clock()
    {
        using var g = new Play();
        g.Tutorial();
        g.Do("pause");
        LeftAt(DateTime.Now.AddMinutes(-20), double.Parse(SaveManager.GetString("LastSavedUptime")));
        // The uptime moves on during the 60-second wait while paused, so idle time is 60 s and not
        // the 20 minutes of the wall clock; 60 gold is shown as a toast instead of the panel.
        Assert.Contains("Canvas/Toast/Text: While you were away you earned 60 gold", g.Do("wait 60", "resume", "wait 3"));
        Assert.False(g.Find("Canvas/IdleIncomePanel").activeSelf);

        g.Do("pause");
        // A saved uptime of 1e9 is above the current one, so the 20 minutes on the wall clock
        // count instead: 1200 s gives 1.2K gold.
        LeftAt(DateTime.Now.AddMinutes(-20), 1e9);
        g.Do("resume", "wait 3");
        Assert.StartsWith("While you were away you earned 1.2K gold!", g.Text("Canvas/IdleIncomePanel/Text"));
    }

    [Fact]
    public void A_wall_clock_run_ahead_of_the_uptime_is_hacked_else_a_new_day_gives_a_free_mini_game()
    {
        using var g = new Play();
        var yesterday = DateTime.Now.AddDays(-1);
        g.Do("pause");
        // The wall clock moved a day while the uptime moved only about 10 seconds, so today is
        // marked as a hacked day and no free plays are given.
        LeftAt(yesterday, Math.Floor(Host.Uptime) - 10);
        g.Launch();
        Assert.Equal(DateTime.Now.DayOfYear, SaveManager.GetInt("HackedDay"));
        Assert.False(g.Find("Canvas/Icons/MiniGamesIcon/Image").activeSelf);
        Assert.Equal((0, 0), (MiniGames.freeRunnerPlays, MiniGames.freeJumperPlays));

        g.Do("pause");
        // With the uptime check not applied, the new day gives one free play to one of the two
        // mini-games; which one is found from the panel texts.
        LeftAt(yesterday, 1e9);
        g.Launch();
        Assert.Equal("1", g.Text("Canvas/Icons/MiniGamesIcon/Image/Text"));
        g.Do("tap Canvas/Icons/MiniGamesIcon");
        var free = new[] { "Runner", "Jumper" }.Single(m => g.Text($"Canvas/MiniGamesPanel/{m}/Info") == "Free plays left: 1");
        g.Do($"tap Canvas/MiniGamesPanel/{free}/Play");
        Assert.Equal(free.ToLower(), Scene);
        // The free play costs no rubies and uses up its Free key.
        Assert.Equal((0, 0), (SaveManager.GetInt("Rubies"), SaveManager.GetInt("Free" + free)));
    }

    [Fact]
    public void The_game_save_round_trips_through_a_relaunch_and_unsaved_changes_are_lost()
    {
        using var g = new Play();
        g.Debug("AddGold", "AddRubies");
        // Each pause saves. The third AddGold comes after the last pause and is not saved, so 3K
        // on screen drops to 2K after the relaunch.
        g.Do("pause", "resume");
        g.Debug("AddGold");
        g.Do("pause", "resume");
        g.Debug("AddGold");
        Assert.Equal("3K", g.Text("Canvas/TopBar/Gold"));
        g.Launch();
        Assert.Equal(("2K", "5000"), (g.Text("Canvas/TopBar/Gold"), g.Text("Canvas/TopBar/Rubies")));
        // The save is a Base64 string under "save" in PlayerPrefs; once decoded, it keeps gold as
        // the string "2000".
        Assert.Equal("2000", SaveManager.FromBytes(Convert.FromBase64String(PlayerPrefs.GetString("save"))).Strings.GetValue("Gold"));
        // A stored save that can't be read starts a new game.
        PlayerPrefs.SetString("save", "not a save");
        PlayerPrefs.Save();
        g.Launch();
        Assert.Equal("0", g.Text("Canvas/TopBar/Gold"));
    }

    [Fact]
    public void Refusals_jumper_without_rubies_and_the_ad_event_ticket_without_tickets()
    {
        using var g = new Play();
        g.Do("tap Canvas/Icons/MiniGamesIcon");
        // Jumper is refused without rubies just like Runner.
        Assert.Contains("Canvas/Toast/Text: Not enough rubies!", g.Do("tap Canvas/MiniGamesPanel/Jumper/Play"));
        Assert.Equal("main", Scene);

        g.Do("tap Canvas/MiniGamesPanel/Close", "wait 300");
        TapNotice(g, "PremiumAd");
        // With zero tickets, the ticket opens the tickets panel and grants no gift, rubies or
        // gold.
        g.Do("tap Canvas/AdEventPanel/Ticket");
        Assert.True(g.Find("Canvas/TicketsPanel").activeSelf);
        Assert.StartsWith("You have 0 ad tickets.", g.Text("Canvas/TicketsPanel/Text"));
        Assert.Equal((0, "0", "0"), (StatsManager.premiumGiftsReceived, g.Text("Canvas/TopBar/Rubies"), g.Text("Canvas/TopBar/Gold")));
        g.Do("tap Canvas/TicketsPanel/Shop");
        Assert.True(g.Find(Shop + "BuyTickets01").activeInHierarchy);
    }
}
