using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RateManager : MonoBehaviour {

	[SerializeField]
	private Transform panel;
	public bool alreadyAsked = false;

	const string googlePlayUrl = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";
	const string appStoreUrl = "https://itunes.apple.com/app/idYOUR_APP_ID";

	public static RateManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void Start ()
	{
		if (!SaveManager.HasKey ("AlreadyRated") && !SaveManager.HasKey ("AlreadyAsked") && GameManager.Instance.GetWorth () > 250000) {
			StartCoroutine (DelayedNotif ());
		}
	}

	IEnumerator DelayedNotif ()
	{
		yield return new WaitForSecondsRealtime (Random.Range(90f, 300f));
		InGameNotify.Instance.SwipeIn (InGameNotify.NotificationType.Rate);
	}

	public void Show ()
	{
		SaveManager.SetString ("AlreadyAsked", "true");
		PanelToggle.OpenPanel (panel);
		panel.Find ("Text").GetComponent<Text> ().text = LocalizationText.GetText ("RateQuestion");
	}

	public void Close ()
	{
		PanelToggle.ClosePanel (panel);
	}

	public void Never ()
	{
		PanelToggle.ClosePanel (panel);
		SaveManager.SetString ("AlreadyRated", "true");
	}

	public void Rate ()
	{
		SaveManager.SetString ("AlreadyRated", "true");
		#if UNITY_IOS
		Application.OpenURL (appStoreUrl);
		#else
		Application.OpenURL (googlePlayUrl);
		#endif
	}
}
