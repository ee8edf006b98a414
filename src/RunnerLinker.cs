/*
 * Holds static run results, and keeps its own object alive across scene loads.
 */
using UnityEngine;

public class RunnerLinker : MonoBehaviour
{
    public static double wonGold = 0;
    public static string chosen;
    public static int score = 0;
    public static float distance = 0f;

    void Start()
    {
        DontDestroyOnLoad(this);
    }
    
    
}
