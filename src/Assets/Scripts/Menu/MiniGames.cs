/*
 * Runs a mini-game menu panel offering the "jumper" and "runner" scenes, each playable with a free
 * play or for 3 rubies. The static free-play counts are loaded in Start from SaveManager. When the
 * saved exit time falls on an earlier calendar day, one of the two counts gains a play at random.
 * RefreshInfo writes prices, remaining free plays and a badge total into the panel. StartJumper
 * and StartRunner spend a free play first and rubies second, then save the game and load the
 * scene. Other scripts reach the instance through the singleton set in Awake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MiniGames : MonoBehaviour
{
    public static MiniGames Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    [SerializeField]
    private Transform panel, icon;
    [SerializeField]
    private Transform jumperPanel, runnerPanel;

    private const int JUMPER_PRICE = 3, RUNNER_PRICE = 3;

    public static int freeJumperPlays, freeRunnerPlays;

    private void Start()
    {
        // FreeRunner is read under the same key check as FreeJumper.
        if (SaveManager.HasKey("FreeJumper"))
        {
            freeJumperPlays = SaveManager.GetInt("FreeJumper");
            freeRunnerPlays = SaveManager.GetInt("FreeRunner");
        }
        else
        {
            freeJumperPlays = 0;
            freeRunnerPlays = 0;
        }

        // Defaults to now, so with no saved exit time the dates match and no bonus is given.
        System.DateTime exitTime = System.DateTime.Now;
        if (SaveManager.HasKey("ExitTimeYear"))
        {
            exitTime = new System.DateTime(SaveManager.GetInt("ExitTimeYear"), SaveManager.GetInt("ExitTimeMonth"), SaveManager.GetInt("ExitTimeDay"), SaveManager.GetInt("ExitTimeHour"), SaveManager.GetInt("ExitTimeMinute"), SaveManager.GetInt("ExitTimeSecond"));
        }

        System.DateTime currentTime = System.DateTime.Now;
        // Only calendar dates are compared: leaving at 23:59 and returning at 00:01 the next day
        // earns a play, while leaving in the morning and returning that evening earns none.
        if (exitTime.Date != currentTime.Date)
        {
            // The bonus is given only when IdleTimer.IsHacked() returns false.
            if (!IdleTimer.IsHacked())
            {
                // Random.Range with int arguments excludes its maximum, so this is 0 or 1 with
                // even odds.
                if (Random.Range(0, 2) == 0)
                {
                    freeJumperPlays++;
                }
                else
                {
                    freeRunnerPlays++;
                }
            }
        }

        RefreshInfo();
    }

    public void Open()
    {
        // Cancels a pending Close from a recent StartClosing so the panel is not hidden right
        // after it reopens.
        CancelInvoke("Close");
        panel.gameObject.SetActive(true);
        panel.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }

    public void StartClosing()
    {
        Invoke("Close", 0.35f);
        panel.DOScale(0, 0.35f).SetEase(Ease.InBack);
    }
    void Close()
    {
        panel.gameObject.SetActive(false);
    }

    public bool IsPanelActive()
    {
        return panel.gameObject.activeSelf;
    }

    public void RefreshInfo()
    {
        jumperPanel.Find("Price").GetComponentInChildren<Text>().text = JUMPER_PRICE.ToString();
        runnerPanel.Find("Price").GetComponentInChildren<Text>().text = RUNNER_PRICE.ToString();

        // "FreeLeft" is formatted with the remaining count; otherwise the buy text is formatted
        // with the price.
        if (freeJumperPlays > 0)
            jumperPanel.Find("Info").GetComponent<Text>().text = string.Format(LocalizationText.GetText("FreeLeft"), freeJumperPlays);
        else
            jumperPanel.Find("Info").GetComponent<Text>().text = string.Format(LocalizationText.GetText("BuyAnother") + "\n" + LocalizationText.GetText("BuyAnotherPrice"), JUMPER_PRICE);

        if (freeRunnerPlays > 0)
            runnerPanel.Find("Info").GetComponent<Text>().text = string.Format(LocalizationText.GetText("FreeLeft"), freeRunnerPlays);
        else
            runnerPanel.Find("Info").GetComponent<Text>().text = string.Format(LocalizationText.GetText("BuyAnother") + "\n" + LocalizationText.GetText("BuyAnotherPrice"), RUNNER_PRICE);

        // The badge shows the sum of both counts and pulses to 3x and back over 1 s. When both
        // counts are 0, its active state is left unchanged.
        if (freeRunnerPlays > 0 || freeJumperPlays > 0)
        {
            icon.gameObject.SetActive(true);
            icon.GetComponentInChildren<Text>().text = (freeRunnerPlays + freeJumperPlays).ToString();
            Sequence s = DOTween.Sequence();
            s.Append(icon.DOScale(3f, 0.5f));
            s.Append(icon.DOScale(1f, 0.5f));
            s.Play();
        }
    }

    public void StartRunner()
    {
        // A free play is used before rubies are charged. Without either, a toast is shown and no
        // scene loads.
        if (freeRunnerPlays > 0)
        {
            freeRunnerPlays--;
        }
        else if (GameManager.Instance.rubies >= RUNNER_PRICE)
        {
            GameManager.Instance.rubies -= RUNNER_PRICE;
            GameManager.Instance.RefreshRubies();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughRubies"), 2f);
            return;
        }
        // The game is saved before LoadScene replaces the current scene.
        GameManager.Instance.SaveGame();
        SceneManager.LoadScene("runner");
    }

    public void StartJumper()
    {
        if (freeJumperPlays > 0)
        {
            freeJumperPlays--;
        }
        else if (GameManager.Instance.rubies >= JUMPER_PRICE)
        {
            GameManager.Instance.rubies -= JUMPER_PRICE;
            GameManager.Instance.RefreshRubies();
        }
        else
        {
            Toast.Instance.ShowToast(LocalizationText.GetText("NotEnoughRubies"), 2f);
            return;
        }
        GameManager.Instance.SaveGame();
        SceneManager.LoadScene("jumper");
    }
}
