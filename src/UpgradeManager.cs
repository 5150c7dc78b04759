/*
 * Holds the upgrade definitions set in the inspector and exposes them by UpgradeType. Each Upgrade
 * lists its levels in order, each with a stat modifier and a cost, and its MaxLevel is the last
 * index. Awake publishes the manager as Singleton and builds the read-only lookup that
 * ShopUpgradeButton and GetUpgradeLevel read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Upgrade
{
    [Serializable]
    public struct UpgradeLevel
    {
        public float StatMod;
        public int Cost;
    }

    public UpgradeType UpgradeType;
    public List<UpgradeLevel> Levels;

    /// <summary>
    /// Example: three levels give MaxLevel 2, and an empty list gives -1.
    /// </summary>
    public int MaxLevel => Levels.Count - 1;
}

public class UpgradeManager : MonoBehaviour
{
    public static UpgradeManager Singleton { get; private set; }
    public ReadOnlyDictionary<UpgradeType, Upgrade> Upgrades { get; private set; }

    [SerializeField] private Upgrade[] upgrades = null;

    private void Awake()
    {
        if (UpgradeManager.Singleton != null) {
            Debug.LogError($"More than one UpgradeManager in scene! Overriding \"{UpgradeManager.Singleton.name}\" with \"{this.name}\"...");
            // The previous manager's GameObject is deactivated, and this one takes over.
            UpgradeManager.Singleton.gameObject.SetActive(false);
        }
        UpgradeManager.Singleton = this;
        this.InitializeUpgrades();
    }

    private void InitializeUpgrades()
    {
        // On this path Upgrades stays null.
        if (upgrades == null || upgrades.Length == 0) {
            Debug.LogError("UpgradeManager has null/empty upgrade collection!");
            return;
        }

        var upgradesDictionary = new Dictionary<UpgradeType, Upgrade>();
        foreach (Upgrade up in this.upgrades) {
            // Add throws if two entries share an UpgradeType.
            upgradesDictionary.Add(up.UpgradeType, up);
        }

        // convert dictionary to readonly
        this.Upgrades = new ReadOnlyDictionary<UpgradeType, Upgrade>(upgradesDictionary);
    }

    public Upgrade.UpgradeLevel GetUpgradeLevel(UpgradeType type, int level)
    {
        Upgrade u = this.Upgrades[type];

        // Out-of-range levels are clamped: -1 reads level 0, and 5 with three levels reads level
        // 2.
        int upgradeIndex = Mathf.Clamp(level, 0, u.MaxLevel);

        return u.Levels[upgradeIndex];
    }
}
