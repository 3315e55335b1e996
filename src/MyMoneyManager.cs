/*
 * Keeps the player's coin balance, saved under "Money" and shown in a UI text. PlusMoney adds the
 * one-time plusValue. MinusMoney saves a balance the caller has already lowered.
 */
using UnityEngine;

public class MyMoneyManager : MonoBehaviour
{
    public int plusValue=50;
    public int mainMoney;
    public UnityEngine.UI.Text moneyText;

    
    void Start()
    {
        mainMoney = PlayerPrefs.GetInt("Money",0);
        moneyText.text = mainMoney.ToString();
    }

    public void MinusMoney()
    {
        PlayerPrefs.SetInt("Money", mainMoney);
        moneyText.text = mainMoney.ToString();
    }

    public void PlusMoney()
    {
        mainMoney += plusValue;
        PlayerPrefs.SetInt("Money", mainMoney);
        moneyText.text = mainMoney.ToString();
        plusValue = 50;
    }
}
