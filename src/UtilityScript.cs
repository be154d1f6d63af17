/*
 * Static helpers for the game's scripts: finding descendants of a GameObject by name or tag,
 * inactive ones included, and setting one or two parts of a local position. They also play a sound
 * when sound is on, ask Android whether Google Play services are usable, and run the ad consent
 * check, which either opens the consent popup or records consent and starts analytics.
 */
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;

public static class UtilityScript
{
    /// <summary>
    /// Returns the first match in GetComponentsInChildren order, or null. The parent is skipped
    /// because that array includes it.
    /// </summary>
    public static GameObject FindGameObject(GameObject parent, string name)
    {
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child.gameObject != parent && child.name == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    public static GameObject FindGameObjectWithNameByParent(GameObject parent, string name)
    {
        return FindGameObject(parent, name);
    }

    /// <summary>
    /// Returns an empty array when nothing carries the tag.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTagByParent(GameObject parent, string tag)
    {
        return parent.GetComponentsInChildren<Transform>(true).Where(t => t.gameObject != parent && t.tag == tag).Select(t => t.gameObject).ToArray();
    }

    public static void ChangePositionX(Transform transform, float x)
    {
        transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
    }

    public static void ChangePositionY(Transform transform, float y)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
    }

    public static void ChangePosition(Transform transform, float x, float y)
    {
        transform.localPosition = new Vector3(x, y, transform.localPosition.z);
    }

    public static void PlaySoundEffect(AudioClip clip)
    {
        if (GameStateScript.Instance.GameState.SoundEnabled)
        {
            AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
        }
    }

    /// <summary>
    /// Calls GoogleApiAvailability over JNI; 0 is its success code, so any other status gives
    /// false.
    /// </summary>
    public static bool IsPlayServicesAvailable()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass availabilityClass = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject availability = availabilityClass.CallStatic<AndroidJavaObject>("getInstance");
        return availability.Call<int>("isGooglePlayServicesAvailable", activity) == 0;
    }

    /// <summary>
    /// The callback's success flag is not read. Inside the EEA or an unknown location, the scene's
    /// "Controller" opens the consent popup; elsewhere, consent and the privacy policy count as
    /// accepted, are saved, and analytics starts.
    /// </summary>
    public static void CheckConsent(string publisherId, string testDeviceId, string privacyPolicyUrl)
    {
        ConsentInformation.RequestConsentInfoUpdate(new string[] { publisherId }, (bool success) =>
        {
            if (ConsentInformation.IsRequestLocationInEeaOrUnknown)
            {
                BaseController controller = GameObject.Find("Controller").GetComponent<BaseController>();
                controller.OpenConsentPopup1();
            }
            else
            {
                GameStateScript.Instance.GameState.ConsentDone = true;
                GameStateScript.Instance.GameState.PrivacyPolicyAccepted = true;
                GameStateScript.Instance.SaveGameState();
                SingletonController.Instance.InitializeGameAnalytics();
            }
        });
    }
}
