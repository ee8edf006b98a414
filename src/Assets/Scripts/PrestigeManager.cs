/*
 * Keeps the saved prestige currency and turns it into GameManager.prestigeModifier. The modifier
 * is refreshed every 3 seconds from Start and after each AddPrestige. AddPrestige adds the points
 * that current worth yields and saves the total as a string.
 */
using System;
using UnityEngine;

public class PrestigeManager : MonoBehaviour
{
    public static PrestigeManager Instance { get; private set; }

    private const string CURRENCY_KEY = "CurrentPrestigeCurrency";
    private double currentPrestigeCurrency;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        currentPrestigeCurrency = Convert.ToDouble(SaveManager.GetString(CURRENCY_KEY, "0"));
    }

    void Start()
    {
        // The zero delay makes the first refresh immediate, and later refreshes repeat every 3
        // seconds.
        InvokeRepeating("RefreshPrestigeModifier", 0, 3f);
    }

    //Every prestige point adds (2 + extra bellows level) % to sell prices
    public double PrestigeModifier
    {
        // BonusPerPoint is an int multiplied into a double, so the /100 is not integer division.
        // For example, 10 points with no extra bellows give 1 + 10*2/100 = 1.2.
        get { return 1 + currentPrestigeCurrency * BonusPerPoint / 100; }
    }

    //Bonus (%) a prestige now brings: the points its warning shows, times the bonus per point
    public double CurrentBenefit
    {
        get { return PointsToGain * BonusPerPoint; }
    }

    private static int BonusPerPoint
    {
        get { return GameManager.extraBellowsModifier + 2; }
    }

    private double PointsToGain
    {
        // This depends on the modifier that RefreshPrestigeModifier stored. With modifier 1.2 and
        // a worth of 5e12, it gives 1.2*5 = 6 points.
        get { return GameManager.prestigeModifier * (GameManager.Instance.GetWorth() / 1e12); }
    }

    public bool CanPrestige()
    {
        return GameManager.Instance.GetWorth() >= GameManager.Instance.prestigeThreshold;
    }

    public void RefreshPrestigeModifier()
    {
        GameManager.prestigeModifier = PrestigeModifier;
        GameManager.Instance.RefreshPrestigeButton();
    }

    public void AddPrestige()
    {
        currentPrestigeCurrency += PointsToGain;
        SaveManager.SetString(CURRENCY_KEY, currentPrestigeCurrency.ToString());
        RefreshPrestigeModifier();
    }

    public double GetLeaderboardsScore()
    {
        return currentPrestigeCurrency;
    }
}
