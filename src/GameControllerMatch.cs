/*
 * Runs one player's timed turn in a match. Start builds empty solution slots and a wheel of
 * shuffled letters. Each Update then counts the clock down and turns mouse press, movement and
 * release into a word. CheckWord records listed and hidden words in GameStateScript's match
 * collections. The turn ends when time runs out or every listed word is found, after which
 * CompleteTurn saves the match state, takes the turn and opens the completed popup. While any
 * popup is visible, both clock and input stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameControllerMatch : BaseController
{
    public GameObject letterBoxPrefab;
    public GameObject wordPanelPrefab;
    public GameObject letterPrefab;

    GameObject pnlBoards;
    GameObject pnlSolutions;
    Text txtCurrentWord;
    Text txtTime;
    bool wordSelectionStarted = false;
    /// <summary>
    /// Instance IDs of the tiles in the current drag, so each tile joins once. It stays null until
    /// the first press on a letter.
    /// </summary>
    List<int> selectedInstanceIDs;
    string currentWord = string.Empty;
    float remainingTime;
    bool turnCompleted = false;

    private void Awake()
    {
        OnAwake();
    }

    void Start()
    {
        pnlBoards = GameObject.Find("pnlBoard");
        pnlSolutions = GameObject.Find("pnlSolutions");
        txtCurrentWord = GameObject.Find("txtCurrentWord").GetComponent<Text>();
        txtTime = GameObject.Find("txtTime").GetComponent<Text>();
        // The match time is stored in ticks and becomes seconds here.
        remainingTime = (float)TimeSpan.FromTicks(GameStateScript.Instance.GetCurrentMatchState().MatchTime).TotalSeconds;
        FillSolutionsPanel();
        PlaceLettersOnBoard();
        OnStart();
        // The help popup opens only while the saved flag is false, and saving the flag keeps it
        // from opening again.
        if (!GameStateScript.Instance.GameState.FirstTimeShowHelpMatchDone)
        {
            OpenPopup(POPUP_HELP_MATCH, (popup) => { }, (popup) => { });
            GameStateScript.Instance.GameState.FirstTimeShowHelpMatchDone = true;
            GameStateScript.Instance.SaveGameState();
        }
    }

    void Update()
    {
        // Once turnCompleted is set, the clock and input stay off for the rest of the scene.
        if (!turnCompleted && !PopupVisible)
        {
            remainingTime -= Time.deltaTime;
            // Rounds up and never shows less than zero: 59.2 s shows "0:60"... no, "1:00", and 0.3
            // s shows "0:01". The colon is escaped as the format requires.
            txtTime.text = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling(remainingTime))).ToString(@"m\:ss");
            if (remainingTime <= 0)
            {
                CompleteTurn();
            }
            else
            {
                HandleWordSelection();
            }
        }
        OnUpdate();
    }

    void HandleWordSelection()
    {
        // Exactly one branch runs per frame. A press on empty space leaves selection off, so a
        // drag must start on a letter.
        if (Input.GetMouseButtonDown(0))
        {
            GameObject letter = GetLetterAt(Input.mousePosition);
            if (letter != null)
            {
                wordSelectionStarted = true;
                selectedInstanceIDs = new List<int> { letter.GetInstanceID() };
                currentWord = letter.GetComponentInChildren<Text>().text;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (wordSelectionStarted)
            {
                wordSelectionStarted = false;
                CheckWord(currentWord);
                currentWord = string.Empty;
            }
        }
        else if (wordSelectionStarted)
        {
            GameObject letter = GetLetterAt(Input.mousePosition);
            // Moving back over a tile already in the drag adds nothing.
            if (letter != null && !selectedInstanceIDs.Contains(letter.GetInstanceID()))
            {
                selectedInstanceIDs.Add(letter.GetInstanceID());
                currentWord += letter.GetComponentInChildren<Text>().text;
            }
        }
        // Written every frame, so the shown word goes empty right after release.
        txtCurrentWord.text = currentWord;
    }

    GameObject GetLetterAt(Vector2 position)
    {
        PointerEventData ped = new PointerEventData(EventSystem.current);
        ped.position = position;
        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(ped, hits);
        // Returns the first hit tagged "Letter", or null when the pointer is over none.
        return hits.Select(hit => hit.gameObject).FirstOrDefault(hit => hit.tag == "Letter");
    }

    void CheckWord(string word)
    {
        GameStateScript state = GameStateScript.Instance;
        int wordIndex = state.MatchWords.IndexOf(word);
        // Only a listed word that isn't already found counts, so repeating a word does nothing.
        if (wordIndex != -1 && !state.MatchFoundWords.Contains(word))
        {
            state.MatchFoundWords.Add(word);
            state.MatchWordStates[wordIndex].Guessed = true;
            // Each listed word has a slot from FillSolutionsPanel, so First finds it.
            pnlSolutions.GetComponentsInChildren<WordScript>().First(ws => ws.word == word).ShowWord();
            PlayEarnCoinSound();
            // Finding the last listed word ends the turn early, without waiting for the clock.
            if (state.MatchFoundWords.Count == state.MatchWords.Count)
            {
                CompleteTurn();
            }
        }
        else if (state.MatchHiddenWords.ContainsKey(word) && !state.MatchFoundHiddenWords.ContainsKey(word))
        {
            state.MatchFoundHiddenWords.Add(word, true);
            PlayEarnCoinSound();
        }
    }

    void CompleteTurn()
    {
        // The flag is set first so that Update stops counting and reading input from the next
        // frame on.
        turnCompleted = true;
        wordSelectionStarted = false;
        GameStateScript.Instance.UpdateMatchState();
        GameStateScript.Instance.TakeTurn();
        OpenMatchCompleted();
    }

    void FillSolutionsPanel()
    {
        foreach (string word in GameStateScript.Instance.MatchWords)
        {
            GameObject solutionWord = Instantiate(wordPanelPrefab, pnlSolutions.transform, false);
            solutionWord.GetComponent<WordScript>().word = word;
            for (int j = 0; j < word.Length; j++)
            {
                // One empty box per character: "CAT" gets three boxes.
                Instantiate(letterBoxPrefab, solutionWord.transform, false).GetComponentInChildren<Text>().text = string.Empty;
            }
        }
    }

    void PlaceLettersOnBoard()
    {
        // Sorting on fresh Guids puts the letters in random order.
        char[] letters = GameStateScript.Instance.GetMaxLetters(GameStateScript.Instance.MatchWords.ToArray()).OrderBy(x => Guid.NewGuid()).ToArray();
        double iAngle = (2 * Math.PI) / letters.Length;
        float radius = GetLettersRadius(letters.Length);
        for (int i = 0; i < letters.Length; i++)
        {
            // Evenly spaced clockwise from the top, truncated to whole units. With 4 letters and
            // radius r the positions are (0,r), (r,0), (0,-r), (-r,0).
            Vector3 pos = new Vector3((int)(radius * Math.Sin(iAngle * i)), (int)(radius * Math.Cos(iAngle * i)));
            GameObject goLetter = Instantiate(letterPrefab, pos, Quaternion.identity);
            goLetter.GetComponentInChildren<Text>().text = letters[i].ToString();
            // With false, the position given to Instantiate becomes the tile's local position
            // inside the board.
            goLetter.transform.SetParent(pnlBoards.transform, false);
        }
    }
}
