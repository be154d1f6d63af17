// Does what loading the game's Unity scenes and prefabs would do: only the objects the scripts look
// up (by name, tag, field or component), in the plainest form. Sprites and sounds are blank.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Stands in for Unity's scene and prefab loading. Build, installed as Player.SceneBuilder in
/// GameHost.Start, creates each scene's objects, and RegisterPrefabs, passed to Player.Build,
/// creates the prefabs the scripts load or instantiate. Positions are chosen so that GameHost's
/// on-screen test matches what is visible.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each entry is "PrefabName: spec" in Fill's grammar. Each becomes a 900x1400 popup registered
    /// under "PopupPrefabs/" plus the name.
    /// </summary>
    static readonly string[] Popups =
    {
        "SettingsPopup: btnSound* btnNotifications* btnLanguage btnMainMenu btnQuit btnShowHelp btnShowDemoVideo btnPrivacyPolicy btnCloseSettings pnlSelectLanguage[btnEnglish btnItalian btnGerman btnFrench btnSpanish]",
        "ShopPopup: btnRestorePurchases pnlSmallPack[btnSmallPack] pnlSmallPackOfferPack[btnSuperOfferPack lblDiscountPercentageSuperOfferPack] pnlOfferPack[btnOfferPack lblDiscountPercentageOfferPack] pnlLargePack[btnLargePack lblDiscountPercentageLargePack] btnMediumPack btnXLargePack lblDiscountPercentageXLargePack btnXXLargePack lblDiscountPercentageXXLargePack LineRemoveAds pnlRemoveAds[btnRemoveAds] LineBottom btnCloseShop",
        "FirstWeekDailyRewardPopup: pnlDay1 pnlDay2 pnlDay3 pnlDay4 pnlDay5 pnlDay6 pnlDay7 btnGetDailyReward btnGetDailyRewardWithBonus",
        "DailyRewardPopup: btnGetDailyReward btnGetDailyRewardWithBonus",
        "AskRatePopup: btnConfirmRate btnCancelRate btnCloseRate",
        "AllLevelsCompletedPopup: btnOkAllLevelsCompleted",
        "HiddenWordsPopup: HiddenWordsCount Message0 btnCloseHiddenWords",
        "HelpPopup: btnCloseHelp",
        "HelpMatchPopup: btnCloseHelp",
        "LevelCompletedPopup: btnNextLevel btnShowVideoRewarded btnShare btnLeaderboard",
        "MatchCompletedPopup: lblTurnCompleted lblDifficulty lblYourTotalWords lblYourTotalPoints lblOpponentTotalWords lblOpponentTotalPoints pnlResultsList btnRematch btnShowVideoRewardedMatch btnCloseMatchCompleted",
        "MissingWordPopup: Word btnConfirmMissingWord btnCancelMissingWord btnCloseMissingWord",
        "SuggestRewardedVideoPopup: btnConfirmSuggestRewardedVideo btnCancelSuggestRewardedVideo",
        "GooglePlayPopup: btnLeaderboard btnAchievements btnSignout",
        "AchievementCompletedPopup: lblMessage2 btnAchievements btnGetAchievementCoins",
        "AskOfferPackPopup: btnOfferPack btnCloseAskOfferPack",
        "AskSuperOfferPackPopup: lblDiscountPercentage btnSuperOfferPack btnCloseAskSuperOfferPack",
        "ConsentPopup1: btnCloseConsentPopup1",
        "ConsentPopup2: btnAcceptAndContinue btnRejectAndContinue btnPrivacyPolicy",
        "AcceptDeclineInvitationPopup: lblMessage btnAcceptInvitation btnDeclineInvitation",
    };

    /// <summary>
    /// Prefabs handed to the game controllers through fields in Build, not through Resources.
    /// </summary>
    static GameObject letterBox, columnPanel, wordPanel, letter, liana;

    /// <summary>The prefabs, made once for the process.</summary>
    public static void RegisterPrefabs()
    {
        // letterBox also serves as the done flag, so a second call returns at once without
        // registering anything twice.
        if (letterBox != null) return;
        foreach (string spec in Popups)
        {
            // The name is everything before the first colon, and Fill gets the rest.
            string name = spec.Substring(0, spec.IndexOf(':'));
            GameObject popup = Node(name, null, 900, 1400);
            Fill(popup, spec.Substring(spec.IndexOf(':') + 1));
            Resources.Register("PopupPrefabs/" + name, popup);
        }
        GameObject grayout = Node("GrayoutBackground", null, 1080, 1920);
        // Both overlays are full canvas size and tagged, so they can be found by tag as well as
        // loaded by path.
        grayout.tag = "GrayoutBackground";
        Resources.Register("Prefabs/GrayoutBackground", grayout);
        GameObject pleaseWait = Node("PleaseWait", null, 1080, 1920);
        pleaseWait.tag = "PleaseWait";
        Resources.Register("Prefabs/PleaseWait", pleaseWait);
        GameObject resultItem = Node("pnlResultItem", null, 800, 45);
        Fill(resultItem, "lblYourWord lblYourPoints lblOpponentPoints lblOpponentWord");
        Resources.Register("Prefabs/pnlResultItem", resultItem);
        // Match list items are plain buttons with a "Text" caption, which AddMatchItem in
        // MatchesController fills in.
        GameObject matchItem = Button("pnlMatchItem", null);
        Resources.Register("Prefabs/pnlMatchItem", matchItem);

        letterBox = Node("LetterBox", null, 100, 100);
        Label("Text", letterBox);
        // The coin icon starts inactive inside each letter box.
        Node("CoinIcon", letterBox, 40, 40).SetActive(false);
        columnPanel = Node("ColumnWordsPanel", null, 500, 600);
        columnPanel.AddComponent<VerticalLayoutGroup>();
        wordPanel = Node("WordPanel", null, 500, 100);
        wordPanel.AddComponent<WordScript>();
        letter = Node("Letter", null, 100, 100);
        letter.tag = "Letter";
        Label("Text", letter);
        liana = Node("Liana", null, 0, 20);
        // These five become prefabs through Player.MakePrefab and reach the controllers via their
        // public fields.
        foreach (GameObject prefab in new[] { letterBox, columnPanel, wordPanel, letter, liana }) Player.MakePrefab(prefab);
    }

    public static void Build(string scene)
    {
        // These objects are made for every scene. The level and translation files are read from
        // resources embedded in the game's assembly.
        GameObject gameState = new GameObject("GameState");
        GameStateScript state = gameState.AddComponent<GameStateScript>();
        state.TranslationsFile = new TextAsset(Data("Translations.xml"));
        state.GameLevelsFile = new TextAsset(Data("GameLevels.txt"));
        GameObject singleton = new GameObject("Singleton");
        singleton.AddComponent<SingletonController>();
        singleton.AddComponent<GoogleAnalyticsV4>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        GameObject canvas = Node("Canvas", null, 1080, 1920);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        GameObject controller = new GameObject("Controller");

        // An unknown scene name gets only the common objects and an empty Controller.
        switch (scene)
        {
            case "MainScreen":
                Fill(canvas, "LabelLevel LabelCoins btnPlay btnMatches btnGooglePlay btnShare btnOpenSettings btnOpenShop");
                Sounds(controller.AddComponent<MainController>());
                break;
            case "GameScreen":
                Fill(canvas, "LabelLevel LabelCoins btnOpenShop btnOpenSettings btnShowLetter btnShuffleLetters btnAskFriend btnHiddenWords txtHiddenWordsFound btnShowRewardedVideoGM");
                // Only GameScreen's solutions panel gets a layout group. GameScreenMatch's panel
                // at 345 has none.
                Node("pnlSolutions", canvas, 1000, 600, 0, 500).AddComponent<HorizontalLayoutGroup>();
                Node("pnlBoard", canvas, 500, 500, 0, -400);
                Label("txtCurrentWord", Node("pnlCurrentWord", canvas, 300, 80, 0, -50));
                // Starts at x -800, outside GameHost's ±540 range, so GameHost treats it as hidden
                // at this position.
                Label("lblWordAlreadyFound", Node("pnlWordAlreadyFound", canvas, 300, 80, -800, 100));
                // Coins sits at (-1800, -500) inside a full-canvas RuntimeObjects node.
                Node("Coins", Node("RuntimeObjects", canvas, 1080, 1920), 60, 60, -1800, -500);
                GameController game = controller.AddComponent<GameController>();
                Sounds(game);
                game.letterBoxPrefab = letterBox;
                game.columnWordsPanelPrefab = columnPanel;
                game.wordPanelPrefab = wordPanel;
                game.letterPrefab = letter;
                game.lianaPrefab = liana;
                break;
            case "MatchesScreen":
                Fill(canvas, "LabelLevel LabelCoins btnQuickMatch btnInviteFriend btnInbox btnClearCompleted btnOpenSettings");
                // The list starts 0 high. MatchesController sets the height to 100 per item.
                Node("pnlMatchesList", canvas, 1000, 0, 0, 200);
                Sounds(controller.AddComponent<MatchesController>());
                break;
            case "GameScreenMatch":
                Fill(canvas, "LabelCoins txtTime txtCurrentWord btnOpenSettings");
                Node("pnlSolutions", canvas, 1000, 600, 0, 500);
                Node("pnlBoard", canvas, 500, 500, 0, -400);
                GameControllerMatch match = controller.AddComponent<GameControllerMatch>();
                Sounds(match);
                match.letterBoxPrefab = letterBox;
                match.wordPanelPrefab = wordPanel;
                match.letterPrefab = letter;
                break;
        }
    }

    static string Data(string name)
    {
        // The name must match the embedded resource name exactly.
        using (Stream s = typeof(GameStateScript).Assembly.GetManifestResourceStream(name))
        using (StreamReader r = new StreamReader(s))
        {
            return r.ReadToEnd();
        }
    }

    static void Sounds(MonoBehaviour controller)
    {
        // Walks from the controller's own type up to, but not including, MonoBehaviour.
        // DeclaredOnly visits each field once, on the type that declares it.
        for (Type t = controller.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(AudioClip)))
            {
                // Every public AudioClip field gets a blank clip named after the field, so sound
                // calls have a non-null clip.
                f.SetValue(controller, new AudioClip { name = f.Name });
            }
        }
    }

    // "a b[c d] e*": a node per name; btn… are buttons (a trailing * makes a toggle button),
    // lbl…/txt…/Label… and the few texts named otherwise are texts, [..] are children.
    static void Fill(GameObject parent, string spec)
    {
        // last is the most recent node, and current is the node new items are added to.
        GameObject last = parent;
        GameObject current = parent;
        // Padding the brackets turns "pnlA[btnB]" into the tokens pnlA, [, btnB, ]. "[" then makes
        // pnlA the parent of btnB, and "]" steps back up to pnlA's parent.
        foreach (string token in spec.Replace("[", " [ ").Replace("]", " ] ").Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (token == "[") current = last;
            else if (token == "]") current = current.transform.parent.gameObject;
            else last = Item(token, current);
        }
    }

    static GameObject Item(string token, GameObject parent)
    {
        // The * only marks a toggle and is not part of the object's name.
        string name = token.TrimEnd('*');
        if (name.StartsWith("btn"))
        {
            GameObject button = Button(name, parent);
            if (token.EndsWith("*"))
            {
                // Child 0 is the "Text" label made by Button, which gets an Image for the toggle
                // sprites.
                button.transform.GetChild(0).gameObject.AddComponent<Image>();
                ToggleButtonScript toggle = button.AddComponent<ToggleButtonScript>();
                // Sprites named "on" and "off" stand for the checked and unchecked states.
                toggle.CheckedState = new Sprite { name = "on" };
                toggle.UncheckedState = new Sprite { name = "off" };
            }
            if (name == "btnLanguage")
            {
                // Five sprites named after the languages, in the same order as the
                // pnlSelectLanguage buttons.
                MultiImageButton flags = button.transform.GetChild(0).gameObject.AddComponent<MultiImageButton>();
                button.transform.GetChild(0).gameObject.AddComponent<Image>();
                flags.Images = new[] { "English", "Italian", "German", "French", "Spanish" }.Select(n => new Sprite { name = n }).ToArray();
            }
            return button;
        }
        if (name.StartsWith("pnlDay"))
        {
            GameObject day = Node(name, parent, 120, 120);
            // Day boxes are tagged "RewardBox" and each holds a CheckIcon and a TodayRibbon child.
            day.tag = "RewardBox";
            day.AddComponent<CanvasRenderer>();
            Node("CheckIcon", day, 40, 40);
            Node("TodayRibbon", day, 40, 40);
            return day;
        }
        // The language panel starts at x -800, outside GameHost's on-screen range.
        if (name.StartsWith("pnlSelectLanguage")) return Node(name, parent, 600, 600, -800, 0);
        // Text objects have no Image or size. Word and HiddenWordsCount are the only texts whose
        // names lack a prefix.
        if (name.StartsWith("lbl") || name.StartsWith("txt") || name.StartsWith("Label") || name == "Word" || name == "HiddenWordsCount") return Label(name, parent);
        return Node(name, parent, 100, 100);
    }

    static GameObject Node(string name, GameObject parent, float width, float height, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        // false keeps the local values, so size and position below are relative to the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // The cast relies on the new object's transform being a RectTransform.
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(width, height);
        rt.localPosition = new Vector3(x, y);
        go.AddComponent<Image>();
        return go;
    }

    static GameObject Label(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        // Unlike Node, a label always needs a parent.
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<Text>();
        return go;
    }

    static GameObject Button(string name, GameObject parent)
    {
        GameObject go = Node(name, parent, 200, 80);
        go.AddComponent<Button>();
        // The child is named "Text", which GameHost.Screen reports under the button's name.
        Label("Text", go);
        return go;
    }
}
