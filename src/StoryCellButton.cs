/*
 * Fills one story-list cell from a story record: it derives the number and title labels from the
 * name, shows new, complete, disabled and progress states, tints the cell by its order and loads
 * banner sprites asynchronously. Start wires the Button to OnClick, and performCell fades the
 * Disable overlay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;
using Enumerator = System.Collections.IEnumerator;

public class StoryCellButton : MonoBehaviour{

  public Image BackgroundImage;
  public Image ForegroundImage;
  public Text Text_EventNo;
  public Text Text_EventTitle;
  public Text Text_Kazari;
  public Image Donut;
  public Image BackRect;

	public Text activeCount;
	public Text totalCount;
	public Image compRatioImage;

	public Image complete_icon;
	public Image new_icon;
	public Image Disable;

  /// <summary>
  /// Read at click time, so the owner can assign it after Start has run.
  /// </summary>
  public System.Action OnClick;

  void Start()
  {
		var button = this.gameObject.GetComponent<Button>();
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() =>
		{
			if (OnClick != null)
			{
				OnClick();
			}
		});
  }

	void Update () {

	}

	/// <summary>
	/// When tf is true it fades the overlay over about 1.5 s. Alpha stays 1 until i passes about
	/// 25.5 and nears 0 at 100, and then the overlay is hidden. When tf is false the overlay is
	/// shown at once.
	/// </summary>
	public IEnumerator performCell(bool tf) {
		if (tf) {
			Disable.gameObject.SetActive(tf);
			for(float i = 0;i < 100.0f; ){
				yield return null;
				i += (100.0f / (1.5f/Time.deltaTime));
				var col = Disable.GetComponent<Image>();
				col.color = new Color(1, 1, 1, 1-Mathf.Clamp(i/75.0f-0.34f, 0, 1));
			}
		}
		Disable.gameObject.SetActive(!tf);
	}

	public void Setup(Belririx.Masterdata.Story.StoryRoot story, int[] enableCount, bool animeTf, bool disableOption = false)
	{
		// E.g. "3:Title" gives number "3" and title "Title"; a name without ':' is shown in full
		// and labelled EX.
		var texts = story.StoryName.Split(':');
		if (texts.Length < 2)
		{
			Text_EventTitle.text = story.StoryName;
			Text_EventNo.text = "EX";
			if (story.StoryType == Belririx.Masterdata.Story.StoryType.QuestType)
			{
				Text_Kazari.text = "EventQuest EX";
			}
			else
			{
				Text_Kazari.text = "MainStory EX";
			}
		}
		else
		{
			Text_EventTitle.text = texts[1];
			Text_EventNo.text = texts[0];
			if (story.StoryType == Belririx.Masterdata.Story.StoryType.QuestType)
			{
				Text_Kazari.text = "EventQuest " + texts[0];

			}
			else{
				Text_Kazari.text = "MainStory " + texts[0];
			}
		}

		if(animeTf && !disableOption){
			new_icon.gameObject.SetActive(true);
		}

		if (story.StoryType == Belririx.Masterdata.Story.StoryType.StoryType)
		{
			if(disableOption){
				Disable.gameObject.SetActive(true);
			}else{
				Disable.gameObject.SetActive(false);
				// Index 0 is the reached count and index 1 the total; when they are equal the
				// complete icon is shown.
				if(enableCount != null){
					activeCount.text = enableCount[0].ToString();
					totalCount.text = enableCount[1].ToString();
					compRatioImage.gameObject.SetActive(true);
					if(enableCount[0] == enableCount[1]){
						complete_icon.gameObject.SetActive(true);
					}
				}else{
					compRatioImage.gameObject.SetActive(false);
				}
			}
		}

		// The hue moves 20° per order and repeats every 18 orders; e.g. Order 5 gives 100/360 ≈
		// 0.278.
		var band = (story.Order*20.0f%360)/360.0f;
		var color = Color.HSVToRGB(band, 0.64705884f, 1, false);
		Donut.color = color;
		BackRect.color = color;
		StartCoroutine(AssetLoader.DownloadOperation(
			"BundleResources/Individual/Textures/Banner/" + story.Bgname,
			(Sprite sprite) => { BackgroundImage.sprite = sprite; }, false, true, 10));

		// The foreground banner is loaded only for new cells and is shown only when the sprite
		// loads.
		if(animeTf){
		StartCoroutine(AssetLoader.DownloadOperation(
			"BundleResources/Individual/Textures/Banner/SpBanner/" + story.TagName,
			(Sprite sprite) => { if (sprite != null) { ForegroundImage.sprite = sprite;

			ForegroundImage.gameObject.SetActive(true);

			}}, false, true, 10));
		}
	}

}
