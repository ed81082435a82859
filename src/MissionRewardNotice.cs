/*
 * Shows a popup with the reward of one mission and reports back when it is dismissed. Show takes a
 * mission id and a close callback and looks up the mission master. It fills the icon and name
 * according to the reward type, then writes the amount followed by a unit from GetTani. While the
 * popup is open, OnClickClose is the scene's back-button handler, so the back key and the close
 * button take the same path. OnClickClose hides the popup, then calls the stored callback with the
 * mission id and only afterwards clears that id.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Belririx.Masterdata.Mission;

public class MissionRewardNotice : MonoBehaviour
{
	[SerializeField]
	private Image imageIcon;
	[SerializeField]
	private Text textRewardName;
	[SerializeField]
	private Text textRewardCount;
    /// <summary>
    /// Assigned in the inspector and used as the Money icon, so that type needs no Resources load.
    /// </summary>
    [SerializeField] private Sprite spriteCoinIcon;

	/// <summary>
	/// Set by Show and called from OnClickClose. When it is null, closing skips both the callback
	/// and the cancel sound.
	/// </summary>
	private System.Action<int> onClose;

	/// <summary>
	/// Kept from Show until OnClickClose so that the close callback can report which mission's
	/// reward was shown.
	/// </summary>
	private int missionId;

    /// <summary>
    /// Searches for the GameObject named SceneBehaviour on every call. GameObject.Find returns null
    /// when there is none, and GetComponent then throws.
    /// </summary>
    public T GetSceneBehaviour<T>()
    {
        return GameObject.Find("SceneBehaviour").GetComponent<T>();
    }
    public void PlaySeTag(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
    }
	
	public void Show(int missionId, System.Action<int> onClose)
    {
		this.onClose = onClose;
		// Activation must come before the switch. Unity only starts coroutines on an active
		// GameObject, and the Costume and Item cases start download coroutines.
		this.gameObject.SetActive(true);
		this.missionId = missionId;

        BaseScene scene = BaseScene.GetBaseScene();
        scene.SetBackButtonCallback(OnClickClose, true);

        // The RewardType, RewardId and RewardValue of this master record decide everything the
        // popup shows below.
        var data = Belririx.Masterdata.Mission.Mission.Get(Util.TaggedInt32<Belririx.Masterdata.Mission.MissionTag>.Make(this.missionId));

        switch (data.RewardType)
        {
            case Belririx.Masterdata.Reward.RewardType.Candy:
                {
                    textRewardName.text = Entity.CandyName.Get((Belririx.Masterdata.Candy.CandyEnum)data.RewardId.Value);

                    var sprite = Resources.Load<Sprite>("Textures/Event/Candy/" + AppConst.GetCandyTextureName((Belririx.Masterdata.Candy.CandyEnum)data.RewardId.Value));
                    // Resources.Load returns null for a missing asset. The check keeps the
                    // prefab's current sprite instead of clearing it.
                    if (sprite != null)
                    {
                        imageIcon.sprite = sprite;
                    }
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.Clan:
                {
                    var master  = Belririx.Masterdata.Clan.Clan.Get(Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(data.RewardId.Value));
                    var sprite  = Belririx.KuranIcon.LoadClanIcon(master.Id.Get());

                    imageIcon.sprite = sprite;
                    textRewardName.text = master.Name;
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.ClanPoint:
                {
                    textRewardName.text = "クランポイント";
                    Sprite sprite = Resources.Load<Sprite>("Textures/GachaIconPoint"); 
                    if (sprite != null) {
                        imageIcon.sprite = sprite;
                    }
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.Costume:
                {
                    var costume_master = Belririx.Masterdata.Costume.Costume.Get(Util.TaggedInt32<Belririx.Masterdata.Costume.CostumeTag>.Make(data.RewardId.Value));
                    var spritePath  = string.Format(
                            "BundleResources/Individual/Textures/Costume/{0}.png",
                            costume_master.IconName);

                    // The icon is set only when the download finishes, after Show has returned.
                    // The name below is set at once, so for a moment the popup can show the new
                    // name beside the old icon.
                    StartCoroutine(
                            AssetLoader.DownloadOperation<Sprite>(
                                spritePath,
                                (Sprite sprite) =>
                                {
									imageIcon.sprite = sprite;
                                }));

                    textRewardName.text = costume_master.Name;
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.Item:
                {
                    var item_master = Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(data.RewardId.Value));  

                    // Item id 50001 takes its sprite from Textures/CostumeTicketImage in
                    // Resources. Every other item downloads its image by ImageName.
                    if (item_master.Id.Get() == 50001)
				    {
					    Sprite cosTicket = Resources.Load<Sprite>("Textures/CostumeTicketImage");
					    imageIcon.sprite = cosTicket;
				    }
				    else
				    {
                        StartCoroutine( AssetLoader.DownloadOperation<Sprite>(
                                    "BundleResources/Individual/Textures/Item/" +item_master.ImageName+ ".png",
                                    (Sprite s) =>
                                    {
                                        imageIcon.sprite = s;
                                    }));
				    }
				    textRewardName.text = item_master.Name;
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.Jewel:
                {
					textRewardName.text = "ジュエル";
					Sprite sprite = Resources.Load<Sprite>("Textures/Icon/Icon_Get_Jewel");
					if (sprite != null)
                    {
						imageIcon.sprite = sprite;
					}
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.Money:
                {
                    textRewardName.text = "コイン";
                    imageIcon.sprite = spriteCoinIcon;
                    break;
                }
            case Belririx.Masterdata.Reward.RewardType.GachaTicket:
                {
					textRewardName.text = "ガチャチケット";
					Sprite sprite = Resources.Load<Sprite>("Textures/GachaTicketImage");
					if (sprite != null) {
						imageIcon.sprite = sprite;
					}
                    break;
                }
            // Reward types without a case here leave the icon and name unchanged, but they still
            // reach the count text below.
            default:
                break;
        }
        // The amount and unit are joined without a space. For example, RewardValue 3 with Candy
        // gives 3個, and 500 with Money gives 500枚.
        textRewardCount.text = data.RewardValue.ToString() + this.GetTani(data.RewardType.Value);

        // Clears the global back-button lock so that the handler registered above can run.
        BaseScene.BackbuttonLock = false;
	}

    /// <summary>
    /// Maps a reward type to the unit appended to its amount. The table is rebuilt on every call. A
    /// type that is not listed makes the indexer throw KeyNotFoundException. Types mapped to an
    /// empty string show the bare number.
    /// </summary>
    private string GetTani(Belririx.Masterdata.Reward.RewardType type)
    {
		var tanis = new Dictionary<Belririx.Masterdata.Reward.RewardType, string>();

        tanis.Add(Belririx.Masterdata.Reward.RewardType.Candy, "個");
        tanis.Add(Belririx.Masterdata.Reward.RewardType.Clan, "体");
        tanis.Add(Belririx.Masterdata.Reward.RewardType.Costume, "着");
        tanis.Add(Belririx.Masterdata.Reward.RewardType.Equipment, "個");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.EventPoint, "pt.");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.GachaTicket, "枚");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.Item, "個");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.Jewel, "個");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.Money, "枚");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.PlayerExp, "exp.");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.Scenario, "");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.LoverScenario, "");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.VacancePointAdd, "Pts.");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.ClanPoint, "pt.");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.CharacterFlagAdd, "");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.CharacterFlagSet, "");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.PlayerFlagAdd, "");
		tanis.Add(Belririx.Masterdata.Reward.RewardType.PlayerFlagSet, "");
        
		return tanis[type];
	}

	public void Hide()
    {
		this.gameObject.SetActive(false);
	}

	public void OnClickClose()
	{
        BaseScene scene = BaseScene.GetBaseScene();
        // Passes false for the same handler that Show passed with true, which undoes that
        // registration before the popup hides.
        scene.SetBackButtonCallback(OnClickClose, false);

        this.Hide();
		if (this.onClose != null)
        {
            PlaySeTag("Cancel");
			this.onClose(this.missionId);
		}

		// The reset comes after the callback, so the callback still receives the id.
		this.missionId= 0;
	}
}
