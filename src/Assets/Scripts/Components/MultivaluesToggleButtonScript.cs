/*
 * Cycles a button through the parallel Values and Images arrays. Each click advances CurrentIndex
 * and wraps to zero after the last entry. The first child's Image shows the sprite for the current
 * index, refreshed every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Assets.Scripts.Components
{
	public class MultivaluesToggleButtonScript : MonoBehaviour
	{
		public string[] Values;
		public Sprite[] Images;

		public int CurrentIndex;
		private Button button;
		private Image image;

		void Start()
		{
			button = GetComponent<Button>();
			button.onClick.AddListener(() => OnClick());
			image = transform.GetChild(0).GetComponent<Image>();
		}

		public string CurrentValue
		{
			get { return Values[CurrentIndex]; }
			// Selects the first entry equal to the given string; a value with no match leaves the
			// index unchanged.
			set
			{
				for (int q = 0; q < Values.Length; q++)
				{
					if (Values[q] == value)
					{
						CurrentIndex = q;
						RefreshState();
						break;
					}
				}
			}
		}

		void Update()
		{
			RefreshState();
		}

		void OnDestroy()
		{
			if (button != null && button.onClick != null)
			{
				button.onClick.RemoveAllListeners();
			}
		}

		void OnClick()
		{
			// With three values, index 2 wraps back to 0.
			if (CurrentIndex < Values.Length - 1)
			{
				CurrentIndex++;
			}
			else
			{
				CurrentIndex = 0;
			}

			RefreshState();
		}

		private void RefreshState()
		{
			image.sprite = Images[CurrentIndex];
		}
	}
}
