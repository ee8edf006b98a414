/*
 * Tracks one mission's progress value against a threshold, with display name and objective text
 * set separately. The full constructor starts progress at the starting value. CheckForCompletion
 * compares the two and marks the mission completed.
 */
using UnityEngine;

[System.Serializable]
public class Mission
{
    public Mission() { }

    public Mission(ForgeCraftEnumerations.MissionType _type, double _threshold, int _nameStringIndex, double _startingValue = 0, int _index = -1)
    {
        Type = _type;
        Index = _index;
        Threshold = _threshold;
        NameStringIndex = _nameStringIndex;
        StartingValue = _startingValue;
        ActualValue = StartingValue;
        // Copies the static default at construction, so changing DefaultReward later leaves
        // existing missions' rewards unchanged.
        Reward = DefaultReward;
        Completed = false;
    }

    public ForgeCraftEnumerations.MissionType Type { get; set; }
    public string Name { get; set; }
    public string Objective { get; set; }
    public double StartingValue { get; set; }
    public double ActualValue { get; set; }
    public int Index { get; set; }
    public double Threshold { get; set; }
    public int Reward { get; set; }
    public bool Completed { get; set; }

    public int NameStringIndex { get; set; }
    public static int DefaultReward = 3;

    public void ChangeLanguage(string name, string objective)
    {
        Name = name;
        Objective = objective;
    }

    public bool CheckForCompletion()
    {
        // Reaching the threshold exactly counts, so Threshold 10 with ActualValue 10 completes.
        // Completed is only ever set to true here and is never cleared.
        if (ActualValue >= Threshold)
        {
            Completed = true;
            return true;
        }
        return false;
    }
}
