/*
 * Asks the player once whether to allow notifications, ten real-time seconds after start, and only
 * if the question was never asked and worth exceeds 50000.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class NotificationQuestion : MonoBehaviour {

	public Transform panel;

	private const string prefKey = "AskedAboutNotifications";

	void Start () {
		if (!SaveManager.HasKey (prefKey) && GameManager.Instance.GetWorth() > 50000)
			StartCoroutine (Proceed ());
	}

	IEnumerator Proceed()
	{
		yield return new WaitForSecondsRealtime (10f);
		PanelToggle.OpenPanel (panel);
		panel.Find ("Text").GetComponent<Text> ().text = LocalizationText.GetText("NotificationQuestion");
		panel.Find ("Y").GetComponentInChildren<Text> ().text = LocalizationText.GetText("Yes");
		panel.Find ("N").GetComponentInChildren<Text> ().text = LocalizationText.GetText("No");
		// The key is saved as soon as the panel opens, so the question is not shown again even if
		// it is never answered.
		SaveManager.SetString (prefKey, "true");
	}

	public void Answer(bool value)
	{
		SettingsMenu.Instance.SetNotifications (value);
		PanelToggle.ClosePanel (panel);
	}
}
