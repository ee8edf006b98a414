/*
 * A thin static wrapper over I2 Localization that looks up translated text by key and gets or sets
 * the current language.
 */
using I2.Loc;
using UnityEngine;

public class LocalizationText : MonoBehaviour {
    public static string GetText(string key) {
        return ScriptLocalization.Get(key);
    }

    public static void SetLanguage(string langugage) {
        LocalizationManager.CurrentLanguage = langugage;
    }

    public static string GetLanguage() {
        return LocalizationManager.CurrentLanguage;
    }
}
