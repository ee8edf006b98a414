/*
 * Runs a tutorial one step at a time. The first step disables the control buttons and shows hint
 * 1. Each later step saves a flag for the step it completes, shows the next hint and calls
 * MenuButtons for the following stage. The last step re-enables the control buttons and slides the
 * hint away. Steps are expected in order so the flags and buttons stay in line.
 */
using UnityEngine;

public static class TutorialManager
{
    public static void FirstStep()
    {
        MenuButtons.Instance.DisableControlButtons();
        TutorialSliderTweener.Instance.ShowHint("TutorialStep1");
    }

    public static void SecondStep()
    {
        Reach(1);
        MenuButtons.Instance.EnableAssistantsButton();
        MenuButtons.Instance.IBB();
    }

    public static void ThirdStep()
    {
        Reach(2);
        MenuButtons.Instance.StopIBB();
    }

    public static void FourthStep()
    {
        Reach(3);
    }

    public static void FifthStep()
    {
        Reach(4);
        MenuButtons.Instance.EnableImprovementsButton();
        MenuButtons.Instance.PBB();
    }

    public static void SixthStep()
    {
        Reach(5);
        MenuButtons.Instance.StopPBB();
        MenuButtons.Instance.EnableRecipesButton();
        MenuButtons.Instance.RBB();
        TutorialSliderTweener.Instance.SlideDown();
    }

    public static void SeventhStep()
    {
        Reach(6);
        MenuButtons.Instance.StopRBB();
        MenuButtons.Instance.EnableControlButtons();
        TutorialSliderTweener.Instance.SlideUp();
    }

    /// <summary>
    /// For example, Reach(3) saves "Tutorial3" as "true" and shows the hint "TutorialStep4".
    /// </summary>
    private static void Reach(int done)
    {
        SaveManager.SetString("Tutorial" + done, "true");
        TutorialSliderTweener.Instance.ShowHint("TutorialStep" + (done + 1));
    }
}
