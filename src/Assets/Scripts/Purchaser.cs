/*
 * Connects to the UM in-app purchase client, loads localized store prices, starts purchases and
 * grants their rewards. Start subscribes the two handlers and connects. A successful connection
 * loads prices and, if the double prices perk is already owned, applies it once GameManager
 * exists. OnDestroy removes the handlers. A completed purchase adds rubies or ad tickets, or
 * applies the perk, and then the game is saved.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class Purchaser : MonoBehaviour {

	/// <summary>
	/// The localized price strings stay empty until LoadPrices reads them after a successful
	/// connection.
	/// </summary>
	public static string ruby1Price = string.Empty;
	public static string ruby2Price = string.Empty;
	public static string ruby3Price = string.Empty;
	public static string perkDoublePrice = string.Empty;
	public static string tickets1Price = string.Empty;
	public static string tickets2Price = string.Empty;
	public static string tickets3Price = string.Empty;

	/// <summary>
	/// The product ids are const so the purchase handler's switch can use them as case labels.
	/// </summary>
	public const string productID_rubypack_small = "ruby_pack_small";
	public const string productID_rubypack_medium = "ruby_pack_medium";
	public const string productID_rubypack_big = "ruby_pack_big";
	public const string productID_perk_double = "double_prices_perk";
	public const string productID_ticketspack_small = "tickets_pack_small";
	public const string productID_ticketspack_medium = "tickets_pack_medium";
	public const string productID_ticketspack_big = "tickets_pack_big";

	void Awake () {
		// Kept across scene loads so the billing handlers and price data persist.
		DontDestroyOnLoad (gameObject);
	}

	void Start()
	{
		UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;			
		UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFlowFinishedAction;

		UM_InAppPurchaseManager.Client.Connect ();
	}

	private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result) {
		if (result.isSuccess) {
			StartCoroutine (LoadPrices ());
			if (UM_InAppPurchaseManager.Client.IsProductPurchased (productID_perk_double)) {
				StartCoroutine (WaitForGameManager ());
			}
		} else {
			// Failure is only logged; no retry is made here.
			Debug.Log ("Failed to connect");
		}
	}

	/// <summary>
	/// Unsubscribes so the client's events no longer call into this destroyed object.
	/// </summary>
	void OnDestroy() {
		UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;			
		UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFlowFinishedAction;
	}

	public bool IsConnected()
	{
		return UM_InAppPurchaseManager.Client.IsConnected;
	}

	public void ReloadPrices()
	{
		StartCoroutine (LoadPrices ());
	}

	IEnumerator LoadPrices()
	{
		// Polls every three scaled seconds until a PurchaseManager is in the scene, because the
		// fetched prices are handed to it.
		while (GameObject.FindObjectOfType<PurchaseManager>() == null) 
		{
			yield return new WaitForSeconds (3);
		}

		ruby1Price = UM_InAppPurchaseManager.GetProductById (productID_rubypack_small).LocalizedPrice;
		ruby2Price = UM_InAppPurchaseManager.GetProductById (productID_rubypack_medium).LocalizedPrice;
		ruby3Price = UM_InAppPurchaseManager.GetProductById (productID_rubypack_big).LocalizedPrice;
		perkDoublePrice = UM_InAppPurchaseManager.GetProductById (productID_perk_double).LocalizedPrice;
		tickets1Price = UM_InAppPurchaseManager.GetProductById (productID_ticketspack_small).LocalizedPrice;
		tickets2Price = UM_InAppPurchaseManager.GetProductById (productID_ticketspack_medium).LocalizedPrice;
		tickets3Price = UM_InAppPurchaseManager.GetProductById (productID_ticketspack_big).LocalizedPrice;

		GameObject.FindObjectOfType<PurchaseManager> ().RefreshPrices (ruby1Price, ruby2Price, ruby3Price, perkDoublePrice, tickets1Price, tickets2Price, tickets3Price);
	}

	IEnumerator WaitForGameManager()
	{
		// Polls every quarter of a real-time second until GameManager has set its Instance.
		while (GameManager.Instance == null) {
			yield return new WaitForSecondsRealtime (0.25f);
		}
		// DoublePricesPerk is called only while the save lacks the DoublePricesPerkActive key.
		// Once that key exists, neither the connect-time check nor the purchase handler applies
		// the perk again.
		if (!SaveManager.HasKey ("DoublePricesPerkActive")) {
			GameManager.Instance.DoublePricesPerk (false); 
		}
	}

	public void BuySmallRubiesPack()
	{
		BuyProductID(productID_rubypack_small);
	}

	public void BuyMediumRubiesPack()
	{
		BuyProductID(productID_rubypack_medium);
	}

	public void BuyBigRubiesPack()
	{
		BuyProductID(productID_rubypack_big);
	}

	public void BuySmallTicketsPack()
	{
		BuyProductID(productID_ticketspack_small);
	}

	public void BuyMediumTicketsPack()
	{
		BuyProductID(productID_ticketspack_medium);
	}

	public void BuyBigTicketsPack()
	{
		BuyProductID(productID_ticketspack_big);
	}

	public void BuyPerkDouble()
	{
		BuyProductID (productID_perk_double);
	}

	/// <summary>
	/// Every Buy method routes here; rewards are granted later in OnPurchaseFlowFinishedAction, not
	/// by this call.
	/// </summary>
	void BuyProductID(string productId)
	{
		UM_InAppPurchaseManager.Client.Purchase(productId);
	}

	public void RestorePurchases()
	{
		UM_InAppPurchaseManager.Client.RestorePurchases();
	}

	void OnPurchaseFlowFinishedAction (UM_PurchaseResult result)  {
		if(result.isSuccess) {
			Debug.Log("Product " + result.product.id + " purchase Success");		
			switch (result.product.id) {
			case productID_rubypack_small:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					// Rubies go both to the current balance and to the lifetime StatsManager
					// total, then the display is refreshed and a toast shows the amount; the
					// medium and big packs repeat this with 1500 and 5000.
					GameManager.Instance.rubies += 500;
					StatsManager.overallRubies += 500;
					GameManager.Instance.RefreshRubies ();
					Toast.Instance.ShowToast (string.Format(LocalizationText.GetText("RubiesBought"), 500), 2f);
					break;
				}
			case productID_rubypack_medium:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					GameManager.Instance.rubies += 1500;
					StatsManager.overallRubies += 1500;
					GameManager.Instance.RefreshRubies ();
					Toast.Instance.ShowToast (string.Format(LocalizationText.GetText("RubiesBought"), 1500), 2f);
					break;
				}
			case productID_rubypack_big:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					GameManager.Instance.rubies += 5000;
					StatsManager.overallRubies += 5000;
					GameManager.Instance.RefreshRubies ();
					Toast.Instance.ShowToast (string.Format(LocalizationText.GetText("RubiesBought"), 5000), 2f);
					break;
				}
			case productID_perk_double:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					// The perk is not granted directly: it waits for GameManager and is skipped if
					// the save already records it.
					StartCoroutine (WaitForGameManager());
					break;
				}
			case productID_ticketspack_small:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					// The ticket packs give 30, 80 or 200 through AdTicketManager.
					AdTicketManager.Instance.Acquire (30);
					break;
				}
			case productID_ticketspack_medium:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					AdTicketManager.Instance.Acquire (80);
					break;
				}
			case productID_ticketspack_big:
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", result.product.id));
					AdTicketManager.Instance.Acquire (200);
					break;
				}
			}
			// Saves after every successful result, including an id that matches no case.
			GameManager.Instance.SaveGame ();
		} else {
			// A failed purchase is only logged; nothing is granted or saved.
			Debug.Log("Product " + result.product.id + " purchase Failed");
		}
	}

}
