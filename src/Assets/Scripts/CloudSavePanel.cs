/*
 * Shows a popup about a newer cloud save and, on the player's answer, either loads it through
 * CloudSaveManager or just closes. Opening and closing both animate the panel's scale over 0.35
 * seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CloudSavePanel : MonoBehaviour
{
    [SerializeField]
    Transform cloudSavePanel;
    [SerializeField]
    Text text;

    public void ShowCloudSavePanel(SaveManager.SaveData cloudSaveData, System.TimeSpan timeSpan)
    {
        cloudSavePanel.gameObject.SetActive(true);
        cloudSavePanel.transform.DOScale(1, 0.35f).SetEase(Ease.OutBack);
        // The localized text takes five arguments: the save's age in days, hours and minutes, net
        // worth, rubies, forge upgrade level, and prestige currency times (modifier + 2) as a
        // percentage.
        text.text = string.Format(LocalizationText.GetText("CloudSaveInfoText"),
            string.Format("{0}d, {1}h, {2}m", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes),
            NumbersTools.Format(System.Convert.ToDouble(cloudSaveData.Strings.GetValue("NetWorth"))),
            cloudSaveData.Ints.GetValue("Rubies"),
            cloudSaveData.Ints.GetValue("Forge1UpgradeLevel"),
            NumbersTools.Format(System.Convert.ToDouble(cloudSaveData.Strings.GetValue("CurrentPrestigeCurrency")) * (cloudSaveData.Ints.GetValue("ExtraBellowsModifier") + 2)) + " % ");
    }

    public void LoadAnswer(bool answer)
    {
        if (answer)
        {
            CloudSaveManager.Instance.LoadBackup();
        }
        InvokeCloseCloudSavePanel();
    }
    void InvokeCloseCloudSavePanel()
    {
        cloudSavePanel.transform.DOScale(0, 0.35f).SetEase(Ease.InBack);
        // Waits the same 0.35 seconds so the shrink finishes before deactivation; Invoke finds the
        // method by its name.
        Invoke("CloseCloudSavePanel", 0.35f);
    }
    void CloseCloudSavePanel()
    {
        cloudSavePanel.gameObject.SetActive(false);
    }
}
