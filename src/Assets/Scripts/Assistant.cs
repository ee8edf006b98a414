/// <summary>
/// Holds one assistant's state for a forging tier. Base skill and hire price come from tables
/// indexed by the tier, and Upgrade raises the level, multiplies the price by 1.25 and adds the
/// tier's base skill again. ForgeSkill and UpgradePrice apply the power-up multipliers on top of
/// the stored values.
/// </summary>
public class Assistant
{
    /// <summary>
    /// Both tables have ten entries indexed by (int)ForgingLevel, so a tier value of ten or more
    /// throws.
    /// </summary>
    public static double[] baseCost = new double[] {75, 3600, 173000, 8290000, 398000000, 19100000000, 917000000000, 44000000000000, 2110000000000000, 101000000000000000};
    public static double[] baseSkill = new double[] { 30, 300, 3000, 30000, 300000, 3000000, 30000000, 300000000, 3000000000, 30000000000 };

    public static double PRICE_MULTIPLIER = 1.25;
    public const int PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY = 10;

    public Assistant(ForgeCraftEnumerations.ForgingLevel _level)
    {
        ForgingLevel = _level;
        ForgeSkillSet = Assistant.baseSkill[(int)ForgingLevel];
        UpgradePriceSet = Assistant.baseCost[(int)ForgingLevel];
        AssistantLevel = 0;
        ForgeSkillPowerUpsMultiplier = 1;
        UpgradePricePowerUpsMultiplier = 1;
        Hired = false;
    }

    /// <summary>
    /// Restores a saved assistant with every field given directly, without reading the tables.
    /// </summary>
    public Assistant(ForgeCraftEnumerations.ForgingLevel _level, double _forgeSkill, double _upgradePrice, int _assistantLevel, double _forgeSkillPowerUpsMultiplier, double _ugradePricePowerUpsMultiplier, bool _hired)
    {
        ForgingLevel = _level;
        ForgeSkillSet = _forgeSkill;
        UpgradePriceSet = _upgradePrice;
        AssistantLevel = _assistantLevel;
        ForgeSkillPowerUpsMultiplier = _forgeSkillPowerUpsMultiplier;
        UpgradePricePowerUpsMultiplier = _ugradePricePowerUpsMultiplier;
        Hired = _hired;
    }

    public ForgeCraftEnumerations.ForgingLevel ForgingLevel { get; set; }
    public double ForgeSkillSet { get; set; }
    public double ForgeSkill { get { return ForgeSkillSet * ForgeSkillPowerUpsMultiplier; } }
    public double UpgradePriceSet { get; set; }
    public double UpgradePrice { get { return UpgradePriceSet * UpgradePricePowerUpsMultiplier; } }
    public int AssistantLevel { get; set; }
    public bool Hired { get; set; }
    public double ForgeSkillPowerUpsMultiplier { get; set; }
    public double UpgradePricePowerUpsMultiplier { get; set; }

    /// <summary>
    /// Tier 0 example: the price goes from 75 to 93.75 to 117.1875, and skill goes from 30 to 60 to
    /// 90.
    /// </summary>
    public void Upgrade()
    {
        AssistantLevel++;
        UpgradePriceSet *= PRICE_MULTIPLIER;
        ForgeSkillSet += Assistant.baseSkill[(int)ForgingLevel];
    }

    /// <summary>
    /// Hiring sets level 1 without changing price or skill.
    /// </summary>
    public void Hire()
    {
        Hired = true;
        AssistantLevel = 1;
    }
}
