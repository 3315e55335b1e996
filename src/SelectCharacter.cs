/*
 * Runs the character-select screen: which characters are unlocked, bought and chosen, and which
 * models show in the menu and in play. Unlock state is kept in one PlayerPrefs integer used as a
 * bit field, with one bit per lockable character. The chosen index is saved under LastSelected.
 * Unlock index i maps to character index i + 1 in the character arrays, so character 0 needs no
 * unlock. Purchases subtract from MyMoneyManager's balance and then call MinusMoney to save it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectCharacter : MonoBehaviour
{
    public GameObject[] playerCharacters;
    public GameObject[] menuCharacters;
    public GameObject[] showUnlockButtons;
    public GameObject[] unlockButtons;
    public GameObject[] selectButtons;
    public GameObject[] selectedImage;
    public GameObject[] frameImage;
    public Text[] toUnlockText;
    /// <summary>
    /// Prices indexed by unlock index. They are compared as floats against mainMoney and cast to
    /// int when subtracted.
    /// </summary>
    public float[] charactersUnlockLimit;
    private int lastSelect;
    public MyMoneyManager moneySc;
    public AudioSource clickSound;
    int status;
    void Start()
    {
        lastSelect = PlayerPrefs.GetInt("LastSelected", 0);
        selectedImage[lastSelect].gameObject.SetActive(true);
        frameImage[lastSelect].gameObject.SetActive(true);
        
        status = PlayerPrefs.GetInt("UnlockCheck",0);
        // Each lockable character whose bit is clear keeps its show-unlock button visible.
        for (int i = 0; i < unlockButtons.Length; i++)
        {
            bool unlockStatus = getStatus(i);
            showUnlockButtons[i].gameObject.SetActive(!unlockStatus);
        }
        for (int i = 0; i < playerCharacters.Length; i++)
        {
            playerCharacters[i].gameObject.SetActive(false);
        }
        menuCharacters[lastSelect].gameObject.SetActive(true);
        playerCharacters[lastSelect].gameObject.SetActive(true);
        UpdateBadge();

    }

    void UpdateBadge()
    {
        // Each label shows its price, and an unlocked character's label is hidden.
        for (int i = 0; i < toUnlockText.Length; i++)
        {
            toUnlockText[i].text = charactersUnlockLimit[i].ToString();
            if (getStatus(i))
            {
                toUnlockText[i].gameObject.SetActive(false);
            }

            else
            {
                if (i == 0)
                {
                    toUnlockText[0].text = (charactersUnlockLimit[0]).ToString();
                }
                if (i == 1)
                {
                    toUnlockText[1].text = (charactersUnlockLimit[1]).ToString();
                }
                if (i == 2)
                {
                    toUnlockText[2].text = (charactersUnlockLimit[2]).ToString();
                }
                if (i == 3)
                {
                    toUnlockText[3].text = (charactersUnlockLimit[3]).ToString();
                }
                if (i == 4)
                {
                    toUnlockText[4].text = (charactersUnlockLimit[4]).ToString();
                }            
            }
        }
    }

    public void ShowUnlockButton(int index)
    {
        for (int i = 0; i < unlockButtons.Length; i++)
        {
            unlockButtons[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < menuCharacters.Length; i++)
        {
            menuCharacters[i].gameObject.SetActive(false);
            frameImage[i].gameObject.SetActive(false);
        }

        // The buy button appears only if the balance covers the price. For example, 120 coins
        // against a price of 150 shows the preview without the button.
        if (moneySc.mainMoney >= charactersUnlockLimit[index])
        {
            unlockButtons[index].gameObject.SetActive(true);
        }
        // Previews character index + 1, the one this unlock slot sells.
        frameImage[index + 1].gameObject.SetActive(true);
        menuCharacters[index + 1].gameObject.SetActive(true);
        clickSound.Play();
        
    }

    public void UnlockCharacter(int index)
    {
        // The price is checked again here. Without enough money, only the badge refresh below
        // runs.
        if (moneySc.mainMoney >= charactersUnlockLimit[index])
        {
            setStatus(index);
            unlockButtons[index].gameObject.SetActive(false);
            showUnlockButtons[index].gameObject.SetActive(false);
            selectButtons[index+1].gameObject.SetActive(true);
            lastSelect = index+1;
            PlayerPrefs.SetInt("LastSelected", lastSelect);
            // The bought character becomes the selected one at once.
            UpdateSelectedCharacter();
            // The balance is lowered in place, then MinusMoney saves and shows it. For example,
            // 200 coins minus a price of 150 stores 50.
            moneySc.mainMoney -= (int)charactersUnlockLimit[index];
            moneySc.MinusMoney();
            clickSound.Play();
        }
        UpdateBadge();
    }

    public void setStatus(int index)
    {
        // Sets bit index and saves at once. For example, status 0b001 with index 2 becomes 0b101,
        // which is 5.
        status |= 1 << index;
        PlayerPrefs.SetInt("UnlockCheck", status);
        PlayerPrefs.Save();
    }

    public bool getStatus(int index)
    {
        // Shift binds tighter than &, so this tests bit index alone.
        return (status & 1 << index) != 0;
    }

    public void SelectCharacterToPlay(int index)
    {
        lastSelect = index;

        PlayerPrefs.SetInt("LastSelected", lastSelect);
        clickSound.Play();
        // The loop runs over selectButtons but also indexes four other arrays, so those must be at
        // least as long.
        for (int i = 0; i < selectButtons.Length; i++)
        {
            selectButtons[i].gameObject.SetActive(true);
            menuCharacters[i].gameObject.SetActive(false);
            playerCharacters[i].gameObject.SetActive(false);
            selectedImage[i].gameObject.SetActive(false);
            frameImage[i].gameObject.SetActive(false);
        }  
        for (int i = 0; i < unlockButtons.Length; i++)
        {
            unlockButtons[i].gameObject.SetActive(false);
        }
        menuCharacters[lastSelect].gameObject.SetActive(true);
        playerCharacters[lastSelect].gameObject.SetActive(true);
        selectedImage[lastSelect].gameObject.SetActive(true);
        frameImage[lastSelect].gameObject.SetActive(true);
    }

    public void UpdateSelectedCharacter()
    {
        // Same shape as the loop in SelectCharacterToPlay, but the length comes from
        // menuCharacters.
        for (int i = 0; i < menuCharacters.Length; i++)
        {
            menuCharacters[i].gameObject.SetActive(false);
            playerCharacters[i].gameObject.SetActive(false);
            selectButtons[i].gameObject.SetActive(true);
            selectedImage[i].gameObject.SetActive(false);
            frameImage[i].gameObject.SetActive(false);
        }
        menuCharacters[lastSelect].gameObject.SetActive(true);
        playerCharacters[lastSelect].gameObject.SetActive(true);
        selectedImage[lastSelect].gameObject.SetActive(true);
        frameImage[lastSelect].gameObject.SetActive(true);
    }
}
