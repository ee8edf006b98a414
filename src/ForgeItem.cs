/// <summary>
/// Models one forge item tier, whose enum value indexes the static tables for base buy cost, base
/// sell price and durability. Effective Durability and BuyPrice multiply the stored values by
/// power-up multipliers. SellPrice also compounds global modifiers read from GameManager,
/// SaveManager and PrestigeManager each time it is read. Unlock sets the upgrade level to 1, and
/// each Upgrade makes the buy price grow geometrically and the sell price grow linearly.
/// </summary>
public class ForgeItem 
{
    public ForgeItem(ForgeCraftEnumerations.ForgingLevel _level, bool _unlocked, int _upgradeLevel)
    {
        ForgingLevel = _level;
        Unlocked = _unlocked;
        UpgradeLevel = _upgradeLevel;

        DurabilityPowerUpsMultiplier = 1;
        SellPricePowerUpsMultiplier = 1;
        BuyPricePowerUpsMultiplier = 1;

        // The tier's enum value is cast to a table index, so it must be below ten or these lookups
        // throw IndexOutOfRangeException; for example, index 1 gives a buy cost of 240 and a sell
        // price of 216.
        BuyPriceSet = baseCost[(int)ForgingLevel];
        SellPriceSet = baseSellPrice[(int)ForgingLevel];

        DurabilitySet = durabilities[(int)ForgingLevel];
    }

    public ForgeItem(ForgeCraftEnumerations.ForgingLevel _level, int _upgradeLevel, 
    double _sellPrice, double _buyPrice, bool _unlocked,
    double _durabilityPowerUpsMultiplier, double _sellPricePowerUpsMultiplier, double _buyPricePowerUpsMultiplier)
    {
        ForgingLevel = _level;
        UpgradeLevel = _upgradeLevel;

        // Durability is always taken from the table, while prices come from the arguments, so any
        // durability boost must be carried by the multiplier.
        DurabilitySet = durabilities[(int)ForgingLevel];
        SellPriceSet = _sellPrice;
        BuyPriceSet = _buyPrice;

        Unlocked = _unlocked;

        DurabilityPowerUpsMultiplier = _durabilityPowerUpsMultiplier;
        SellPricePowerUpsMultiplier = _sellPricePowerUpsMultiplier;
        BuyPricePowerUpsMultiplier = _buyPricePowerUpsMultiplier;
    }

    public ForgeCraftEnumerations.ForgingLevel ForgingLevel {get;set;}

    public int UpgradeLevel {get;set;}

    public double DurabilitySet {get;set;}

    public double Durability
    {
        get
        {
            return DurabilitySet * DurabilityPowerUpsMultiplier;
        }
    }

    public double SellPriceSet {get;set;}

    public double SellPrice
    {
        get
        {
            double sellPrice = SellPriceSet * SellPricePowerUpsMultiplier;
            // Each bull market level compounds 10%, so two levels give a factor of 1.21.
            for(int i= 0; i < GameManager.bullMarketModifier; i++)
            {
                sellPrice *= 1.1;
            }

            if (SaveManager.HasKey("DoublePricesPerkActive"))
            {
                sellPrice *= 2;
            }

            sellPrice *= PrestigeManager.Instance.PrestigeModifier;

            // Each Forge1UpgradeLevel adds 1% compounded, so three levels give a factor of about
            // 1.0303.
            for (int i = 0; i < SaveManager.GetInt("Forge1UpgradeLevel", 0); i++)
            {
                sellPrice *= 1.01;
            }

            return sellPrice;
        }
    }

    public double BuyPriceSet {get;set;}

    public double BuyPrice
    {
        get
        {
            return BuyPriceSet * BuyPricePowerUpsMultiplier;
        }
    }

    public bool Unlocked {get;set;}

    public double DurabilityPowerUpsMultiplier {get;set;}

    public double SellPricePowerUpsMultiplier {get;set;}

    public double BuyPricePowerUpsMultiplier {get;set;}

    public static double[] baseCost = 
    {
        5,
        240,
        11500,
        553000,
        26500000,
        1270000000,
        61200000000,
        2940000000000,
        141000000000000,
        6760000000000000
    };

    public static double[] durabilities = 
    {
        600,
        10800,
        194000,
        3500000,
        63000000,
        1130000000,
        20400000000,
        367000000000,
        6610000000000,
        119000000000000
    };

	public static double[] baseSellPrice = 
    {
        10,
        216,
        4670,
        101000,
        2180000,
        47000000,
        1020000000,
        21900000000,
        474000000000,
        10200000000000
    };

    public static double PRICE_MULTIPLIER = 1.15;


    public void Unlock()
    {
        Unlocked = true;
        UpgradeLevel = 1;
    }

    public void Upgrade()
    {
        UpgradeLevel++;
        // The buy price compounds 15% per upgrade (5, 5.75, about 6.61), while the sell price adds
        // the tier base each time (10, 20, 30 for tier 0).
        BuyPriceSet *= PRICE_MULTIPLIER;
        SellPriceSet += baseSellPrice[(int)ForgingLevel];
    }
}
