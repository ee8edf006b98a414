/*
 * Runs the settings panel. Each option is a slider used as a 0/1 switch, and its value is copied
 * into a static bool that other scripts can read; each option's Image turns green when on and red
 * when off. Start derives the switches from SaveManager by key presence only. A save with neither
 * a "PrestigeModifier" nor a "Gold" key counts as a first run, with music and sound on. Start then
 * applies the audio mutes, positions every slider and sets setupDone. The language slider's index,
 * 0 to 3, picks both the entry of languageIDs and the flag sprite, and a coroutine rewrites the
 * cloud save line every 30 real seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    /// <summary>
    /// Singleton kept as in Awake: a second copy destroys its GameObject.
    /// </summary>
    public static SettingsMenu Instance { get; private set; }
    [SerializeField] private Transform menuPanel;
    [SerializeField] private Transform controlBSPanel;
    [SerializeField] private Transform musicPanel;
    [SerializeField] private Transform soundPanel;
    [SerializeField] private Transform notifsAllowedPanel;
    [SerializeField] private Button forgeClickButton;
    [SerializeField] private Transform cloudSavePanel;

    [SerializeField] private Transform languagePanel;

    [SerializeField]
    private Font cyryllic;
    [SerializeField]
    private Font latin;
    public static bool music;
    public static bool sound;
    public static bool bsControl;
    public static bool notificationsAllowed;
    /// <summary>
    /// Set to true only at the end of Start, after every switch has been positioned.
    /// </summary>
    public static bool setupDone;

    [SerializeField]
    private Sprite[] flags;
    
    /// <summary>
    /// The order must match the language slider's values and the flags array: index 0 is English,
    /// through index 3, Russian.
    /// </summary>
    private static readonly string[] languageIDs = new string[] { "English", "Polish", "Ukrainian", "Russian" };
    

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
    }

    void Start()
    {
        // First run: music and sound on by default
        if (!SaveManager.HasKey("PrestigeModifier") && !SaveManager.HasKey("Gold"))
        {
            music = true;
            sound = true;
        }
        else // non-first run
        {
            // The stored value is never read here; only whether the key exists decides the switch.
            music = SaveManager.HasKey("MusicSet");
            sound = SaveManager.HasKey("SoundSet");
        }
        notificationsAllowed = SaveManager.HasKey("NotificationsAllowedSet");
        bsControl = SaveManager.HasKey("BlacksmithControlSet");

        RefreshBackground(controlBSPanel, bsControl);
        RefreshBackground(musicPanel, music);
        RefreshBackground(soundPanel, sound);
        RefreshBackground(notifsAllowedPanel, notificationsAllowed);
        // Without a Leaderboards instance, the cloud save option shows as off.
        if(Leaderboards.Instance != null)
            RefreshBackground(cloudSavePanel, Leaderboards.Instance.IsConnected);
        else
            RefreshBackground(cloudSavePanel, false);
        StartCoroutine(RefreshLastCloudSaveInfo());
        RefreshLanguageBG(LocalizationText.GetLanguage());
        AudioManager.instance.MuteMusic(!music);
        AudioManager.instance.MuteSound(!sound);
        
        // set toggle switches in right position
        musicPanel.Find("Switch").GetComponent<Slider>().value = (music) ? 1 : 0;
        soundPanel.Find("Switch").GetComponent<Slider>().value = (sound) ? 1 : 0;
        controlBSPanel.Find("Switch").GetComponent<Slider>().value = (bsControl) ? 1 : 0;
        notifsAllowedPanel.Find("Switch").GetComponent<Slider>().value = (notificationsAllowed) ? 1 : 0;
        // With blacksmith control on, the forge click button starts disabled, matching
        // SwitchBlacksmithControl.
        if (bsControl)
            forgeClickButton.interactable = false;
        setupDone = true;
    }

    /// <summary>
    /// Sets only the flag; ChangeLanguage calls it after the slider already holds the index.
    /// </summary>
    private void RefreshLanguageBG(int index)
    {
        languagePanel.Find("Image").GetComponent<Image>().sprite = flags[index];
    }

    /// <summary>
    /// Sets both the flag and the slider for a language name. A name outside the four leaves both
    /// unchanged.
    /// </summary>
    private void RefreshLanguageBG(string language)
    {
        switch (language)
        {
            case "English":
                languagePanel.Find("Image").GetComponent<Image>().sprite = flags[0];
                languagePanel.GetComponentInChildren<Slider>().value = 0;
                break;
            case "Polish":
                languagePanel.Find("Image").GetComponent<Image>().sprite = flags[1];
                languagePanel.GetComponentInChildren<Slider>().value = 1;
                break;
            case "Ukrainian":
                languagePanel.Find("Image").GetComponent<Image>().sprite = flags[2];
                languagePanel.GetComponentInChildren<Slider>().value = 2;
                break;
            case "Russian":
                languagePanel.Find("Image").GetComponent<Image>().sprite = flags[3];
                languagePanel.GetComponentInChildren<Slider>().value = 3;
                break;
        }
    }

    private void RefreshBackground(Transform panel, bool value)
    {
        if (value == false)
        {
            panel.Find("Image").GetComponent<Image>().color = Color.red;
        }
        else
        {
            panel.Find("Image").GetComponent<Image>().color = Color.green;
        }
    }

    public void RefreshCloudSaveBackground(bool value)
    {
        RefreshBackground(cloudSavePanel, value);
    }

    public void SwitchMusic()
    {
        // A value of exactly 0 means off; any other slider value counts as on.
        if (musicPanel.Find("Switch").GetComponent<Slider>().value == 0)
        {
            music = false;
        }
        else
        {
            music = true;
        }
        AudioManager.instance.MuteMusic(!music);
        RefreshBackground(musicPanel, music);
    }

    public void SwitchSound()
    {
        if (soundPanel.Find("Switch").GetComponent<Slider>().value == 0)
        {
            sound = false;
        }
        else
        {
            sound = true;
        }
        AudioManager.instance.MuteSound(!sound);
        RefreshBackground(soundPanel, sound); 
    }

    /// <summary>
    /// Enabling control disables the manual forge button and tells SmithManager; disabling
    /// re-enables the button and tells SmithManager too.
    /// </summary>
    public void SwitchBlacksmithControl()
    {
        if (controlBSPanel.Find("Switch").GetComponent<Slider>().value == 0)
        {
            bsControl = false;
            forgeClickButton.interactable = true;
        }
        else
        {
            bsControl = true;
            forgeClickButton.interactable = false;
        }
        SmithManager.Instance.SwitchControl(bsControl);
        RefreshBackground(controlBSPanel, bsControl);
    }

    public void SwitchNotifications()
    {
        if (notifsAllowedPanel.Find("Switch").GetComponent<Slider>().value == 0)
        {
            notificationsAllowed = false;
            // Turning notifications off also cancels every notification already scheduled through
            // NotificationHandler.
            NotificationHandler.CancelAllNotifications();
        }
        else
        {
            notificationsAllowed = true;
        }
        RefreshBackground(notifsAllowedPanel, notificationsAllowed);
    }

    /// <summary>
    /// The slider is set first because SwitchNotifications reads its state from the slider, not
    /// from the value passed here. Passing false also cancels scheduled notifications.
    /// </summary>
    public void SetNotifications(bool value)
    {
        notificationsAllowed = value;
        notifsAllowedPanel.Find("Switch").GetComponent<Slider>().value = (value) ? 1 : 0;
        SwitchNotifications();
    }
    
    public void ChangeLanguage()
    {
        var currentLanguage = LocalizationText.GetLanguage();
        // The slider value, cast to int, indexes languageIDs, so slider position 2 selects
        // Ukrainian.
        var language = languageIDs[(int)languagePanel.GetComponentInChildren<Slider>().value];
        // Fonts swap only when crossing between a Latin-script and a Cyrillic-script language; a
        // switch within one group keeps the current font. FindObjectsOfTypeAll also returns
        // inactive objects, so hidden panels change font too.
        if ((currentLanguage == "Polish" || currentLanguage == "English" || currentLanguage == "German") && (language == "Ukrainian" || language == "Russian"))
        {
            Text[] texts = (Text[])Resources.FindObjectsOfTypeAll(typeof(Text));

            foreach (var obj in texts)
            {
                obj.font = cyryllic;
            }
        }
        if ((currentLanguage == "Ukrainian" || currentLanguage == "Russian") && (language == "Polish" || language == "English" || language == "German"))
        {
            Text[] texts = (Text[])Resources.FindObjectsOfTypeAll(typeof(Text));

            foreach (var obj in texts)
            {
                obj.font = latin;
            }
        }
        // The language is set before the refresh calls below, so each of them reads its texts in
        // the new language.
        LocalizationText.SetLanguage(languageIDs[(int)languagePanel.GetComponentInChildren<Slider>().value]);
        GameManager.Instance.RefreshNetWorthInfo();
        GameManager.Instance.RefreshPrestigeButton();
        GameManager.Instance.RefreshPlayerForgeSkill();
        GameManager.Instance.RefreshForge();
        GameManager.Instance.RefreshRecipes();
        StartCoroutine(MenuButtons.Instance.RefreshRubiesPackInfo(0.25f));

        for (int i = 0; i < Assistant.PERKS_QUANTITY_AND_RECIPES_TIERS_QUANTITY; i += 1)
        {
            GameManager.Instance.RefreshAssistant(i);
            GameManager.Instance.RefreshRecipeButtonsTexts(i);
            // Tier i uses the key "RecipeName" + (i + 1), so tier 0 reads RecipeName1.
            GameManager.forgeItemNames[i] = LocalizationText.GetText("RecipeName" + (i+1));
        }
        GameManager.Instance.ChangePerksLanguage();
        GameManager.Instance.ChangePowerUpsLanguage();
        DailyGift.Instance.RefreshGifts();
        MissionManager.Instance.OnChangeLanguage();
        AchievementsManager.Instance.OnLanguageChange();
        for (int i = 0; i < MissionManager.MISSIONS_NUMBER; i++)
        {
            MissionManager.Instance.RefreshMissionInfo(i, true);
        }
        MiniGames.Instance.RefreshInfo();
        ForgeManager.Instance.RefreshLevelInfo();
        // Refreshes the cloud save line now instead of waiting up to 30 seconds for the coroutine.
        RefreshLastCloudSaveInfoOnce();
        RefreshLanguageBG((int)languagePanel.GetComponentInChildren<Slider>().value);
    }
    
    IEnumerator RefreshLastCloudSaveInfo()
    {
        while (true)
        {
            // Each pass redraws the line. When connected, the time since the last cloud save comes
            // from CloudSaveManager.
            if (Leaderboards.Instance != null && Leaderboards.Instance.IsConnected)
            {
                RefreshCloudSaveBackground(true);
                TimeSpan span = (System.DateTime.Now).Subtract(CloudSaveManager.Instance.lastTimeSaved);

                // Past a minute, the span is shown by its day, hour and minute parts: 1 day, 2
                // hours, 5 minutes and 30 seconds reads "1d, 2h, 5m". Up to 60 seconds shows the
                // few-seconds-ago text.
                if (span.TotalSeconds > 60)
                {
                    cloudSavePanel.Find("Text").GetComponent<Text>().text = String.Format(LocalizationText.GetText("CloudSaveSettings"), string.Format("{0}d, {1}h, {2}m", span.Days, span.Hours, span.Minutes));
                }
                else
                {
                    cloudSavePanel.Find("Text").GetComponent<Text>().text = String.Format(LocalizationText.GetText("CloudSaveSettings"), LocalizationText.GetText("CloudSaveFewSecondsAgo"));
                }
            }
            else
            {
                RefreshCloudSaveBackground(false);
                cloudSavePanel.Find("Text").GetComponent<Text>().text = LocalizationText.GetText("CloudSaveSettingsClean");
            }
            // Real-time wait, so the line keeps updating even if Time.timeScale is changed.
            yield return new WaitForSecondsRealtime(30);
        }
    }

    private void RefreshLastCloudSaveInfoOnce()
    {
        // Does the same steps as one pass of RefreshLastCloudSaveInfo, once and without waiting.
        if (Leaderboards.Instance != null && Leaderboards.Instance.IsConnected)
        {
            RefreshCloudSaveBackground(true);
            TimeSpan span = (System.DateTime.Now).Subtract(CloudSaveManager.Instance.lastTimeSaved);

            if (span.TotalSeconds > 60)
            {
                cloudSavePanel.Find("Text").GetComponent<Text>().text = String.Format(LocalizationText.GetText("CloudSaveSettings"), string.Format("{0}d, {1}h, {2}m", span.Days, span.Hours, span.Minutes));
            }
            else
            {
                cloudSavePanel.Find("Text").GetComponent<Text>().text = String.Format(LocalizationText.GetText("CloudSaveSettings"), LocalizationText.GetText("CloudSaveFewSecondsAgo"));
            }
        }
        else
        {
            RefreshCloudSaveBackground(false);
            cloudSavePanel.Find("Text").GetComponent<Text>().text = LocalizationText.GetText("CloudSaveSettingsClean");
        }
    }
}
