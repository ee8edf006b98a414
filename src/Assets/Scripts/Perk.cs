/*
 * Models a timed perk that is switched off once its turn-off date has passed. Each constructor
 * sets that date and, for an active perk, calls CheckForFinish in setup mode, so an expired perk
 * is deactivated without refreshing game state. It then derives TimeLeft from the date. PerkTimer
 * is a coroutine that counts seconds down on a Text label; when it stops, it deactivates the perk,
 * shows a toast and calls RefreshInfo to recompute GameManager values.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Perk
{
	#region Properties
	public string Name { get; set; }
	public Int16 Price { get; set; }
	public string Description { get; set; }
	public bool IsActive { get; set; }
	public float Duration { get; set; }
	public DateTime TurnOffDate { get; set; }
	public float TimeLeft { get; set; }
	#endregion

	#region Constructors
	public Perk(string _name, Int16 _price, string _description, float _duration, bool _active)
    {
        Name = _name;
        Price = _price;
        Description = _description;
        Duration = _duration;
        IsActive = _active;
        // With no date, an active perk is turned off at once, because MinValue is never later than
        // now; TimeLeft then stays 0.
        TurnOffDate = DateTime.MinValue;

        if (IsActive)
        {
            CheckForFinish(true);
		}
        if (CorrectDateExists())
        {
            TimeLeft = (float)(TurnOffDate - DateTime.Now).TotalSeconds;
		}
	}

	public Perk(string _name, Int16 _price, string _description, float _duration, bool _active, int y, int m, int d, int hour, int min, int sec)
        {
            Name = _name;
            Price = _price;
            Description = _description;
            Duration = _duration;
            IsActive = _active;
            TurnOffDate = new DateTime(y, m, d, hour, min, sec);

            if (IsActive)
            {
                CheckForFinish(true);
            }
        if (CorrectDateExists())
        {
            // TimeLeft is negative when the given date has already passed.
            TimeLeft = (float)(TurnOffDate - DateTime.Now).TotalSeconds;
        }
    }
	#endregion

	#region Methods
	public void SetStrings(string name, string description)
    {
        Name = name;
        Description = description;
    }

    /// <summary>
    /// It waits in real time, so it keeps counting while Time.timeScale is 0. For example, 3725
    /// seconds shows 01:02:05; days are not shown. It stops early if IsActive is cleared elsewhere.
    /// </summary>
    public IEnumerator PerkTimer(Text textComponent, float timeLeft)
    {
        while (timeLeft > 0 && IsActive)
        {
            TimeSpan left = TimeSpan.FromSeconds(timeLeft);
            textComponent.text = string.Format("{0}:{1}:{2}", left.Hours.ToString("D2"), left.Minutes.ToString("D2"), left.Seconds.ToString("D2"));

            yield return new WaitForSecondsRealtime(1);
            timeLeft--;
        }

        textComponent.gameObject.SetActive(false);
        IsActive = false;
        Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("PerkEnded"), Name), 2.5f);

        RefreshInfo();
    }

    public static void RefreshInfo()
    {
        GameManager.Instance.RefreshPlayerForgeSkill();
        for (int i = 0; i < GameManager.Instance.ownedAssistants.Length; i++)
        {
            GameManager.Instance.RefreshAssistant(i);
        }
        GameManager.Instance.CountGoldPerSec(false);
    }

    public void CheckForFinish(bool onSetup = false)
    {
        // A date equal to now also counts as finished.
        if (TurnOffDate <= DateTime.Now)
        {
            IsActive = false;
            if(onSetup == false) // wlaczone automatycznie przy ustawieniach -> ubezpieczenie, lepiej nie refreshowac wszystkiego
                RefreshInfo();
        }
    }

    public bool CorrectDateExists()
    {
        return TurnOffDate != DateTime.MinValue;
    }
	#endregion
}
