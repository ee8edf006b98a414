/*
 * Keeps a static connection flag current: Start launches an endless coroutine that requests a web
 * address and sets the flag from whether the request reported an error.
 */
using UnityEngine;
using System.Collections;

public class NetworkHandler : MonoBehaviour {

	public static bool isConnected { get; private set; }

	public static NetworkHandler Instance { get; private set; }

	void Awake(){

		if (Instance == null) {	Instance = this; }
		else if (Instance != this) { Destroy (gameObject); }

	}

	void Start ()
	{
		isConnected = false;
		StartCoroutine (CheckConnection ("http://www.google.com"));
	}

	public static IEnumerator CheckConnection (string address = "http://www.google.com")
	{
		while (true) {
			
			WWW www = new WWW (address);
			yield return www;

			if (www.error == null) {
				isConnected = true;
			} else {
				isConnected = false;
			}
			www.Dispose ();
			
			// Once online, recheck after 180 seconds; while offline, retry after only 15.
			if (isConnected) {
				yield return new WaitForSeconds (3 * 60);
			} else {
				yield return new WaitForSeconds (15);
			}
		}
	}
}
