/*
 * Slides a panel to a target for three seconds, then back to this object's position; the showing
 * flag ignores repeat presses until the return finishes.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class NetWorthButton : MonoBehaviour
{
	public Transform panel;
	public Transform target;
	private bool showing = false;

	void Start () {
		showing = false;
	}

	public void ShowNetWorth()
	{
		if (showing) return;
		showing = true;

		StartCoroutine (Sequence ());
	}

	IEnumerator Sequence()
	{
		panel.DOMove (target.position, 0.5f);
		yield return new WaitForSecondsRealtime (3f);
		panel.DOMove (this.transform.position, 0.5f);
		yield return new WaitForSecondsRealtime (0.5f);
		showing = false;
	}
}
