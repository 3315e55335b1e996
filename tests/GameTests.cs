/*
 * xUnit tests that drive the game only through Game.Boot, Game.Run and Game.View, as the console
 * start does, then check the printed view, the PlayerPrefs file and a few component fields. xUnit
 * builds a new GameTests for each test, so every test gets its own temp PlayerPrefs file and a
 * fresh boot, and Dispose deletes the file. Tap fails a test as soon as Run reports an error, Sees
 * matches one exact item in the view, and Output captures console writes made during an action.
 * Statics such as AdNetwork.interstitialsShown and AudioListener.volume are not reset by Boot, so
 * tests compare against values read at their own start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Each test starts the game as the start does, with fresh PlayerPrefs, and taps what a player taps.
public class GameTests : IDisposable
{
    public GameTests()
    {
        // GetTempFileName creates an empty file, which ReadAllLines turns into an empty
        // dictionary, so every key starts at its default.
        PlayerPrefs.path = Path.GetTempFileName();
        Game.Boot(RuntimePlatform.Android);
    }

    /// <summary>
    /// Removes this test's PlayerPrefs file, which nothing else deletes.
    /// </summary>
    public void Dispose() => File.Delete(PlayerPrefs.path);

    /// <summary>
    /// A non-null result from Run is an error text, so the test fails right away.
    /// </summary>
    static void Tap(string line) => Assert.Null(Game.Run(line));

    // A text line or the name of a shown object in what the start prints.
    static bool Sees(string item)
    {
        var view = Game.View().Split('\n');
        // The item must equal a whole text line such as "MoneyText: 80", or one whole name in the
        // last line once its "Shown: " prefix is cut off.
        return view.Contains(item) || view.Last().Substring("Shown: ".Length).Split(", ").Contains(item);
    }

    /// <summary>
    /// Evaluated on each use, so after a reload it returns the new scene's manager rather than the
    /// destroyed one.
    /// </summary>
    static MyGameManager Manager => UnityEngine.Object.FindObjectOfType<MyGameManager>();

    static string Output(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        // Console output is restored even when the action throws, so later tests still write to
        // the real console.
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void ALevelStartsWithItsTargetTriesAndSoundIcon()
    {
        // Level 1 starts with the first needScoreLevels entry (3) and chanceValue (3) tries.
        Assert.True(Sees("LevelText: LEVEL 1") && Sees("ScoreText: 3") && Sees("ChanceLeftText: x3"));
        Assert.True(Manager.soundOnImage.activeSelf && !Manager.soundOffImage.activeSelf);
        // The values are written before Boot, so the new run reads level 2 and the muted volume.
        PlayerPrefs.SetInt("CurrentLevel", 2);
        PlayerPrefs.SetInt("MasterVolume", 0);
        Game.Boot(RuntimePlatform.Android);
        Assert.True(Sees("LevelText: LEVEL 2") && Sees("ScoreText: 5"));
        Assert.True(!Manager.soundOnImage.activeSelf && Manager.soundOffImage.activeSelf);
    }

    [Fact]
    public void AHitCountsDownAndPunchesExceptOnTheLast()
    {
        // UpdateScore queues no scene load, so this AudioSource stays the live one: 3 → 2 → 1
        // plays two punches, and the hit reaching 0 plays none.
        var punch = Manager.punchSound;
        Tap("GameManager.UpdateScore");
        Tap("GameManager.UpdateScore");
        Assert.True(Sees("ScoreText: 1"));
        Assert.Equal(2, punch.timesPlayed);
        Tap("GameManager.UpdateScore");
        Assert.True(Sees("ScoreText: 0"));
        Assert.Equal(2, punch.timesPlayed);
    }

    [Fact]
    public void ATrySwapsTheMenuForTheRestartButton()
    {
        // One try is used, so 3 becomes 2.
        Tap("GameManager.UpdateChance");
        Assert.True(Sees("ChanceLeftText: x2") && Sees("RestartInGame"));
        Assert.False(Sees("MenuPanel") || Sees("TapToStartText"));
        Assert.Equal(1, Manager.tapSound.timesPlayed);
    }

    [Fact]
    public void AWinPaysFiftyOrEightyWhenFlawless()
    {
        // No try has been used, so the win pays the flawless 80.
        Tap("GameManager.SuccessFinishPanel");
        Assert.True(Sees("FinishPanel") && Sees("NextLevelButton") && Sees("FlawlessPanel") && Sees("EarnMoneyText"));
        Assert.True(Sees("MoneyText: 80"));
        // Setting flawless to 1 makes the next win pay the plain 50, giving 80 + 50 = 130 coins.
        Tap("GameManager.flawless 1");
        Tap("GameManager.SuccessFinishPanel");
        Assert.Equal(130, PlayerPrefs.GetInt("Money"));
    }

    [Fact]
    public void ALossShowsTheRestartButtonAndPaysNothing()
    {
        Tap("GameManager.FailedFinishPanel");
        Assert.True(Sees("FinishPanel") && Sees("RestartButton") && Sees("MoneyText: 0"));
        Assert.False(Sees("NextLevelButton") || Sees("EarnMoneyText"));
    }

    [Fact]
    public void NextLevelLoadsItsTargetThroughAnAdUnlessAdsAreRemoved()
    {
        // The count is shared by all tests, so this test checks differences from its own starting
        // value.
        var shown = AdNetwork.interstitialsShown;
        Tap("GameManager.SuccessFinishPanel");
        // The countdown is still near 35 s, so the level loads without an ad.
        Tap("GameManager.NextLevelButton");
        Assert.True(Sees("LevelText: LEVEL 2") && Sees("ScoreText: 5"));
        Assert.Equal(shown, AdNetwork.interstitialsShown);
        // 2160 frames of 1/60 s pass 35 s, so the next button shows exactly one interstitial
        // before loading level 3.
        Tap("wait 36");
        Tap("GameManager.NextLevelButton");
        Assert.True(Sees("LevelText: LEVEL 3") && Sees("ScoreText: 8"));
        Assert.Equal(shown + 1, AdNetwork.interstitialsShown);
        // With freeads stored, no ad is shown even though the countdown has run out again, and the
        // level still advances to 4.
        PlayerPrefs.SetString("freeads", "true");
        Tap("wait 36");
        Tap("GameManager.NextLevelButton");
        Assert.Equal(4, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(shown + 1, AdNetwork.interstitialsShown);
    }

    [Fact]
    public void RestartReloadsTheSameLevelThroughAnAdWhenReady()
    {
        // Changing the score first shows that the restart reloads it back to 3.
        Tap("GameManager.UpdateScore");
        Tap("GameManager.RestartButton");
        Assert.True(Sees("LevelText: LEVEL 1") && Sees("ScoreText: 3"));
        var shown = AdNetwork.interstitialsShown;
        Tap("wait 36");
        Tap("GameManager.UpdateScore");
        Tap("GameManager.RestartButton");
        Assert.True(Sees("ScoreText: 3"));
        Assert.Equal(shown + 1, AdNetwork.interstitialsShown);
    }

    [Fact]
    public void PastTheLastLevelAPickedLevelIsReplayedOnRestart()
    {
        // 4 is past totalLevelCount 3, so LevelManager.Awake stores a random LastLevel from 1 to
        // 3.
        PlayerPrefs.SetInt("CurrentLevel", 4);
        Game.Boot(RuntimePlatform.Android);
        var lastLevel = PlayerPrefs.GetInt("LastLevel");
        Assert.InRange(lastLevel, 1, 3);
        // The level label still reads 4, while the target comes from the picked level: LastLevel 2
        // gives needScoreLevels[1] = 5.
        Assert.True(Sees("LevelText: LEVEL 4") && Sees("ScoreText: " + new[] { 3, 5, 8 }[lastLevel - 1]));
        for (var i = 0; i < 5; i++)
        {
            // Five restarts must each keep the stored pick rather than draw a new one.
            Tap("GameManager.RestartButton");
            Assert.Equal(lastLevel, PlayerPrefs.GetInt("LastLevel"));
        }
    }

    [Fact]
    public void TheCharacterScreenHidesTheFinishPanelWhileOpen()
    {
        // Opening the character screen must hide MainCamera and MenuPanel, and closing it must
        // bring them back.
        Tap("GameManager.OpenCharacterSelect");
        Assert.True(Sees("CharacterSelectPanel") && Sees("CharacterSelectObjects"));
        Assert.False(Sees("MainCamera") || Sees("MenuPanel"));
        Tap("GameManager.CloseCharacterSelect");
        Assert.True(Sees("MainCamera") && Sees("MenuPanel") && !Sees("CharacterSelectPanel"));
        // All three tries are used up before the failed finish panel is shown.
        for (var i = 0; i < 3; i++) Tap("GameManager.UpdateChance");
        Tap("GameManager.FailedFinishPanel");
        // FinishPanel is hidden while the character screen is open and reappears when it closes.
        Tap("GameManager.OpenCharacterSelect");
        Assert.False(Sees("FinishPanel"));
        Tap("GameManager.CloseCharacterSelect");
        Assert.True(Sees("FinishPanel"));
    }

    [Fact]
    public void TheShopSellsACharacterThatTheCoinsCover()
    {
        // The coins are saved before Boot, so the new run starts with 150.
        PlayerPrefs.SetInt("Money", 150);
        Game.Boot(RuntimePlatform.Android);
        Tap("GameManager.OpenCharacterSelect");
        // Slot 1 shows character 2, whose price of 200 is more than 150, so its unlock button
        // stays hidden.
        Tap("SelectCharacter.ShowUnlockButton 1");
        Assert.True(Sees("MenuCharacter2") && !Sees("UnlockButton1"));
        Tap("SelectCharacter.ShowUnlockButton 0");
        Assert.True(Sees("MenuCharacter1") && Sees("UnlockButton0") && Sees("UnlockPrice0: 100"));
        // Buying slot 0 costs 100 of the 150 coins, stores UnlockCheck 1 and makes Player1 the
        // shown player.
        Tap("SelectCharacter.UnlockCharacter 0");
        Assert.Equal(1, PlayerPrefs.GetInt("UnlockCheck"));
        Assert.True(Sees("MoneyText: 50") && Sees("Player1") && !Sees("ShowUnlockButton0"));
        // After a new start the unlock must still hold, while slot 1 stays for sale.
        Game.Boot(RuntimePlatform.Android);
        Tap("GameManager.OpenCharacterSelect");
        Assert.True(Sees("Player1") && !Sees("ShowUnlockButton0") && !Sees("UnlockPrice0: 100") && Sees("ShowUnlockButton1"));
        // Selecting character 0 shows Player0 and hides Player1.
        Tap("SelectCharacter.SelectCharacterToPlay 0");
        Assert.True(Sees("Player0") && !Sees("Player1"));
    }

    [Fact]
    public void SettingsShowsAndHidesTheRestoreAndSoundButtons()
    {
        // Settings toggles the restore and sound buttons, so a second call hides them again.
        Tap("GameManager.Settings");
        Assert.True(Sees("RestoreButton") && Sees("SoundOnOffButton"));
        Tap("GameManager.Settings");
        Assert.False(Sees("RestoreButton") || Sees("SoundOnOffButton"));
    }

    [Fact]
    public void SoundOffAndOnIsKeptAcrossAStart()
    {
        Tap("GameManager.Settings");
        // AudioListener.volume is static and Boot leaves it alone, so after the reboot the sound
        // icon is what shows the saved choice was read.
        Tap("GameManager.SoundOnOff");
        Assert.True(AudioListener.volume == 0 && Sees("SoundOffImage") && !Sees("SoundOnImage"));
        Game.Boot(RuntimePlatform.Android);
        Tap("GameManager.Settings");
        Assert.True(AudioListener.volume == 0 && Sees("SoundOffImage"));
        Tap("GameManager.SoundOnOff");
        Assert.True(AudioListener.volume == 1 && Sees("SoundOnImage") && !Sees("SoundOffImage"));
    }

    [Fact]
    public void CoinsSavedInOneRunShowInTheNext()
    {
        // The flawless win's 80 coins are stored in PlayerPrefs and shown again after the restart.
        Tap("GameManager.SuccessFinishPanel");
        Game.Boot(RuntimePlatform.Android);
        Assert.True(Sees("MoneyText: 80"));
    }

    [Fact]
    public void RateUsOpensTheStorePageAndClosesThePanel()
    {
        // On Android the opened address is the Play Store page built from Application.identifier.
        Tap("RateUsPanel.OpenRateUrl");
        Assert.Equal("http://play.google.com/store/apps/details?id=" + Application.identifier, Application.openedURL);
        Tap("GameManager.ExitRateUs");
        Assert.False(Sees("RateUsPanel"));
    }

    [Fact]
    public void AnObstacleTurnsAboutTheCenterBySpeed()
    {
        // This runs 60 frames of 1/60 s. With RotateAround's k = (0,1,0) and v = (2,0,0), a 90°
        // turn gives x' = (ky·vz − kz·vy)·1 = 0 and z' = (kx·vy − ky·vx)·1 = −2.
        Tap("wait 1");
        var position = GameObject.Find("Obstacle").transform.position;
        // Three decimal places of precision absorb the float error summed over 60 steps.
        Assert.Equal(0, position.x, 3);
        Assert.Equal(-2, position.z, 3);
    }

    [Fact]
    public void TheSoundsObjectIsKeptAcrossASceneLoad()
    {
        // Both references are taken before two reloads: SoundManager must be the same single
        // instance afterwards, while MenuPanel must be a new object.
        var sounds = UnityEngine.Object.FindObjectOfType<SoundManager>();
        var menu = GameObject.Find("MenuPanel");
        Tap("GameManager.RestartButton");
        Tap("GameManager.RestartButton");
        Assert.Same(sounds, Assert.Single(UnityEngine.Object.FindObjectsOfType<SoundManager>()));
        Assert.NotSame(menu, GameObject.Find("MenuPanel"));
    }

    [Fact]
    public void PushNotificationsStartAndShowWhileTheGameIsOpen()
    {
        // These are the app id and in-focus option set by the boot scene's OneSignal script.
        Assert.Equal("YOUR_ONESIGNAL_APP_ID", OneSignal.appId);
        Assert.Equal(OneSignal.OSInFocusDisplayOption.Notification, OneSignal.inFocusDisplayType);
        // OpenNotification calls the stored handler with no null check, so this line throws if
        // Boot registered none.
        OneSignal.OpenNotification(new OSNotificationOpenedResult());
    }

    [Fact]
    public void RemovingAdsNeedsAPurchaseTheStoreHolds()
    {
        // The button's labels come from the catalog product with the id "freeads".
        Assert.True(Sees("RemoveAdsTitle: Remove Ads") && Sees("RemoveAdsPrice: $1.99"));
        var failed = false;
        // With no receipt marked, a purchase reaches onPurchaseFailed and freeads keeps the
        // default empty string.
        GameObject.Find("RemoveAdsButton").GetComponent<CustomIAPButton>().onPurchaseFailed.AddListener(product => failed = true);
        Tap("RemoveAdsButton.click");
        Assert.True(failed);
        Assert.Equal("", PlayerPrefs.GetString("freeads"));
        // MarkBought gives the product a receipt, so the next click completes the purchase and
        // RemoveAds stores "true".
        CodelessIAPStoreListener.Instance.MarkBought("freeads");
        Tap("RemoveAdsButton.click");
        Assert.Equal("true", PlayerPrefs.GetString("freeads"));
    }

    [Fact]
    public void RestoreReportsReceiptsOnAppleAndOnlyWarnsOnGooglePlay()
    {
        Tap("GameManager.Settings");
        // On Android the restore only writes a console warning, which Output captures.
        Assert.Contains("not a supported platform", Output(() => Tap("RestoreButton.click")));
        // Booting as iPhone sends the restore through the Apple extension's callback form.
        Game.Boot(RuntimePlatform.IPhonePlayer);
        Tap("GameManager.Settings");
        var restore = GameObject.Find("RestoreButton").GetComponent<CustomIAPButton>();
        List<Product> restored = null;
        var failed = false;
        restore.onRestoreComplete.AddListener(products => restored = products);
        restore.onRestoreFailed.AddListener(() => failed = true);
        Tap("RestoreButton.click");
        // No product has a receipt yet, so the restore completes with an empty list.
        Assert.Empty(restored);
        CodelessIAPStoreListener.Instance.MarkBought("freeads");
        Tap("RestoreButton.click");
        Assert.Equal("freeads", restored.Single().id);
        Assert.Equal("true", PlayerPrefs.GetString("freeads"));
        // With failRestore set, the callback gets false and onRestoreFailed fires.
        CodelessIAPStoreListener.Instance.failRestore = true;
        Tap("RestoreButton.click");
        Assert.True(failed);
    }

    [Fact]
    public void TheAdCountdownReadiesAnInterstitialAndShowingSetsItBack()
    {
        // 34 s is short of the 35 s countdown; 1.1 s more (66 frames) passes it.
        Tap("wait 34");
        Assert.False(InitializeADS.globalInit.isReadyForShowAd);
        Tap("wait 1.1");
        Assert.True(InitializeADS.globalInit.isReadyForShowAd);
        // The restart shows the ready interstitial, and the countdown must be back near 35
        // (checked to one decimal place).
        Tap("GameManager.RestartButton");
        Assert.False(InitializeADS.globalInit.isReadyForShowAd);
        Assert.Equal(35f, InitializeADS.globalInit.adCountDownTime, 1);
    }

    [Fact]
    public void RulesTheJobsRestOn()
    {
        // Too few coins buy nothing.
        Tap("SelectCharacter.UnlockCharacter 0");
        // With 0 coins, slot 0's price of 100 cannot be paid, so nothing changes.
        Assert.True(PlayerPrefs.GetInt("UnlockCheck") == 0 && Sees("MoneyText: 0") && Sees("Player0"));

        // A product missing from the catalog is warned about, and its labels stay as they are.
        var button = new GameObject("GemsButton", false).AddComponent<CustomIAPButton>();
        button.productId = "gems";
        Assert.Contains("no product with the ID \"gems\"", Output(() => button.gameObject.SetActive(true)));

        // OpenRateUrl before Start only warns.
        Application.openedURL = null;
        // This RateUs is hidden and never started, so OpenRateUrl runs before its Start.
        var rateUs = new GameObject("RateUs", false).AddComponent<RateUs>();
        Assert.Contains("Unable to open URL", Output(rateUs.OpenRateUrl));
        Assert.Null(Application.openedURL);

        // The start names a line that reaches no object or method.
        Assert.NotNull(Game.Run("Nothing.Here"));
        Assert.NotNull(Game.Run("GameManager.Nothing"));
    }
}
