/*
 * Reorders the buy-multiplier buttons inside their panel, with a short drop-and-rise animation
 * when the button is visible. The static helpers run their coroutine on the instance stored in
 * Start.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class BuyMultiplierButton : MonoBehaviour
{
    static float moveAmount;
    const float DURATION = 0.25f;

    static BuyMultiplierButton Instance { get; set; }

    void Start()
    {
        Instance = this;
        // Scales the drop with screen height: 50 units at 800 pixels, 100 at 1600.
        moveAmount = 50 * (Screen.height / 800f);
    }

    public static void SetPositions(Transform multiPanel)
    {
        for (int i = 0; i < 4; i++)
        {
            multiPanel.Find(((ForgeCraftEnumerations.UpgradeMultiplier)i).ToString()).localPosition = Vector3.zero;
        }
    }

    public static void OnStartShuffle(Transform multiPanel, int currentUpgradeMultiplier)
    {
        for (int i = 0; i < currentUpgradeMultiplier; i++)
        {
            // Each child is moved to the front in turn, so the last of the first n ends up first.
            multiPanel.Find(((ForgeCraftEnumerations.UpgradeMultiplier)i).ToString()).SetAsFirstSibling();
        }
    }

    public static void Shuffle(Transform target)
    {
        if (target.gameObject.activeInHierarchy)
        {
            Instance.StartCoroutine(PerformShuffle(target));
        }
        else
        {
            target.SetAsFirstSibling();
        }
    }

    static IEnumerator PerformShuffle(Transform target)
    {
        target.DOMove(target.position - new Vector3(0, moveAmount, 0), DURATION);
        yield return new WaitForSeconds(DURATION);
        // Rises from the lowered position, and the sibling order changes as the rise starts.
        target.DOMove(target.position + new Vector3(0, moveAmount, 0), DURATION);
        target.SetAsFirstSibling();
    }
}
