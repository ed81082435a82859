/*
 * Fills one reward row. Setup creates or reuses an icon box under IconBase and lets it resolve the
 * reward. It then copies the box's name, caption and secondary text into this row's labels and
 * picks which labels show based on the reward type. PresentMode switches the row to its present
 * layout by copying the already-set item name into PresentName, so it only has an effect after
 * Setup. Clicks on the row's Button go to whatever OnClick holds at the moment of the click.
 */
using UnityEngine;
using System.Collections.Generic;
using Belririx;
using UnityEngine.UI;
using System;
using Belririx.Api.Models.Reward;
using Belririx.Masterdata.Clan;
using Belririx.Masterdata;
using Belririx.Api.Models.Character;

namespace Belririx
{
public class RewardContent : MonoBehaviour {
	public Transform IconBase;
	GameObject ImageBoxPrefab;
	public UnityEngine.UI.Text EventPoint;
	public Text ItemCount;
	public Text ItemNameText;
	public Text ItemTani;
	public Text ItemCap;
	public Text ItemCapGreen;
	public Text EqCharaInfo;
	public Text EqCharaInfoCostume;
	public Text EqChara;
	public Image AlreadyImage;
	public Image BaseImage;
	public Color AlreadyBaseColor;
	public Color NewBaseColor;
	public Text DateText;
	/// <summary>
	/// Read at click time by the listener that Setup installs, so it may be assigned before or
	/// after Setup; while it is null, clicks do nothing.
	/// </summary>
	public Action OnClick;
	/// <summary>
	/// プレゼントタイトル
	/// </summary>
	public Text PresentTitle;

	/// <summary>
	/// プレゼント報酬名
	/// </summary>
	public Text PresentName;

	/// <summary>
	/// プレゼントじゃないとき設定する
	/// </summary>
	public Transform ItemSetting;

	/// <summary>
	/// プレゼントのとき設定する
	/// </summary>
	public Transform Present;

	/// <summary>
	/// 有効期限
	/// </summary>
	public Transform Expire;

	public Text ExpireDateText;

	/// <summary>
	/// Component of the instantiated icon box; Setup reads ItemName, ItemCaption, ItemTitle and
	/// ItemTrinary from it after calling its Setup.
	/// </summary>
	Image_BOX ImageBox;
	/// <summary>
	/// Starts in the non-present layout; PresentMode flips these two objects.
	/// </summary>
	void Start()
	{
		ItemSetting.gameObject.SetActive(true);
		Present.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// datestr is shown only for rows that are already received, and a non-null expirestr both
    /// shifts the layout up and reveals the Expire block.
    /// </summary>
    public void Setup(RewardObject reward, int count, bool already, string datestr = null, string expirestr = null)
	{
		// The icon box is created once per component and kept in ImageBoxPrefab; later calls reuse
		// it and only Clear it, so one row never holds two icons.
		if (ImageBoxPrefab == null)
		{
            ImageBoxPrefab = Instantiate(Resources.Load<GameObject>("UI/Battle/Image_BOX"));
			ImageBoxPrefab.transform.SetParent(IconBase);
			ImageBoxPrefab.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			ImageBoxPrefab.transform.localPosition = Vector3.zero;
		}

        ImageBox = ImageBoxPrefab.GetComponent<Image_BOX>();

		ImageBox.Clear();

		ImageBox.Setup(reward, true);

		AlreadyImage.gameObject.SetActive (already);
		// Both containers move up 15 world units from wherever they are now, not to a fixed spot,
		// which makes room for the expiry line.
		if (expirestr != null) {
			var rt = ItemSetting.GetComponent<RectTransform>();
			rt.position = new Vector3(ItemSetting.GetComponent<RectTransform>().position.x
			                          , ItemSetting.GetComponent<RectTransform>().position.y + 15f
			                          , ItemSetting.GetComponent<RectTransform>().position.z);
			var rt2 = Present.GetComponent<RectTransform>();
			rt2.position = new Vector3(Present.GetComponent<RectTransform>().position.x
			                           , Present.GetComponent<RectTransform>().position.y + 15f
			                           , Present.GetComponent<RectTransform>().position.z);
		}
		// When the reward is not yet received, the date text is left as it was.
		if (already == false) {
			BaseImage.color = NewBaseColor;
		} else {
			BaseImage.color = AlreadyBaseColor;
			if(datestr != null) {
				DateText.text = datestr;
			}
		}
		// PresentName is only filled by PresentMode, so this extra 15-unit lift of Present applies
		// once the row has been put into present mode.
		if(PresentName.text != string.Empty) {
			var rt = Present.GetComponent<RectTransform>();
			rt.position = new Vector3(Present.GetComponent<RectTransform>().position.x
			                          , Present.GetComponent<RectTransform>().position.y + 15f
			                          , Present.GetComponent<RectTransform>().position.z);
		}
		ItemCount.text = count.ToString ();
		ItemNameText.text = ImageBox.ItemName;
		// ItemCapGreen is hidden on both paths here; only the scenario branches below turn it on.
		if (!string.IsNullOrEmpty(ImageBox.ItemCaption)) {
			ItemCap.gameObject.SetActive(true);
			ItemCap.text = ImageBox.ItemCaption;
			ItemCapGreen.gameObject.SetActive(false);
		} else {
			ItemCap.gameObject.SetActive(false);
			ItemCapGreen.gameObject.SetActive(false);
		}

		EqChara.gameObject.SetActive(false);
		EqCharaInfoCostume.gameObject.SetActive(false);
		EqCharaInfo.gameObject.SetActive(false);
		// Secondary text shows EqChara plus one of two info labels: the costume label for Costume
		// rewards and the other label for every other type.
		if (!string.IsNullOrEmpty(ImageBox.ItemTrinary)) {
			EqChara.text  = ImageBox.ItemTrinary;
			EqChara.gameObject.SetActive(true);
			if(reward.RewardType == Belririx.Masterdata.Reward.RewardType.Costume) {
				EqCharaInfoCostume.gameObject.SetActive(true);
			} else {
				EqCharaInfo.gameObject.SetActive(true);
			}
		}


		// Scenario and LoverScenario rewards replace the caption with the item name in brackets,
		// show the title as the name and blank the count. This runs after the caption block, so it
		// overrides what that block set.
		if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.Scenario)
		{
			ItemCap.gameObject.SetActive(false);
			ItemCapGreen.gameObject.SetActive(true);
			ItemCapGreen.text = string.Format("【{0}】", ImageBox.ItemName);
			ItemNameText.text = ImageBox.ItemTitle;
			ItemCount.text = string.Empty;
		}

		if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.LoverScenario)
		{
			ItemCap.gameObject.SetActive(false);
			ItemCapGreen.gameObject.SetActive(true);
			ItemCapGreen.text = string.Format("【{0}】", ImageBox.ItemName);
			ItemNameText.text = ImageBox.ItemTitle;
			ItemCount.text = string.Empty;
		}

		// Candy rewards take their name from reward.Candy instead of from the icon box.
		if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.Candy)
		{
			ItemNameText.text = reward.Candy.Name;
		}
		if (reward.RewardType == Belririx.Masterdata.Reward.RewardType.ClanPoint)
		{
		}

		// Maps each reward type to the suffix text placed in ItemTani. The indexer below throws
		// KeyNotFoundException for any type not listed, and types mapped to an empty string show
		// no suffix.
		var tangodict = new Dictionary<Belririx.Masterdata.Reward.RewardType, string>();
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Candy, "個");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Clan, "体");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Costume, "着");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Equipment, "個");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.EventPoint, "pt.");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.GachaTicket, "枚");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Item, "個");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Jewel, "個");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Money, "枚");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.PlayerExp, "exp.");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.Scenario, string.Empty);
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.LoverScenario, string.Empty);
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.VacancePointAdd, "Pts.");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.ClanPoint, "pt.");
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.CharacterFlagAdd, string.Empty);
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.CharacterFlagSet, string.Empty);
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.PlayerFlagAdd, string.Empty);
		tangodict.Add(Belririx.Masterdata.Reward.RewardType.PlayerFlagSet, string.Empty);

		this.ItemTani.text = tangodict[reward.RewardType];

		var button = this.gameObject.GetComponent<Button>();
		if (button != null)
		{
			// Clearing the listeners first keeps repeated Setup calls from stacking them, so one
			// click fires OnClick exactly once.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() =>
				{
					if (OnClick != null)
					{
						OnClick();
					}
				});
		}

		this.Expire.gameObject.SetActive(expirestr != null);
		if (expirestr != null) {
			this.ExpireDateText.text = expirestr;
		}
	}

	/// <summary>
	/// プレゼントウィンドウモード
	/// </summary>
	public void PresentMode(string title, bool enable = true)
	{
		// Copies the name that Setup wrote, so calling this before Setup shows a stale or empty
		// name.
		this.PresentTitle.text = title;
		this.PresentName.text = ItemNameText.text;
		this.Present.gameObject.SetActive(enable);
		this.ItemSetting.gameObject.SetActive(!enable);
	}
}
}
