/// <summary>
/// Holds the speed-up skill's state in static properties that any code can read and set.
/// </summary>
public static class SpeedUpSkillData
{
    public static bool Available { get; set; }
    public static float Duration { get; set; }
    public static float Multiplier { get; set; }
    public static float ReloadTime { get; set; }
    public static float TimeLeft { get; set; }
}
