/*
 * Gives a free coin gift on a timer whose wait grows with the number of gifts already claimed. The
 * last claim time (as file time) and the claim count are kept in ObscuredPrefs. When the gift is
 * not ready, a once-a-second coroutine shows a countdown and switches the button to ready when
 * time is up. Claiming stores the time and adds the coins, restarts the countdown, and lets the
 * amount on the button drain into the coin total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GiftManager : MonoBehaviour {

    Button buttonGift;
    Text coinsText;

    public Text buttonMoneyText;

    /// <summary>
    /// Wait in minutes, indexed by giftsCount and capped at the last entry. The first gift is free
    /// at once, the third waits 5 minutes, and the ninth and later wait 360.
    /// </summary>
    int[] minutesBetweenGifts = new int[] { 0, 3, 5, 10, 30, 60, 120, 180, 360 };

    int giftAmount = 100;

    DateTime lastGiftTime;
    int giftCoins = 0;

	// Use this for initialization
	void Start () {
        // Needs a LevelManager on the same object for the button and the coin label.
        buttonGift = GetComponent<LevelManager>().buttonGift;
        coinsText = GetComponent<LevelManager>().iconCoin.GetComponentInChildren<Text>();

        lastGiftTime = DateTime.FromFileTime(ObscuredPrefs.GetLong("lastGiftTime"));

        SetupGiftButton();
	}
    IEnumerator TickTimeTillGift()
    {
        yield return new WaitForSeconds(1);
        while (true)
        {

            int index = Mathf.Min(ObscuredPrefs.GetInt("giftsCount"), minutesBetweenGifts.Length-1);
            int giftDelayMin = minutesBetweenGifts[index];

            TimeSpan timespan = (lastGiftTime + TimeSpan.FromMinutes(giftDelayMin)) - DateTime.Now;

            // TimeSpan text such as 00:04:59.1234567 is cut at the dot to drop the fraction.
            buttonGift.transform.GetChild(0).GetComponentInChildren<Text>().text = timespan.ToString().Split('.')[0];

            // Once time is up, SetupGiftButton stops this coroutine by name and shows the amount.
            if (timespan.TotalSeconds <= 1)
            {
                giftCoins = giftAmount;
                SetupGiftButton();
            }

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Child 0 of the button is the countdown view and child 1 the amount view. Starting the
    /// countdown always follows a stop, so only one ticker runs.
    /// </summary>
    public void SetupGiftButton()
    {
        Debug.Log("SetupGiftButton");
        StopCoroutine("TickTimeTillGift");
        if (IsGiftAvailable())
        {
            giftCoins = giftAmount;

            buttonGift.transform.GetChild(0).gameObject.SetActive(false);
            buttonGift.transform.GetChild(1).gameObject.SetActive(true);
            buttonGift.transform.GetChild(1).GetComponentInChildren<Text>().text = "" + giftCoins;
            buttonGift.GetComponent<Animator>().SetBool("Available", true);
        }
        else
        {
            buttonGift.transform.GetChild(0).gameObject.SetActive(true);
            buttonGift.transform.GetChild(1).gameObject.SetActive(false);
            buttonGift.GetComponent<Animator>().SetBool("Available", false);
            StartCoroutine("TickTimeTillGift");
        }
        buttonGift.GetComponent<Animator>().SetTrigger("Normal");
    }

    public void OnGetGift()
    {
        // Keeps a second tap from paying twice before the button resets.
        if (giftCoins <= 0)
            return;

        lastGiftTime = DateTime.Now;
        ObscuredPrefs.SetLong("lastGiftTime", lastGiftTime.ToFileTime());

        StopCoroutine("TickTimeTillGift");
        StartCoroutine("TickTimeTillGift");

        // MoneyLeak runs up to its first yield right here, before the coins are added below, so
        // its starting total is the old balance.
        StartCoroutine("MoneyLeak");

        ObscuredPrefs.SetInt("coins", ObscuredPrefs.GetInt("coins") + giftCoins);
        ObscuredPrefs.SetInt("giftsCount", ObscuredPrefs.GetInt("giftsCount") + 1);
        giftCoins = 0;

        GetComponent<LevelManager>().InitUpgradeButtons();
    }

    public bool IsGiftAvailable()
    {

        int index = Mathf.Min(ObscuredPrefs.GetInt("giftsCount"), minutesBetweenGifts.Length);
        if (index >= minutesBetweenGifts.Length)
            index = minutesBetweenGifts.Length - 1;

        int giftDelayMin = minutesBetweenGifts[index];

        TimeSpan timespan = (lastGiftTime + TimeSpan.FromMinutes(giftDelayMin)) - DateTime.Now;

        return (timespan.TotalSeconds <= 0);
    }
    /// <summary>
    /// Each step keeps 96 % of the amount on the button (floored) and adds the rest to the shown
    /// total. 100 becomes 96 and adds 4, and the wait is 0.2 divided by what remains. Flooring
    /// always lowers a positive amount, so it reaches 0, clears the text and resets the button.
    /// </summary>
    IEnumerator MoneyLeak()
    {
        int moneyOnButton = 0;
        int moneyShown = ObscuredPrefs.GetInt("coins");
        int.TryParse(buttonMoneyText.text,out moneyOnButton);

        while (moneyOnButton > 0)
        {
            int prevMoneyOnButton = moneyOnButton;
            moneyOnButton = Mathf.FloorToInt(moneyOnButton * 0.96f);
            moneyShown += prevMoneyOnButton - moneyOnButton;
            StartCoroutine("UpdateCoins", moneyShown);

            if (moneyOnButton == 0) {
                buttonMoneyText.text = string.Empty;
                SetupGiftButton();
            } else {
                buttonGift.transform.GetChild(1).GetComponentInChildren<Text>().text = moneyOnButton.ToString();
            }
            yield return new WaitForSeconds(0.2f / moneyOnButton);
        }
    }
    /// <summary>
    /// Updates the label and plays the coin sound 0.1 seconds after each drain step.
    /// </summary>
    IEnumerator UpdateCoins(int coins)
    {
        yield return new WaitForSeconds(0.1f);
        coinsText.text = "" + coins;
        GetComponent<LevelManager>().PlaySound("coinTaken");
    }
}
