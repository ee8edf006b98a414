/*
 * Bobs the object 20 units down and up forever: Down and Up each tween for one real-time second,
 * then start the other.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PointerAnim : MonoBehaviour {

	private const int DIST = 20;

	void Start () {
		StartCoroutine (Down ());
	}

	IEnumerator Up()
	{
		transform.DOMoveY (transform.position.y + DIST, 1f);
		yield return new WaitForSecondsRealtime (1f);
		StartCoroutine (Down ());
	}

	IEnumerator Down()
	{
		transform.DOMoveY (transform.position.y - DIST, 1f);
		yield return new WaitForSecondsRealtime (1f);
		StartCoroutine (Up ());
	}
}
