/*
 * Shows one reward entry. Setup loads an icon prefab from Resources and places it under IconBase,
 * fills it with the reward, writes the date and the count, and routes this GameObject's Button to
 * the OnClick callback. changeIconStatus then toggles the get, white and splash overlays by string
 * key, and recolors the number background to match the white state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Belririx.Api;
using Belririx.Api.Models;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Reward;

namespace Belririx
{
	public class BonusBOX : MonoBehaviour 
	{
		public Transform IconBase; // アイコンの場所
		private GameObject ImageBoxPrefab;

		public Text ItemCount;
		public Text DateText;

		public System.Action OnClick;

		public GameObject getObject;
		public GameObject splashObject;
		public GameObject WhiteObject;

		public Image NumberBack;

		private Image_BOX ImageBox;

		void Start () 
		{
		}
		
		void Update () 
		{
		}

		public void Setup(RewardObject reward, int count, bool already, string datestr)
		{
			ImageBoxPrefab = (GameObject) Instantiate(Resources.Load<GameObject>("UI/Battle/Image_BOX"));
			ImageBoxPrefab.transform.SetParent(IconBase);
			ImageBoxPrefab.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			ImageBoxPrefab.transform.localPosition = Vector3.zero;
			ImageBox = ImageBoxPrefab.GetComponent<Image_BOX>();

			ImageBox.Clear();
			ImageBox.Setup(reward, true);

			DateText.text = datestr;
			// A count of 3 is shown as "x 3".
			ItemCount.text = ("x " + count.ToString());

			Button bt = this.gameObject.GetComponent<Button>();
			if (bt != null)
			{
				// Clearing the listeners first keeps repeated Setup calls from stacking handlers.
				// OnClick is read at click time, so it can be assigned after Setup.
				bt.onClick.RemoveAllListeners();
				bt.onClick.AddListener(() =>
				                       {
					if (OnClick != null) OnClick();
				});
			}
		}

		public void changeIconStatus(string obj, bool tf)
		{
			// Keys other than "get", "white" and "splash" are ignored. When the white overlay is
			// shown, the number background turns grey.
			switch (obj)
			{
			case "get" : this.getObject.SetActive(tf); break;
			case "white" : 
				this.WhiteObject.SetActive(tf); 
				if (tf==false)
				{
					this.NumberBack.color = new Color32(218, 38, 82, 255);
				}
				else
				{
					this.NumberBack.color = new Color32(128, 128, 128, 255);
				}
				break;

			case "splash" : this.splashObject.SetActive(tf); break;
			}
		}
	}
}
