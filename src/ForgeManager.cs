/*
 * Counts item upgrades toward forge levels. Each call to OnItemUpgraded adds one upgrade and fills
 * the slider. Once the count reaches upgradeFactor, the forge gains a level, the next structure
 * drops into the scene, the level is saved and the count starts again. Start restores the level
 * and count from SaveManager and activates the structures already earned. Level 9 is the cap,
 * after which counting stops and the slider stays full.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using System.Collections;

public class ForgeManager : MonoBehaviour
{
    [HideInInspector]
    public static int forgeLevel;
    [HideInInspector]
    public static int itemsUpgradedOnThisRun;
    [HideInInspector]
    public static int upgradeFactor;

    const int UPGRADE_FACTOR_GROWTH = 10;
    const int FORGE_MAX_LEVEL = 9;
    /// <summary>
    /// Upgrades needed to leave each level: index 0 is level 0, which needs 30, up to level 8,
    /// which needs 1500.
    /// </summary>
    readonly int[] UPGRADE_THRESHOLDS = {
        30,
        60,
        100,
        150,
        250,
        450,
        750,
        1000,
        1500
    };

    [SerializeField]
    GameObject[] structures = null;
    [SerializeField]
    Slider slider = null;
    [SerializeField]
    Text percentInfo = null;
    [SerializeField]
    Text levelInfo = null;

    bool[] structureDumping;

    public static ForgeManager Instance { get; private set; }

    private void Awake()
    {
        // If there is not already an instance of this class, set it to this.
        if (Instance == null)
        {
            Instance = this;
        }
        //If an instance already exists, destroy whatever this object is to enforce the singleton.
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // The upgrade count is only restored when a saved forge level exists.
        if (SaveManager.HasKey("Forge" + 1 + "UpgradeLevel"))
        {
            forgeLevel = SaveManager.GetInt("Forge" + 1 + "UpgradeLevel", 0);
            itemsUpgradedOnThisRun = SaveManager.GetInt("ItemsUpgradedOnThisRun", 0);
        }
        else
        {
            forgeLevel = 0;
            itemsUpgradedOnThisRun = 0;
        }

        PreSpawn();

        // A stored factor of 0, which includes a missing key, falls back to the first threshold of
        // 30.
        upgradeFactor = (SaveManager.GetInt("ForgeUpgradeFactor", 0) == 0) ? UPGRADE_THRESHOLDS[0] : SaveManager.GetInt("ForgeUpgradeFactor", 0);


        if (forgeLevel < FORGE_MAX_LEVEL)
        {
            RefreshSlider(itemsUpgradedOnThisRun);
        }
        else
        {
            slider.value = 1;
            percentInfo.text = "100%";
        }

        
        RefreshLevelInfo();


        structureDumping = new bool[structures.Length];

        for (int i = 0; i < structureDumping.Length; i++)
        {
            structureDumping[i] = false;
        }
    }

    void PreSpawn()
    {
        // Structures with an index below the level are already earned, so they appear without the
        // drop animation.
        for (int i = 0; i < forgeLevel; i++)
        {
            structures[i].SetActive(true);
        }
        
    }

    void DumpStructure(int index)
    {
        // Each structure drops from y 20 to the ground over 0.35 s, and its particles and sound
        // start only on landing.
        structures[index].transform.position = new Vector3(0, 20, 0);
        structures[index].SetActive(true);
        structureDumping[index] = true;
        structures[index].transform.DOMoveY(0, 0.35f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            StartParticle(index);

            DumpSound(index);

        });
    }

    public void OnItemUpgraded()
    {
        if (forgeLevel == FORGE_MAX_LEVEL)
        {
            return;
        }

        
        itemsUpgradedOnThisRun++;

        RefreshSlider(itemsUpgradedOnThisRun);
        

        // For example, at level 0 the 30th upgrade reaches the factor of 30 and raises the level.
        if (itemsUpgradedOnThisRun >= upgradeFactor)
        {
            OnForgeUpgraded();
        }

    }

    private void OnForgeUpgraded()
    {
        // The structure is indexed by the level before the increment, so going from level 0 to 1
        // drops structure 0.
        DumpStructure(forgeLevel);


        Toast.Instance.ShowToast(LocalizationText.GetText("ForgeUpgraded"), 5);

        forgeLevel++;

        SaveManager.SetInt("Forge" + 1 + "UpgradeLevel", forgeLevel);

        // When level 9 is reached there is no threshold at index 9, so the factor keeps its last
        // value; OnItemUpgraded stops counting from then on.
        if (forgeLevel < UPGRADE_THRESHOLDS.Length)
        {
            upgradeFactor = UPGRADE_THRESHOLDS[forgeLevel];
        }
        itemsUpgradedOnThisRun = 0;

        StatsManager.totalForgeUpgrades++;

        RefreshLevelInfo();
        RefreshSlider(0);

        GameManager.Instance.RefreshRecipes();

        if (forgeLevel == FORGE_MAX_LEVEL)
        {
            slider.value = 1;
            percentInfo.text = "100%";
        }

    }

    private void StartParticle(int index)
    {
        // Structures 1 and 5 play no particles and use the second dump sound instead.
        if (index == 1 || index == 5)
        {
            return;
        }

        structures[index].GetComponentInChildren<ParticleSystem>().Play();
    }

    private void DumpSound(int index)
    {
        if (index == 1 || index == 5)
        {
            SfxManager.Instance.PlayDump2Sound();
        }
        else
        {
            SfxManager.Instance.PlayDumpSound();
        }      
    }

    public void RefreshLevelInfo()
    {
        // The level is shown one-based, so level 0 reads as level 1.
        levelInfo.text = string.Format(LocalizationText.GetText("ForgeLevelInfo"), forgeLevel + 1);
    }

    void RefreshSlider(float progress)
    {
        // Progress is a float, so the ratio is not truncated; 10 of 30 gives 0.333 and "33.33%".
        slider.value = progress / upgradeFactor;
        percentInfo.text = (progress / upgradeFactor * 100).ToString("0.##") + "%";
    }

    IEnumerator Test()
    {
        // Drops structures 0 to 8 three seconds apart, without changing the level or saving.
        for(int i = 0; i < 9; i++)
        {
            yield return new WaitForSeconds(3);
            DumpStructure(i); 
        }
    }

    public void TMP_DUMPFORGE()
    {
        StartCoroutine(Test());
    }
}
