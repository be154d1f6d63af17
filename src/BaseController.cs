/*
 * Drives the shared UI for the game's screens: popups, button handling, language switching, the
 * privacy-consent flow and the coin and level labels. Popups are created once from Resources,
 * cached in dPopups, and slid into and out of view with Uween tweens over a grey overlay, while
 * currentPopupPrefabName records the one popup currently treated as open. Button clicks from the
 * scene and from every cached popup are routed by GameObject name into OnButtonClick. That method
 * opens and closes popups, buys products, changes settings or moves to another scene. Game state
 * is read from and saved through GameStateScript, and ads, analytics and purchases go through
 * SingletonController.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi;
using GooglePlayGames;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Assets.Scripts.Components;
using Assets.Scripts.General;

/// <summary>
/// Base for the scene controllers. OnAwake, OnStart and OnUpdate are not Unity message names, so
/// they run only when a derived controller calls them. OnDestroy is a real Unity message and runs
/// on its own.
/// </summary>
public class BaseController : MonoBehaviour
{
	/// <summary>
	/// Filled on first use by the CanvasScaler property and reused after that.
	/// </summary>
	private CanvasScaler canvasScaler;

	public AudioClip soundEarnCoins;
	public AudioClip soundOpenClosePopup;

	private Text LabelLevel;
	private Text LabelCoins;

	/// <summary>
	/// Vertical offset that parks popups and overlays above the visible area. Popups start here
	/// when opened, tween down to 0, and tween back here when closed; hidden overlays are shifted
	/// by the same amount.
	/// </summary>
	private const int POPUP_START_Y = 2000;

	/// <summary>
	/// Seconds for the slide-in tween in OpenPopup; POPUP_HIDE_TIME is the slide-out in ClosePopup.
	/// </summary>
	private const float POPUP_SHOW_TIME = 0.65f;
	private const float POPUP_HIDE_TIME = 0.5f;

	public const float COINS_ANIMATION_TIME = 1.0f;
	public const float SHUFFLE_LETTER_TIME = 1.0f;
	public const float MIN_LEVELS_RATE_GAME = 50.0f;

	public Sprite euroSymbolSprite;
	public Sprite dollarSymbolSprite;

	public const string POPUP_SETTINGS = "SettingsPopup";
	public const string POPUP_SHOP = "ShopPopup";
	public const string POPUP_FIRST_WEEK_DAILY_REWARD = "FirstWeekDailyRewardPopup";
	public const string POPUP_DAILY_REWARD = "DailyRewardPopup";

	public const string POPUP_ASK_RATE = "AskRatePopup";
	public const string POPUP_ALL_LEVELS_COMPLETED = "AllLevelsCompletedPopup";
	public const string POPUP_HIDDEN_WORDS = "HiddenWordsPopup";
	public const string POPUP_HIDDEN_WORDS_MATCH = "HiddenWordsMatchPopup";
	public const string POPUP_HELP = "HelpPopup";
	public const string POPUP_HELP_MATCH = "HelpMatchPopup";
	public const string POPUP_LEVEL_COMPLETED = "LevelCompletedPopup";
	public const string POPUP_MATCH_COMPLETED = "MatchCompletedPopup";
	public const string POPUP_MISSING_WORD = "MissingWordPopup";
	public const string POPUP_SUGGEST_REWARDED_VIDEO = "SuggestRewardedVideoPopup";
	public const string POPUP_GOOGLE_PLAY = "GooglePlayPopup";
	public const string POPUP_ACHIEVEMENT_COMPLETED = "AchievementCompletedPopup";
	public const string POPUP_ASK_OFFER_PACK = "AskOfferPackPopup";
	public const string POPUP_ASK_SUPER_OFFER_PACK = "AskSuperOfferPackPopup";

	public const string POPUP_CONSENT = "ConsentPopup";
	public const string POPUP_CONSENT1 = "ConsentPopup1";
	public const string POPUP_CONSENT2 = "ConsentPopup2";

	public const string POPUP_ACCEPT_DECLINE_INVITATION = "AcceptDeclineInvitationPopup";

	/// <summary>
	/// Name of the popup treated as open, or null. Only one name is kept, so opening a second popup
	/// overwrites it, and any ClosePopup call sets it back to null whatever name is passed.
	/// </summary>
	protected string currentPopupPrefabName = null;

	private Button btnLanguage;

	private bool _automaticFirstShow;

	/// <summary>
	/// Maps a prefab name to its single instance for this controller. Reusing the instance means
	/// each popup's button listeners are attached only once.
	/// </summary>
	private Dictionary<string, GameObject> dPopups = new Dictionary<string, GameObject>();

	/// <summary>
	/// Looks up the scaler on the first Canvas found and caches it. If none is found the field
	/// stays null and the search runs again on the next access.
	/// </summary>
	private UnityEngine.UI.CanvasScaler CanvasScaler
	{
		get
		{
			if (this.canvasScaler == null)
			{
				this.canvasScaler = UnityEngine.Object.FindObjectOfType<Canvas>().GetComponentInParent<UnityEngine.UI.CanvasScaler>();
			}
			return this.canvasScaler;
		}
	}

	/// <summary>
	/// Ratio of the scaler's reference resolution to the real screen size. For example, a 1080x1920
	/// reference on a 540x960 screen gives (2, 2). Without a scaler it returns (1, 1).
	/// </summary>
	protected UnityEngine.Vector2 ScreenScale
	{
		get
		{
			if (this.CanvasScaler)
			{
				return new UnityEngine.Vector2(this.CanvasScaler.referenceResolution.x / Screen.width, this.CanvasScaler.referenceResolution.y / Screen.height);
			}
			return UnityEngine.Vector2.one;
		}
	}

	protected bool PopupVisible
	{
		get
		{
			return this.currentPopupPrefabName != null;
		}
	}

	/// <summary>
	/// Creates and caches the popup ahead of time so the first OpenPopup does not pay for
	/// instantiation; does nothing if it is already cached.
	/// </summary>
	protected void PreLoadPopup(string popupPrefabName)
	{
		if(!this.dPopups.ContainsKey(popupPrefabName))
		{
			this.GetPopup(popupPrefabName);
		}
	}

	/// <summary>
	/// Until the consent choice has been recorded, the consent check runs on every start. After
	/// that, analytics is initialised only when the privacy policy was accepted, so rejecting
	/// leaves analytics off.
	/// </summary>
	private void CheckPrivacyPolicyConsent()
	{
		if (!GameStateScript.Instance.GameState.ConsentDone)
		{
			UtilityScript.CheckConsent("YOUR_PUBLISHER_ID", "YOUR_TEST_DEVICE_ID", "https://privacy.example/privacy-policy/");
		} 
		else if (GameStateScript.Instance.GameState.PrivacyPolicyAccepted)
		{
			SingletonController.Instance.InitializeGameAnalytics();
		}
	}

	/// <summary>
	/// Opens the first consent popup with no setup. Its close button (btnCloseConsentPopup1) leads
	/// straight into the second popup.
	/// </summary>
	public void OpenConsentPopup1()
	{
		OpenPopup(POPUP_CONSENT1, 
		delegate (GameObject popup) {
		}, 
		delegate (GameObject popup) {
		});
	}

	public void OpenConsentPopup2()
	{
		OpenPopup(POPUP_CONSENT2, 
		delegate(GameObject popup) {
		}, 
		delegate(GameObject popup) {
		});
	}

	protected void CloseConsentPopup1()
	{
		ClosePopup(POPUP_CONSENT1);
	}

	protected void CloseConsentPopup2()
	{
		ClosePopup(POPUP_CONSENT2);
	}

	/// <summary>
	/// Hooks every Button in the scene to OnButtonClick, then picks how the canvas scales for the
	/// device's aspect ratio.
	/// </summary>
	protected void OnAwake()
	{
		Button[] allButtons = UnityEngine.Object.FindObjectsOfType<Button>();
		foreach (Button oButton in allButtons)
		{
			// The foreach variable is a new variable on each pass, so each lambda reports its own
			// button.
			oButton.onClick.AddListener(() => OnButtonClick(oButton));
		}

		// Height divided by width below about 5:3 (for example a 1536x2048 tablet, ratio 1.33)
		// makes the canvas match height (1.0). Taller screens such as 1080x1920 (ratio 1.78) match
		// width (0.0).
		if ((float)Screen.height / Screen.width < 1.6666666f)
			CanvasScaler.matchWidthOrHeight = 1.0f;
		else
			CanvasScaler.matchWidthOrHeight = 0.0f;
	}

	/// <summary>
	/// Shows the super-offer popup at most once an hour. The time is stored as ticks, so a stored
	/// value of 0 means year 1 and the first check always passes.
	/// </summary>
	private void CheckSuperOfferPackPopup()
	{
		DateTime oLastDate = new DateTime(GameStateScript.Instance.GameState.LastDateAndTimeAskSuperOfferPack);
		if(DateTime.Now.Subtract(oLastDate).TotalHours >= 1.0f)
		{
			// The time is saved before the popup opens, so the hour counts from this showing even
			// if the popup is never dismissed.
			GameStateScript.Instance.GameState.LastDateAndTimeAskSuperOfferPack = DateTime.Now.Ticks;
			GameStateScript.Instance.SaveGameState();

			OpenPopup(POPUP_ASK_SUPER_OFFER_PACK,
			delegate(GameObject popup) {
				GameObject gameObject = UtilityScript.FindGameObject(popup, "lblDiscountPercentage");
				Text text = gameObject.GetComponent<Text>();
				text.text = string.Format(GameStateScript.Instance.GetText("msgDiscountPercentage"), "90%");
			}, 
			delegate(GameObject popup) {
			});
		}
	}
		
	/// <summary>
	/// Radius of the letter layout, growing by 5 per letter from 160 for 3 letters up to 175 for 6.
	/// Any other length, shorter or longer, gets 180.
	/// </summary>
	protected float GetLettersRadius(int length)
	{
		switch (length)
		{
			case 3:
				return 160.0f;
			case 4:
				return 165.0f;
			case 5:
				return 170.0f;
			case 6:
				return 175.0f;
			default:
				return 180.0f;
		}
	}

	/// <summary>
	/// Fills the level and coin labels and the localised texts before the consent check. Accepting
	/// consent can then initialise analytics against a screen that is already drawn.
	/// </summary>
	protected void OnStart()
	{
		this.RefreshLevelAndCoins();
		this.RefreshLanguageUI();
		this.CheckPrivacyPolicyConsent();
	}

	public void PlayEarnCoinSound()
	{
		StartCoroutine(PlayEarnCoinSoundCoroutine());
	}

	/// <summary>
	/// Waits one frame before playing the coin sound.
	/// </summary>
	private IEnumerator PlayEarnCoinSoundCoroutine()
	{
		yield return null;
		UtilityScript.PlaySoundEffect(soundEarnCoins);
	}

	public void PlayOpenClosePopupSound()
	{
		UtilityScript.PlaySoundEffect(soundOpenClosePopup);
	}

	/// <summary>
	/// Pulses a panel between the popup-button scale and 1.0 for 15 steps of 0.35 s each, about
	/// 5.25 s in total. Any running tweens on it are paused first so they don't fight the pulse.
	/// </summary>
	protected IEnumerator ShowSinglePopupAnimation(GameObject gameObject)
	{
		float duration = 0.35f;
		Uween.FluentSyntax.PauseTweens(gameObject);
		// Even steps scale up and odd steps scale back, so 15 steps end on a scale-up. The reset
		// below puts the final scale back to exactly 1.
		for(int t = 0; t < 15; t++)
		{
			if(t % 2 == 0)
			{
				Uween.Back.EaseOutBack(Uween.TweenSXY.Add(gameObject, duration, GameStateScript.ScaleToButtonPopup));
			}
			else
			{
				Uween.Back.EaseOutBack(Uween.TweenSXY.Add(gameObject, duration, 1.0f));
			}
			yield return new WaitForSeconds(duration);
		}
		Uween.FluentSyntax.PauseTweens(gameObject);
		gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
	}

	/// <summary>
	/// Fills the message with the inviter's display name. GameStateScript.Instance.oInvitation must
	/// be set before this is called.
	/// </summary>
	public void OpenAcceptDeclineInvitationPopup()
	{
		OpenPopup(POPUP_ACCEPT_DECLINE_INVITATION, 
		delegate (GameObject popup) {
			Text lblMessage = UtilityScript.FindGameObject(popup, "lblMessage").GetComponent<Text>();
			lblMessage.text = string.Format(GameStateScript.Instance.GetText("lblAskChallengeAcceptDecline"), GameStateScript.Instance.oInvitation.Inviter.DisplayName);
		}, 
		delegate (GameObject popup) {
		});
	}

	/// <summary>
	/// Shows the match summary: difficulty, winner, each side's word and point totals, and a row
	/// per found word. It also decides whether the rematch or rewarded-video button is offered.
	/// </summary>
	public void OpenMatchCompleted()
	{
		// Any popup already open is closed first because only one popup name can be tracked.
		if (this.IsAnyPopupOpen())
		{
			this.ClosePopup(currentPopupPrefabName);
		}

		MatchStateEntity matchState = GameStateScript.Instance.GetCurrentMatchState();
		TurnBasedMatch match = GameStateScript.Instance.GetCurrentMatch();

		OpenPopup(POPUP_MATCH_COMPLETED,
			delegate (GameObject popup)
			{
				// Index into each word's Found array for the local player and for the opponent.
				// The opponent index is checked for -1 further down.
				int p1Index = GameStateScript.Instance.GetParticipantIdIndex(matchState, GameStateScript.Instance.GetCurrentParticipantId());
				int p2Index = GameStateScript.Instance.GetParticipantIdIndex(matchState, GameStateScript.Instance.GetOpponentParticipantId());

				int p1TotalWords, p1TotalPoints, p2TotalPoints, p2TotalWords;

				GameObject gameObject;

				gameObject = UtilityScript.FindGameObject(popup, "btnRematch");
				// Rematch is offered only once the match status is Complete.
				gameObject.SetActive(match.Status == TurnBasedMatch.MatchStatus.Complete);

				Text lblDifficulty = UtilityScript.FindGameObject(popup, "lblDifficulty").GetComponent<Text>();
				if (matchState.Automatch)
				{
					// Difficulty comes from the variant modulo 3: 0 is easy, 1 is medium, 2 is
					// hard (for example variant 5 shows hard). A negative variant gives a negative
					// remainder, so no case matches and the label keeps its prefab text.
					switch (matchState.Variant % 3)
					{
						case 0:
							lblDifficulty.text = GameStateScript.Instance.GetText("lblLevel") + " : " + GameStateScript.Instance.GetText("lblEasy");
							break;
						case 1:
							lblDifficulty.text = GameStateScript.Instance.GetText("lblLevel") + " : " + GameStateScript.Instance.GetText("lblMedium");
							break;
						case 2:
							lblDifficulty.text = GameStateScript.Instance.GetText("lblLevel") + " : " + GameStateScript.Instance.GetText("lblHard");
							break;
					}
				}
				else
				{
					lblDifficulty.gameObject.SetActive(false);
				}

				// Fills both players' word and point totals through out parameters and returns who
				// won.
				WinnerEnum oWinner = GameStateScript.Instance.GetMatchResult(out p1TotalWords, out p1TotalPoints, out p2TotalWords, out p2TotalPoints);

				Text lblYourTotalWords = UtilityScript.FindGameObject(popup, "lblYourTotalWords").GetComponent<Text>();
				lblYourTotalWords.text = string.Format(GameStateScript.Instance.GetText("lblWords"), p1TotalWords);

				Text lblYourTotalPoints = UtilityScript.FindGameObject(popup, "lblYourTotalPoints").GetComponent<Text>();
				lblYourTotalPoints.text = p1TotalPoints.ToString();

				Text lblOpponentTotalWords = UtilityScript.FindGameObject(popup, "lblOpponentTotalWords").GetComponent<Text>();
				Text lblOpponentTotalPoints = UtilityScript.FindGameObject(popup, "lblOpponentTotalPoints").GetComponent<Text>();

				// The turn-completed text stays as the result if the winner value matches none of
				// the cases.
				string result = GameStateScript.Instance.GetText("lblTurnCompleted");
				switch (oWinner)
				{
					case WinnerEnum.Pending:
						result = GameStateScript.Instance.GetText("lblPending");
						break;
					case WinnerEnum.Tie:
						result = GameStateScript.Instance.GetText("lblTie");
						break;
					case WinnerEnum.You:
						result = GameStateScript.Instance.GetText("lblYouWin");
						break;
					case WinnerEnum.Opponent:
						result = GameStateScript.Instance.GetText("lblYouLose");
						break;
				}

				Text lblTurnCompleted = UtilityScript.FindGameObject(popup, "lblTurnCompleted").GetComponent<Text>();
				lblTurnCompleted.text = result;

				// While the result is pending the opponent's totals are hidden: words show the
				// pending text and points are left blank.
				if (oWinner != WinnerEnum.Pending)
				{
					lblOpponentTotalWords.text = string.Format(GameStateScript.Instance.GetText("lblWords"), p2TotalWords);
					lblOpponentTotalPoints.text = p2TotalPoints.ToString();
				}
				else
				{
					lblOpponentTotalWords.text = GameStateScript.Instance.GetText("lblPending");
					lblOpponentTotalPoints.text = string.Empty;
				}

				GameObject pnlResultsList = UtilityScript.FindGameObject(popup, "pnlResultsList");

				// Words found by either player, longest first. A word listed more than once in
				// matchState.Words yields more than one row.
				List<string> words = matchState.Words
					.Where(x => x.Found[0] || x.Found[1])
					.Select(x => x.Word)
					.OrderByDescending(x => x.Length)
					.ToList();

				GameObject pnlResultItem = Resources.Load<GameObject>("Prefabs/pnlResultItem");
				foreach (string word in words)
				{
					GameObject itemResultObject = UnityEngine.Object.Instantiate(pnlResultItem, pnlResultsList.transform, false);

					Text lblYourWord = UtilityScript.FindGameObject(itemResultObject, "lblYourWord").GetComponent<Text>();
					Text lblYourPoints = UtilityScript.FindGameObject(itemResultObject, "lblYourPoints").GetComponent<Text>();
					Text lblOpponentPoints = UtilityScript.FindGameObject(itemResultObject, "lblOpponentPoints").GetComponent<Text>();
					Text lblOpponentWord = UtilityScript.FindGameObject(itemResultObject, "lblOpponentWord").GetComponent<Text>();

					int wordPoints = GameStateScript.Instance.CalculatePointsWord(word);
					// A player scores the word's full points if any entry for that word is marked
					// found by them, otherwise "0".
					int p1Count = matchState.Words.Count(x => x.Word == word && x.Found[p1Index]);

					lblYourWord.text = word;
					lblYourPoints.text = p1Count > 0 ? wordPoints.ToString() : "0";

					lblOpponentWord.text = word;
					// With no opponent index the opponent points label keeps its prefab text.
					if (p2Index != -1)
					{
						int p2Count = matchState.Words.Count(x => x.Word == word && x.Found[p2Index]);
						lblOpponentPoints.text = p2Count > 0 ? wordPoints.ToString() : "0";
					}
				}

				Vector2 size = pnlResultsList.transform.GetComponent<RectTransform>().sizeDelta;
				// The list is sized at 45 units per row, so 6 words give a height of 270.
				pnlResultsList.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, words.Count * 45);

				// btnShowVideoRewardedMatch
				if (DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastCountRewardedVideosResetDateAndTime)).TotalHours >= 24)
				{
					// Runs when 24 hours or more have passed since the last reset. The daily video
					// counter is zeroed and saved before availability is worked out below.
					GameStateScript.Instance.GameState.CountRewardedVideos = 0;
					GameStateScript.Instance.GameState.LastCountRewardedVideosResetDateAndTime = DateTime.Now.Ticks;
					GameStateScript.Instance.SaveGameState();
				}

				GameObject btnShowVideoRewardedMatch = UtilityScript.FindGameObject(popup, "btnShowVideoRewardedMatch");
				TimeSpan oTimeSpan = DateTime.Now.Subtract(new DateTime(GameStateScript.Instance.GameState.LastRewardedVideoDateAndTime));
				// The video is offered only when an ad is ready, coins are at or under the cap,
				// today's count is under the daily maximum, and enough time has passed since
				// the last video.
				bool rewardedVideoAvailable = SingletonController.Instance.RewardedVideoAvailable &&
					GameStateScript.Instance.GameState.CurrentCoins <= GameStateScript.MAX_COINS_FOR_REWARDED_VIDEO &&
					GameStateScript.Instance.GameState.CountRewardedVideos < GameStateScript.MAX_REWARDED_VIDEOS_PER_DAY &&
					oTimeSpan >= GameStateScript.TIME_BETWEEN_REWARDED_VIDEOS;
				// The video button and the rematch button depend on opposite match states, so at
				// most one of the two is shown.
				btnShowVideoRewardedMatch.SetActive(rewardedVideoAvailable && match.Status != TurnBasedMatch.MatchStatus.Complete);

			},
			delegate (GameObject popup)
			{
			});
	}

	/// <summary>
	/// Syncs the toggles and the language selector with the saved state before the popup slides in.
	/// </summary>
	protected void OpenSettingsPopup()
	{
		this.OpenPopup(POPUP_SETTINGS, 
		delegate (GameObject popup)
		{
			ToggleButtonScript btnSound = UtilityScript.FindGameObject(popup, "btnSound").GetComponent<ToggleButtonScript>();
			btnSound.Checked = GameStateScript.Instance.GameState.SoundEnabled;

			ToggleButtonScript btnNotifications = UtilityScript.FindGameObject(popup, "btnNotifications").GetComponent<ToggleButtonScript>();
			btnNotifications.Checked = GameStateScript.Instance.GameState.NotificationsEnabled;

			MultiImageButton btnLanguage = UtilityScript.FindGameObject(popup, "btnLanguage").GetComponentInChildren<MultiImageButton>();
			btnLanguage.CurrentIndex = this.GetIndexFromCurrentLanguage();

			// Main menu button or quit button
			GameObject goMainMenu = UtilityScript.FindGameObject(popup, "btnMainMenu");
			GameObject goQuit = UtilityScript.FindGameObject(popup, "btnQuit");
			// GetType() matches exact types only, so a class derived from these three would get
			// the quit button instead of the main-menu button.
			if ((this.GetType() == typeof(GameController)) ||
				(this.GetType() == typeof(GameControllerMatch)) ||
				(this.GetType() == typeof(MatchesController)))
			{

				goMainMenu.SetActive(true);
				goQuit.SetActive(false);
			}
			else
			{

				goMainMenu.SetActive(false);
				goQuit.SetActive(true);
			}
		}, 
		delegate (GameObject popup)
		{
		});
	}

	/// <summary>
	/// Index order must match the language selector's images: English 0, Italian 1, German 2,
	/// French 3, Spanish 4. Any other language maps to 0.
	/// </summary>
	private int GetIndexFromCurrentLanguage()
	{
		switch (GameStateScript.Instance.GameState.CurrentLanguage)
		{
			case SystemLanguage.English:
				return 0;

			case SystemLanguage.Italian:
				return 1;

			case SystemLanguage.German:
				return 2;

			case SystemLanguage.French:
				return 3;

			case SystemLanguage.Spanish:
				return 4;

			default:
				return 0;
		}
	}

	protected void CloseSettingsPopup()
	{
		this.ClosePopup(POPUP_SETTINGS);
	}

	/// <summary>
	/// Dispatches on the clicked button's GameObject name. Listeners come from OnAwake for scene
	/// buttons and from GetPopup for popup buttons, so a popup button with a scene button's name
	/// triggers the same action.
	/// </summary>
	protected virtual void OnButtonClick(Button button)
	{
		switch (button.name)
		{
			case "btnShare":

				SingletonController.Instance.ReportFirstInterationIfNeeded("Share");

				Debug.Log("Click Share (Main Screen)");
				SingletonController.Instance.ShareTextAndUrl(GameStateScript.Instance.GetText("msgShareLink"), "https://app-store.example/?store_name=demo-store");
				break;

			case "btnOpenSettings":

				SingletonController.Instance.ReportFirstInterationIfNeeded("OpenSettings");
				OpenSettingsPopup();
				break;

			case "btnCloseSettings":
				CloseSettingsPopup();
				break;

			case "btnSound":
				// Flips the saved flag and persists it straight away; the toggle's own look is set
				// from this flag when settings open.
				GameStateScript.Instance.GameState.SoundEnabled = !GameStateScript.Instance.GameState.SoundEnabled;
				GameStateScript.Instance.SaveGameState();
				break;

			case "btnNotifications":
				GameStateScript.Instance.GameState.NotificationsEnabled = !GameStateScript.Instance.GameState.NotificationsEnabled;
				GameStateScript.Instance.SaveGameState();
				break;

			case "btnEnglish":
			case "btnItalian":
			case "btnGerman":
			case "btnFrench":
			case "btnSpanish":
				// Hides the language panel by moving it to x -800, then applies the choice.
				GameObject pnlSelectLanguage = GameObject.Find("pnlSelectLanguage");
				UtilityScript.ChangePositionX(pnlSelectLanguage.transform, -800);

				// Drops the three-character "btn" prefix, so "btnGerman" becomes "German". An
				// unknown name falls back to English.
				SystemLanguage language = GetSystemLanguageFromValue(button.name.Substring(3));
				ChangeLanguage(language);
				{
					// Relies on this.btnLanguage having been stored by an earlier click on
					// btnLanguage, which is what opens the panel.
					MultiImageButton btnLanguage = this.btnLanguage.GetComponentInChildren<MultiImageButton>();
					btnLanguage.CurrentIndex = GetIndexFromCurrentLanguage();
				}
				break;

			case "btnLanguage":

				// Remembers the button that opened the panel so the selector image can be updated
				// after a language is picked.
				this.btnLanguage = button;

				pnlSelectLanguage = GameObject.Find("pnlSelectLanguage");
				UtilityScript.ChangePositionX(pnlSelectLanguage.transform, 0);
				break;

			case "btnOpenShop":

				SingletonController.Instance.ReportFirstInterationIfNeeded("OpenShop");
				OpenShopPopup(false);
				break;

			case "btnCloseShop":
				CloseShopPopup();
				break;

			case "btnSmallPackOfferPack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDSmallPackOfferPackCoins);
				CloseShopPopup();
				break;

			case "btnSmallPack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDSmallPackCoins);
				CloseShopPopup();
				break;

			case "btnMediumPack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDMediumPackCoins);
				CloseShopPopup();
				break;

			case "btnLargePack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDLargePackCoins);
				CloseShopPopup();
				break;

			case "btnSuperOfferPack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDSmallPackOfferPackCoins);
				// The same purchase can start from the shop or from the ask popup, so only
				// whichever one is current is closed.
				if(IsPopupOpen(POPUP_SHOP))
				{
					this.CloseShopPopup();
				}
				else if(IsPopupOpen(POPUP_ASK_SUPER_OFFER_PACK))
				{
					this.ClosePopup(POPUP_ASK_SUPER_OFFER_PACK);
				}
				break;

			case "btnOfferPack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDOfferPackCoins);
				if(IsPopupOpen(POPUP_SHOP))
				{
					this.CloseShopPopup();
				}
				else if(IsPopupOpen(POPUP_ASK_OFFER_PACK))
				{
					this.ClosePopup(POPUP_ASK_OFFER_PACK);
				}
				break;

			case "btnXLargePack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDXLargePackCoins);
				CloseShopPopup();
				break;

			case "btnXXLargePack":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDXXLargePackCoins);
				CloseShopPopup();
				break;

			case "btnRemoveAds":
				SingletonController.Instance.BuyProductID(SingletonController.kProductIDRemoveAds);
				CloseShopPopup();
				break;

			case "btnRate":
				ShowMarketForRating();
				break;

			case "btnMainMenu":
				BackButtonAction();
				break;

			case "btnQuit":
				QuitGame();
				break;

			case "btnShowHelp":

				SingletonController.Instance.ReportFirstInterationIfNeeded("ShowHelp");
				OpenHelpPopup(false);
				break;

			case "btnCloseHelp":
				// Both help popups share this close button. If the plain help popup is not
				// current, the match help popup is closed.
				if (IsPopupOpen(POPUP_HELP))
				{
					this.ClosePopup(POPUP_HELP);
				}
				else
				{
					this.ClosePopup(POPUP_HELP_MATCH);
				}
				break;

			case "btnShowDemoVideo":
				// Opens a demo video chosen by the current language. English and any unlisted
				// language use the last link.
				if(GameStateScript.Instance.GameState.CurrentLanguage == SystemLanguage.Italian)
				{
					Application.OpenURL("https://www.youtube.com/watch?v=s9rNr_0F97E");
				}
				else if(GameStateScript.Instance.GameState.CurrentLanguage == SystemLanguage.German)
				{
					Application.OpenURL("https://www.youtube.com/watch?v=53MPpxf7G6Y");
				}
				else if(GameStateScript.Instance.GameState.CurrentLanguage == SystemLanguage.Spanish)
				{
					Application.OpenURL("https://www.youtube.com/watch?v=sNKZ3935bMs");
				}
				else if(GameStateScript.Instance.GameState.CurrentLanguage == SystemLanguage.French)
				{
					Application.OpenURL("https://www.youtube.com/watch?v=GS9KnZ9PRhc");
				}
				else
				{
					Application.OpenURL("https://www.youtube.com/watch?v=gIZFE5ik3rM");
				}
				break;

			case "btnSignout":
				// Sign-out and the two Play Games screens act only for an authenticated user. The
				// Google Play popup is closed in every case.
				if (Social.localUser.authenticated)
				{
					((PlayGamesPlatform)Social.Active).SignOut();
				}
				ClosePopup(POPUP_GOOGLE_PLAY);
				break;

			case "btnAchievements":
				if (Social.localUser.authenticated)
				{
					Social.ShowAchievementsUI();
				}
				ClosePopup(POPUP_GOOGLE_PLAY);
				break;

			case "btnLeaderboard":
				if (Social.localUser.authenticated)
				{
					string leaderBoardId = SingletonController.Instance.GetLeaderboardId();
					((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(leaderBoardId);
				}
				ClosePopup(POPUP_GOOGLE_PLAY);
				break;

			case "btnCloseAskSuperOfferPack":
				this.ClosePopup(POPUP_ASK_SUPER_OFFER_PACK);
				break;

			case "btnCloseAskOfferPack":
				this.ClosePopup(POPUP_ASK_OFFER_PACK);
				break;

			case "btnPrivacyPolicy":
				Application.OpenURL("https://privacy.example/privacy-policy/");
				break;

			case "btnCloseMatchCompleted":
			// All three buttons close the summary and load the matches screen, then do their own
			// action: show a rewarded video, start a rematch, or maybe show an interstitial.
			case "btnShowVideoRewardedMatch":
			case "btnRematch":

				this.CloseMatchCompleted();

				SceneManager.LoadScene("MatchesScreen");

				if (button.name == "btnShowVideoRewardedMatch")
				{
					SingletonController.Instance.ShowRewardBasedVideo("Match Completed");
				}
				else if (button.name == "btnRematch")
				{
					GameStateScript.Instance.Rematch();
				}
				else
				{
					SingletonController.Instance.MaybeShowInterstitial();
				}
				break;

			case "btnAcceptInvitation":

				// The invitation is answered, dropped from the list and cleared. A
				// MatchesController then redraws its grid to match.
				GameStateScript.Instance.AcceptInvitation(GameStateScript.Instance.oInvitation);
				GameStateScript.Instance.AllInvitations.Remove(GameStateScript.Instance.oInvitation);
				GameStateScript.Instance.oInvitation = null;

				if(this is MatchesController) ((MatchesController)this).RefreshInvitationsMatchesGrid();
				ClosePopup(POPUP_ACCEPT_DECLINE_INVITATION);

				Debug.Log("Accept Invitation");
				break;

			case "btnDeclineInvitation":

				GameStateScript.Instance.DeclineInvitation(GameStateScript.Instance.oInvitation);
				GameStateScript.Instance.AllInvitations.Remove(GameStateScript.Instance.oInvitation);
				GameStateScript.Instance.oInvitation = null;

				if(this is MatchesController) ((MatchesController)this).RefreshInvitationsMatchesGrid();
				ClosePopup(POPUP_ACCEPT_DECLINE_INVITATION);

				Debug.Log("Decline Invitation");
				break;

			// Closing the first consent popup always leads into the second.
			case "btnCloseConsentPopup1":
				this.CloseConsentPopup1();
				this.OpenConsentPopup2();
				break;

			// Records consent and acceptance and saves them, then starts analytics.
			// CheckPrivacyPolicyConsent will not ask again on later starts.
			case "btnAcceptAndContinue":
				Debug.Log("Personalized ads accepted");
				this.ClosePopup(currentPopupPrefabName);
				GameStateScript.Instance.GameState.ConsentDone = true;
				GameStateScript.Instance.GameState.PrivacyPolicyAccepted = true;
				GameStateScript.Instance.SaveGameState();
				SingletonController.Instance.InitializeGameAnalytics();
				break;

			// Records consent as done but not accepted. Analytics is not started here or by
			// CheckPrivacyPolicyConsent afterwards.
			case "btnRejectAndContinue":
				Debug.Log("Personalized ads rejected");
				this.ClosePopup(currentPopupPrefabName);
				GameStateScript.Instance.GameState.ConsentDone = true;
				GameStateScript.Instance.GameState.PrivacyPolicyAccepted = false;
				GameStateScript.Instance.SaveGameState();
				break;
		}
	}

	/// <summary>
	/// Shared by the Escape key and btnMainMenu. A match returns to the matches screen and leaves
	/// the match, the main screen quits, and any other screen goes to the main menu.
	/// </summary>
	private void BackButtonAction()
	{
		if (this.GetType() == typeof(GameControllerMatch))
		{
			SceneManager.LoadScene("MatchesScreen");
			GameStateScript.Instance.LeaveMatch();
		}
		else if (this.GetType() == typeof(MainController))
		{
			QuitGame();
		}
		else
		{
			this.GoMainMenu();
		}
	}

	private static void QuitGame()
	{
		// Ends the app by killing the current process.
		System.Diagnostics.Process.GetCurrentProcess().Kill();
	}

	private void CloseMatchCompleted()
	{
		this.ClosePopup(POPUP_MATCH_COMPLETED, 
		delegate() {
		});
	}

	/// <summary>
	/// Closes the match summary and runs callback when the slide-out ends.
	/// </summary>
	private void CloseMatchCompleted(Action callback)
	{
		this.ClosePopup(POPUP_MATCH_COMPLETED, callback);
	}

	/// <summary>
	/// Saves the new language, redraws every localised text and the labels, and reloads the game
	/// scene when on GameController.
	/// </summary>
	private void ChangeLanguage(SystemLanguage language)
	{

		GameStateScript.Instance.ChangeCurrentLanguage(language);
		GameStateScript.Instance.SaveGameState();

		RefreshLanguageUI();
		RefreshLevelAndCoins();

		if (this.GetType() == typeof(GameController))
		{
			SceneManager.LoadScene("GameScreen");
		}
	}

	private SystemLanguage GetSystemLanguageFromValue(string value)
	{
		switch(value)
		{
			case "English":
				return SystemLanguage.English;

			case "Italian":
				return SystemLanguage.Italian;

			case "German":
				return SystemLanguage.German;

			case "French":
				return SystemLanguage.French;

			case "Spanish":
				return SystemLanguage.Spanish;

			default:
				return SystemLanguage.English;
		}
	}

	protected void OpenHelpPopup(bool automaticFirstShow)
	{
		this.OpenPopup(POPUP_HELP, 
		delegate (GameObject popup)
		{
		}, 
		delegate (GameObject popup)
		{

		});
	}

	protected static void ShowMarketForRating()
	{
		Application.OpenURL("https://app-store.example/?store_name=demo-store");
	}

	protected void GoMainMenu()
	{
		SceneManager.LoadScene("MainScreen");
	}

	private void RefreshLanguageUI()
	{
		// Sets each Text that carries a LocalizationUIText to the string for its key.
		// FindObjectsOfType skips inactive objects, so texts on hidden children are not updated
		// here.
		Text[] texts = FindObjectsOfType<Text>();
		foreach (Text text in texts)
		{
			LocalizationUIText localizationUIText = text.GetComponent<LocalizationUIText>();
			if (localizationUIText != null)
			{
				text.text = GameStateScript.Instance.GetText(localizationUIText.key);
			}
		}
	}

	protected void OnUpdate()
	{
		// Escape, which is also Android's back button, uses the same path as the main-menu button.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.BackButtonAction();
		}
	}

	/// <summary>
	/// Removes every onClick listener from every Button found when this controller is destroyed,
	/// not only the ones added here.
	/// </summary>
	private void OnDestroy()
	{
		Button[] allButtons = FindObjectsOfType<Button>();
		foreach (Button oButton in allButtons)
		{
			oButton.onClick.RemoveAllListeners();
		}
	}

	public void RefreshLevelAndCoins()
	{
		// Does nothing until GameStateScript and both of its state objects exist.
		if (GameStateScript.Instance != null && GameStateScript.Instance.GameStateByLanguage != null && GameStateScript.Instance.GameState != null)
		{
			if (this.GetType() != typeof(GameControllerMatch))
			{
				this.LabelLevel = GameObject.Find("LabelLevel").GetComponent<Text>();
				// The level is stored 0-based and shown 1-based, so index 0 displays "1".
				this.LabelLevel.text = (GameStateScript.Instance.GameStateByLanguage.CurrentLevelIndex + 1).ToString();
			}
			this.LabelCoins = GameObject.Find("LabelCoins").GetComponent<Text>();
			this.LabelCoins.text = GameStateScript.Instance.GameState.CurrentCoins.ToString();
		}
	}

	/// <summary>
	/// Finds the overlay by tag and creates it under Canvas the first time it is shown. Hiding
	/// moves it up by POPUP_START_Y instead of destroying it, so later shows reuse it.
	/// </summary>
	private void ShowHideGrayoutBackground(bool show)
	{
		GameObject grayoutBackground = GameObject.FindGameObjectWithTag("GrayoutBackground");
		if(show)
		{
			if(grayoutBackground == null)
			{
				grayoutBackground = Instantiate(Resources.Load<GameObject>("Prefabs/GrayoutBackground"));
				grayoutBackground.transform.SetParent(GameObject.Find("Canvas").transform, false); 
			}
			RectTransform rectTransform = grayoutBackground.transform as RectTransform;
			rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
			rectTransform.offsetMin = new Vector2(0.0f, 0.0f);
			rectTransform.offsetMax = new Vector2(0.0f, 0.0f);
		}
		else
		{
			RectTransform rectTransform = grayoutBackground.transform as RectTransform;
			// Hiding shifts both offsets by the same amount, keeping the overlay's size but
			// placing it off-screen.
			rectTransform.offsetMin = new Vector2(0.0f, POPUP_START_Y);
			rectTransform.offsetMax = new Vector2(0.0f, POPUP_START_Y);
		}
	}

	/// <summary>
	/// Same scheme as the grey overlay. Hiding does nothing when no please-wait object exists yet.
	/// </summary>
	private void ShowHidePleaseWait(bool show)
	{
		GameObject pleaseWait = GameObject.FindGameObjectWithTag("PleaseWait");
		if(show)
		{
			if(pleaseWait == null)
			{
				pleaseWait = Instantiate(Resources.Load<GameObject>("Prefabs/PleaseWait"));
				pleaseWait.transform.SetParent(GameObject.Find("Canvas").transform, false); 
			}
			RectTransform rectTransform = pleaseWait.transform as RectTransform;
			rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
			rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
			rectTransform.offsetMin = new Vector2(0.0f, 0.0f);
			rectTransform.offsetMax = new Vector2(0.0f, 0.0f);
		}
		else if(pleaseWait != null)
		{
			RectTransform rectTransform = pleaseWait.transform as RectTransform;
			rectTransform.offsetMin = new Vector2(0.0f, POPUP_START_Y);
			rectTransform.offsetMax = new Vector2(0.0f, POPUP_START_Y);
		}
	}

	/// <summary>
	/// Shows the overlay, gets or creates the popup, localises its texts, runs beforeAnimCallback,
	/// then slides the popup down from POPUP_START_Y to (0, 0) over 0.65 s and runs
	/// afterAnimCallback when the tween ends.
	/// </summary>
	protected void OpenPopup(string popupPrefabName, Action<GameObject> beforeAnimCallback, Action<GameObject> afterAnimCallback)
	{
		this.ShowHideGrayoutBackground(true);

		// Load Popup
		GameObject popup = GetPopup(popupPrefabName);

		// Refresh localization
		this.RefreshLanguageUI();

		// Before animation callback
		if (beforeAnimCallback != null)
		{
			// Runs after localisation, so texts set here replace the localised defaults rather
			// than being overwritten by them.
			beforeAnimCallback(popup);
		}

		// Show Popup
		this.currentPopupPrefabName = popupPrefabName;
		// The popup is placed at x 0 and at the off-screen start height before the tween, undoing
		// the x -2000 parking from GetPopup.
		UtilityScript.ChangePositionY(popup.transform, POPUP_START_Y);
		UtilityScript.ChangePositionX(popup.transform, 0);
		this.PlayOpenClosePopupSound();

		// EaseOutBack overshoots slightly before settling at (0, 0).
		Uween.Back.EaseOutBack(Uween.TweenXY.Add(popup, POPUP_SHOW_TIME, 0.0f, 0.0f)).Then(delegate()
		{
			// After animation callback
			if (afterAnimCallback != null)
			{
				afterAnimCallback(popup);
			}
		});
	}

	/// <summary>
	/// Returns the cached instance or loads "PopupPrefabs/" plus the name from Resources, parents
	/// it to the Canvas and caches it. Listeners are attached only on creation, so reused popups
	/// are not wired twice.
	/// </summary>
	private GameObject GetPopup(string popupPrefabName)
	{
		GameObject pPopup;
		if(!this.dPopups.TryGetValue(popupPrefabName, out pPopup))
		{
			pPopup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PopupPrefabs/" + popupPrefabName));
			pPopup.transform.SetParent(GameObject.Find("Canvas").transform, false);
			// Move outside the screen
			UtilityScript.ChangePositionX(pPopup.transform, -2000);
			// Before this point the new popup has been moved to x -2000 so it stays out of view
			// until OpenPopup positions it.
			this.dPopups.Add(popupPrefabName, pPopup);

			Button[] buttons = pPopup.GetComponentsInChildren<Button>();
			foreach (Button button in buttons)
			{
				button.onClick.AddListener(() => OnButtonClick(button));
			}
		}

		return pPopup;
	}

	/// <summary>
	/// Runs value when it is an Action; any other value, including null, does nothing.
	/// </summary>
	public void OnOpenPopupComplete(object value)
	{
		Action action = value as Action;
		if (action != null)
		{
			action();
		}
	}

	public bool IsAnyPopupOpen()
	{
		return this.currentPopupPrefabName != null;
	}

	/// <summary>
	/// True only for the exact name of the popup currently tracked, and for null when no popup is
	/// tracked.
	/// </summary>
	public bool IsPopupOpen(string popupPrefabName)
	{
		return popupPrefabName == this.currentPopupPrefabName;
	}

	public void ClosePopup(string popupPrefabName)
	{
		this.ClosePopup(popupPrefabName, 
		delegate() {
		});
	}

	/// <summary>
	/// Clears the tracked name, then slides the named popup back up to POPUP_START_Y over 0.5 s and
	/// runs callback at the end. For an empty or uncached name there is no animation and callback
	/// never runs. The overlay is hidden straight away in every case, without waiting for the
	/// slide.
	/// </summary>
	protected void ClosePopup(string popupPrefabName, Action callback)
	{
		this.currentPopupPrefabName = null;

		GameObject pPopup;
		if (!string.IsNullOrEmpty(popupPrefabName) && this.dPopups.TryGetValue(popupPrefabName, out pPopup))
		{
			this.PlayOpenClosePopupSound();
			// Pausing first stops an unfinished slide-in from fighting the slide-out.
			Uween.FluentSyntax.PauseTweens(pPopup);
			Uween.Back.EaseOutBack(Uween.TweenXY.Add(pPopup, POPUP_HIDE_TIME, 0.0f, POPUP_START_Y)).Then(delegate()
			{
				if (callback != null)
				{
					callback();
				}
			});
		}

		this.ShowHideGrayoutBackground(false);
	}

	public void OnClosePopupComplete(object value)
	{
		Action action = value as Action;
		if (action != null)
		{
			action();
		}
	}

	public void OpenPleaseWait()
	{
		this.ShowHidePleaseWait(true);
	}

	public void ClosePleaseWait()
	{
		this.ShowHidePleaseWait(false);
	}

	/// <summary>
	/// Stores whether the shop was opened automatically, then sets which packs are shown before the
	/// popup slides in.
	/// </summary>
	protected void OpenShopPopup(bool automatic)
	{
		// Data stored in singleton for later use
		if (SingletonController.Instance != null)
		{
			SingletonController.Instance.ShopPopupAutomatic = automatic;
		}

		OpenPopup(POPUP_SHOP,
		delegate (GameObject popup)
		{
			GameObject btnRestorePurchases;
			btnRestorePurchases = UtilityScript.FindGameObject(popup, "btnRestorePurchases");
			btnRestorePurchases.SetActive(false);

			GameObject pnlSmallPack = UtilityScript.FindGameObject(popup, "pnlSmallPack");
			pnlSmallPack.SetActive(false);

			GameObject pnlSmallPackOfferPack = UtilityScript.FindGameObject(popup, "pnlSmallPackOfferPack");
			// The super-offer panel pulses for about 5 s while the shop is open.
			StartCoroutine(ShowSinglePopupAnimation(pnlSmallPackOfferPack));

			GameObject pnlOfferPack = UtilityScript.FindGameObject(popup, "pnlOfferPack");
			GameObject pnlLargePack = UtilityScript.FindGameObject(popup, "pnlLargePack");
			// The offer pack replaces the large pack until the offer pack has been bought.
			if(!GameStateScript.Instance.GameState.OfferPackDone)
			{
				pnlOfferPack.SetActive(true);
				pnlLargePack.SetActive(false);
			}
			else
			{
				pnlOfferPack.SetActive(false);
				pnlLargePack.SetActive(true);
			}

			// Once ads are removed, the remove-ads row and its two separator lines are hidden.
			if (GameStateScript.Instance.GameState.RemoveAds)
			{
				GameObject pnlRemoveAds, LineRemoveAds, LineBottom;
				pnlRemoveAds = UtilityScript.FindGameObject(popup, "pnlRemoveAds");
				LineRemoveAds = UtilityScript.FindGameObject(popup, "LineRemoveAds");
				LineBottom = UtilityScript.FindGameObject(popup, "LineBottom");

				pnlRemoveAds.SetActive(false);
				LineRemoveAds.SetActive(false);
				LineBottom.SetActive(false);
			}

			GameObject lblDiscountPercentageSuperOfferPack, lblDiscountPercentageOfferPack, lblDiscountPercentageLargePack, lblDiscountPercentageXLargePack, lblDiscountPercentageXXLargePack;
			lblDiscountPercentageSuperOfferPack = UtilityScript.FindGameObject(popup, "lblDiscountPercentageSuperOfferPack");
			lblDiscountPercentageOfferPack = UtilityScript.FindGameObject(popup, "lblDiscountPercentageOfferPack");
			lblDiscountPercentageLargePack = UtilityScript.FindGameObject(popup, "lblDiscountPercentageLargePack");
			lblDiscountPercentageXLargePack = UtilityScript.FindGameObject(popup, "lblDiscountPercentageXLargePack");
			lblDiscountPercentageXXLargePack = UtilityScript.FindGameObject(popup, "lblDiscountPercentageXXLargePack");

			// Each discount label uses the same localised format with a fixed percentage.
			lblDiscountPercentageSuperOfferPack.GetComponent<Text>().text = string.Format(GameStateScript.Instance.GetText("msgDiscountPercentage"), "90%");
			lblDiscountPercentageOfferPack.GetComponent<Text>().text = string.Format(GameStateScript.Instance.GetText("msgDiscountPercentage"), "85%");
			lblDiscountPercentageLargePack.GetComponent<Text>().text = string.Format(GameStateScript.Instance.GetText("msgDiscountPercentage"), "11%");
			lblDiscountPercentageXLargePack.GetComponent<Text>().text = string.Format(GameStateScript.Instance.GetText("msgDiscountPercentage"), "19%");
			lblDiscountPercentageXXLargePack.GetComponent<Text>().text = string.Format(GameStateScript.Instance.GetText("msgDiscountPercentage"), "39%");
		},
		delegate (GameObject popup)
		{
		});
	}

	protected void CloseShopPopup()
	{
		this.ClosePopup(POPUP_SHOP);
	}
}
