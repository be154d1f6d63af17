/*
 * Flips a Checked flag on each button click and shows the matching sprite on the first child's
 * Image. The sprite is reapplied every frame, so setting Checked from code also updates it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleButtonScript : MonoBehaviour
{
    public Sprite CheckedState;
    public Sprite UncheckedState;

    private Button button;
    private Image image;

    public bool Checked;

    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() => OnClick());
        image = transform.GetChild(0).GetComponent<Image>();
    }

    void Update()
    {
        RefreshState();
    }

    void OnDestroy()
    {
        // Drops the click listener added in Start.
        if (button != null && button.onClick != null)
        {
            button.onClick.RemoveAllListeners();
        }
    }

    void OnClick()
    {
        Checked = !Checked;
        RefreshState();
    }

    private void RefreshState()
    {
        if (Checked)
        {
            image.sprite = CheckedState;
        }
        else
        {
            image.sprite = UncheckedState;
        }
    }
}
