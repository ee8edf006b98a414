// Economy tests (launch, forging, recipes, assistants, improvements, perks, speed-up, prestige, saving, forge level) and their rules.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Product of bought multipliers doesn't apply; Each test runs its own game through Play and
/// disposes it at the end. Reads such as G come from shared statics, so they only hold for the game
/// still running.
/// </summary>
public class EconomyTests
{
    const string Up = "Canvas/ActionsPanel/UpgradesPanel/", Rec = "Canvas/ActionsPanel/RecipesPanel/",
        PU = "Canvas/ActionsPanel/PowerUpsPanel/", Shop = "Canvas/ActionsPanel/ShopPanel/ScrollPanel/ScrollView/",
        Gold = "Canvas/TopBar/Gold", NoGold = "Not enough gold!", NoRubies = "Not enough rubies!";

    /// <summary>
    /// Raw gold value, so assertions can compare exact amounts instead of the shortened top-bar
    /// text.
    /// </summary>
    static double G => GameManager.Instance.gold;

    static string Forge(Play g, int taps) => g.Do(Enumerable.Repeat("tap Canvas/ForgeButton", taps).ToArray());

    /// <summary>
    /// Uses activeInHierarchy, so an object under a hidden panel counts as off even if it is active
    /// itself.
    /// </summary>
    static bool On(Play g, string path) => g.Find(path).activeInHierarchy;

    static float Slider(Play g, string path) => g.Find(path).GetComponent<Slider>().value;

    // The toast a command shows ("" if none); waits out earlier toasts first.
    static string Toast(Play g, string line)
    {
        g.Do("wait 5", line);
        return On(g, "Canvas/Toast") ? g.Text("Canvas/Toast/Text") : "";
    }

    // Waits for the Seller's next sale of item 0 (1 gold/s after the tutorial): the next 9 s bring no gold.
    static void Calm(Play g)
    {
        // At most 50 half-second waits, so this gives up after 25 s even if the slider never drops
        // below one half.
        for (int i = 0; i < 50 && Slider(g, "Canvas/Items/Item0/Slider") > 0.5f; i++) g.Do("wait 0.5");
    }

    /// <summary>
    /// Looks only at PowerUp0 to PowerUp9. First throws if none of them currently shows that name,
    /// which fails the test.
    /// </summary>
    static string Buy(Play g, string name) =>
        "tap " + Enumerable.Range(0, 10).Select(i => PU + "PowerUp" + i).First(p => g.Text(p + "/Name") == name) + "/Buy";

    /// <summary>
    /// Total of n prices growing by mul each time. Example: Sum(10, 2, 3) = 10 + 20 + 40 = 70. With
    /// n = 0 it is 0.
    /// </summary>
    static double Sum(double price, double mul, int n)
    {
        double s = 0;
        for (int i = 0; i < n; i++, price *= mul) s += price;
        return s;
    }

    /// <summary>
    /// How many purchases in a row the gold covers. Example: price 10, mul 2, gold 35 buys 10 and
    /// 20, and the 5 left is short of 40, so 2. Gold below the first price gives 0.
    /// </summary>
    static int MaxCount(double price, double mul, double gold)
    {
        int n = 0;
        for (; gold >= price; n++, gold -= price, price *= mul) { }
        return n;
    }

    [Fact]
    public void Launch_shows_the_loading_screen_then_a_new_game_and_a_relaunch_loads_it()
    {
        using var g = new Play();
        Assert.Equal("0", g.Text(Gold));
        Assert.Equal("Level 1", g.Text(Rec + "Recipe0/Level"));
        Assert.Equal("Level 0", g.Text(Rec + "Recipe1/Level"));
        Assert.Contains("refused", g.Do("tap Canvas/Items/Item1"));
        Assert.Equal("Welcome, smith! Tap the forge to forge your first item.", g.Text("Canvas/TutorialPanel/Text"));
        Forge(g, 30);
        string gold = g.Text(Gold);
        Assert.NotEqual("0", gold);
        // The relaunch below must show the same gold, so the state has to be saved by the time the
        // pause ends.
        g.Do("pause");
        // Setting up again on the same data and cloud folders starts from the loading scene, as a
        // fresh launch would.
        Game.Setup(g.Data, g.Cloud);
        Host.Frame();
        Assert.Equal("start", SceneManager.GetActiveScene().name);
        Assert.Contains(g.Text("Canvas/LoadingText"), Enumerable.Range(1, 8).Select(i => LocalizationText.GetText("LoadingText" + i)));
        g.Launch();
        Assert.Equal(gold, g.Text(Gold));
        // The tap count is carried through the relaunch as well as the gold.
        Assert.Equal(30, StatsManager.taps);
    }

    [Fact]
    public void Forging_by_tap_fills_the_slider_and_the_item_sells_for_its_price()
    {
        using var g = new Play();
        Forge(g, 3);
        // Each tap adds 20 of item 0's 600, so 3 taps fill 60 / 600 = 0.1.
        Assert.Equal(3 * 20 / 600f, Slider(g, "Canvas/Items/Item0/Slider"), 4);
        Forge(g, 26);
        // 29 taps make 580 of 600, so nothing has sold yet.
        Assert.Equal("0", g.Text(Gold));
        var o = Forge(g, 1);
        // The 30th tap completes the item, which sells for 10, or for 100 when the output reports
        // a magic item.
        Assert.Contains(Gold + ": " + (o.Contains("Magic item!") ? "100" : "10"), o);
        Assert.Equal(0f, Slider(g, "Canvas/Items/Item0/Slider"));
    }

    [Fact]
    public void Choosing_the_item_to_forge()
    {
        using var g = new Play().Tutorial();
        g.Do("tap " + Rec + "Recipe1/Upgrade", "tap Canvas/Items/Item0");
        Assert.True(On(g, "Canvas/Items/Item0/ForgeThis"));
        Assert.False(On(g, "Canvas/Items/Item1/ForgeThis"));
        g.Do("tap Canvas/Items/Item1");
        Assert.True(On(g, "Canvas/Items/Item1/ForgeThis"));
        Assert.False(On(g, "Canvas/Items/Item0/ForgeThis"));
        Forge(g, 5);
        // The forge skill is 40 after the tutorial, so 5 taps on item 1 fill 200 of 10800.
        Assert.Equal(5 * 40 / 10800f, Slider(g, "Canvas/Items/Item1/Slider"), 4);
        g.Do("tap Canvas/Items/Item0");
        Forge(g, 2);
        // Forging item 0 leaves item 1's progress where it was.
        Assert.Equal(5 * 40 / 10800f, Slider(g, "Canvas/Items/Item1/Slider"), 4);
        Assert.Contains("refused", g.Do("tap Canvas/Items/Item2"));
    }

    [Fact]
    public void Recipes_are_bought_refused_when_gold_is_short_and_upgraded_by_the_multiplier()
    {
        using var g = new Play().Tutorial();
        Assert.Equal(NoGold, Toast(g, "tap " + Rec + "Recipe2/Upgrade"));
        Assert.Equal("Level 0", g.Text(Rec + "Recipe2/Level"));
        // Waiting for a sale first keeps any income from landing between reading the gold and the
        // tap, so the difference is exactly the price.
        Calm(g);
        double gold = G;
        g.Do("tap " + Rec + "Recipe1/Upgrade");
        Assert.Equal("Level 1", g.Text(Rec + "Recipe1/Level"));
        Assert.Equal(gold - 240, G, 6);
        Assert.True(g.Find("Canvas/Items/Item1").GetComponent<Button>().interactable);

        Calm(g);
        g.Do("tap " + Rec + "MultiPanel/x10");
        Assert.Equal("Upgrade x10", g.Text(Rec + "Recipe0/Upgrade"));
        gold = G;
        g.Do("tap " + Rec + "Recipe0/Upgrade");
        Assert.Equal("Level 12", g.Text(Rec + "Recipe0/Level"));
        // Going from level 2 to 12 costs 10 prices starting at 5 × 1.15 = 5.75 and rising by x1.15
        // each time.
        Assert.Equal(gold - Sum(5 * 1.15, 1.15, 10), G, 6);

        g.Debug("AddMuchGold");
        g.Do("tap " + Rec + "MultiPanel/x100", "tap " + Rec + "Recipe0/Upgrade");
        Assert.Equal("Level 112", g.Text(Rec + "Recipe0/Level"));
        g.Do("tap " + Rec + "MultiPanel/MAX", "wait 1");
        // At level 112 the next level costs 5 × 1.15^111. The "wait 1" above lets MAX recount
        // against the current gold.
        int n = MaxCount(5 * Math.Pow(1.15, 111), 1.15, G);
        Assert.True(n > 0);
        Assert.Equal("Upgrade x" + n, g.Text(Rec + "Recipe0/Upgrade"));
        g.Do("tap " + Rec + "Recipe0/Upgrade");
        Assert.Equal("Level " + (112 + n), g.Text(Rec + "Recipe0/Level"));
    }

    [Fact]
    public void Assistants_are_hired_and_upgraded_forge_as_frames_run_and_a_Seller_sells_alone()
    {
        using var g = new Play();
        Forge(g, 30);
        g.Do("tap Canvas/MenuBar/Btn1", "tap " + Up + "Upgrade0/Upgrade", "tap " + Up + "Upgrade1/Upgrade");
        // A hired assistant starts at level 1 with skill 30, and the next level costs 75.
        Assert.Equal("Level 1, skill 30", g.Text(Up + "Upgrade1/SkillValue"));
        Assert.Equal("75", g.Text(Up + "Upgrade1/BuyPrice"));
        Assert.False(On(g, "Canvas/Items/Item0/ReadyToSell"));
        // 21 s is enough for the assistant to finish item 0, which then waits to be sold by hand.
        g.Do("wait 21");
        Assert.True(On(g, "Canvas/Items/Item0/ReadyToSell"));
        double gold = G;
        g.Do("tap Canvas/Items/Item0/ReadyToSell");
        Assert.Equal(gold + 10, G);
        Assert.False(On(g, "Canvas/Items/Item0/ReadyToSell"));
        g.Do("wait 21", "tap Canvas/Items/SellAll");
        Assert.Equal(gold + 20, G);
        Assert.False(On(g, "Canvas/Items/Item0/ReadyToSell"));

        g.Debug("AddGold");
        gold = G;
        g.Do("tap " + Up + "Upgrade1/Upgrade");
        Assert.Equal(gold - 75, G);
        Assert.Equal("Level 2, skill 60", g.Text(Up + "Upgrade1/SkillValue"));
        // The next price is 75 × 1.25 = 93.75.
        Assert.Equal("93.75", g.Text(Up + "Upgrade1/BuyPrice"));

        Forge(g, 15);
        g.Do("tap Canvas/MenuBar/Btn3", "tap " + PU + "PowerUp0/Buy");
        Assert.Equal("AUTO", g.Text("Canvas/Items/Item0/Auto"));
        Assert.True(On(g, "Canvas/Items/Item0/Auto"));
        gold = G;
        g.Do("wait 25");
        // With the Seller, 25 s bring two or three sales of 10 each, depending on how far the item
        // was when the wait began.
        Assert.Contains(G - gold, new double[] { 20, 30 });
        Assert.False(On(g, "Canvas/Items/Item0/ReadyToSell"));
    }

    [Fact]
    public void Forge_skill_upgrade()
    {
        using var g = new Play();
        Forge(g, 30);
        g.Do("tap Canvas/MenuBar/Btn1");
        Assert.Equal("Level 1, skill 20", g.Text(Up + "Upgrade0/SkillValue"));
        double gold = G;
        g.Do("tap " + Up + "Upgrade0/Upgrade");
        // Level 2 costs 10, and level 3 costs 10 × 1.2 = 12.
        Assert.Equal(gold - 10, G);
        Assert.Equal("Level 2, skill 40", g.Text(Up + "Upgrade0/SkillValue"));
        Assert.Equal("12", g.Text(Up + "Upgrade0/BuyPrice"));
        Forge(g, 1);
        // One tap at skill 40 fills 40 of item 0's 600.
        Assert.Equal(40 / 600f, Slider(g, "Canvas/Items/Item0/Slider"), 4);
    }

    [Fact]
    public void Improvements_one_bought_then_all_that_are_affordable()
    {
        using var g = new Play().Tutorial();
        g.Do("tap Canvas/MenuBar/Btn3");
        string total = g.Text(PU + "Unlockables").Split('/')[1];
        Assert.Equal("1/" + total, g.Text(PU + "Unlockables"));
        Assert.Equal("Assistant I: upgrade price x0.78", g.Text(PU + "PowerUp0/Description"));
        Calm(g);
        // The cheapest unbought improvement is the one shown in the PowerUp0 row.
        double gold = G, price = SaveManager._saveData.PowerUps.First(p => !p.IsBought).Price;
        g.Do("tap " + PU + "PowerUp0/Buy");
        Assert.Equal(gold - price, G, 6);
        Assert.Equal("2/" + total, g.Text(PU + "Unlockables"));
        Assert.NotEqual("Assistant I: upgrade price x0.78", g.Text(PU + "PowerUp0/Description"));
        g.Do("tap Canvas/MenuBar/Btn1");
        // 75 × 0.78 is 58.5. The range leaves room for how the price is rounded on display.
        Assert.InRange(double.Parse(g.Text(Up + "Upgrade1/BuyPrice")), 75 * 0.775, 75 * 0.785);

        g.Debug("AddMuchGold");
        g.Do("tap Canvas/MenuBar/Btn3");
        string toast = Toast(g, "tap " + PU + "BuyAll");
        Assert.StartsWith("Improvements bought: ", toast);
        int n = int.Parse(toast.Split(' ').Last());
        Assert.True(n > 10);
        Assert.Equal(2 + n + "/" + total, g.Text(PU + "Unlockables"));
        var gm = GameManager.Instance;
        // After BuyAll, no unbought improvement is left that is both affordable and available for
        // its assistant and recipe.
        Assert.DoesNotContain(SaveManager._saveData.PowerUps, p => !p.IsBought && p.Price <= G
            && (p.AffectedIndex < 0 || p.IsAvailable(gm.ownedAssistants[p.AffectedIndex].Hired, gm.itemsToForge[p.AffectedIndex].Unlocked)));
        Assert.Equal("No improvements you can afford", Toast(g, "tap " + PU + "BuyAll"));

        // The all-items sell price bonus is kept for a recipe still locked at a relaunch.
        double bonus = SaveManager._saveData.PowerUps.Where(p => p.IsBought && p.Type == ForgeCraftEnumerations.PowerUpType.AllItemsSellPriceMultiplier)
            .Aggregate(1.0, (m, p) => m * p.Value);
        g.Do("pause");
        g.Launch();
        g.Do("tap Canvas/MenuBar/Btn2", "tap " + Rec + "Recipe1/Upgrade");
        // 216 is recipe 1's base sell price, scaled by the product of the bought all-items
        // multipliers.
        Assert.EndsWith("Sell price: " + (216 * bonus).Format(), g.Text(Rec + "Recipe1/Info"));
    }

    [Fact]
    public void Perks_spend_rubies_bull_market_extra_bellows_and_immediate_income()
    {
        using var g = new Play().Tutorial();
        g.Do("tap Canvas/MenuBar/Btn4");
        Assert.Equal(NoRubies, Toast(g, "tap " + Shop + "Perk0/Buy"));
        Assert.False(On(g, Shop + "Perk0/ActiveText"));
        g.Debug("AddRubies");
        g.Do("tap " + Shop + "Perk0/Buy");
        // Perk 0 costs 50 of the 5000 rubies.
        Assert.Equal("4950", g.Text("Canvas/TopBar/Rubies"));
        Assert.True(On(g, Shop + "Perk0/ActiveText"));
        // With perk 0, forge level 2 has skill 120 instead of the usual 40.
        Assert.Equal("Level 2, skill 120", g.Text(Up + "Upgrade0/SkillValue"));

        Calm(g);
        double gold = G;
        // Two hours at 1 gold/s is 7200 gold. This perk costs 20 rubies.
        Assert.Equal("2 h of income: +7.2K gold!", Toast(g, "tap " + Shop + "Perk7/Buy"));
        Assert.Equal(gold + 7200, G, 6);
        Assert.Equal("4930", g.Text("Canvas/TopBar/Rubies"));

        g.Do("tap " + Shop + "Perk4/Buy");
        Assert.Equal("Level 1", g.Text(Shop + "Perk4/ActiveText"));
        // Perk 4 raises item 0's sell price from 10 to 22 and costs 250 rubies.
        Assert.EndsWith("Sell price: 22", g.Text(Rec + "Recipe0/Info"));
        Assert.Equal("4680", g.Text("Canvas/TopBar/Rubies"));

        g.Debug("AddMuchGold");
        g.Do("wait 3");
        Assert.Equal("Prestige: +2K% earnings", g.Text(Shop + "Prestige"));
        g.Do("tap " + Shop + "Perk6/Buy");
        Assert.Equal("Level 1", g.Text(Shop + "Perk6/ActiveText"));
        // Perk 6 costs 500 rubies and raises the prestige bonus from 2K% to 3K%.
        Assert.Equal("Prestige: +3K% earnings", g.Text(Shop + "Prestige"));
        Assert.Equal("4180", g.Text("Canvas/TopBar/Rubies"));
        Assert.Equal(1, SaveManager.GetInt("ExtraBellowsModifier", 0));
    }

    [Fact]
    public void Speed_up_skill_runs_time_faster_for_its_duration_then_cools_down()
    {
        using var g = new Play().Tutorial();
        Assert.Contains("not interactable", g.Do("tap Canvas/SpeedUp"));
        g.Debug("AddMuchGold");
        g.Do("tap Canvas/MenuBar/Btn3");
        g.Do(Buy(g, "Quick Hands"));
        Assert.Equal("x10", g.Text("Canvas/SpeedUp"));
        Assert.Equal("1/s", g.Text("Canvas/TopBar/GPS"));
        double gold = G;
        g.Do("tap Canvas/SpeedUp");
        Assert.Equal("10/s", g.Text("Canvas/TopBar/GPS"));
        g.Do("wait 10");
        // Ten seconds at x10 make about 100 gold. The range allows for where each sale falls.
        Assert.InRange(G - gold, 80, 140);
        // While cooling down, the button shows a mm:ss countdown and can't be tapped.
        Assert.Matches(@"^\d\d:\d\d$", g.Text("Canvas/SpeedUp"));
        Assert.Contains("not interactable", g.Do("tap Canvas/SpeedUp"));
        g.Do("wait 21");
        Assert.Equal("1/s", g.Text("Canvas/TopBar/GPS"));
        Assert.Equal(1f, Time.timeScale);
        gold = G;
        g.Do("wait 10");
        // Back at x1, 10 s make at most a couple of sales.
        Assert.InRange(G - gold, 0, 20);
        g.Do("wait 1800");
        Assert.Equal("x10", g.Text("Canvas/SpeedUp"));
        Assert.True(g.Find("Canvas/SpeedUp").GetComponent<Button>().interactable);
    }

    [Fact]
    public void Prestige_starts_a_fresh_run_keeping_rubies_stats_perks_and_the_bonus()
    {
        using var g = new Play().Tutorial();
        g.Do("tap Canvas/MenuBar/Btn4");
        Assert.Equal("You need a net worth of 10T to prestige", Toast(g, "tap " + Shop + "Prestige"));
        Assert.False(On(g, "Canvas/PrestigePanel"));
        g.Debug("AddRubies", "AddMuchGold");
        g.Do("tap " + Shop + "Perk2/Buy", "tap " + Shop + "Perk4/Buy", "tap " + Shop + "Perk6/Buy", "tap " + Shop + "Prestige");
        Assert.EndsWith("Sell price: 22", g.Text(Rec + "Recipe0/Info"));
        Assert.Equal("Start over and earn 1K prestige?", g.Text("Canvas/PrestigePanel/Text"));
        g.Do("tap Canvas/PrestigePanel/No", "wait 1");
        Assert.False(On(g, "Canvas/PrestigePanel"));
        int taps = StatsManager.taps;
        g.Do("tap " + Shop + "Prestige", "tap Canvas/PrestigePanel/Yes", "wait 1");
        void FreshRunWithKeptBonus()
        {
            Assert.Equal("0", g.Text(Gold));
            Assert.Equal("Level 1", g.Text(Rec + "Recipe0/Level"));
            Assert.Equal("Level 0", g.Text(Rec + "Recipe1/Level"));
            Assert.Equal("Hire", g.Text(Up + "Upgrade1/Upgrade"));
            // Perks 2, 4 and 6 cost 900 of the 5000 rubies, and the rubies outlast the prestige.
            Assert.Equal("4100", g.Text("Canvas/TopBar/Rubies"));
            Assert.Equal(taps, StatsManager.taps);
            Assert.Equal(1, StatsManager.totalPrestiges);
            Assert.Equal("Level 1", g.Text(Shop + "Perk4/ActiveText"));
            Assert.Equal("Level 1", g.Text(Shop + "Perk6/ActiveText"));
            g.Do("tap Canvas/MenuBar/Btn4");
            Assert.True(On(g, Shop + "Perk4/ActiveText") && On(g, Shop + "Perk6/ActiveText"));
            Assert.EndsWith("Sell price: 341", g.Text(Rec + "Recipe0/Info"));
        }
        FreshRunWithKeptBonus();
        Assert.Matches(@"Canvas/ForgeNotify/Button0/Time: 23:5\d:\d\d", g.Do("tap Canvas/ForgeNotify/Button0"));
        g.Do("pause");
        g.Launch();
        // The same checks after a relaunch show the kept values were saved, not just held in
        // memory.
        FreshRunWithKeptBonus();
    }

    [Fact]
    public void Saving_by_double_Escape_and_idle_income_with_its_doubling_panel()
    {
        using var g = new Play().Tutorial();
        Calm(g);
        // The first Escape only warns. The second one, while the warning shows, quits and saves.
        Assert.Equal("Press back again to quit", Toast(g, "key Escape"));
        Assert.False(Host.QuitRequested);
        g.Do("key Escape");
        Assert.True(Host.QuitRequested);
        double gold = G;
        // Gold is saved as its default ToString text.
        Assert.Equal(gold.ToString(), SaveManager.GetString("Gold", null));
        g.Launch();
        Assert.Equal(gold, G);
        g.Do("wait 3");

        Calm(g);
        gold = G;
        g.Do("pause", "wait 600", "resume", "wait 3");
        // 600 s away at 1 gold/s pay 600 gold with only a toast.
        Assert.Equal("While you were away you earned 600 gold", g.Text("Canvas/Toast/Text"));
        Assert.Equal(gold + 600, G, 6);
        Assert.False(On(g, "Canvas/IdleIncomePanel"));

        g.Do("pause", "wait 1000", "resume", "wait 3");
        // 1000 s away open the doubling panel instead of the toast.
        Assert.True(On(g, "Canvas/IdleIncomePanel"));
        Assert.Equal("While you were away you earned 1K gold!\nWatch an ad to double it?", g.Text("Canvas/IdleIncomePanel/Text"));
        g.Do("tap Canvas/IdleIncomePanel/Ticket");
        Assert.True(On(g, "Canvas/TicketsPanel"));
        g.Do("tap Canvas/TicketsPanel/Close");
        gold = G;
        g.Do("tap Canvas/IdleIncomePanel/Y", "wait 1");
        // Doubling adds 1000. Up to 20 more can come from sales during the one-second wait.
        Assert.InRange(G - gold, 1000, 1020);
        Assert.Equal("Doubled! +1K gold", g.Text("Canvas/Toast/Text"));
        Assert.False(On(g, "Canvas/IdleIncomePanel"));

        UM_InAppPurchaseManager.SetPaidForTest(Purchaser.productID_ticketspack_small);
        g.Do("tap Canvas/MenuBar/Btn4", "tap " + Shop + "BuyTickets01");
        // The small ticket pack gives 30 tickets.
        Assert.Equal(30, AdTicketManager.Instance.GetQuantity());
        g.Do("pause", "wait 1000", "resume", "wait 3");
        gold = G;
        g.Do("tap Canvas/IdleIncomePanel/Ticket", "wait 1");
        Assert.InRange(G - gold, 1000, 1020);
        // Doubling with a ticket spends one ticket instead of showing an ad.
        Assert.Equal(29, AdTicketManager.Instance.GetQuantity());
        Assert.False(On(g, "Canvas/IdleIncomePanel"));
    }

    [Fact]
    public void Forge_is_upgraded_after_thirty_item_upgrades()
    {
        using var g = new Play().Tutorial();
        // One item upgrade out of 30 is 3.33%.
        Assert.Equal("3.33%", g.Text("Canvas/ForgeLevel/Percent"));
        g.Debug("AddMuchGold");
        g.Do("tap " + Rec + "MultiPanel/x10", "tap " + Rec + "Recipe0/Upgrade", "tap " + Rec + "Recipe0/Upgrade");
        // The tutorial upgrade plus two x10 upgrades make 21 of 30, which is 70%.
        Assert.Equal("70%", g.Text("Canvas/ForgeLevel/Percent"));
        Assert.Equal("Forge level 1", g.Text("Canvas/ForgeLevel/Level"));
        Assert.False(On(g, "Forge/Structure0"));
        Assert.Equal("Your forge has been upgraded!", Toast(g, "tap " + Rec + "Recipe0/Upgrade"));
        Assert.Equal("Forge level 2", g.Text("Canvas/ForgeLevel/Level"));
        Assert.Equal("1.67%", g.Text("Canvas/ForgeLevel/Percent"));
        Assert.True(On(g, "Forge/Structure0"));
        Assert.EndsWith("Sell price: 323.2", g.Text(Rec + "Recipe0/Info"));
        Assert.Equal(1, SaveManager.GetInt("Forge1UpgradeLevel", 0));
    }

    [Fact]
    public void Multiplier_prices_are_geometric_sums_and_MAX_buys_the_most_affordable_count()
    {
        using var g = new Play().Tutorial();
        g.Debug("AddMuchGold");
        g.Do("tap Canvas/MenuBar/Btn1");
        foreach (int n in new[] { 10, 100 })
        {
            g.Do("tap " + Up + "MultiPanel/x" + n);
            // Prices for xN are geometric sums from each next level: 10 × 1.2 for Upgrade0 at
            // level 2, 75 for Upgrade1 at level 1, and 5 × 1.15 for Recipe0 at level 1.
            Assert.Equal(Sum(10 * 1.2, 1.2, n).Format(), g.Text(Up + "Upgrade0/BuyPrice"));
            Assert.Equal(Sum(75, 1.25, n).Format(), g.Text(Up + "Upgrade1/BuyPrice"));
            Assert.Equal(Sum(5 * 1.15, 1.15, n).Format(), g.Text(Rec + "Recipe0/BuyPrice"));
            Assert.Equal("Upgr.\nx" + n, g.Text(Up + "Upgrade1/Upgrade"));
        }
        g.Do("tap " + Up + "MultiPanel/MAX", "wait 1");
        int k = MaxCount(10 * 1.2, 1.2, G);
        Assert.Equal("Upgr.\nx" + k, g.Text(Up + "Upgrade0/Upgrade"));
        Assert.Equal(Sum(10 * 1.2, 1.2, k).Format(), g.Text(Up + "Upgrade0/BuyPrice"));
        g.Do("tap " + Up + "Upgrade0/Upgrade");
        // Forge skill is 20 per level.
        Assert.Equal($"Level {2 + k}, skill {(20.0 * (2 + k)).Format()}", g.Text(Up + "Upgrade0/SkillValue"));
        g.Do("wait 1");
        int a = MaxCount(75, 1.25, G);
        Assert.Equal("Upgr.\nx" + a, g.Text(Up + "Upgrade1/Upgrade"));
        Assert.Equal(Sum(75, 1.25, a).Format(), g.Text(Up + "Upgrade1/BuyPrice"));
        g.Do("tap " + Up + "Upgrade1/Upgrade", "wait 1");
        Assert.StartsWith($"Level {1 + a}, ", g.Text(Up + "Upgrade1/SkillValue"));
        // Once the assistant's upgrades are no longer affordable, MAX shows x0, and a tap is
        // refused without a level change.
        Assert.Equal("Upgr.\nx0", g.Text(Up + "Upgrade1/Upgrade"));
        Assert.Equal(NoGold, Toast(g, "tap " + Up + "Upgrade1/Upgrade"));
        Assert.StartsWith($"Level {1 + a}, ", g.Text(Up + "Upgrade1/SkillValue"));
        // Slid down and back up by the menu button, MAX counts the new gold again.
        g.Do("tap Canvas/MenuBar/Btn2", "tap Canvas/MenuBar/Slide", "wait 1");
        string count = g.Text(Rec + "Recipe0/Upgrade");
        g.Debug("AddMuchGold");
        g.Do("tap Canvas/MenuBar/Slide", "wait 1");
        Assert.NotEqual(count, g.Text(Rec + "Recipe0/Upgrade"));
    }

    [Fact]
    public void Idle_income_with_and_without_double_profit_time()
    {
        using var g = new Play().Tutorial();
        string Idle(int seconds)
        {
            g.Do("pause", "wait " + seconds, "resume", "wait 3");
            return g.Text("Canvas/Toast/Text");
        }
        Assert.Equal("While you were away you earned 300 gold", Idle(300));
        g.Debug("DoubleTime");
        float left = GameManager.Instance.doubleProfitTime;
        string part = Idle(300);
        // Word 6 of "While you were away you earned N gold" is N.
        Assert.InRange(double.Parse(part.Split(' ')[6]), 300 + left - 2.6, 300 + left - 2.4);
        Assert.True(GameManager.Instance.doubleProfitTime <= 0);
        g.Debug("AddRubies");
        g.Do("tap Canvas/MenuBar/Btn4", "tap " + Shop + "Perk2/Buy");
        Assert.Equal("While you were away you earned 600 gold", Idle(300));
        // Perk 2 gives 86400 s of double profit, and the 300 s away use up part of it.
        Assert.InRange(GameManager.Instance.doubleProfitTime, 86400 - 310, 86400 - 300);
        Assert.Equal("2/s", g.Text("Canvas/TopBar/GPS"));
        // Good Tools (x3) and Frenzy (x7777 for 14 s): each second is paid once, 14 s at both and the rest at x3, all doubled.
        g.Do("tap " + Shop + "Perk1/Buy", "tap " + Shop + "Perk3/Buy");
        // Word 6 is the amount shown in thousands, so the K is trimmed before parsing.
        Assert.InRange(double.Parse(Idle(300).Split(' ')[6].TrimEnd('K')), 2 * (13 * 3 * 7777 + 287 * 3) / 1e3, 2 * (14 * 3 * 7777 + 286 * 3) / 1e3);
    }

    [Fact]
    public void Error_paths_short_of_gold_or_rubies_a_locked_recipe_and_an_unhired_assistant()
    {
        using var g = new Play().Tutorial();
        g.Do("tap Canvas/MenuBar/Btn1", "tap " + Up + "MultiPanel/x100");
        Assert.Equal(NoGold, Toast(g, "tap " + Up + "Upgrade0/Upgrade"));
        Assert.Equal(NoGold, Toast(g, "tap " + Up + "Upgrade1/Upgrade"));
        // A refused x100 upgrade leaves both levels unchanged.
        Assert.StartsWith("Level 2,", g.Text(Up + "Upgrade0/SkillValue"));
        Assert.StartsWith("Level 1,", g.Text(Up + "Upgrade1/SkillValue"));
        Assert.Equal("Buy the recipe first!", Toast(g, "tap " + Up + "Upgrade2/Upgrade"));
        Assert.Equal("Hire", g.Text(Up + "Upgrade2/Upgrade"));

        g.Do("tap Canvas/MenuBar/Btn3");
        string bought = g.Text(PU + "Unlockables");
        Assert.Equal(NoGold, Toast(g, Buy(g, "Polished Finish")));
        g.Debug("AddMuchGold");
        Assert.Equal("Hire this assistant first!", Toast(g, Buy(g, "Whetstone")));
        Assert.Equal("Buy this recipe first!", Toast(g, Buy(g, "Guild Charter")));
        // A refused improvement does not count as bought.
        Assert.Equal(bought, g.Text(PU + "Unlockables"));

        g.Do("tap Canvas/MenuBar/Btn4");
        double gold = G;
        foreach (int perk in new[] { 2, 4, 6, 7 })
            Assert.Equal(NoRubies, Toast(g, "tap " + Shop + "Perk" + perk + "/Buy"));
        Assert.Equal("0", g.Text("Canvas/TopBar/Rubies"));
        Assert.False(On(g, Shop + "Perk4/ActiveText"));
        // The gold only grows from the Seller's own sales while the toasts are waited out.
        Assert.InRange(G - gold, 0, 1000);
    }
}
