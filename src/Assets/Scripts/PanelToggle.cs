/*
 * Opens and closes UI panels with DOTween scale tweens. Closing also starts a coroutine on the
 * instance set in Start that deactivates the panel after the tween; it is stored per panel so
 * reopening can stop it before the panel gets hidden.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PanelToggle : MonoBehaviour {

	private const float TWEEN_TIME = 0.35f;
	private static PanelToggle Instance;
	private static readonly System.Collections.Generic.Dictionary<Transform, Coroutine> closing = new System.Collections.Generic.Dictionary<Transform, Coroutine>();
	
	void Start () {
		Instance = this;
	}

	public static void OpenPanel(Transform panel, TransformMode mode = TransformMode.Scale)
	{
		Coroutine pending;
		if (closing.TryGetValue (panel, out pending) && pending != null) {
			Instance.StopCoroutine (pending);
		}
		// Kill any running tween on the panel so the closing shrink cannot override the opening
		// grow.
		panel.DOKill ();
		panel.gameObject.SetActive (true);
		if (mode == TransformMode.Scale){
			panel.DOScale (Vector3.one, TWEEN_TIME).SetEase (Ease.OutBack);
		}
	}

	public static void ClosePanel(Transform panel, TransformMode mode = TransformMode.Scale)
	{
		closing[panel] = Instance.StartCoroutine (Instance.DisablePanel (panel));
		if (mode == TransformMode.Scale){
			panel.DOScale (Vector3.zero, TWEEN_TIME).SetEase (Ease.InBack);
		}
	}

	IEnumerator DisablePanel(Transform panel)
	{
		yield return new WaitForSeconds (TWEEN_TIME + 0.1f);
		panel.gameObject.SetActive (false);
	}

	public enum TransformMode { Scale, Slide }

}
