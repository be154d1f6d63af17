/*
 * Controls the main screen. Awake, Start and Update pass through to BaseController, and Start also
 * asks GameStateScript to sign in to Google Play automatically. Buttons load the game or matches
 * scene, or open the Google Play popup, signing in first when needed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainController : BaseController
{
    private void Awake()
    {
        OnAwake();
    }

    void Start()
    {
        OnStart();
        GameStateScript.Instance.AutologinToGooglePlayGames();
    }

    void Update()
    {
        OnUpdate();
    }

    protected override void OnButtonClick(Button button)
    {
        // The shared handler runs first. Names not listed below get no extra handling here.
        base.OnButtonClick(button);

        switch (button.name)
        {
            case "btnPlay":
                Debug.Log("Click Play (Main Screen)");
                SceneManager.LoadScene("GameScreen");
                break;
            case "btnMatches":
                Debug.Log("Click Matches (Main Screen)");
                SceneManager.LoadScene("MatchesScreen");
                break;
            case "btnGooglePlay":
                Debug.Log("Click Google Play (Main Screen)");
                if (Social.localUser.authenticated)
                {
                    OpenGooglePlayPopup();
                }
                else
                {
                    // The wait overlay stays up until the callback runs and is closed whatever the
                    // result. If sign-in fails, nothing further opens.
                    OpenPleaseWait();
                    Social.localUser.Authenticate((bool success) =>
                    {
                        ClosePleaseWait();
                        if (success)
                        {
                            OpenGooglePlayPopup();
                        }
                    });
                }
                break;
        }
    }

    void OpenGooglePlayPopup()
    {
        OpenPopup(POPUP_GOOGLE_PLAY, (popup) => { }, (popup) => { });
    }
}
