/*
 * Static fields that carry jumper minigame results, set by JumperManager, into the main scene.
 */
using UnityEngine;

public class JumperLinker : MonoBehaviour {
    public static double wonGold;
    public static string chosen;
    public static int score;

    public static float speed;
    public static float distance;

    // Use this for initialization
    void Start () {
        DontDestroyOnLoad(this);
    }
	
}
