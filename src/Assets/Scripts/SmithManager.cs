/*
 * Turns touches on the blacksmith's own transform into forge clicks when control is on. It listens
 * to TouchManager.OnPlayerTouch only while enabled. Start turns control on only if the saved key
 * exists.
 */
using UnityEngine;

public class SmithManager : MonoBehaviour
{
    public static SmithManager Instance { get; private set; }

    private bool control;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        TouchManager.OnPlayerTouch += OnPlayerTouch;
    }

    void OnDisable()
    {
        // This unsubscribes from the static event so a disabled smith gets no touches.
        TouchManager.OnPlayerTouch -= OnPlayerTouch;
    }

    void Start()
    {
        SwitchControl(SaveManager.HasKey("BlacksmithControlSet"));
    }

    public void SwitchControl(bool on)
    {
        control = on;
    }

    private void OnPlayerTouch(Transform touched, bool isOverUI)
    {
        // Touches over UI are ignored.
        if (control && !isOverUI && touched == transform)
        {
            GameManager.Instance.ForgeClick();
        }
    }
}
