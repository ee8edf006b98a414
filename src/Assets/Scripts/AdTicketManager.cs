/*
 * Keeps the ad-ticket count in memory and shows it on a panel. Every change goes through
 * SetQuantity, so the panel text follows the count. AdEvent spends tickets with UseTicket and
 * opens ShowTicketsPanel when none are left. From there, GoToShop leads to the rubies shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdTicketManager : MonoBehaviour
{
    public static AdTicketManager Instance { get; private set; }

    [SerializeField]
    private Transform panel;
    private int quantity;

    void Awake()
    {
        Instance = this;
    }

    public int GetQuantity()
    {
        return quantity;
    }

    public void SetQuantity(int value)
    {
        quantity = value;
        RefreshInfo();
    }

    public void Acquire(int amount)
    {
        SetQuantity(quantity + amount);
        // The toast reports the amount added, not the new total.
        Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("AdTicketsBought"), amount), 2f);
    }

    public bool UseTicket()
    {
        // A count of zero or less refuses the spend, leaves the count unchanged and returns false.
        if (quantity <= 0)
        {
            return false;
        }
        SetQuantity(quantity - 1);
        return true;
    }

    public void ShowTicketsPanel()
    {
        RefreshInfo();
        PanelToggle.OpenPanel(panel);
    }

    public void GoToShop()
    {
        Close();
        MenuButtons.Instance.ShopRubies();
    }

    public void Close()
    {
        PanelToggle.ClosePanel(panel);
    }

    private void RefreshInfo()
    {
        panel.Find("Text").GetComponent<Text>().text = string.Format(LocalizationText.GetText("AdTicketsInfo"), quantity);
    }
}
