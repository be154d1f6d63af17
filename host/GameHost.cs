// The Unity player's part: starts the game at MainScreen, runs frames, turns commands into taps,
// drags and waits, and tells what is on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from outside. Each command changes input or UI state, then advances time with
/// Player.Run or Player.Frame so the game's scripts react before anything is read back. Screen
/// reports what a player would see as text lines. Tap, Drag and Program read a null result as
/// success and print any string they get back.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// Half of the 1080x1920 canvas that Scenes builds. A child placed at local x -800 under the
    /// canvas, which sits at the origin, falls outside the ±540 range, so OnScreen counts it as
    /// hidden.
    /// </summary>
    const float HalfWidth = 540, HalfHeight = 960;

    /// <summary>Starts the game at MainScreen, as a new process would over the same phone.</summary>
    public static void Start()
    {
        Player.Reset();
        PlayerPrefs.Reload();
        // The scene builder is set before LoadScene, so the first load already gets Scenes'
        // objects.
        Player.SceneBuilder = Scenes.Build;
        // Every public constant of AchievementsConsts is read by reflection. GetValue(null) works
        // because consts are static literal fields, so each id string is handed over.
        PlayGamesServer.SetAchievements(typeof(AchievementsConsts).GetFields().Select(f => (string)f.GetValue(null)));
        Player.Build(Scenes.RegisterPrefabs);
        Player.LoadScene("MainScreen");
        // Run takes seconds, as the wait command shows. One second lets Awake and Start run and
        // the main screen settle.
        Player.Run(1);
    }

    /// <summary>
    /// Only the object's position is tested, not its size, so a wide panel whose centre is in range
    /// counts as wholly on screen.
    /// </summary>
    public static bool OnScreen(GameObject go)
    {
        Vector3 p = go.transform.position;
        return go.activeInHierarchy && Math.Abs(p.x) <= HalfWidth && Math.Abs(p.y) <= HalfHeight;
    }

    static IEnumerable<GameObject> Objects()
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);
    }

    /// <summary>The popup in view, the last opened when there are more, or null.</summary>
    public static string Popup()
    {
        // Popups are recognised by their instance name. "(Clone)" is stripped so the result
        // matches the prefab names in Scenes, e.g. "ShopPopup(Clone)" gives "ShopPopup".
        List<string> popups = Objects().Where(g => IsPopup(g.transform) && OnScreen(g)).Select(g => g.name.Replace("(Clone)", string.Empty)).ToList();
        BaseController controller = UnityEngine.Object.FindObjectOfType<BaseController>();
        // Prefers the first visible popup that the controller reports as open, and otherwise falls
        // back to the first visible one. With no controller in the scene, only the fallback
        // applies.
        return popups.FirstOrDefault(p => controller != null && controller.IsPopupOpen(p)) ?? popups.FirstOrDefault();
    }

    /// <summary>A tap on the active button of that name that is on the screen.</summary>
    public static string Tap(string name)
    {
        // While a popup is in view, the grayout behind it takes the taps meant for the screen.
        bool popupInView = Popup() != null;
        // The name must match, the button must be on screen and, while any popup is up, it must
        // sit inside a popup's hierarchy.
        Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && OnScreen(b.gameObject) && (!popupInView || InPopup(b.transform)));
        if (button == null) return "no button " + name + " on the screen";
        if (!button.interactable) return name + " can't be tapped now";
        // Listeners are invoked directly, without pointer events, so hit testing and the grayout
        // play no part here.
        button.onClick.Invoke();
        // One second lets the click's effects run, such as a scene load or a popup opening, before
        // the next Screen call.
        Player.Run(1);
        return null;
    }

    /// <summary>Press on the board letter showing the first, move over the others, release.</summary>
    public static string Drag(params string[] letters)
    {
        GameObject board = GameObject.Find("pnlBoard");
        // Letters are all descendants of pnlBoard tagged "Letter". With no board the list is
        // empty, so the first requested letter is reported as missing.
        List<GameObject> free = board == null ? new List<GameObject>() : board.GetComponentsInChildren<Transform>().Select(t => t.gameObject).Where(g => g.tag == "Letter").ToList();
        List<GameObject> path = new List<GameObject>();
        foreach (string l in letters)
        {
            // Matches on a tile's caption text exactly, so letters must be given as the board
            // shows them.
            GameObject tile = free.FirstOrDefault(g => g.GetComponentInChildren<Text>().text == l);
            if (tile == null) return "no letter " + l + " on the board";
            // Each tile is used once. A repeated letter, as in "drag A A", needs two distinct A
            // tiles on the board.
            free.Remove(tile);
            path.Add(tile);
        }
        // Press, each move and release each get their own frame. The controllers read mouse-down,
        // held movement and mouse-up in separate else-if branches, so two of them in one frame
        // would be missed.
        Input.Press(path[0].transform.position);
        Player.Frame();
        foreach (GameObject tile in path.Skip(1))
        {
            Input.Move(tile.transform.position);
            Player.Frame();
        }
        Input.Release();
        Player.Frame();
        GameObject word = GameObject.Find("txtCurrentWord");
        string feedback = null;
        // The current word is reported only on a screen that has both word objects and while no
        // popup hides it.
        if (word != null && GameObject.Find("pnlCurrentWord") != null && GameHost.Popup() == null)
        {
            Text text = word.GetComponent<Text>();
            Color c = text.color;
            GameObject alreadyFound = GameObject.Find("pnlWordAlreadyFound");
            // An on-screen already-found panel wins. Otherwise the text colour decides: green
            // channel 0 means wrong and red channel 0 means correct. For example, colour (1,0,0)
            // gives "wrong", (0,1,0) gives "correct", and white gives "not checked".
            string verdict = alreadyFound != null && OnScreen(alreadyFound) ? "already found" : c.g == 0 ? "wrong" : c.r == 0 ? "correct" : "not checked";
            feedback = "word: " + text.text + " (" + verdict + ")";
        }
        // Feedback is read before this second passes, while the word is still shown.
        Player.Run(1);
        return feedback;
    }

    public static void Back()
    {
        // The Escape press is what the game's back handling sees, followed by one second to react.
        Input.PressEscape();
        Player.Run(1);
    }

    public static void SwitchPlayer(string name)
    {
        PlayGamesServer.SwitchPlayer(name);
        Player.Run(1);
    }

    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("scene: " + Player.SceneName);
        string popup = Popup();
        if (popup != null) sb.AppendLine("popup: " + popup);
        GameObject board = GameObject.Find("pnlBoard");
        GameObject solutions = GameObject.Find("pnlSolutions");
        if (board != null)
        {
            // Clockwise round the wheel from the top.
            sb.AppendLine("board: " + string.Join(" ", board.GetComponentsInChildren<Transform>().Where(t => t.tag == "Letter")
                .OrderBy(t => (Math.Atan2(t.localPosition.x, t.localPosition.y) + 2 * Math.PI) % (2 * Math.PI)).Select(t => t.GetComponentInChildren<Text>().text)));
            // Scenes creates pnlSolutions wherever it creates pnlBoard. Each word shows its first
            // word.Length captions, with an empty slot written as "_", e.g. "C_T".
            sb.AppendLine("words: " + string.Join(" ", solutions.GetComponentsInChildren<WordScript>().Select(w => string.Concat(w.GetComponentsInChildren<Text>().Take(w.word.Length).Select(t => t.text == string.Empty ? "_" : t.text)))));
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (!OnScreen(text.gameObject) || string.IsNullOrEmpty(text.text)) continue;
            // Texts under the board or the solutions are already covered by the board and words
            // lines above.
            if ((board != null && InTree(text.transform, board.transform)) || (solutions != null && InTree(text.transform, solutions.transform))) continue;
            // A caption named "Text", like the one Scenes puts in each button, is reported under
            // its parent's name.
            string name = text.name == "Text" ? text.transform.parent.name : text.name;
            sb.AppendLine(name + ": " + text.text.Replace("\n", " "));
        }
        foreach (ToggleButtonScript toggle in UnityEngine.Object.FindObjectsOfType<ToggleButtonScript>().Where(t => OnScreen(t.gameObject)))
        {
            sb.AppendLine(toggle.name + ": " + (toggle.Checked ? "on" : "off"));
        }
        // A popup name comes from an instance that exists, so First finds the same object again by
        // adding "(Clone)" back.
        GameObject scope = popup == null ? GameObject.Find("Canvas") : Objects().First(g => g.name == popup + "(Clone)");
        // Without a popup, buttons inside popup hierarchies are left out so that only the screen's
        // own buttons are listed.
        sb.AppendLine("buttons: " + string.Join(" ", scope.GetComponentsInChildren<Button>().Where(b => OnScreen(b.gameObject) && (popup != null || !InPopup(b.transform))).Select(b => b.name)));
        return sb.ToString();
    }

    static bool InTree(Transform t, Transform root)
    {
        // The walk starts with t itself, so the root counts as in its own tree.
        for (; t != null; t = t.parent)
        {
            if (t == root) return true;
        }
        return false;
    }

    static bool IsPopup(Transform t)
    {
        // Matches names ending in "Popup", optional digits, then "(Clone)", e.g.
        // "ConsentPopup1(Clone)". A prefab named "ShopPopup" without the suffix does not match, so
        // only instantiated popups count.
        return System.Text.RegularExpressions.Regex.IsMatch(t.name, @"Popup\d*\(Clone\)$");
    }

    static bool InPopup(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            if (IsPopup(t)) return true;
        }
        return false;
    }
}
