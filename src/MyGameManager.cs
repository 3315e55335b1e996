/*
 * Holds one round's counters and drives the game's panels, sound toggle and scene changes. Start
 * picks the target count for the saved level and shows it. Each UpdateScore call counts that
 * target down, and each UpdateChance call spends one try. SuccessFinishPanel and FailedFinishPanel
 * show the end-of-round screens, and the character-select methods bring the finish panel back when
 * either counter has reached zero. The restart and next-level buttons write progress to
 * PlayerPrefs. They then show an interstitial ad through InitializeADS or load the scene directly,
 * depending on the stored "freeads" flag and whether an ad is ready.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class MyGameManager : MonoBehaviour
{
    /// <summary>
    /// Target counts indexed by level number minus one. A stored level of 0 uses a fixed 3 instead.
    /// </summary>
    [SerializeField] private int[] needScoreLevels;
    private int needScore;
    /// <summary>
    /// Counts down from needScore. Zero means the target was reached, which the character-select
    /// methods test.
    /// </summary>
    public int currentScore;
    /// <summary>
    /// Tries left, shown as "x" followed by the number. UpdateChance lowers it by one.
    /// </summary>
    public int chanceValue;
    /// <summary>
    /// When this is zero at success, the flawless panel appears and the reward becomes 80 instead
    /// of the default.
    /// </summary>
    public int flawless;

    public TextMeshPro scoreText;
    public TextMeshPro chanceLeftText;
    public TextMeshPro levelText;

    public GameObject menuPanel;
    public GameObject tapToStartText;
    public GameObject finishPanel;
    public GameObject nextLevelButton;
    public GameObject restartButton;
    public GameObject earnMoneyText;
    int settingsShown = 0;
    public GameObject mainCamera;
    public GameObject characterSelectObjects;
    public GameObject characterSelectPanel;
    public GameObject flawlessPanel;
    public GameObject restartInGame;
    public GameObject rateUs;
    public GameObject restoreButton;
    public GameObject soundOnOffButton;
    public GameObject soundOnImage;
    public GameObject soundOffImage;
    private MyMoneyManager myMoneyManager;
    private LevelManager levelManager;
    public AudioSource clickSound;
    public AudioSource tapSound;
    public AudioSource punchSound;

    void Start()
    {
        Application.targetFrameRate = 60;
        PlayerPrefs.GetInt("IsRestart", 0);
        PlayerPrefs.GetInt("MasterVolume", 1);
        // Restores the saved mute state. SoundOnOff writes only 1 or 0, and the on/off images
        // follow the value.
        AudioListener.volume = PlayerPrefs.GetInt("MasterVolume", 1);
        if (AudioListener.volume == 1)
        {
            soundOffImage.gameObject.SetActive(false);
            soundOnImage.gameObject.SetActive(true);
        }
        else
        {
            soundOffImage.gameObject.SetActive(true);
            soundOnImage.gameObject.SetActive(false);
        }
        myMoneyManager = FindObjectOfType<MyMoneyManager>();
        levelManager = FindObjectOfType<LevelManager>();

            // An unset CurrentLevel reads as 0 and gets 3. Past totalLevelCount, the target of the
            // saved LastLevel is reused. Example: CurrentLevel 2 reads needScoreLevels[1].
            if (PlayerPrefs.GetInt("CurrentLevel") <= levelManager.totalLevelCount)
            {
                if (PlayerPrefs.GetInt("CurrentLevel")==0)
                {
                    needScore = 3;
                }
                else
                {
                    needScore = needScoreLevels[PlayerPrefs.GetInt("CurrentLevel")-1];
                }           
            }
            else
            {
                needScore = needScoreLevels[PlayerPrefs.GetInt("LastLevel")-1]; 
            }

        scoreText.text = needScore.ToString();
        chanceLeftText.text= "x" + chanceValue.ToString();
        currentScore = needScore;
        // The label defaults to 1 while the branch above defaults to 0, so a fresh install shows
        // LEVEL 1 with a target of 3.
        levelText.text = "LEVEL " + PlayerPrefs.GetInt("CurrentLevel", 1).ToString();
    }

    public void UpdateScore()
    {
        // The punch sound plays on every hit except the one that reaches zero. For example, 3 to 2
        // and 2 to 1 play it, but 1 to 0 is silent.
        currentScore--;
        if (currentScore != 0)
        {
            punchSound.Play();
        }
        scoreText.text = currentScore.ToString();
    }

    public void UpdateChance()
    {
        // Spending a try also hides the menu and the tap-to-start prompt, and it shows the in-game
        // restart button.
        restartInGame.gameObject.SetActive(true);
        tapToStartText.gameObject.SetActive(false);
        menuPanel.gameObject.SetActive(false);
        chanceValue --;
        chanceLeftText.text = "x" + chanceValue.ToString();
        tapSound.Play();
    }
    public void SuccessFinishPanel()
    {
        if (flawless==0)
        {
            flawlessPanel.gameObject.SetActive(true);
            // PlusMoney resets plusValue to 50 after adding it, so the 80 applies to this reward
            // only.
            myMoneyManager.plusValue = 80;
        }
        myMoneyManager.PlusMoney();
        finishPanel.gameObject.SetActive(true);
        nextLevelButton.gameObject.SetActive(true);
        restartButton.gameObject.SetActive(false);
        tapToStartText.gameObject.SetActive(false);
        earnMoneyText.gameObject.SetActive(true);
        restartInGame.gameObject.SetActive(false);
    }

    public void FailedFinishPanel()
    {
        finishPanel.gameObject.SetActive(true);
        nextLevelButton.gameObject.SetActive(false);
        restartButton.gameObject.SetActive(true);
        tapToStartText.gameObject.SetActive(false);
        earnMoneyText.gameObject.SetActive(false);
        restartInGame.gameObject.SetActive(false);
    }

    public void OpenCharacterSelect()
    {
        // Either counter at zero means the round ended with the finish panel showing. It is hidden
        // behind the character screen and shown again by CloseCharacterSelect.
        if (currentScore == 0 || chanceValue == 0)
        {
            finishPanel.gameObject.SetActive(false);
        }
        characterSelectPanel.gameObject.SetActive(true);
        characterSelectObjects.gameObject.SetActive(true);
        mainCamera.gameObject.SetActive(false);
        menuPanel.gameObject.SetActive(false);
        clickSound.Play();
    }
    public void CloseCharacterSelect()
    {
        if (currentScore == 0 || chanceValue == 0)
        {
            finishPanel.gameObject.SetActive(true);
        }
        mainCamera.gameObject.SetActive(true);
        menuPanel.gameObject.SetActive(true);
        characterSelectPanel.gameObject.SetActive(false);
        characterSelectObjects.gameObject.SetActive(false);
        clickSound.Play();
    }

    public void Settings()
    {
        // settingsShown flips between 0 and 1, so each tap shows or hides the restore and sound
        // buttons.
        if (settingsShown == 0)
        {
            restoreButton.gameObject.SetActive(true);
            soundOnOffButton.gameObject.SetActive(true);
            settingsShown = 1;
        }
        else if (settingsShown == 1)
        {
            restoreButton.gameObject.SetActive(false);
            soundOnOffButton.gameObject.SetActive(false);
            settingsShown = 0;
        }

    }

    public void SoundOnOff()
    {
        if (AudioListener.volume == 1)
        {
            AudioListener.volume = 0;
            PlayerPrefs.SetInt("MasterVolume", 0);
            soundOffImage.gameObject.SetActive(true);
            soundOnImage.gameObject.SetActive(false);
        }
        else
        {
            AudioListener.volume = 1;
            PlayerPrefs.SetInt("MasterVolume", 1);
            soundOffImage.gameObject.SetActive(false);
            soundOnImage.gameObject.SetActive(true);
        }
    }

    public void RestartButton()
    {
        // IsRestart is set to 1 here, and NextLevelButton sets it back to 0.
        PlayerPrefs.SetInt("IsRestart", 1);
        // A stored "freeads" of "true" skips the ad. Otherwise the ad runs only when ready, with
        // the countdown set to 35 seconds. This call passes true, while NextLevelButton passes
        // false.
        if (PlayerPrefs.GetString("freeads") == "true")
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        else
        {
            if (InitializeADS.globalInit.isReadyForShowAd)
            {
                InitializeADS.globalInit.adCountDownTime = 35f;
                InitializeADS.globalInit.showInterstitialAd(true);
            }
            else
            {
             SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
        }
    }
     public void NextLevelButton()
    {
        PlayerPrefs.SetInt("IsRestart", 0);
        // The level advances before loading. An unset key counts as 1, so the first advance stores
        // 2.
        PlayerPrefs.SetInt("CurrentLevel", PlayerPrefs.GetInt("CurrentLevel",1)+1 );
        // Hiding the button stops further taps from advancing the level again during loading.
        nextLevelButton.gameObject.SetActive(false);
        if (PlayerPrefs.GetString("freeads") == "true")
        {
            LoadAsync.GlobalAsync.TriggerManually();
        }
        else
        {
            if (InitializeADS.globalInit.isReadyForShowAd)
            {
                InitializeADS.globalInit.adCountDownTime = 35f;
                InitializeADS.globalInit.showInterstitialAd(false);
            }
            else
            {
                LoadAsync.GlobalAsync.TriggerManually();
            }
        }
    }

    public void ExitRateUs()
    {
        rateUs.gameObject.SetActive(false);
    }
    


}
