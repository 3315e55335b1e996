// The start: does the engine's part. It builds the boot and game scenes in code, loads the boot
// scene, then reads a tap or an event of play a line from standard input and prints what a player sees.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

// The first argument must name a RuntimePlatform member exactly, since Enum.Parse throws on any
// other text; with no argument the game boots as Android.
Game.Boot(args.Length > 0 ? Enum.Parse<RuntimePlatform>(args[0]) : RuntimePlatform.Android);
// Prints the first view once, after the boot and game scenes are already loaded and before any
// input is read.
Console.WriteLine(Game.View());
string line;
// The loop ends when standard input ends and ReadLine gives null.
while ((line = Console.ReadLine()) != null)
{
    // Each input line prints either Run's error text or, on success, the view as it stands after
    // the command.
    Console.WriteLine(Game.Run(line) ?? Game.View());
}

public static class Game
{
    /// <summary>
    /// One simulated frame is 1/60 s; `wait` turns seconds into a whole number of these frames.
    /// </summary>
    const float frameTime = 1 / 60f;

    /// <summary>A start of the program: a new engine and store connection, then the boot scene.</summary>
    public static void Boot(RuntimePlatform platform)
    {
        // Reset drops every object from an earlier Boot, so references kept from that run test
        // false and FindObjectsOfType no longer returns them.
        Engine.Reset();
        Engine.scenes["Boot"] = BuildBoot;
        Engine.scenes["Game"] = BuildGame;
        // Platform and identifier are set before the first frame, so any script reading them in
        // Awake or Start sees this run's values.
        Application.platform = platform;
        Application.identifier = "com.company.punchgame";
        // A new listener per Boot reads the product catalog again and starts with no registered
        // buttons and no marked purchases, so a purchase marked in one run does not carry into the
        // next.
        CodelessIAPStoreListener.Instance = new CodelessIAPStoreListener();
        // LoadScene only queues the scene, and Frame(0) loads it. The boot scene's LoadAsync.Start
        // then queues "Game", and Frame's while loop loads that in the same call, so both scenes
        // are built before Boot returns.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Boot");
        Engine.Frame(0);
    }

    /// <summary>
    /// Runs one line: `wait SECONDS`, `NAME.Method [INT]`, `NAME.click` or `NAME.field VALUE`, on a
    /// shown object. Returns what went wrong, or null.
    /// </summary>
    public static string Run(string line)
    {
        // Runs of spaces are dropped. An empty line gives no words, so it finds no target and
        // returns the error below.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2 && words[0] == "wait")
        {
            // InvariantCulture makes "1.1" parse the same in every locale. For example, "wait 36"
            // gives 36 / (1/60) = 2160 frames and "wait 1.1" gives 66. Text that is not a number
            // throws FormatException.
            var frames = Math.Round(double.Parse(words[1], CultureInfo.InvariantCulture) / frameTime);
            for (var frame = 0; frame < frames; frame++) Engine.Frame(frameTime);
            return null;
        }
        // The dot must come after at least one character, so ".x" or a word with no dot, such as a
        // bare "wait", finds no target.
        var dot = words.Length > 0 ? words[0].IndexOf('.') : -1;
        // GameObject.Find searches only active objects and takes the first one with that name, so
        // a hidden object cannot be driven.
        var target = dot > 0 ? GameObject.Find(words[0].Substring(0, dot)) : null;
        if (target == null) return "No shown object for: " + line;
        var member = words[0].Substring(dot + 1);
        var button = target.GetComponent<Button>();
        // A "click" reaches onClick only when the object has a Button; otherwise "click" is looked
        // up like any other member name.
        if (member == "click" && button)
        {
            button.onClick.Invoke();
            // The zero-length frame runs any scene load the command queued before the view is
            // printed, and it does not advance countdowns.
            Engine.Frame(0);
            return null;
        }
        // Components are tried in the order they were added, and the first one with a matching
        // method or field handles the line.
        foreach (var component in target.GetComponents<Component>())
        {
            // Only public methods are searched. The method must have the same name and one
            // parameter per remaining word; among overloads, the first with that count wins.
            var method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == words.Length - 1);
            var field = component.GetType().GetField(member);
            // A method takes priority over a field. A public field is set only when exactly one
            // value follows the name.
            if (method == null && (field == null || words.Length != 2)) continue;
            // Every argument is parsed as an int, so `NAME.Method` with no words calls a
            // parameterless method with an empty argument array.
            if (method != null) method.Invoke(component, words.Skip(1).Select(w => (object)int.Parse(w)).ToArray());
            else field.SetValue(component, Convert.ChangeType(words[1], field.FieldType, CultureInfo.InvariantCulture));
            Engine.Frame(0);
            return null;
        }
        // Every component on the object was tried and none had that method or field.
        return "No method or field for: " + line;
    }

    /// <summary>Every shown text, then the names of the shown objects.</summary>
    public static string View()
    {
        // Only texts on active objects are listed, UI Text first and then TextMeshPro. Each is
        // labelled with its object's name, which AddComponent copies onto the component.
        var texts = UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.name + ": " + t.text)
            .Concat(UnityEngine.Object.FindObjectsOfType<TextMeshPro>().Select(t => t.name + ": " + t.text));
        // The "Shown:" line always comes last, and the tests' Sees helper relies on that.
        return string.Join("\n", texts.Append("Shown: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<GameObject>().Select(o => o.name))));
    }

    /// <summary>
    /// Runs inside Engine.Load while building is set, and its scripts are woken after it returns.
    /// InitializeADS and LoadAsync call DontDestroyOnLoad in Awake, so they outlive the switch to
    /// the Game scene.
    /// </summary>
    static void BuildBoot()
    {
        var ads = Add<InitializeADS>("InitializeADS");
        ads.appKey = "YOUR_AD_APP_KEY";
        // The first interstitial becomes ready only after 35 seconds of frames: "wait 34" leaves
        // it unready, and another "wait 1.1" makes it ready.
        ads.adCountDownTime = 35f;
        Add<InitializeOneSignal>("OneSignal");
        // LoadAsync's Start calls TriggerManually, which queues this scene name during the same
        // frame that loaded Boot.
        Add<LoadAsync>("LoadAsync").gameSceneName = "Game";
    }

    /// <summary>
    /// Runs on every load of the Game scene, including restarts and next levels. It builds fresh
    /// objects each time, while the kept Boot objects carry over.
    /// </summary>
    static void BuildGame()
    {
        Add<SoundManager>("Sounds");
        var money = Add<MyMoneyManager>("MoneyManager");
        money.plusValue = 50;
        money.moneyText = Add<Text>("MoneyText");
        Add<LevelManager>("LevelManager").totalLevelCount = 3;

        var game = Add<MyGameManager>("GameManager");
        // Writes a private serialized field through reflection. The tests read entry level − 1 as
        // the level's starting score: level 1 gives 3 and level 2 gives 5.
        Set(game, "needScoreLevels", new[] { 3, 5, 8 });
        game.chanceValue = 3;
        game.scoreText = Add<TextMeshPro>("ScoreText");
        game.chanceLeftText = Add<TextMeshPro>("ChanceLeftText");
        game.levelText = Add<TextMeshPro>("LevelText");
        // These are plain objects with no components, used only to be shown or hidden.
        game.mainCamera = new GameObject("MainCamera");
        game.tapToStartText = new GameObject("TapToStartText");
        // Created hidden, so View and Find skip it until something calls SetActive(true).
        game.restartInGame = new GameObject("RestartInGame", false);
        game.menuPanel = new GameObject("MenuPanel");
        // A child is shown only while its parent is active, so these buttons are hidden whenever
        // MenuPanel is hidden.
        game.soundOnOffButton = Child(game.menuPanel, "SoundOnOffButton", false);
        game.soundOnImage = Child(game.soundOnOffButton, "SoundOnImage", true);
        game.soundOffImage = Child(game.soundOnOffButton, "SoundOffImage", false);
        game.finishPanel = new GameObject("FinishPanel", false);
        game.nextLevelButton = Child(game.finishPanel, "NextLevelButton", false);
        game.restartButton = Child(game.finishPanel, "RestartButton", false);
        game.earnMoneyText = Child(game.finishPanel, "EarnMoneyText", false);
        game.flawlessPanel = Child(game.finishPanel, "FlawlessPanel", false);
        game.characterSelectObjects = new GameObject("CharacterSelectObjects", false);
        game.characterSelectPanel = new GameObject("CharacterSelectPanel", false);
        // On the level's own object: a reloaded scene's copy of Sounds is destroyed.
        game.clickSound = game.gameObject.AddComponent<AudioSource>();
        game.tapSound = game.gameObject.AddComponent<AudioSource>();
        game.punchSound = game.gameObject.AddComponent<AudioSource>();

        // RateUsPanel starts shown; the ExitRateUs test expects it to be gone from the view
        // afterwards.
        var rateUs = Add<RateUs>("RateUsPanel");
        rateUs.iOSAppID = "YOUR_IOS_APP_ID";
        game.rateUs = rateUs.gameObject;

        // The restore button starts hidden under MenuPanel; the tests expect GameManager.Settings
        // to show it.
        var restore = IAPButtonObject(game.menuPanel, "RestoreButton", false, IAPButton.ButtonType.Restore);
        restore.onRestoreComplete = new CustomIAPButton.OnRestoreCompletedEvent();
        restore.onRestoreFailed = new CustomIAPButton.OnRestoreFailedEvent();
        game.restoreButton = restore.gameObject;

        var removeAds = IAPButtonObject(game.menuPanel, "RemoveAdsButton", true, IAPButton.ButtonType.Purchase);
        // This id must match an id in the product catalog exactly, because GetProduct compares by
        // string. It is also the PlayerPrefs key that RemoveAds writes.
        removeAds.productId = "freeads";
        // Each label sits on its own child object, so View prints lines such as "RemoveAdsTitle:
        // …" from the catalog's metadata.
        removeAds.titleText = Child(removeAds.gameObject, "RemoveAdsTitle", true).AddComponent<Text>();
        removeAds.descriptionText = Child(removeAds.gameObject, "RemoveAdsDescription", true).AddComponent<Text>();
        removeAds.priceText = Child(removeAds.gameObject, "RemoveAdsPrice", true).AddComponent<Text>();
        // InitializeADS.globalInit was set in Awake while the Boot scene loaded, which finishes
        // before this builder runs, so it is not null here and refers to the kept instance.
        removeAds.onPurchaseComplete.AddListener(InitializeADS.globalInit.RemoveAds);

        var select = Add<SelectCharacter>("SelectCharacter");
        var panel = game.characterSelectPanel;
        // A null parent makes top-level objects Player0 to Player2, all created hidden.
        select.playerCharacters = Children(null, "Player", 3, false);
        select.menuCharacters = Children(game.characterSelectObjects, "MenuCharacter", 3, false);
        // There are three characters but only two unlockable slots. The tests expect slot i to
        // show MenuCharacter(i + 1).
        select.showUnlockButtons = Children(panel, "ShowUnlockButton", 2, true);
        select.unlockButtons = Children(panel, "UnlockButton", 2, false);
        select.selectButtons = Children(panel, "SelectButton", 3, true);
        select.selectedImage = Children(panel, "SelectedImage", 3, false);
        select.frameImage = Children(panel, "FrameImage", 3, false);
        select.toUnlockText = Children(panel, "UnlockPrice", 2, true).Select(o => o.AddComponent<Text>()).ToArray();
        // The prices are 100 and 200 coins: with 150 coins the first slot is bought, leaving 50.
        select.charactersUnlockLimit = new[] { 100f, 200f };
        select.moneySc = money;
        select.clickSound = game.clickSound;

        // The Center object stays at the origin, and the obstacle test expects turning about it.
        new GameObject("Center").tag = "Center";
        var obstacle = Add<Obstacle_First>("Obstacle");
        // Starting at (2, 0, 0) with speed 90, the obstacle test expects (0, 0, −2) after one
        // second, which is a quarter turn.
        obstacle.transform.position = new Vector3(2, 0, 0);
        Set(obstacle, "obsSpeed", 90f);
    }

    /// <summary>
    /// Makes a new active, top-level object with one component of type T and returns that
    /// component.
    /// </summary>
    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    static GameObject Child(GameObject parent, string name, bool active)
    {
        var child = new GameObject(name, active);
        child.transform.parent = parent?.transform;
        return child;
    }

    /// <summary>
    /// Names get an index suffix: ("Player", 3) gives Player0, Player1 and Player2.
    /// </summary>
    static GameObject[] Children(GameObject parent, string name, int count, bool active) =>
        Enumerable.Range(0, count).Select(i => Child(parent, name + i, active)).ToArray();

    /// <summary>
    /// The added Button lets a `NAME.click` line in Run reach the object through onClick.
    /// </summary>
    static CustomIAPButton IAPButtonObject(GameObject parent, string name, bool active, IAPButton.ButtonType type)
    {
        var button = Child(parent, name, active).AddComponent<CustomIAPButton>();
        button.gameObject.AddComponent<Button>();
        button.buttonType = type;
        return button;
    }

    // Sets a [SerializeField] private field, as the scene file does.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
