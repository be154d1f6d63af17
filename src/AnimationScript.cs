using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using GameAnalyticsSDK;
using System.Linq;
using Assets.Scripts.General;


public class AnimationScript : MonoBehaviour
{
    public GameObject PopupWindow;
    public GameObject GrayoutBackground;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Any value other than 1 hides the background. The int parameter keeps this callable from a UI
    /// event that passes an int.
    /// </summary>
    public void ShowHideGrayout(int show)
    {
        GrayoutBackground.SetActive(show == 1);
    }
    /// <summary>
    /// Rebuilds the clip on each call and slides PopupWindow's local y from 1100 to 0 over 3
    /// seconds at constant speed, so y is 550 at 1.5s.
    /// </summary>
    public void SlideInAnimation()
    {

        //initialize the start and end vectors
        Vector3 mStartPos = new Vector3(0f, 1100f);
        Vector3 mEndPos = new Vector3(0f, 0f);

        //get the animation time, for example 3 sec.
        float time = 3f;

        //use the animation Curve to initialize the AnimationCurve with the StartPos.y, time and EndPos.y
        AnimationCurve curve = AnimationCurve.Linear(0f, mStartPos.y, time, mEndPos.y);


        //Initiate the Animation clip and set the default values
        AnimationClip clip = new AnimationClip();
        clip.legacy = true;

        //use the bultin method to set curve in the newly created animation clip.
        clip.SetCurve("", typeof(Transform), "localPosition.y", curve);

        ////Initiate the animation component in the gameobject
        if (PopupWindow.GetComponent("Animation") == null)
        {
            PopupWindow.AddComponent<Animation>();
        }

        //get the animation component from the attached gameobject
        Animation anim = PopupWindow.GetComponent<Animation>();

        //check if the animation is already playing, if so then stop it
        if (anim.IsPlaying("AnimationDemo"))
        {
            // Sample applies the current frame before the running clip is removed, then the new
            // clip replaces it under the same name.
            anim.Sample();
            anim.RemoveClip("AnimationDemo");
        }

        //Add the animation clip to the animation component
        anim.AddClip(clip, "AnimationDemo");

        // Setting speed to 1 keeps the length at the curve's 3 seconds.
        anim["AnimationDemo"].speed = 1f;

        //Make it run
        anim.Play("AnimationDemo");

    }
}
