/*
 * Each frame, copies the sprite at CurrentIndex in Images onto the Image on this same object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Assets.Scripts.Components
{
	public class MultiImageButton : MonoBehaviour
	{
		public Sprite[] Images;
		public int CurrentIndex;
		private Image image;


		void Start()
		{
			image = transform.GetComponent<Image>();
		}

		void Update()
		{
			RefreshState();
		}

		private void RefreshState()
		{
			image.sprite = Images[CurrentIndex];
		}
	}
}
