using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// GamePlayScene's menu, beside GiftManager: the gift button, the coin icon, the upgrade buttons and
/// the menu sounds.
/// </summary>
public class LevelManager : MonoBehaviour {

    /// <summary>
    /// Coins that one roulette spin costs.
    /// </summary>
    public static int charCost = 500;

    public Button buttonGift;
    public GameObject iconCoin;

    /// <summary>
    /// Each upgrade button with its cost at the same index.
    /// </summary>
    public Button[] upgradeButtons;
    public int[] upgradeCosts;

    public void InitUpgradeButtons()
    {
        for (int i = 0; i < upgradeButtons.Length; i++)
            upgradeButtons[i].interactable = ObscuredPrefs.GetInt("coins") >= upgradeCosts[i];
    }

    /// <summary>
    /// Plays the AudioSource whose clip has this name.
    /// </summary>
    public void PlaySound(string name)
    {
        foreach (var source in GetComponents<AudioSource>())
            if (source.clip.name == name)
                source.Play();
    }
}
