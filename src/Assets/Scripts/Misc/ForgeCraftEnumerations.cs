/// <summary>
/// Shared enums for forging levels, purchase multipliers (x1, x10, x100 or MAX), mission kinds and
/// power-up kinds.
/// </summary>
public static class ForgeCraftEnumerations
{
    public enum ForgingLevel { Level01, Level02, Level03, Level04, Level05, Level06, Level07, Level08, Level09, Level10 }

    public enum UpgradeMultiplier { x1, x10, x100, MAX }

    /// <summary>
    /// Each value's integer is its position, so inserting a member shifts every value after it.
    /// </summary>
    public enum MissionType { MakeGold, Forge, SpendGold, UpgradeTo, BuyUnlockables, ReachGPS, ReachNetWorth, Tap, RunnerScore, JumperScore, CoverDistance, UseSkill, PlayFor }

    public enum PowerUpType { Seller, AssistantSkillMultiplier, AssistantPriceMultiplier, SellPriceMultiplier, DurabilityMultiplier, PlayerForgeSkill, SpeedUpSkillUpgrade, ItemBuyPriceMultiplier, AllItemsSellPriceMultiplier }
}
