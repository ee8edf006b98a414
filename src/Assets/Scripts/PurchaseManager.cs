/*
 * Forwards UI purchase buttons to a Purchaser found in the scene, one method per product or
 * action. Each handler first looks up the Purchaser and, when none exists, shows a two-second
 * localized connection-problem toast instead. The double-prices perk is also refused while a save
 * key marks it active, and RefreshPrices writes store prices into the serialized labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseManager : MonoBehaviour {

	[SerializeField]
	private Text[] prices;

	public void BuySmallRubiesPack()
	{
		// The scene is searched for the Purchaser on every click; a missing one is treated as no
		// store connection.
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().BuySmallRubiesPack ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void BuyMediumRubiesPack()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().BuyMediumRubiesPack ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void BuyBigRubiesPack()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().BuyBigRubiesPack ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void BuyDoublePerk()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			// The save key's presence alone marks the perk as owned, so a second purchase is
			// blocked with a toast.
			if (!SaveManager.HasKey ("DoublePricesPerkActive")) {
				GameObject.FindObjectOfType<Purchaser> ().BuyPerkDouble ();
			} else {
				Toast.Instance.ShowToast (LocalizationText.GetText ("AlreadyActive"), 2f);
			}
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void RefreshPrices(params string[] localizedPrices)
	{
		// Labels are filled in order from index 0; the caller must pass no more prices than there
		// are labels, and labels past the last given price keep their text.
		for (int i = 0; i < localizedPrices.Length; i++) {
			prices [i].text = localizedPrices [i];
		}
	}

	public void RestorePurchases()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().RestorePurchases ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void BuySmallTicketPack()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().BuySmallTicketsPack ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void BuyMediumTicketPack()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().BuyMediumTicketsPack ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

	public void BuyBigTicketPack()
	{
		if (GameObject.FindObjectOfType<Purchaser> () != null) {
			GameObject.FindObjectOfType<Purchaser> ().BuyBigTicketsPack ();
		} else {
			Toast.Instance.ShowToast (LocalizationText.GetText ("ConnectionProblem"), 2f);
		}
	}

}
