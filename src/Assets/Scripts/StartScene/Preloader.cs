/*
 * Shows rotating localized tips while the main scene loads asynchronously. Start switches to the
 * Cyrillic font for Ukrainian or Russian, caches eight tip strings, then starts the load and the
 * tip loop together.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class Preloader : MonoBehaviour {

	[SerializeField]
	private Text loadingText;
	private AsyncOperation loadOperation;
	[SerializeField]
	private Font cyryllic;

	static string[] loadingInfo;

	void Start()
	{
		if (LocalizationText.GetLanguage () == "Ukrainian" || 
			LocalizationText.GetLanguage () == "Russian"){ 
			loadingText.font = cyryllic;
		}
		loadingInfo = new string[8];
		for (int i = 0; i < loadingInfo.Length; i++)
			loadingInfo [i] = LocalizationText.GetText (string.Format ("LoadingText{0}", i + 1));
		
		StartCoroutine (LoadGame ());
		StartCoroutine (DrawLoadingInfo ());
	}

	IEnumerator DrawLoadingInfo()
	{
		int r = 0;
		// Redraw until the pick differs from the current text, so the same tip never shows twice
		// in a row.
		do {
			r = Random.Range (0, loadingInfo.Length);
		} while(loadingInfo[r] == loadingText.text);
		loadingText.text = loadingInfo[r];
		yield return new WaitForSecondsRealtime(2f);
		StartCoroutine (DrawLoadingInfo ());
	}

	IEnumerator LoadGame()
	{
		loadOperation = SceneManager.LoadSceneAsync ("main");
		yield return loadOperation;
	}
}
