/*
 * Runs the word game screen. It builds the solution grid and a circle of letters from the current
 * level. It turns a press, drag and release into a candidate word, drawing liana images between
 * the linked letters, and checks that word against the level's solutions and hidden words. Correct
 * words reveal letters, award coins, record the find and may trigger achievements and level
 * completion; wrong words flash red and, when repeated, can open a missing-word report. Start
 * looks up scene objects by name before RefreshLevel builds the board, Update ignores input while
 * a popup is visible, and OnButtonClick routes clicks by button name, saving most state changes
 * through GameStateScript at once.
 */
using Assets.Scripts.General;
using Uween;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Relies on its base for OpenPopup and ClosePopup, the PopupVisible flag, the OnAwake, OnStart and
/// OnUpdate hooks, ScreenScale, the popup name constants and the animation helpers; none of these
/// are defined in this class.
/// </summary>
public class GameController : BaseController
{
    /// <summary>
    /// Seconds the current-word text keeps its green, yellow or red colour before it is cleared.
    /// All three feedback coroutines wait this long, and CorrectWordGuessedFeedback waits it a
    /// second time after a new solution word.
    /// </summary>
    public static float TIME_SHOW_WORD_FEEDBACK = 0.5f;

    /// <summary>
    /// Counts how often each invalid word of three or more letters has been released while this
    /// screen exists. It is never saved, so the counts restart each time the controller is created.
    /// </summary>
    Dictionary<string, int> dInvalidWordsCount = new Dictionary<string, int>();
    /// <summary>
    /// Created once in Start and shared by PlaceLettersOnBoard and ShuffleLettersAnimation.
    /// </summary>
    System.Random random;

    GameObject pnlBoards;
    GameObject pnlSolutions;
    GameObject pnlCurrentWord;
    GameObject btnShowLetter;
    Text txtCurrentWord;
    Button btnHiddenWords;
    Text txtHiddenWordsFound;
    /// <summary>
    /// Set by a press on a letter and cleared on release. Between those two events Update extends
    /// or trims the word each frame, and a release without it is ignored.
    /// </summary>
    bool wordSelectionStarted = false;
    /// <summary>
    /// Instance IDs of the linked letters in link order. Update uses them to refuse a second link
    /// to the same letter and to detect a move back onto the previous letter. The field is null
    /// outside a selection.
    /// </summary>
    List<int> selectedInstanceIDs;
    /// <summary>
    /// World position of the most recently linked letter. Each new liana is placed here, and the
    /// current liana's angle and length are measured from it.
    /// </summary>
    Vector2 startTouchPosition;
    /// <summary>
    /// Every liana made during the current drag, in creation order, with currentLiana as the last
    /// entry. RemoveAllLianas sets it to null, so CreateLiana only works after Update has assigned
    /// a fresh list.
    /// </summary>
    List<Image> createdLianas;
    Image currentLiana;
    /// <summary>
    /// Height of the liana prefab's sizeDelta, read once in Start. Each resize divides it by
    /// ScreenScale.y.
    /// </summary>
    float originalLianaY;

    public AudioClip soundLetterLinked;
    public AudioClip soundCorrectWordFound;
    public AudioClip soundWrongWordFound;
    public AudioClip soundLevelCompleted;
    public AudioClip soundShuffle;
    public GameObject letterBoxPrefab;
    public GameObject columnWordsPanelPrefab;
    public GameObject wordPanelPrefab;
    public GameObject letterPrefab;
    public GameObject lianaPrefab;
    /// <summary>
    /// Set for about one second while ShuffleLettersAnimation runs, so that further shuffle clicks
    /// are ignored.
    /// </summary>
    bool shuffleAnimationRunning = false;
    /// <summary>
    /// Holds the word offered in the missing-word popup. currentWord is cleared by the feedback
    /// coroutine, so the popup text and the btnConfirmMissingWord analytics event read this field
    /// instead.
    /// </summary>
    string currentMissingWord;
    /// <summary>
    /// Looked up in Start. Its visibility is encoded in its local Y position, not in its active
    /// state.
    /// </summary>
    GameObject btnShowRewardedVideoGM = null;
    string currentWord;


    private void Awake()
    {
        // Defers all setup to the base hook; scene lookups happen later in Start.
        OnAwake();
    }


    bool IsRewardedVideoButtonVisible()
    {
        // Counts as shown only when the local Y is exactly -100, which is the value
        // ShowHideRewardedVideoButton(true) writes.
        return btnShowRewardedVideoGM.transform.localPosition.y == -100.0f;
    }

    /// <summary>
    /// Moves the button between local Y -100 (shown) and 1800 (hidden) and leaves it active, which
    /// is what IsRewardedVideoButtonVisible tests.
    /// </summary>
    void ShowHideRewardedVideoButton(bool show)
    {
        if (show)
        {
            UtilityScript.ChangePositionY(btnShowRewardedVideoGM.transform, -100);
        }
        else
        {
            UtilityScript.ChangePositionY(btnShowRewardedVideoGM.transform, 1800);
        }
    }


    /// <summary>
    /// Order matters here. The UI references must be found before RefreshWordFeedback and
    /// RefreshLevel use them, InitializeLevel runs before RefreshLevel builds the board, and
    /// originalLianaY must be read before any liana is sized.
    /// </summary>
    void Start()
    {
        // GameObject.Find returns only active objects, so every object named in Start must be
        // active in the scene when it loads.
        btnShowRewardedVideoGM = GameObject.Find("btnShowRewardedVideoGM");
        ShowHideRewardedVideoButton(false);
        // Polls CheckRewardedVideoAvailable by method name every 5 seconds, starting 5 seconds
        // after Start.
        InvokeRepeating("CheckRewardedVideoAvailable", 5, 5);
        random = new System.Random();

        btnShowLetter = GameObject.Find("btnShowLetter");
        pnlBoards = GameObject.Find("pnlBoard");
        pnlSolutions = GameObject.Find("pnlSolutions");
        pnlCurrentWord = GameObject.Find("pnlCurrentWord");
        txtCurrentWord = pnlCurrentWord.GetComponentInChildren<UnityEngine.UI.Text>();
        btnHiddenWords = GameObject.Find("btnHiddenWords").GetComponent<UnityEngine.UI.Button>();
        txtHiddenWordsFound = GameObject.Find("txtHiddenWordsFound").GetComponent<UnityEngine.UI.Text>();
        // An empty word makes RefreshWordFeedback hide the current-word panel.
        currentWord = string.Empty;
        RefreshWordFeedback();
        GameStateScript.Instance.InitializeLevel(false);
        wordSelectionStarted = false;
        originalLianaY = lianaPrefab.GetComponent<RectTransform>().sizeDelta.y;
        OnStart();
        RefreshLevel();
        // When every level is done, only the final popup opens. On the very first run the help
        // popup opens, and the flag is saved so it shows once. Otherwise the screen checks for a
        // finished level, schedules the offer check and shows the daily reward when one is due.
        if (GameStateScript.Instance.AllLevelCompleted())
        {
            OpenPopup(POPUP_ALL_LEVELS_COMPLETED, (p) => { }, // Open Popup
            (p) => { }); // Close Popup
        }
        else
        {
            if (!GameStateScript.Instance.GameState.FirstTimeShowHelpDone)
            {
                OpenHelpPopup(true);
                GameStateScript.Instance.GameState.FirstTimeShowHelpDone = true;
                GameStateScript.Instance.SaveGameState();
            }
            else
            {
                // Passing true still completes a level that is already fully guessed, but skips
                // the correct-word sound when it is not.
                CheckLevelCompleted(true);
                Invoke("CheckSuperOfferPackPopup", 0.3f);

                var dailyRewardDay = GameStateScript.Instance.GetDailyRewardDay();
                print(string.Format("dailyRewardDay = {0}", dailyRewardDay));

                // A day of -1 is treated as no daily reward to show.
                if (dailyRewardDay != -1)
                {
                    ShowDailyRewardWindow(dailyRewardDay);
                }
                else
                {
                    Invoke("CheckSuperOfferPackPopup", 0.3f);
                }
            }
        }
        if (SingletonController.Instance != null)
        {
            // The banner is shown unless the RemoveAds flag is set.
            SingletonController.Instance.ShowHideBanner(!GameStateScript.Instance.GameState.RemoveAds);
        }
    }

    /// <summary>
    /// Stores the last reward day as day - 1, dated yesterday, and saves. For example,
    /// SimulateDayX(3) leaves day 2 recorded as taken yesterday.
    /// </summary>
    static void SimulateDayX(int day)
    {
        GameStateScript.Instance.GameState.LastDailyRewardDay = day - 1;
        GameStateScript.Instance.GameState.LastDailyRewardDate = DateTime.Today.Subtract(new TimeSpan(1, 0, 0, 0)).Ticks;
        GameStateScript.Instance.SaveGameState();
    }


    void ShowDailyRewardWindow(int dailyRewardDay)
    {
        // Days up to 7 use the week popup, which marks each day's box; higher days use the plain
        // daily popup. Both popups then set up the bonus button the same way.
        if (dailyRewardDay <= 7)
        {
            // Daily reward within week
            OpenPopup(POPUP_FIRST_WEEK_DAILY_REWARD,
                (popup) =>
                {
                    // Reward boxes are found by tag and named "pnlDay" plus a number.
                    // Convert.ToInt32 throws FormatException if what remains of a name is not an
                    // integer.
                    var pnlRewardBoxes = GameObject.FindGameObjectsWithTag("RewardBox");
                    foreach (var pnlRewardBox in pnlRewardBoxes)
                    {
                        var day = Convert.ToInt32(pnlRewardBox.name.Replace("pnlDay", string.Empty));
                        // Greys the box and every CanvasRenderer beneath it for days still to
                        // come. GetComponentsInChildren also returns the box's own renderer.
                        if (day > dailyRewardDay)
                        {
                            // Not today
                            CanvasRenderer imgRewardBoxCanvasRenderer = pnlRewardBox.GetComponent<CanvasRenderer>();
                            imgRewardBoxCanvasRenderer.SetColor(Color.gray);
                            var txts = pnlRewardBox.GetComponentsInChildren<CanvasRenderer>();
                            foreach (var txt in txts)
                            {
                                txt.SetColor(Color.gray);
                            }
                        }
                        var pnlCheckIcon = UtilityScript.FindGameObjectWithNameByParent(pnlRewardBox, "CheckIcon");
                        // Past days get the check icon and today gets the ribbon. For example,
                        // with dailyRewardDay 3, days 1 and 2 are checked, day 3 has the ribbon,
                        // and days 4 to 7 are greyed.
                        pnlCheckIcon.SetActive(day < dailyRewardDay);

                        var pnlTodayRibbon = UtilityScript.FindGameObjectWithNameByParent(pnlRewardBox, "TodayRibbon");
                        pnlTodayRibbon.SetActive(day == dailyRewardDay);
                    }
                    var btnGetDailyRewardBonus = GameObject.Find("btnGetDailyRewardWithBonus").GetComponent<Button>();
                    // When online, the bonus button shows a loading label and stays disabled until
                    // OnRewardedVideoLoaded runs; when offline, it is hidden.
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        btnGetDailyRewardBonus.GetComponentInChildren<Text>().text = GameStateScript.Instance.GetText("lblBonusLoading");
                        btnGetDailyRewardBonus.interactable = false;
                        SingletonController.Instance.OnRewardedVideoLoaded += OnRewardedVideoLoaded;
                    }
                    else // Hide no internet
                    {
                        btnGetDailyRewardBonus.gameObject.SetActive(false);
                    }
                },
                (popup) =>
                {
                });
        }
        else
        {
            // Daily reward after week
            OpenPopup(POPUP_DAILY_REWARD,
                (popup) =>
                {
                    var btnGetDailyRewardBonus = GameObject.Find("btnGetDailyRewardWithBonus").GetComponent<Button>();
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        btnGetDailyRewardBonus.GetComponentInChildren<Text>().text = GameStateScript.Instance.GetText("lblBonusLoading");
                        btnGetDailyRewardBonus.interactable = false;
                        SingletonController.Instance.OnRewardedVideoLoaded += OnRewardedVideoLoaded;
                    }
                    else // Hide no internet
                    {
                        btnGetDailyRewardBonus.gameObject.SetActive(false);
                    }
                },
                (popup) =>
                {
                });
        }
    }

    /// <summary>
    /// Acts only while a daily reward popup is current. It relabels and re-enables the bonus
    /// button, then unsubscribes. If another popup is current, it stays subscribed and waits for a
    /// later load.
    /// </summary>
    void OnRewardedVideoLoaded(System.Object sender, EventArgs e)
    {
        if (currentPopupPrefabName == POPUP_FIRST_WEEK_DAILY_REWARD || currentPopupPrefabName == POPUP_DAILY_REWARD)
        {
            var btnGetDailyRewardBonus = GameObject.Find("btnGetDailyRewardWithBonus").GetComponent<Button>();
            btnGetDailyRewardBonus.GetComponentInChildren<Text>().text = GameStateScript.Instance.GetText("lblCollectWithBonus");
            btnGetDailyRewardBonus.interactable = true;
            SingletonController.Instance.OnRewardedVideoLoaded -= OnRewardedVideoLoaded;
        }
    }

    void TestPopups()
    {
    }

    /// <summary>
    /// Runs every 5 seconds. It first resets the daily video count once 24 hours have passed since
    /// the last reset, then checks whether the floating video button should appear.
    /// </summary>
    void CheckRewardedVideoAvailable()
    {
        var timeSpanCountRewardedVideo = DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastCountRewardedVideosResetDateAndTime));
        // For example, if the last reset was 25 hours ago, the count becomes 0 and is saved before
        // the daily limit check below, so that check can pass on this same call.
        if (timeSpanCountRewardedVideo.TotalHours >= 24)
        {
            GameStateScript.Instance.GameState.CountRewardedVideos = 0;
            GameStateScript.Instance.GameState.LastCountRewardedVideosResetDateAndTime = DateTime.Now.Ticks;
            GameStateScript.Instance.SaveGameState();
        }
        System.TimeSpan timeSpanVideoRewarded = DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastRewardedVideoDateAndTime));
        // All four conditions must hold: a video is loaded, the coins are at most the cap, fewer
        // than the daily maximum of videos have been watched, and enough time has passed since the
        // last one.
        if (SingletonController.Instance.RewardedVideoAvailable
            && GameStateScript.Instance.GameState.CurrentCoins <= GameStateScript.MAX_COINS_FOR_REWARDED_VIDEO
            && GameStateScript.Instance.GameState.CountRewardedVideos < GameStateScript.MAX_REWARDED_VIDEOS_PER_DAY
            && timeSpanVideoRewarded >= GameStateScript.TIME_BETWEEN_REWARDED_VIDEOS)
        {
            // The pop animation plays only when the button changes from hidden to shown, not on
            // every poll.
            if (!IsRewardedVideoButtonVisible())
            {
                ShowHideRewardedVideoButton(true);
                StartCoroutine(ShowSinglePopupAnimation(btnShowRewardedVideoGM));
            }
            if (SingletonController.Instance.ShouldSuggestRewardedVideo())
            {
                // The current level index is stored and saved before the suggestion popup opens.
                GameStateScript.Instance.GameState.LastLevelSuggestRewardedVideo = GameStateScript.Instance.GameStateByLanguage.CurrentLevelIndex;
                GameStateScript.Instance.SaveGameState();
                OpenSuggestRewardedVideo();
            }

        }
    }

    void OpenSuggestRewardedVideo()
    {
        OpenPopup(POPUP_SUGGEST_REWARDED_VIDEO,
            (popup) => { },
            (popup) => { });
    }

    // How to calculate distance between two vectors in Unity3D
    // https://answers.unity.com/questions/572199/how-to-calculate-distance-between-two-vectors-in-.html
    void SetLianaPositionScaleSize(Vector2 pos, bool touchingLetter)
    {
        // Points the current liana from startTouchPosition toward pos and sets its width to the
        // distance. For example, from (0,0) to (30,40) the angle is Atan2(40,30), about 53.13
        // degrees, and the width is 50.
        if (currentLiana != null)
        {
            var direction = pos - startTouchPosition;
            currentLiana.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            float distance = Vector3.Distance(pos, startTouchPosition);
            // The liana is enabled only when touchingLetter is false; otherwise its enabled flag
            // is left alone. A liana that CreateLiana made disabled therefore stays hidden until
            // the pointer moves over a spot with no letter.
            if (!touchingLetter)
            {
                currentLiana.enabled = true;
            }
            // Dividing by ScreenScale.y converts the prefab height for the current screen scale.
            var size = originalLianaY / ScreenScale.y;
            currentLiana.rectTransform.sizeDelta = new Vector2(distance, size);
        }
    }

    /// <summary>
    /// Reads input once per frame. A press on a letter starts a selection, a release submits it,
    /// and the frames in between extend or trim it. OnUpdate runs on both the popup path and the
    /// normal path.
    /// </summary>
    void Update()
    {
        if (PopupVisible)
        {
            // Popup open, ignore operation
            OnUpdate();
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.position = Input.mousePosition;
            List<RaycastResult> hits = new List<RaycastResult>();
            // Collects every UI object under the pointer that the EventSystem's raycasters report.
            EventSystem.current.RaycastAll(ped, hits);
            if (hits.Count > 0)
            {
                // Each Letter hit restarts the selection, so when several letters are hit at once,
                // the last one in hit order wins.
                foreach (var hit in hits)
                {
                    if (hit.gameObject.tag == "Letter")
                    {
                        wordSelectionStarted = true;
                        selectedInstanceIDs = new List<int>();
                        selectedInstanceIDs.Add(hit.gameObject.GetInstanceID());

                        // Destroys the lianas from the previous drag before starting a new list,
                        // which CreateLiana requires.
                        RemoveAllLianas();
                        createdLianas = new List<Image>();

                        var txtLetter = hit.gameObject.GetComponentInChildren<Text>();
                        currentWord = txtLetter.text;
                        RefreshWordFeedback();
                        pnlCurrentWord.SetActive(true);
                        RefreshCurrentWordSize();
                        // The first liana is anchored at the pressed letter's world position.
                        startTouchPosition = hit.gameObject.transform.position;
                        CreateLiana();
                    }
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (wordSelectionStarted)
            {
                // A release after a selection counts as a player action, and its time is saved.
                GameStateScript.Instance.GameState.LastActionDateAndTime = System.DateTime.Now.Ticks;
                GameStateScript.Instance.SaveGameState();
                wordSelectionStarted = false;
                selectedInstanceIDs = null;
                RemoveAllLianas();
                // The word is copied because every feedback coroutine clears currentWord.
                var word = currentWord;
                // A single letter is dropped silently, with no sound and no check.
                if (word.Length > 1)
                {
                    // Solutions are checked before hidden words, so a word in both lists counts as
                    // a solution.
                    if (GameStateScript.Instance.WordExistsInSolutions(word))
                    {
                        StartCoroutine(CorrectWordGuessedFeedback(word, false));
                    }
                    else if (GameStateScript.Instance.WordExistsInHiddenWords(word))
                    {
                        StartCoroutine(CorrectHiddenWordGuessedFeedback(word));
                    }
                    else
                    {
                        StartCoroutine(WrongWordGuessedFeedback());
                        // Only wrong words of three or more letters that are not in
                        // ReportedMissingWords are counted for the missing-word popup.
                        if (word.Length >= 3)
                        {
                            if (!GameStateScript.Instance.GameStateByLanguage.ReportedMissingWords.Contains(word))
                            {
                                int invalidWordCount;
                                // The first release stores 1. The second finds 1, opens the popup
                                // and raises the count to 2. Later releases only raise the count,
                                // so each word offers the popup once per screen session.
                                if (!dInvalidWordsCount.TryGetValue(word, out invalidWordCount))
                                {
                                    dInvalidWordsCount.Add(word, 1);
                                }
                                else
                                {
                                    if (invalidWordCount == 1)
                                    {
                                        Debug.Log("Missing Word " + word + " (Game Screen)");
                                        currentMissingWord = word;
                                        OpenPopup(POPUP_MISSING_WORD, (popup) =>
                                        {
                                            Text txtWord = UtilityScript.FindGameObject(popup, "Word").GetComponent<Text>();
                                            txtWord.text = currentMissingWord;
                                        }, (popup) =>
                                        {
                                        });
                                    }
                                    dInvalidWordsCount[word]++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Clears the lone letter so the panel hides.
                    currentWord = string.Empty;
                    RefreshWordFeedback();
                }
            }
        }
        else if (wordSelectionStarted)
        {
            // While the pointer is held, the UI is raycast at its position every frame.
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.position = Input.mousePosition;
            Vector2 touchPosition = ped.position;
            // touchingLetter marks a new letter linked in this frame. tagLetter marks that the
            // pointer is over any letter, new or already linked.
            bool touchingLetter = false;
            bool tagLetter = false;
            List<RaycastResult> hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, hits);
            if (hits.Count > 0)
            {
                foreach (var hit in hits)
                {
                    if (hit.gameObject.tag == "Letter")
                    {
                        tagLetter = true;
                        // This is true for any letter already linked, not only the first one.
                        var touchingStartingLetterAgain = selectedInstanceIDs.Contains(hit.gameObject.GetInstanceID());
                        var touchingSecondLetterBefore = false;
                        // A previous letter exists only once two or more letters are linked.
                        if (selectedInstanceIDs.Count > 1)
                        {
                            touchingSecondLetterBefore = (hit.gameObject.GetInstanceID() == selectedInstanceIDs[selectedInstanceIDs.Count - 2]);
                        }
                        // Moving back onto the second-to-last letter removes the last letter, its
                        // liana and its character. For example, with C-A-T linked and the pointer
                        // back on A, the word becomes CA. Hovering over any other linked letter
                        // changes nothing.
                        if (touchingStartingLetterAgain && touchingSecondLetterBefore)
                        {
                            if (currentWord.Length > 0)
                            {
                                selectedInstanceIDs.RemoveAt(selectedInstanceIDs.Count - 1);

                                RemoveLastLiana();

                                currentWord = currentWord.Substring(0, currentWord.Length - 1);
                                RefreshWordFeedback();
                                RefreshCurrentWordSize();
                            }
                        }
                        else if (!touchingStartingLetterAgain)
                        {
                            // For a new letter, the current liana is snapped to end exactly on it,
                            // and a fresh liana then starts from it for the next segment.
                            touchingLetter = true;
                            SetLianaPositionScaleSize(hit.gameObject.transform.position, true);

                            startTouchPosition = hit.gameObject.transform.position;
                            CreateLiana();

                            PlayLetterLinkedSound();
                            // Recording the ID prevents the same letter from being linked twice in
                            // one word.
                            selectedInstanceIDs.Add(hit.gameObject.GetInstanceID());

                            var txtLetter = hit.gameObject.GetComponentInChildren<Text>();
                            currentWord += txtLetter.text;
                            RefreshWordFeedback();
                            RefreshCurrentWordSize();
                        }
                    }
                }
            }

            // When no new letter was linked, the current liana follows the pointer. Passing
            // tagLetter keeps a liana hidden while the pointer is over an already linked letter.
            if (!touchingLetter)
            {
                SetLianaPositionScaleSize(touchPosition, tagLetter);
            }
        }
        OnUpdate();
    }

    /// <summary>
    /// The panel is visible only for a non-empty word. The feedback coroutines clear currentWord
    /// before their wait, so the coloured text stays on screen until their later call here hides
    /// it.
    /// </summary>
    void RefreshWordFeedback()
    {
        txtCurrentWord.text = currentWord;
        if (!string.IsNullOrEmpty(currentWord))
        {
            pnlCurrentWord.SetActive(true);
        }
        else
        {
            pnlCurrentWord.SetActive(false);
        }
    }

    void PlayLetterLinkedSound()
    {
        // This sound checks SoundEnabled itself and plays at the main camera; the other sound
        // methods go through UtilityScript.PlaySoundEffect.
        if (GameStateScript.Instance.GameState.SoundEnabled)
        {
            AudioSource.PlayClipAtPoint(soundLetterLinked, Camera.main.transform.position);
        }
    }

    void PlayCorrectWordFoundSound()
    {
        UtilityScript.PlaySoundEffect(soundCorrectWordFound);
    }

    void PlayWrongWordFoundSound()
    {
        UtilityScript.PlaySoundEffect(soundWrongWordFound);
    }

    void PlayLevelCompletedSound()
    {
        UtilityScript.PlaySoundEffect(soundLevelCompleted);
    }

    void PlayShuffleSound()
    {
        UtilityScript.PlaySoundEffect(soundShuffle);
    }

    /// <summary>
    /// Spawns a disabled liana at startTouchPosition under the board panel. SetParent with true
    /// keeps its world position. The liana becomes currentLiana and the last entry of
    /// createdLianas.
    /// </summary>
    void CreateLiana()
    {
        currentLiana = Instantiate(lianaPrefab).GetComponent<Image>();
        currentLiana.transform.position = startTouchPosition;
        currentLiana.transform.SetParent(pnlBoards.transform, true);
        currentLiana.enabled = false;
        createdLianas.Add(currentLiana);
    }

    void RemoveLastLiana()
    {
        // At least one liana is always kept. For example, after C-A-T there are lianas L1 at C, L2
        // at A and L3 at T; moving back to A destroys L3 and makes L2 current, with its start at
        // A.
        if (createdLianas.Count > 1)
        {
            currentLiana = createdLianas[createdLianas.Count - 2];
            startTouchPosition = currentLiana.transform.position;
            Destroy(createdLianas[createdLianas.Count - 1].gameObject);
            createdLianas.RemoveAt(createdLianas.Count - 1);
        }
    }

    void RemoveAllLianas()
    {
        // Null-safe, so it can run before the first selection. It leaves createdLianas null
        // afterwards.
        if (createdLianas != null)
        {
            foreach (var liana in createdLianas)
            {
                // Unity's overloaded null test also treats lianas that were already destroyed as
                // null.
                if (liana != null && liana.gameObject != null)
                {
                    Destroy(liana.gameObject);
                }
            }
        }
        createdLianas = null;
    }

    /// <summary>
    /// Returns true as soon as no unguessed WordScript remains under the solutions panel, and also
    /// when the panel has none at all.
    /// </summary>
    bool AllWordsGuessed()
    {
        bool guessedAllWords = true;
        var wordScripts = pnlSolutions.GetComponentsInChildren<WordScript>();
        for (int i = 0; i < wordScripts.Length; i++)
        {
            if (!wordScripts[i].guessed)
            {
                guessedAllWords = false;
                break;
            }
        }
        return guessedAllWords;
    }

    /// <summary>
    /// Handles a released word that is in the hidden list. A hidden word is new only if it is not
    /// yet in WordFoundStates, which also holds the found solution words.
    /// </summary>
    IEnumerator CorrectHiddenWordGuessedFeedback(string word)
    {

        if (GameStateScript.Instance.GameStateByLanguage.WordFoundStates.Contains(word))
        {
            // Hidden word already found
            currentWord = string.Empty;
            // The "already found" panel is shown by moving its X to 0 and hidden again at -800.
            GameObject pnlWordAlreadyFound = GameObject.Find("pnlWordAlreadyFound");
            UtilityScript.ChangePositionX(pnlWordAlreadyFound.transform, 0);
            txtCurrentWord.color = new Color(1f, 1f, 0f);
            yield return new WaitForSeconds(TIME_SHOW_WORD_FEEDBACK);
            RefreshWordFeedback();
            txtCurrentWord.color = new Color(1f, 1f, 1f);
            UtilityScript.ChangePositionX(pnlWordAlreadyFound.transform, -800);
        }
        else
        {
            // For a new hidden word, the text flashes green for the feedback time before anything
            // is recorded.
            currentWord = string.Empty;
            txtCurrentWord.color = new Color(0f, 1f, 0f);
            yield return new WaitForSeconds(TIME_SHOW_WORD_FEEDBACK);
            RefreshWordFeedback();
            txtCurrentWord.color = new Color(1f, 1f, 1f);
            GameStateScript.Instance.GameState.LastCorrectWordDateAndTime = System.DateTime.Now.Ticks;
            GameStateScript.Instance.SaveGameState();
            // The word is recorded and the hidden counter raised, then saved before the
            // achievement and counter checks read them.
            GameStateScript.Instance.GameStateByLanguage.WordFoundStates.Add(word);
            GameStateScript.Instance.GameStateByLanguage.HiddenWordsFound++;
            GameStateScript.Instance.SaveGameStateByLanguage();
            CheckAchievements();
            RefreshHiddenWordsFound();
            StartCoroutine(ShowSinglePopupAnimation(btnHiddenWords.gameObject));
            // The reward fires only on exact equality. For example, if the constant were 5, the
            // fifth hidden word would add the bonus coins and reset the counter to 0, and the next
            // word would start again at 1.
            if (GameStateScript.Instance.GameStateByLanguage.HiddenWordsFound == GameStateScript.N_HIDDEN_WORDS_FOR_REWARD)
            {
                GameStateScript.Instance.GameState.CurrentCoins += GameStateScript.FREE_COINS_EARNED_HIDDEN_WORDS;
                GameStateScript.Instance.SaveGameState();
                print(string.Format("Hidden Words Earn {0} Coins", GameStateScript.FREE_COINS_EARNED_HIDDEN_WORDS));
                GameStateScript.Instance.GameStateByLanguage.HiddenWordsFound = 0;
                GameStateScript.Instance.SaveGameStateByLanguage();
                Assets.Scripts.General.AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", GameStateScript.FREE_COINS_EARNED_HIDDEN_WORDS, "In Game Earn", "Hidden Words Reward");

                // The coin sound and the header refresh wait for the coin animation to finish. The
                // plain correct-word sound plays only when no reward is given.
                PlayHiddenWordsCoinsAnimation(() =>
                {
                    PlayEarnCoinSound();
                    RefreshLevelAndCoins();
                    RefreshHiddenWordsFound();
                });
            }
            else
            {
                PlayCorrectWordFoundSound();
            }

            // The state moves from No to First on the first hidden word. The hidden-words popup
            // then opens after every new hidden word until btnCloseHiddenWords changes the state
            // to After.
            if (GameStateScript.Instance.GameState.FirstTimeGuessedHiddenWordDone == FirstTimeGuessedHiddenWordEnum.No)
            {
                GameStateScript.Instance.GameState.FirstTimeGuessedHiddenWordDone = FirstTimeGuessedHiddenWordEnum.First;
                GameStateScript.Instance.SaveGameState();
            }

            if (GameStateScript.Instance.GameState.FirstTimeGuessedHiddenWordDone == FirstTimeGuessedHiddenWordEnum.First)
            {
                OpenPopupHiddenWords();
            }
        }
    }

    void CheckAchievements()
    {
        // Every find adds to WordFoundStates, so this total covers both solution and hidden words.
        int count = GameStateScript.Instance.GameStateByLanguage.WordFoundStates.Count();
        // Only the highest threshold reached is checked. For example, at 1200 words only the
        // OneThousand achievement is considered, and lower tiers are never checked again. Below
        // 100 words nothing happens.
        if (count >= 10000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.TenThousand))
            {
                // Each branch passes its threshold, which is shown as the word count in the popup
                // message.
                ShowAchievementPopup(AchievementsConsts.TenThousand, 10000);
            }
        }
        else if (count >= 9500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.NineThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.NineThousandFiveHundred, 9500);
            }
        }
        else if (count >= 9000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.NineThousand))
            {
                ShowAchievementPopup(AchievementsConsts.NineThousand, 9000);
            }
        }
        else if (count >= 8500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.EightThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.EightThousandFiveHundred, 8500);
            }
        }
        else if (count >= 8000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.EightThousand))
            {
                ShowAchievementPopup(AchievementsConsts.EightThousand, 8000);
            }
        }
        else if (count >= 7500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.SevenThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.SevenThousandFiveHundred, 7500);
            }
        }
        else if (count >= 7000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.SevenThousand))
            {
                ShowAchievementPopup(AchievementsConsts.SevenThousand, 7000);
            }
        }
        else if (count >= 6500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.SixThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.SixThousandFiveHundred, 6500);
            }
        }
        else if (count >= 6000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.SixThousand))
            {
                ShowAchievementPopup(AchievementsConsts.SixThousand, 6000);
            }
        }
        else if (count >= 5500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.FiveThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.FiveThousandFiveHundred, 5500);
            }
        }
        else if (count >= 5000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.FiveThousand))
            {
                ShowAchievementPopup(AchievementsConsts.FiveThousand, 5000);
            }
        }
        else if (count >= 4500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.FourThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.FourThousandFiveHundred, 4500);
            }
        }
        else if (count >= 4000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.FourThousand))
            {
                ShowAchievementPopup(AchievementsConsts.FourThousand, 4000);
            }
        }
        else if (count >= 3500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.ThreeThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.ThreeThousandFiveHundred, 3500);
            }
        }
        else if (count >= 3000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.ThreeThousand))
            {
                ShowAchievementPopup(AchievementsConsts.ThreeThousand, 3000);
            }
        }
        else if (count >= 2500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.TwoThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.TwoThousandFiveHundred, 2500);
            }
        }
        else if (count >= 2000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.TwoThousand))
            {
                ShowAchievementPopup(AchievementsConsts.TwoThousand, 2000);
            }
        }
        else if (count >= 1500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.OneThousandFiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.OneThousandFiveHundred, 1500);
            }
        }
        else if (count >= 1000)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.OneThousand))
            {
                ShowAchievementPopup(AchievementsConsts.OneThousand, 1000);
            }
        }
        else if (count >= 500)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.FiveHundred))
            {
                ShowAchievementPopup(AchievementsConsts.FiveHundred, 500);
            }
        }
        else if (count >= 200)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.TwoHundred))
            {
                ShowAchievementPopup(AchievementsConsts.TwoHundred, 200);
            }
        }
        else if (count >= 100)
        {
            if (!GameStateScript.Instance.GameState.AchievementsDone.Contains(AchievementsConsts.OneHundred))
            {
                // The tiers run from 100 up to 10000; every step above 1000 is 500 words.
                ShowAchievementPopup(AchievementsConsts.OneHundred, 100);
            }
        }

    }

    /// <summary>
    /// The achievement is added to AchievementsDone and saved in the popup's first callback, while
    /// UnlockAchievement is called right after OpenPopup.
    /// </summary>
    private void ShowAchievementPopup(string achievementId, int wordsCount)
    {
        OpenPopup(POPUP_ACHIEVEMENT_COMPLETED, (popup) =>
        {
            var lblMessage2 = UtilityScript.FindGameObject(popup, "lblMessage2");
            lblMessage2.GetComponent<Text>().text = string.Format(GameStateScript.Instance.GetText("msgWordsFound"), wordsCount);
            var btnAchievements = UtilityScript.FindGameObject(popup, "btnAchievements");
            btnAchievements.SetActive(false);
            // The achievements button stays hidden unless UtilityScript reports play services as
            // available.
            if (UtilityScript.IsPlayServicesAvailable())
            {
                btnAchievements.SetActive(true);
            }
            GameStateScript.Instance.GameState.AchievementsDone.Add(achievementId);
            GameStateScript.Instance.SaveGameState();
        }, (popup) => { });
        UnlockAchievement(achievementId);
    }

    private void UnlockAchievement(string achievementId)
    {
        // Full progress is reported only for a signed-in user, and the result is ignored.
        // AchievementsDone is updated either way, so nothing here reports the achievement again
        // later.
        if (Social.localUser.authenticated)
        {
            Social.ReportProgress(achievementId, 100, (bool success) =>
            {
            });
        }
    }

    /// <summary>
    /// Places the coins object on the guessed word's first Text, centred by half its width. It then
    /// eases it, with an overshoot, to just below the shop button. When done it runs the callback
    /// and parks the coins at (-1800, -500).
    /// </summary>
    void PlayRewardedWordCoinsAnimation(WordScript wordScript, System.Action callback)
    {
        var btnOpenShop = GameObject.Find("btnOpenShop");

        var pnlRuntimeObjects = GameObject.Find("RuntimeObjects");
        var coins = UtilityScript.FindGameObject(pnlRuntimeObjects, "Coins");
        var guessedTexts = wordScript.GetComponentsInChildren<Text>();
        // Converts the text's world origin into RuntimeObjects local space. The word needs at
        // least one Text child.
        var pointCoins = pnlRuntimeObjects.transform.InverseTransformPoint(guessedTexts[0].transform.TransformPoint(0, 0, 0));
        var rtfCoins = (RectTransform)coins.transform;
        UtilityScript.ChangePosition(coins.transform, (int)pointCoins.x - (int)(rtfCoins.rect.width / 2), (int)(pointCoins.y));
        var rtfbtnShop = (RectTransform)btnOpenShop.transform;
        // Pausing first stops any coin tween that is still running from an earlier reward.
        coins.PauseTweens();
        // The target is the shop button's local position lowered by its rect height, in the same
        // local space used for the coins.
        Uween.Back.EaseOutBack(Uween.TweenXY.Add(coins, COINS_ANIMATION_TIME, btnOpenShop.transform.localPosition.x, btnOpenShop.transform.localPosition.y - rtfbtnShop.rect.height)).Then(() =>
        {
            if (callback != null)
            {
                callback();
            }
            UtilityScript.ChangePosition(coins.transform, -1800, -500);
            Debug.Log("OnCoinsAnimationComplete");
        });
    }

    /// <summary>
    /// Same flight as PlayRewardedWordCoinsAnimation, but it starts at the hidden-words button's
    /// local position.
    /// </summary>
    void PlayHiddenWordsCoinsAnimation(System.Action callback)
    {
        var btnHiddenWords = GameObject.Find("btnHiddenWords");
        var btnOpenShop = GameObject.Find("btnOpenShop");
        var pnlRuntimeObjects = GameObject.Find("RuntimeObjects");
        var coins = UtilityScript.FindGameObject(pnlRuntimeObjects, "Coins");
        UtilityScript.ChangePosition(coins.transform, (int)(btnHiddenWords.transform.localPosition.x), (int)(btnHiddenWords.transform.localPosition.y));
        var rtfbtnShop = (RectTransform)btnOpenShop.transform;
        coins.PauseTweens();
        Uween.Back.EaseOutBack(Uween.TweenXY.Add(coins, COINS_ANIMATION_TIME, btnOpenShop.transform.localPosition.x, btnOpenShop.transform.localPosition.y - rtfbtnShop.rect.height)).Then(() =>
        {
            if (callback != null)
            {
                callback();
            }
            UtilityScript.ChangePosition(coins.transform, -1800, -500);
            Debug.Log("OnCoinsAnimationComplete");
        });
    }

    /// <summary>
    /// Expects an object array holding the coins GameObject followed by an Action. It runs the same
    /// finishing steps as the tween callbacks above; a null callback is skipped.
    /// </summary>
    public void OnCoinsAnimationComplete(System.Object value)
    {
        object[] values = (value as object[]);
        var coins = (values[0] as GameObject);
        var callback = (values[1] as System.Action);
        if (callback != null)
        {
            callback();
        }
        UtilityScript.ChangePosition(coins.transform, -1800, -500);
        Debug.Log("OnCoinsAnimationComplete");
    }

    void RefreshHiddenWordsFound()
    {
        // Shows progress as found over required, for example "3/5" with a required count of 5.
        txtHiddenWordsFound.text = string.Format("{0}/{1}", GameStateScript.Instance.GameStateByLanguage.HiddenWordsFound, GameStateScript.N_HIDDEN_WORDS_FOR_REWARD);
    }

    /// <summary>
    /// Handles a released word that is in the solutions. The loop index i is passed to WordGuessed
    /// and to WordStates, so the WordScript order under the panel must match the level's word
    /// order; FillSolutionsPanel creates them in that order.
    /// </summary>
    IEnumerator CorrectWordGuessedFeedback(string word, bool tutorialStep1 = false)
    {
        Debug.LogFormat("CorrectWordGuessedFeedback => " + word + "," + tutorialStep1.ToString());

        WordScript[] wordScripts = pnlSolutions.GetComponentsInChildren<WordScript>();
        for (int i = 0; i < wordScripts.Length; i++)
        {
            // The comparison ignores case, and only the first matching WordScript is handled
            // because of the break below.
            if (string.Compare(wordScripts[i].word, word, true) == 0)
            {
                if (wordScripts[i].guessed)
                {
                    // A word that is already guessed flashes yellow and shows the "already found"
                    // panel, but earns nothing.
                    currentWord = string.Empty;
                    GameObject pnlWordAlreadyFound = GameObject.Find("pnlWordAlreadyFound");
                    UtilityScript.ChangePositionX(pnlWordAlreadyFound.transform, 0);
                    txtCurrentWord.color = new Color(1f, 1f, 0f);
                    yield return new WaitForSeconds(TIME_SHOW_WORD_FEEDBACK);
                    RefreshWordFeedback();
                    txtCurrentWord.color = new Color(1f, 1f, 1f);

                    UtilityScript.ChangePositionX(pnlWordAlreadyFound.transform, -800);
                }
                else
                {
                    currentWord = string.Empty;
                    // Reveals the word and records index i as guessed before the coin and
                    // completion checks.
                    wordScripts[i].ShowWord();
                    GameStateScript.Instance.WordGuessed(i);
                    txtCurrentWord.color = new Color(0f, 1f, 0f);
                    GameStateScript.Instance.GameStateByLanguage.WordFoundStates.Add(word);
                    GameStateScript.Instance.SaveGameStateByLanguage();
                    CheckAchievements();
                    GameStateScript.Instance.GameState.LastCorrectWordDateAndTime = System.DateTime.Now.Ticks;
                    GameStateScript.Instance.SaveGameState();
                    var rewardCoins = GameStateScript.Instance.GameStateByLanguage.WordStates[i].RewardCoins;
                    // Coins are paid only when the word state carries reward coins. For example, 2
                    // reward coins times the multiplier of 5 pays 10.
                    if (rewardCoins > 0)
                    {
                        const int COIN_MULTIPLIER = 5;
                        var coins = rewardCoins * COIN_MULTIPLIER;
                        GameStateScript.Instance.GameState.CurrentCoins += coins;
                        GameStateScript.Instance.SaveGameState();
                        print(string.Format("Correct Word Earn {0} Coins", coins));
                        Assets.Scripts.General.AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", coins, "In Game Earn", "Word Reward");
                        PlayRewardedWordCoinsAnimation(wordScripts[i], () =>
                        {
                            PlayEarnCoinSound();
                            RefreshLevelAndCoins();
                        });
                    }
                    // Runs before the second wait, so the level-completed popup can open while the
                    // text is still green. When the level is not complete, this call plays the
                    // correct-word sound.
                    CheckLevelCompleted(false);
                    yield return new WaitForSeconds(TIME_SHOW_WORD_FEEDBACK);
                    RefreshWordFeedback();
                    txtCurrentWord.color = new Color(1f, 1f, 1f);
                }
                break;
            }
        }
    }

    void ResetWordFeedback()
    {
        // Refreshes the word display and restores white text immediately, with no wait.
        RefreshWordFeedback();
        txtCurrentWord.color = new Color(1f, 1f, 1f);
    }

    /// <summary>
    /// When every word is guessed, it logs progression, posts the score, plays the level sound,
    /// advances the state with NextLevel, opens the level-completed popup and asks for ads.
    /// checkOnStart only silences the correct-word sound when the level is not complete.
    /// </summary>
    void CheckLevelCompleted(bool checkOnStart)
    {
        if (AllWordsGuessed())
        {
            Assets.Scripts.General.AnalyticsWrapper.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, GameStateScript.Instance.GameState.CurrentLanguage.ToString(),
                GameStateScript.Instance.GameStateByLanguage.LevelName, GameStateScript.Instance.GameState.CurrentCoins);
            if (Social.localUser.authenticated)
            {
                string leaderboardId = SingletonController.Instance.GetLeaderboardId();
                // The score is the level index plus one, read before NextLevel runs.
                Social.ReportScore(GameStateScript.Instance.GameStateByLanguage.CurrentLevelIndex + 1, leaderboardId, (bool success) =>
                {
                    if (success)
                    {
                        Debug.Log("Score posted");
                    }
                });
            }
            PlayLevelCompletedSound();
            // The board is not rebuilt here; the btnNextLevel click calls RefreshLevel.
            GameStateScript.Instance.NextLevel();

            OpenLevelCompleted();

            SingletonController.Instance.RequestInterstitialIfNeeded();
            SingletonController.Instance.RequestRewardBasedVideoIfNeeded();
        }
        else
        {
            if (!checkOnStart)
            {
                PlayCorrectWordFoundSound();
            }
        }
    }

    /// <summary>
    /// Fills the level-completed popup. It applies the same 24-hour video count reset and the same
    /// four video conditions as CheckRewardedVideoAvailable.
    /// </summary>
    void OpenLevelCompleted()
    {
        OpenPopup(POPUP_LEVEL_COMPLETED,
            (popup) =>
            {
                var timeSpanCountRewardedVideo = DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastCountRewardedVideosResetDateAndTime));
                if (timeSpanCountRewardedVideo.TotalHours >= 24)
                {
                    GameStateScript.Instance.GameState.CountRewardedVideos = 0;
                    GameStateScript.Instance.GameState.LastCountRewardedVideosResetDateAndTime = DateTime.Now.Ticks;
                    GameStateScript.Instance.SaveGameState();
                }

                var goBtnShowVideoRewarded = UtilityScript.FindGameObject(popup, "btnShowVideoRewarded");
                var goBtnShare = UtilityScript.FindGameObject(popup, "btnShare");
                var goBtnLeaderboard = UtilityScript.FindGameObject(popup, "btnLeaderboard");
                // Share and leaderboard start hidden. Share appears only when no video is offered,
                // and leaderboard is shown again at the end in every case.
                goBtnShare.SetActive(false);
                goBtnLeaderboard.SetActive(false);

                System.TimeSpan timeSpanVideoRewarded = DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastRewardedVideoDateAndTime));
                var enableVideoRewarded = SingletonController.Instance.RewardedVideoAvailable
                            && GameStateScript.Instance.GameState.CurrentCoins <= GameStateScript.MAX_COINS_FOR_REWARDED_VIDEO
                            && GameStateScript.Instance.GameState.CountRewardedVideos < GameStateScript.MAX_REWARDED_VIDEOS_PER_DAY
                            && timeSpanVideoRewarded >= GameStateScript.TIME_BETWEEN_REWARDED_VIDEOS;
                goBtnShowVideoRewarded.SetActive(enableVideoRewarded);
                if (!enableVideoRewarded)
                {
                    goBtnShare.SetActive(true);
                }
                goBtnLeaderboard.SetActive(true);
            },
            (popup) => { });
    }

    void CloseLevelCompleted()
    {
        // The close callback does nothing.
        ClosePopup(POPUP_LEVEL_COMPLETED, () =>
        {
        });
    }

    void CloseLevelCompleted(Action callback)
    {
        ClosePopup(POPUP_LEVEL_COMPLETED, callback);
    }

    /// <summary>
    /// Flashes the word red and plays the wrong sound. It then pulses the show-letter button if
    /// longer than the stuck threshold has passed since the last correct word.
    /// </summary>
    IEnumerator WrongWordGuessedFeedback()
    {
        currentWord = string.Empty;
        PlayWrongWordFoundSound();
        txtCurrentWord.color = new Color(1f, 0f, 0f);
        yield return new WaitForSeconds(TIME_SHOW_WORD_FEEDBACK);
        RefreshWordFeedback();
        txtCurrentWord.color = new Color(1f, 1f, 1f);
        var difference = DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastCorrectWordDateAndTime));
        if (difference > GameStateScript.TIME_POPUP_ANIMATION_SHOW_LETTER_STUCK)
        {
            // Both coin branches run the same pulse animation on the show-letter button.
            if (GameStateScript.Instance.GameState.CurrentCoins >= GameStateScript.COST_SHOW_LETTER)
            {
                StartCoroutine(ShowSinglePopupAnimation(btnShowLetter));
            }
            else if (GameStateScript.Instance.GameState.CurrentCoins < GameStateScript.COST_SHOW_LETTER)
            {
                StartCoroutine(ShowSinglePopupAnimation(btnShowLetter));
            }
        }
    }

    void FillSolutionsPanel()
    {
        // Limpiar palabras
        foreach (Transform child in pnlSolutions.transform)
        {
            // Destroy takes effect at the end of the frame, so the old word panels still exist for
            // the rest of this frame.
            Destroy(child.gameObject);
        }

        // Obtener nivel a jugar
        GameLevelEntity level = GameStateScript.Instance.GetCurrentLevel();

        // Obtener dimensiones del canvas
        RectTransform rTransformSolutions = (RectTransform)pnlSolutions.transform;

        // Tamaño letra
        HorizontalLayoutGroup hlgSolution = pnlSolutions.GetComponent<HorizontalLayoutGroup>();

        // Numero de palabras a localizar
        int numberOfWords = level.Words.Length;
        float spacing;
        int extraSpace = 5;
        // Up to 4 words use one column with one word per row. More words use two columns with rows
        // = ceil(n / 2); for example, 7 words give 4 rows.
        int rows = 0;
        int panelsPerRow = 0;
        // Determine rows
        if (numberOfWords <= 4)
        {
            rows = numberOfWords;
            panelsPerRow = 1;
        }
        else
        {
            rows = numberOfWords / 2;
            if (numberOfWords % 2 != 0)
            {
                rows++;
            }
            panelsPerRow = 2;
        }

        // Determine letters per word
        int wordLength;
        // wordLength holds the number of words per column, not a letter count. It equals rows in
        // both layouts and decides where a new column starts.
        if (panelsPerRow == 1)
        {
            wordLength = level.Words.Length;
        }
        else
        {
            wordLength = level.Words.Length / 2;
            if (level.Words.Length % 2 != 0)
            {
                wordLength++;
            }
        }

        // Word panel width base on longest word in column
        int iPanel = 0;
        // Each column's width, in letters, is its longest word. For example, lengths 3,3,4 and
        // 4,5,5 in two columns give widths 4 and 5.
        List<int> lPanelWidth = new List<int>();
        for (int i = 0; i < level.Words.Length; i++)
        {
            var word = level.Words[i];
            if (i % wordLength == 0)
            {
                lPanelWidth.Add(word.Length);
                iPanel++;
            }
            else
            {
                if (lPanelWidth[iPanel - 1] < word.Length)
                {
                    lPanelWidth[iPanel - 1] = word.Length;
                }
            }
        }
        // Total letter slots across the columns, used to size the letters by width.
        int totalLetters = 0;
        foreach (var panelWidth in lPanelWidth)
        {
            totalLetters += panelWidth;
        }
        // Calcular tamaño letra
        float size1 = rTransformSolutions.rect.height / rows - extraSpace;
        // One letter size fits the height and the other fits the width with one extra slot. For
        // example, on a 600 by 400 panel with 3 rows and 9 slots, the sizes are 128.33 and 54.5,
        // so 54.5 is used.
        float size2 = (rTransformSolutions.rect.width - extraSpace) / (totalLetters + 1) - extraSpace;
        spacing = System.Math.Min(System.Math.Min(size1, size2), 130f);

        // Maximum size is 130 pixels
        if (spacing > 130)
        {
            spacing = 130;
        }

        // Spacing
        hlgSolution.spacing = spacing;

        GameObject pnlAux = null;
        iPanel = 0;
        for (int i = 0; i < level.Words.Length; i++)
        {
            var word = level.Words[i];
            // Starts a new column every wordLength words, and sizes it before the words are added.
            if (i % wordLength == 0)
            {
                pnlAux = Instantiate(columnWordsPanelPrefab);
                if (panelsPerRow == 1)
                {
                    // Centres the single column and its words. Even word counts also centre the
                    // row of columns.
                    hlgSolution.childAlignment = TextAnchor.MiddleCenter;
                    VerticalLayoutGroup vlgAux = pnlAux.GetComponent<VerticalLayoutGroup>();
                    vlgAux.childAlignment = TextAnchor.MiddleCenter;
                }
                if (numberOfWords % 2 == 0)
                {
                    hlgSolution.childAlignment = TextAnchor.MiddleCenter;
                }
                RectTransform rTransformAux = (RectTransform)pnlAux.transform;
                // Column width is (size + 5) times the longest word. Height is size times rows
                // plus 5 times (rows + 1); for example, 54.5 with 3 rows gives 183.5.
                rTransformAux.sizeDelta = new Vector2((spacing + extraSpace) * lPanelWidth[iPanel], (spacing) * rows + extraSpace * (rows + 1));
                // Parent
                pnlAux.transform.SetParent(pnlSolutions.transform, false);
                iPanel++;
            }
            GameObject solutionWord = Instantiate(wordPanelPrefab);
            RectTransform rTransformWord = (RectTransform)solutionWord.transform;
            // Word width is size times letters plus 5 between letters; for example, 4 letters at
            // 54.5 give 233.
            rTransformWord.sizeDelta = new Vector2(spacing * word.Length + extraSpace * (word.Length - 1), spacing);
            var solutionWordScript = solutionWord.GetComponent<WordScript>();
            // Each WordScript carries its word and starts unguessed; RefreshGameState restores
            // saved progress afterwards.
            solutionWordScript.word = word;
            solutionWordScript.guessed = false;

            for (int j = 0; j < word.Length; j++)
            {
                // Crear caja de letra
                GameObject solutionLetter = Instantiate(letterBoxPrefab);
                Text txtLetter = solutionLetter.GetComponentInChildren<Text>();
                // Letter boxes start empty; ShowWord and ShowLetter on the WordScript fill them
                // later.
                txtLetter.text = string.Empty;
                RectTransform rTransformLetter = (RectTransform)solutionLetter.transform;
                rTransformLetter.sizeDelta = new Vector2(spacing, spacing);
                // Parent
                solutionLetter.transform.SetParent(solutionWord.transform, false);
            }
            // Parent to left panel
            solutionWord.transform.SetParent(pnlAux.transform, false);
        }
        // With an odd count above 3, the second column has one word fewer. A spacer panel, whose
        // WordScript is destroyed, is added to that column.
        if (level.Words.Length > 3)
        {
            if (level.Words.Length % 2 != 0)
            {
                GameObject pnlEmpty = Instantiate(wordPanelPrefab);
                // The spacer's WordScript is removed at the end of the frame, so it stays out of
                // later word lists and AllWordsGuessed.
                Destroy(pnlEmpty.GetComponent<WordScript>());
                // Spacing before two letters
                RectTransform rTransformWord = (RectTransform)pnlEmpty.transform;
                rTransformWord.sizeDelta = new Vector2(spacing + extraSpace, spacing);
                // Parent
                pnlEmpty.transform.SetParent(pnlAux.transform, false);
            }
        }
    }

    public void Shuffle<T>(System.Random rng, T[] array)
    {
        // Fisher–Yates in place. Next(n) is evaluated before n is decremented, so index n - 1
        // swaps with a random index from 0 to n - 1. For example, with 3 items index 2 swaps
        // first, then index 1. Arrays of 0 or 1 items are left unchanged.
        int n = array.Length;
        while (n > 1)
        {
            int k = rng.Next(n--);
            T temp = array[n];
            array[n] = array[k];
            array[k] = temp;
        }
    }

    void PlaceLettersOnBoard()
    {
        // Limpiar letras
        foreach (Transform child in pnlBoards.transform)
        {
            // Old letters are destroyed at the end of the frame.
            Destroy(child.gameObject);
        }

        // Obtener palabras de la respuesta
        var level = GameStateScript.Instance.GetCurrentLevel();

        // Obtener letras máximas para formar las palabras
        char[] letters = GameStateScript.Instance.GetMaxLetters(level.Words);

        // Desordenar letras
        Shuffle(random, letters);

        // Calcular ángulo
        double iAngle = (2 * System.Math.PI) / letters.Length;
        // Letters are spread evenly on a circle around the board's local origin, after the
        // GetMaxLetters result is shuffled.
        Vector3 center = new Vector3(0, 0);

        // Determinar el radio de acuerdo al número de letras
        float radius = GetLettersRadius(letters.Length);

        for (int i = 0; i < letters.Length; i++)
        {
            // Angle 0 is at the top, because x uses Sin and y uses Cos, and letters go clockwise.
            // For example, 4 letters at radius 200 sit at (0,200), (200,0), (0,-200) and (-200,0).
            double angle = iAngle * i;
            // Determinar la posición relativa al centro
            int x = (int)(center.x + radius * System.Math.Sin(angle));
            // The casts to int truncate; for example, 3 letters at radius 200 place the second
            // letter at (173, -100).
            int y = (int)(center.y + radius * System.Math.Cos(angle));
            // Because SetParent keeps local values, this position becomes the letter's local
            // position inside the board.
            Vector3 pos = new Vector3(x, y);
            // Crear letra
            GameObject goLetter = Instantiate(letterPrefab, pos, Quaternion.identity);
            Text txtLetter = goLetter.GetComponentInChildren<Text>();
            txtLetter.text = letters[i].ToString();
            // Incertar la letra como padre
            goLetter.transform.SetParent(pnlBoards.transform, false);
        }
    }

    void RefreshCurrentWordSize()
    {
        RectTransform rCurrentWord = pnlCurrentWord.GetComponent<RectTransform>();
        // Pads the panel by 30 in each direction around the text's preferred size.
        rCurrentWord.sizeDelta = new Vector2(txtCurrentWord.preferredWidth + 30, txtCurrentWord.preferredHeight + 30);
    }

    protected override void OnButtonClick(Button button)
    {
        // The base handles the click first, then every click is stored as the last action time.
        base.OnButtonClick(button);
        GameStateScript.Instance.GameState.LastActionDateAndTime = System.DateTime.Now.Ticks;
        GameStateScript.Instance.SaveGameState();

        switch (button.name)
        {
            case "btnShuffleLetters":
                Debug.Log("Click Shuffle Letters (Game Screen)");
                // Clicks during a running shuffle are ignored, including the sound.
                if (!shuffleAnimationRunning)
                {
                    PlayShuffleSound();
                    StartCoroutine(ShuffleLettersAnimation());
                }
                break;
            case "btnAskFriend":
                Debug.Log("Click Ask Friend (Game Screen)");
                SingletonController.Instance.ShareScreenshotWithText(GameStateScript.Instance.GetText("msgAskFriend"));
                break;
            case "btnShowLetter":
                Debug.Log("Click Show Letter (Game Screen)");
                // Coins are checked first. GameStateScript.ShowLetter chooses the word and letter,
                // and coins are deducted only when it returns true. Too few coins opens the shop.
                if (GameStateScript.Instance.GameState.CurrentCoins >= GameStateScript.COST_SHOW_LETTER)
                {
                    int wordIndex, letterIndex;
                    if (GameStateScript.Instance.ShowLetter(out wordIndex, out letterIndex))
                    {
                        ShowLetter(wordIndex, letterIndex);
                        GameStateScript.Instance.GameState.CurrentCoins -= GameStateScript.COST_SHOW_LETTER;
                        GameStateScript.Instance.SaveGameState();
                        RefreshLevelAndCoins();
                        // The level's word is looked up only to label the analytics sink event.
                        var word = GameStateScript.Instance.GetCurrentLevel().Words[wordIndex];
                        Assets.Scripts.General.AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", GameStateScript.COST_SHOW_LETTER, "Show Letter", word);
                        Debug.Log("Spend Coins Show Letter (Game Screen)");
                    }
                }
                else
                {
                    Debug.Log("Not Enough Coins Show Letter (Game Screen)");
                    OpenShopPopup(true);
                }
                break;
            case "btnNextLevel":
                var installationDate = new System.DateTime(GameStateScript.Instance.GameState.InstallationDate);
                // Signed-out players are auto-logged in only when more than 2 minutes have passed
                // since installation.
                if (!Social.localUser.authenticated)
                {
                    if (System.DateTime.Now.Subtract(installationDate).TotalMinutes > 2)
                    {
                        GameStateScript.Instance.AutologinToGooglePlayGames();
                    }
                }
                if (!GameStateScript.Instance.AllLevelCompleted())
                {
                    Debug.Log("Level Started " + GameStateScript.Instance.GetCurrentLevel().NLevel + " (Game Screen)");
                    // Rebuilds the board for the level that NextLevel moved to, then closes the
                    // completed popup.
                    RefreshLevel();
                    CloseLevelCompleted();
                    // The rating popup opens when the level counter reaches its threshold and has
                    // not been set to N_RATE_DONE; the counter then restarts at 0.
                    if (GameStateScript.Instance.GameState.NLevelsFromAskingRating != GameStateScript.N_RATE_DONE
                        && GameStateScript.Instance.GameState.NLevelsFromAskingRating >= GameStateScript.N_LEVELS_ASK_RATE)
                    {
                        GameStateScript.Instance.GameState.NLevelsFromAskingRating = 0;
                        GameStateScript.Instance.SaveGameState();
                        Debug.Log("Ask Rate (Game Screen)");
                        OpenPopup(POPUP_ASK_RATE,
                (popup) => { },
                (popup) => { });
                    }
                    else
                    {
                        // Otherwise the offer check is scheduled if at least one hour has passed
                        // since the last ask; if not, an interstitial may be shown.
                        if (GameStateScript.Instance != null && GameStateScript.Instance.GameState != null
                            && DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastDateAndTimeAskSuperOfferPack)).TotalHours >= 1)
                        {
                            Invoke("CheckSuperOfferPackPopup", 0.3f);
                        }
                        else
                        {
                            SingletonController.Instance.MaybeShowInterstitial();
                        }
                    }
                }
                else
                {
                    Debug.Log("All Level Completed (Game Screen)");
                    // The final popup opens from the close callback, after the level popup has
                    // closed.
                    CloseLevelCompleted(() =>
                    {
                        OpenPopup(POPUP_ALL_LEVELS_COMPLETED,
                       (popup) => { },
                       (popup) => { });
                    });
                }
                break;
            case "btnConfirmRate":
                Debug.Log("Confirm Rate (Game Screen)");
                ClosePopup(POPUP_ASK_RATE);
                // Storing N_RATE_DONE stops the rating check at btnNextLevel from firing again.
                GameStateScript.Instance.GameState.NLevelsFromAskingRating = GameStateScript.N_RATE_DONE;
                GameStateScript.Instance.SaveGameState();
                ShowMarketForRating();
                break;
            case "btnCancelRate":
            case "btnCloseRate":
                Debug.Log("Cancel Rate (Game Screen)");
                ClosePopup(POPUP_ASK_RATE);
                break;
            case "btnOkAllLevelsCompleted":
                Debug.Log("Ok All Level Completed (Game Screen)");
                ClosePopup(POPUP_ALL_LEVELS_COMPLETED);
                GoMainMenu();
                break;
            case "btnHiddenWords":
                Debug.Log("Show Hidden Words (Game Screen)");
                OpenPopupHiddenWords();
                break;
            case "btnCloseHiddenWords":
                Debug.Log("Close Hidden Words (Game Screen)");
                if (GameStateScript.Instance.GameState.FirstTimeGuessedHiddenWordDone == FirstTimeGuessedHiddenWordEnum.First)
                {
                    // Closing the popup in state First moves it to After, which hides Message0 and
                    // stops the automatic popup after each hidden word.
                    GameStateScript.Instance.GameState.FirstTimeGuessedHiddenWordDone = FirstTimeGuessedHiddenWordEnum.After;
                    GameStateScript.Instance.SaveGameState();
                }
                ClosePopup(POPUP_HIDDEN_WORDS);
                break;
            case "btnShowVideoRewarded":
                print("Show Rewarded Video - Level Completed");
                // Hides the popup's own video button as well as the floating one before the video
                // starts.
                button.gameObject.SetActive(false);
                SingletonController.Instance.ShowRewardBasedVideo("Level Completed");
                ShowHideRewardedVideoButton(false);
                break;
            case "btnShowRewardedVideoGM":
                print("Show Rewarded Video - Game Screen");
                ShowHideRewardedVideoButton(false);
                SingletonController.Instance.ShowRewardBasedVideo("Game Screen");
                break;
            case "btnShowSurprise":
                // Only logs; nothing else happens for this button.
                print("Show Surprise - Game Screen");
                break;
            case "btnConfirmSuggestRewardedVideo":
                print("Show Rewarded Video - Suggest");
                ShowHideRewardedVideoButton(false);
                SingletonController.Instance.ShowRewardBasedVideo("Suggest");
                ClosePopup(POPUP_SUGGEST_REWARDED_VIDEO);
                break;
            case "btnCancelSuggestRewardedVideo":
                ClosePopup(POPUP_SUGGEST_REWARDED_VIDEO);
                break;
            case "btnConfirmMissingWord":
                // The event name includes the current language and the stored missing word.
                AnalyticsWrapper.NewDesignEvent(string.Format("General:Missing Word:{0}:{1}", GameStateScript.Instance.GameState.CurrentLanguage.ToString(), currentMissingWord));
                ClosePopup(POPUP_MISSING_WORD);
                break;
            case "btnCancelMissingWord":
            case "btnCloseMissingWord":
                ClosePopup(POPUP_MISSING_WORD);
                break;
            case "btnLeaderboard":
                try
                {
                    // The wait popup closes inside the authentication callback whatever the
                    // result. The catch covers only exceptions thrown before that callback.
                    OpenPleaseWait();
                    Social.localUser.Authenticate((bool success) =>
                    {
                        if (success)
                        {
                            string leaderboardId = SingletonController.Instance.GetLeaderboardId();
                            // The leaderboard UI opens only after the score has been posted.
                            // Social.Active must be the Google Play Games platform for the cast
                            // inside the callback.
                            Social.ReportScore(GameStateScript.Instance.GameStateByLanguage.CurrentLevelIndex, leaderboardId, (bool success2) =>
                            {
                                if (success2)
                                {
                                    Debug.Log("Score posted");
                                    ((GooglePlayGames.PlayGamesPlatform)Social.Active).ShowLeaderboardUI(leaderboardId);
                                }
                            });
                        }
                        ClosePleaseWait();
                    });
                }
                catch
                {
                    ClosePleaseWait();
                }
                break;
            case "btnGetAchievementCoins":
                ClosePopup(POPUP_ACHIEVEMENT_COMPLETED);
                // Adds the fixed achievement reward after closing the popup, then saves and
                // refreshes the header.
                GameStateScript.Instance.GameState.CurrentCoins += GameStateScript.FREE_COINS_ACHIEVEMENT;
                GameStateScript.Instance.SaveGameState();
                print(string.Format("Achievement Earn {0} Coins", GameStateScript.FREE_COINS_ACHIEVEMENT));
                Assets.Scripts.General.AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", GameStateScript.FREE_COINS_ACHIEVEMENT, "In Game Earn", "Achievement");

                PlayEarnCoinSound();
                RefreshLevelAndCoins();
                break;
            case "btnGetDailyReward":
            case "btnGetDailyRewardWithBonus":
                SingletonController.Instance.ReportFirstInterationIfNeeded("GetDailyReward");
                // Unsubscribes first, so a video loading later cannot touch a closed popup.
                SingletonController.Instance.OnRewardedVideoLoaded -= OnRewardedVideoLoaded;
                // The day is recomputed at click time. If it comes back as -1, nothing is granted
                // and no popup is closed.
                var dailyRewardDay = GameStateScript.Instance.GetDailyRewardDay();
                if (dailyRewardDay != -1)
                {
                    var earnedCoins = GameStateScript.Instance.GetEarnedCoinsDailyReward(dailyRewardDay);
                    GameStateScript.Instance.GameState.CurrentCoins += earnedCoins;
                    // Stores the day and today's date along with the coins, then saves them
                    // together.
                    GameStateScript.Instance.GameState.LastDailyRewardDay = dailyRewardDay;
                    GameStateScript.Instance.GameState.LastDailyRewardDate = DateTime.Today.Ticks;
                    GameStateScript.Instance.SaveGameState();
                    PlayEarnCoinSound();
                    RefreshLevelAndCoins();
                    print(string.Format("Daily Reward Earn {0} Coins", earnedCoins));
                    Debug.Log("Click Get Daily Reward " + dailyRewardDay + " (Main Screen)");
                    Assets.Scripts.General.AnalyticsWrapper.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", earnedCoins, "Daily Reward", "Day " + dailyRewardDay);
                    // Closes whichever daily reward popup is open; the week popup is assumed when
                    // the plain one is not.
                    if (IsPopupOpen(POPUP_DAILY_REWARD))
                    {
                        ClosePopup(POPUP_DAILY_REWARD);
                    }
                    else
                    {
                        ClosePopup(POPUP_FIRST_WEEK_DAILY_REWARD);
                    }
                    // Show video if applicable
                    if (button.name == "btnGetDailyRewardWithBonus")
                    {
                        Debug.Log("Click Get Bonus Daily Reward " + dailyRewardDay + " (Main Screen)");
                        SingletonController.Instance.ShowRewardBasedVideo("Daily Bonus");
                    }
                }
                break;
        }
    }

    void OpenPopupHiddenWords()
    {
        OpenPopup(POPUP_HIDDEN_WORDS,
             (popup) =>
             {
                 Text txtHiddenWordsCount = UtilityScript.FindGameObject(popup, "HiddenWordsCount").GetComponent<Text>();
                 txtHiddenWordsCount.text = string.Format("{0}/{1}", GameStateScript.Instance.GameStateByLanguage.HiddenWordsFound, GameStateScript.N_HIDDEN_WORDS_FOR_REWARD);
                 GameObject goMessage0 = UtilityScript.FindGameObject(popup, "Message0");
                 // Message0 is shown only while the first-hidden-word state is First.
                 goMessage0.SetActive(GameStateScript.Instance.GameState.FirstTimeGuessedHiddenWordDone == FirstTimeGuessedHiddenWordEnum.First);
             },
            (popup) => { });
    }

    /// <summary>
    /// Gathers the letters in the middle while spinning them, waits 0.5 seconds, then sends each
    /// letter to another letter's old position. The positions are only permuted, so the circle is
    /// kept.
    /// </summary>
    IEnumerator ShuffleLettersAnimation()
    {
        shuffleAnimationRunning = true;
        GameObject[] letters = UtilityScript.FindGameObjectsWithTagByParent(pnlBoards, "Letter");
        Vector2[] positions = new Vector2[letters.Length];
        for (int i = 0; i < letters.Length; i++)
        {
            positions[i] = letters[i].GetComponent<RectTransform>().anchoredPosition;
            Uween.Back.EaseOutBack(Uween.TweenXY.Add(letters[i], 0.5f, 0f, 0f));
            // Spins 3600 degrees around Z over SHUFFLE_LETTER_TIME, alongside the 0.5-second move
            // to the centre.
            Uween.TweenRZ.Add(letters[i], SHUFFLE_LETTER_TIME, 3600);
        }
        yield return new WaitForSeconds(0.5f);
        Shuffle(random, positions);
        for (int i = 0; i < letters.Length; i++)
        {
            Uween.Back.EaseOutBack(Uween.TweenXY.Add(letters[i], 0.5f, positions[i].x, positions[i].y));
        }
        yield return new WaitForSeconds(0.5f);
        // The flag is cleared about one second after the animation starts.
        shuffleAnimationRunning = false;
    }

    void ShowLetter(int wordIndex, int letterIndex)
    {
        var level = GameStateScript.Instance.GetCurrentLevel();
        // Logs the level words and the WordScript states before revealing the letter.
        Debug.Log(string.Format("Level {0} : {1}, Show Letter {2}, {3}", level.NLevel, string.Join(",", level.Words), wordIndex, letterIndex));
        var wordScripts = pnlSolutions.GetComponentsInChildren<WordScript>();
        List<string> values = new List<string>();
        foreach (var wordScript in wordScripts)
        {
            values.Add(wordScript.word + " => " + wordScript.guessed);
        }
        Debug.Log(string.Format("WordScripts : {0}", string.Join(",", values.ToArray())));
        // wordIndex comes from the level's word order, so this relies on the panel's WordScript
        // order matching it.
        wordScripts[wordIndex].ShowLetter(letterIndex);
    }

    void RefreshLevel()
    {
        // The level and coins display refreshes even when every level is done; the board is
        // rebuilt only when levels remain.
        RefreshLevelAndCoins();
        if (!GameStateScript.Instance.AllLevelCompleted())
        {
            RefreshHiddenWordsFound();
            // The solutions panel must exist before RefreshGameState restores saved progress onto
            // it.
            FillSolutionsPanel();
            PlaceLettersOnBoard();
            RefreshGameState();
            SingletonController.Instance.SetDelayedNotification();
        }
    }

    void RefreshGameState()
    {
        // Matches saved word states to WordScripts by exact, case-sensitive text, using the first
        // match. States with no matching WordScript are skipped.
        var wordScripts = pnlSolutions.GetComponentsInChildren<WordScript>();
        var wordStates = GameStateScript.Instance.GameStateByLanguage.WordStates;
        foreach (var wordState in wordStates)
        {
            var wordScriptToSet = wordScripts.Where(ws => ws.word == wordState.Word).FirstOrDefault();
            if (wordScriptToSet != null)
            {
                if (wordState.Guessed)
                {
                    wordScriptToSet.ShowWord();
                }
                else
                {
                    // Reveals the hinted letters and puts coin icons on the first RewardCoins
                    // letter slots, up to the word's length. For example, RewardCoins 2 on a
                    // 4-letter word shows coins on slots 0 and 1.
                    for (int j = 0; j < wordState.LetterStates.Length; j++)
                    {
                        if (wordState.LetterStates[j])
                        {
                            wordScriptToSet.ShowLetter(j);
                        }
                        if (j < wordState.RewardCoins)
                        {
                            wordScriptToSet.ShowCoin(j);
                        }
                    }
                }
            }
        }
    }
}
