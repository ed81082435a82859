/*
 * Renders one reward icon cell in one of several visual variants (generic image, candy, jewel,
 * clan, character event, money, event point) and keeps text about the reward in public string
 * fields for other UI to read. The Setup overloads turn an ItemObject, RewardObject or
 * BattleReward into a type, id, count and noCount flag, then call the main Setup, which switches
 * on the matching child objects, fills the text fields and wires that variant's button to OnClick.
 * Image variants load their sprite in a delayed coroutine, and iconStandby stays false until that
 * load callback runs, so callers can poll isIconStandby. Setup switches objects on but mostly does
 * not switch other variants off, so a reused box relies on Clear having hidden the money, clan,
 * jewel, event, candy and item roots first. SetStatus and its helpers toggle the obtained and
 * not-obtained overlays separately from the content.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Item;
using Belririx.Masterdata.Reward;
using Belririx.Masterdata.Item;
using Belririx.Masterdata.Clan;
using Belririx.Masterdata.Costume;
using Belririx.Masterdata.Candy;
using System.Collections.Generic;
using System;
using System.Linq;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Lovers;

namespace Belririx
{
	public class Image_BOX : MonoBehaviour
	{
		/// <summary>
		/// Generic image variant used by Item, Costume, ClanPoint, GachaTicket and the
		/// non-character LoverScenario path; ItemCount shows the quantity.
		/// </summary>
		public UnityEngine.UI.Button ItemButton;
		public Image ItemImage;
		public Text  ItemCount;

		/// <summary>
		/// EventRoot holds one child per character, named "ch0" followed by a number, which
		/// Scenario and some LoverScenario rewards activate.
		/// </summary>
		public UnityEngine.UI.Button EventButton;
		public Transform			 EventRoot;

		public UnityEngine.UI.Button GokigenButton;
		public Image       			 GokigenImge;
		public Text        			 GokigenCount;

		public UnityEngine.UI.Button JewelButton;
		public Image        		 JewelImage;
		public Text        			 JewelCount;

		/// <summary>
		/// CandyRoot holds one child per candy color, found by name in Setup, plus an "ItemCount"
		/// child that is hidden when noCount is set.
		/// </summary>
		public UnityEngine.UI.Button CandyButton;
		public Transform 			 CandyRoot;
		public Text        			 CandyCount;


		public Transform DisableImage;		// ののろしたキャラ画像
		public Transform GetImage;			// ゲット済み画像
		public Transform AnimeImage;		// ゲット済み画像
		public Transform ClanIcon;
		public Transform ClanRoot;
		public Transform AlreadyImage;
		public Transform MoneyImage;		// 金貨
		public Sprite ClanPointIcon;		// クランポイント
		/// <summary>
		/// Shown only when Setup is called with story set, and never for Clan rewards.
		/// </summary>
		public Text StoryItemCount;
		public Transform	Selected;		// 選択状態

		public UnityEngine.UI.Button			EventPointButton;
		public Text								EventPointCount;

		public Sprite GachaTicketIcon;

		public Transform CostumeCharaIcon;	 // コスチュームのマーク
		/// <summary>
		/// Indexed by the bit position 0 to 4 used in SetCostumeTrinaryMark(int flags).
		/// </summary>
		public Transform[] CostumeTrianryMark;	// キャラごとのコスチュームのマーク

		/// <summary>
		/// Filled by Setup for display elsewhere; ItemName starts as the enum name and each case
		/// may overwrite it.
		/// </summary>
		public string ItemName = string.Empty;
		public string ItemTitle = string.Empty;
		public string ItemCaption = string.Empty;
		public string ItemDescription = string.Empty;
		public string ItemCommentary = string.Empty;
		public string ItemTrinary = string.Empty;

		/// <summary>
		/// Reset to false at the start of Setup; for sprite-loaded variants it turns true only
		/// inside the load callback.
		/// </summary>
		private bool iconStandby = false;

		/// <summary>
		/// Starts as a no-op so calling it never hits null. SetButton invokes it through a lambda
		/// that reads the field at click time, so reassigning it after Setup still takes effect,
		/// except for the clan icon, which receives the value current at Setup.
		/// </summary>
		public Action OnClick = () => { return; };


		public static Vector3 Scale = new Vector3( 0.8f, 0.8f, 1f );

		void Start()
		{

		}
		
		void Update()
		{
		}

		/// <summary>
		/// コスチュームの三方拡張
		/// </summary>
		public void SetCostumeTrinaryMark( int flags )
		{
			// Bit c of flags drives mark c; for example flags 5 (binary 101) turns marks 0 and 2
			// on and marks 1, 3 and 4 off.
			for (int c = 0 ; c < 5 ; ++ c) {
				this.SetCostumeTrinaryMark( c, (flags & (1 << c)) != 0 );
			}
		}
		public void ClearCostumeTrinaryMark()
		{
			CostumeCharaIcon.gameObject.SetActive( false );
		}
		public void SetCostumeTrinaryMark( int index, bool enable )
		{
			// The parent icon is shown even when enable is false; an index past the array logs an
			// error instead of throwing.
			CostumeCharaIcon.gameObject.SetActive( true );
			if (CostumeTrianryMark.Length > index)
				CostumeTrianryMark[index].gameObject.SetActive( enable );
			else
				Debug.LogError( "CostumeTrianryMark is empty" );
		}


		/// <summary>
		/// 入手していない項目の表示
		/// </summary>
		public void SetInactive()
		{
			DisableImage.gameObject.SetActive( true );
			GetImage.gameObject.SetActive( false );
			AnimeImage.gameObject.SetActive( false );
		}
		
		/// <summary>
		/// 入手した項目の表示
		/// </summary>
		public void SetActive( bool getnow )
		{
			// getnow true shows the obtained and animation overlays; false shows AlreadyImage for
			// something obtained earlier.
			DisableImage.gameObject.SetActive( false );
			GetImage.gameObject.SetActive( getnow );
			AnimeImage.gameObject.SetActive( getnow );
			AlreadyImage.gameObject.SetActive( !getnow );
		}

		/// <summary>
		/// 状態表示セット
		/// </summary>
		public void SetNormal()
		{
			DisableImage.gameObject.SetActive( false );
			GetImage.gameObject.SetActive( false );
			AnimeImage.gameObject.SetActive( false );
		}


		/// <summary>
		/// 内部ステータスのクリアー
		/// </summary>
		public void Clear()
		{
			ItemName = string.Empty;
			ItemTitle = string.Empty;
			ItemCaption = string.Empty;
			ItemTrinary = string.Empty;

			MoneyImage.gameObject.SetActive( false );

			AlreadyImage.gameObject.SetActive( false );
			DisableImage.gameObject.SetActive( false );
			GetImage.gameObject.SetActive( false );
			AnimeImage.gameObject.SetActive( false );

			ClanRoot.gameObject.SetActive( false );
			JewelButton.gameObject.SetActive( false );
			EventRoot.gameObject.SetActive( false );
			CandyRoot.gameObject.SetActive( false );

			ItemButton.gameObject.SetActive( false );

			CandyCount.text = "";
			JewelCount.text = "";
		}

		/// <summary>
		/// Maps the item state to one overlay method; values not listed leave the overlays
		/// unchanged.
		/// </summary>
		public void SetStatus( HosyuItem.Type type )
		{
			switch( type )
			{
				case HosyuItem.Type.GetNow:
					this.SetActive(true);
					break;
				case HosyuItem.Type.Gotton:
					this.SetActive(false);
					break;
				case HosyuItem.Type.Yet:
					this.SetInactive();
					break;
				case HosyuItem.Type.Normal:
					this.SetNormal();
					break;
			}
		}

		public void Setup( ItemObject item, int count = 0 )
		{
			// A count of 0 means no count: noCount becomes true and the reward is built with count
			// 0.
			Setup(RewardObject.Make(RewardType.Item ,item.Item.Id.Get(), count), count == 0);
		}

		public void Setup( RewardObject reward ,bool noCount = false )
		{
			int rewardId = 0;
			// A reward without a Value counts as quantity 1.
			int rewardValue = (reward.Value != null)? reward.Value.Value : 1;
			switch (reward.RewardType)
			{

				// Jewel carries no id; Scenario and LoverScenario take their id from Value, so for
				// them the id and the count are the same number.
				case RewardType.Clan:			rewardId = reward.Clan.Id.Get();							break;
				case RewardType.Costume:		rewardId = reward.Costume.Id.Get();							break;
				case RewardType.Item:			rewardId = reward.Item.Id.Get();							break;
				case RewardType.Jewel:																	break;
				case RewardType.Candy:			rewardId = reward.Candy.Id.Get();							break;
				case RewardType.Scenario:
				case RewardType.LoverScenario:	rewardId = (reward.Value == null)? 0 : reward.Value.Value;	break;
				case RewardType.GachaTicket:	rewardId = reward.GachaTicket.Id.Get();						break;
			}
			Setup(reward.RewardType, rewardId, rewardValue, noCount);
		}
		
		/// <summary>
		/// Removing old listeners first keeps repeated Setup calls from stacking handlers, which
		/// would fire OnClick more than once per click.
		/// </summary>
		private void SetButton( UnityEngine.UI.Button btn )
		{
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(()=> { OnClick(); });
		}

		public bool isIconStandby()
		{
			return this.iconStandby;
		}

		/// <summary>
		/// バトル結果報酬から画像を設定
		///  基本、StoryItemCountのテキストのみ表示
		/// </summary>
		/// <param name="reward">Reward.</param>
		public void Setup( BattleReward reward )
		{
			// A missing id becomes 0 and a missing value 1; RewardType must be set, because
			// reading Value of an empty nullable throws.
			int rewardId = reward.RewardId ?? 0;
			int rewardValue = reward.RewardValue ?? 1;
			Setup( reward.RewardType.Value, rewardId, rewardValue, false );
		}

		public void Setup( RewardType type, int rewardId, int rewardCount, bool noCount, bool story = false)
		{
			// Marked not ready until the chosen case decides the icon is ready.
			iconStandby = false;
			// For Scenario the count carries the scenario id, so an id below 2 is logged and
			// replaced with a fixed fallback id.
			if( type == RewardType.Scenario && rewardCount < 2 )
			{
				Debug.LogError("バトル報酬のシナリオIDが未定義です");
				rewardCount = 900511;
			}

			// Types with no own name, such as the character flag rewards, keep the enum name.
			ItemName = type.ToString();

			switch (type)
			{
				case RewardType.Candy:
					iconStandby = true;
					var comment = new string[]             { string.Empty, "「喜」の感情伝達石。\n喜びや愉快な気持ちを少しだけ相手に伝えてくれ、共感させてくれる。",
						"「怒」の感情伝達石。\n爆発的な怒りを少しだけ力に変え、世界を越えて伝えてくれる。",
						"「楽」の感情伝達石。\n幸せだという想いを少しだけ増幅して届けてくれる。",
						"「哀」の感情伝達石。\n悲しみを訴えかけるときにその力を少しだけ増幅してくれる。",
						"「歓喜」の感情伝達石。\n喜びや愉快な気持ちを共有して、みんなで楽しむ力を伝えてくれる。",
						"「憤怒」の感情伝達石。\n爆発的な怒りをもの凄い力に変え、世界を越えて伝えてくれる。",
						"「快楽」の感情伝達石。\n幸せだという想いを何倍にも増幅して届けてくれる。",
						"「悲哀」の感情伝達石。\n悲しみを訴えかけるときにその力を何倍にも増幅してくれる。"};
					// Both arrays are indexed directly by rewardId, so ids 1 to 8 map to candy
					// children and an id above 8 throws.
					var cname = new string[]               { string.Empty, "Candy_Y", "Candy_R", "Candy_G", "Candy_B", "Candy_SY", "Candy_SR", "Candy_SG", "Candy_SB"};

					CandyRoot.FindChild(cname[(int)rewardId]).gameObject.SetActive(true);
					if (!noCount)
						CandyCount.text = rewardCount.ToString();
					else
						CandyRoot.FindChild("ItemCount").gameObject.SetActive( false );

					CandyRoot.gameObject.SetActive(true);

					ItemName		= Entity.CandyName.Get( (CandyEnum)rewardId );
					ItemCaption		= string.Empty;
					ItemDescription = string.Empty;
					ItemCommentary	= comment[(int)rewardId];
					this.SetButton( this.CandyButton );
					break;

				case RewardType.CharacterFlagSet:
				case RewardType.CharacterFlagAdd :
					iconStandby = true;
					break;

				case RewardType.Clan:
					iconStandby = true;
					// If the clan is not found, the clan root is still shown but the icon and name
					// are left unchanged.
					var clan = Clan.Get(Util.TaggedInt32<ClanTag>.Make(rewardId)) as Clan;

					if (clan != null)
					{
						var icon = ClanIcon.GetComponent<KuranIcon>();
						icon.ShowClanName = false;
						icon.UpdateClan(clan, true, false, null);
						ItemName = clan.Name;
						icon.OnButtonClick = this.OnClick;
					}
					ClanRoot.gameObject.SetActive(true);
					break;

				case RewardType.Costume:
					var costume = Costume.Get(Util.TaggedInt32<CostumeTag>.Make(rewardId)) as Costume;

					// The load callback hides the "kuru2" child, then sets the sprite or shows the
					// "noImage" child. The costume path appends ".png", while the item path uses
					// ImageName as it is.
					StartCoroutine( this.delayLoad( "BundleResources/Individual/Textures/Costume/" + costume.IconName + ".png", ( Sprite s )=>{
						ItemImage.transform.Find("kuru2").gameObject.SetActive(false);
						if( s != null )
							ItemImage.sprite = s;
						else
							ItemImage.transform.Find("noImage").gameObject.SetActive(true);
						iconStandby = true;
					}));

					ItemName = costume.Name;
					// ItemTrinary holds the character name for this reward.
					ItemTrinary= costume.Character.Name;

					if (! noCount )
						ItemCount.text = rewardCount.ToString();
					else
						ItemButton.transform.FindChild("ItemCount").gameObject.SetActive( false );
					ItemButton.gameObject.SetActive(true);

					this.SetButton(this.ItemButton);
					ItemCaption = string.Empty;
					ItemDescription = string.Empty;
					ItemCommentary	= string.Empty;
					break;

				case RewardType.Item:
					var item = Item.Get(Util.TaggedInt32<ItemTag>.Make(rewardId)) as Item;

					StartCoroutine( this.delayLoad("BundleResources/Individual/Textures/Item/" + item.ImageName, ( Sprite s )=>{
						ItemImage.transform.Find("kuru2").gameObject.SetActive(false);
						if( s != null ) {
							ItemImage.sprite = s;
						}
						else
							ItemImage.transform.Find("noImage").gameObject.SetActive(true);
						iconStandby = true;
					}));

					ItemName = item.Name;

					if (! noCount)
						ItemCount.text = rewardCount.ToString();
					else
						ItemButton.transform.FindChild("ItemCount").gameObject.SetActive( false );

					// Indexing this table with a category it does not list throws
					// KeyNotFoundException.
					var captionStr = new Dictionary<Category, string>()
					{
						{	Category.Invite			, "【アイテム】"},
						{	Category.Speak			, "【トークイベント】"},
						{	Category.Touch			, "【タッチ回数】"},
						{	Category.Camera			, "【ヒメゴトカメラ】"},
						{	Category.Costume		, "【コスチューム】"},
						{	Category.Evolution		, "【進化素材】"},
						{	Category.Bromide		, "【スペシャルエピソード】"},
						{	Category.Comment		, "【プレイヤーコメント集】"},
						{	Category.Profile		, "【ボイスメール/秘密文書】"},
						{	Category.Ticket			, "【引換券】"},
					};

					ItemCaption = captionStr[item.Category];
					// Keeps only the text before the first '|'; if that starts with "default=",
					// the part between the first and second '=' is kept, so "default=Potion|x"
					// becomes "Potion".
					ItemDescription = item.Description.Split('|')[0];
					if (ItemDescription.StartsWith("default=")) {
						ItemDescription = ItemDescription.Split('=')[1];
					}
					// Turns literal backslash-n sequences from the data into real line breaks.
					ItemCommentary	= item.Commentary.Replace("\\n","\n");
					ItemButton.gameObject.SetActive(true);
					this.SetButton(this.ItemButton);
					break;

				case RewardType.Jewel:
					iconStandby = true;
					JewelButton.gameObject.SetActive(true);
					if (!noCount)
						JewelCount.text = rewardCount.ToString();
					else
						JewelButton.transform.FindChild("ItemCount").gameObject.SetActive( false );
					ItemName = "ジュエル";
					this.SetButton(this.JewelButton);
					break;

				case RewardType.Scenario:
					iconStandby = true;
					// The scenario id comes from rewardCount, not rewardId.
					var scenario = Scenario.Get(Util.TaggedInt32<ScenarioTag>.Make(rewardCount)) as Scenario;
					// Maps the character cid to the number used in the child name, for example 2
					// activates "ch02".
					var ind = Entity.NameUtil.GetTrinaryNumberDictionary()[scenario.Character.Cid];
					EventRoot.FindChild("ch0" + ind.ToString()).gameObject.SetActive(true);
					EventRoot.gameObject.SetActive(true);
					ItemName = scenario.ScenarioType == ScenarioType.Himegoto? "ヒメゴト" : "デイドラ";
					ItemTitle = scenario.ScenarioName;
					ItemTrinary= scenario.Character.Name;
					this.SetButton(this.EventButton);
					break;

				case RewardType.LoverScenario:
					iconStandby = true;
					var loveReward = Love2Reward.Get(Util.TaggedInt32<Love2RewardTag>.Make(rewardId)) as Love2Reward;
					var caphash = Entity.NameUtil.GetTrinaryNumberDictionary();
					var indx = caphash[loveReward.Cid];
					// An icon name containing "icon_" plus the character's cid uses the character
					// event child; any other name loads a sprite into the item image. Both paths
					// wire EventButton.
					if (loveReward.RewardIcon.Contains("icon_"+loveReward.Cid))
					{
						EventRoot.FindChild("ch0" + indx.ToString()).gameObject.SetActive(true);
						EventRoot.gameObject.SetActive(true);
					}
					else
					{
						StartCoroutine( this.delayLoad("BundleResources/Individual/Textures/Item/" + loveReward.RewardIcon, ( Sprite s )=>{
							ItemImage.transform.Find("kuru2").gameObject.SetActive(false);
							if( s != null ) {
								ItemImage.sprite = s;
							}
							else
								ItemImage.transform.Find("noImage").gameObject.SetActive(true);
							iconStandby = true;
						}));
						ItemButton.gameObject.SetActive(true);
					}
					ItemName = loveReward.Title;
					ItemTitle = loveReward.Text;
					// The dictionary value is 1-based here, so 1 is subtracted to index the
					// character list.
					ItemTrinary = MyApplication.Instance.GetCharacterObjects()[indx-1].Character.Name;
					this.SetButton(this.EventButton);
					break;

				case RewardType.Money:
					iconStandby = true;
					MoneyImage.gameObject.SetActive(true);
					// Money writes its count through BaseScene.SetText on the "ItemCount/Text"
					// child instead of a Text field.
					if (!noCount)
						BaseScene.SetText(MoneyImage.FindChild("ItemCount/Text"), rewardCount.ToString());
					else
						MoneyImage.FindChild("ItemCount").gameObject.SetActive( false );
					ItemName = "コイン";
					this.SetButton(MoneyImage.GetComponent<UnityEngine.UI.Button>());
					break;

				case RewardType.EventPoint:
					iconStandby = true;
					ItemName = "イベントポイント";
					EventPointButton.gameObject.SetActive(true);
					if (!noCount)
						EventPointCount.text = rewardCount.ToString();
					else
						EventPointButton.transform.FindChild("ItemCount").gameObject.SetActive( false );
					this.SetButton(this.EventPointButton);
					break;

				case RewardType.ClanPoint:
					iconStandby = true;
					ItemName = "クランポイント";
					ItemImage.transform.Find("kuru2").gameObject.SetActive(false);
					ItemImage.sprite = ClanPointIcon;
					if (!noCount)
					{
						// Turns the count's parent back on, in case an earlier setup with noCount
						// hid it.
						ItemCount.transform.parent.gameObject.SetActive( true );
						ItemCount.text = rewardCount.ToString();
					}
					else
						ItemButton.transform.FindChild("ItemCount").gameObject.SetActive( false );
					ItemCaption = string.Empty;
					ItemButton.gameObject.SetActive(true);
					this.SetButton(this.ItemButton);
					break;

				case RewardType.PlayerExp:
					iconStandby = true;
					ItemName = "プレイヤー経験値";
					break;

				case RewardType.GachaTicket:
					var ticket = GachaTicket.Get(Util.TaggedInt32<GachaTicketTag>.Make(rewardId)) as GachaTicket;
					iconStandby = true;
					ItemName = ticket.Name;
					if (!noCount)
						ItemCount.text = rewardCount.ToString();
					else
						ItemButton.transform.FindChild("ItemCount").gameObject.SetActive( false );
					ItemImage.transform.Find("kuru2").gameObject.SetActive(false);
					ItemImage.sprite = GachaTicketIcon;
					ItemButton.gameObject.SetActive(true);
					this.SetButton(this.ItemButton);
					break;

				case RewardType.Equipment:
				case RewardType.PlayerFlagSet:
				case RewardType.PlayerFlagAdd:
				case RewardType.VacancePointAdd:
					iconStandby = true;
					ItemTitle = "報酬用画像がありません";
					break;
			}

			// The story text is written only when both noCount and story are set; with story and a
			// count, StoryItemCount is shown with whatever text it already had.
			if (noCount)
			{
				if (story)
				{
					StoryItemCount.text = string.Format("x {0}", rewardCount);
				}
			}

			StoryItemCount.gameObject.SetActive(story);
			if (type == RewardType.Clan)
				StoryItemCount.gameObject.SetActive(false);
			
			// Applies to every type, so the generic ItemCount follows noCount even for other
			// variants.
			ItemCount.gameObject.SetActive(!noCount);
		}

		/// <summary>
		/// Waits 0.1 seconds, then starts the download as a separate coroutine without waiting for
		/// it; the callback runs when the download finishes.
		/// </summary>
		private IEnumerator delayLoad( string fname, Action<Sprite> func )
		{
			yield return new WaitForSeconds(0.1f);
			StartCoroutine(AssetLoader.DownloadOperation<Sprite>( fname, func, false, true, 10 ) );
			yield return null;
		}

		/// <summary>
		/// 数値情報なしに設定
		/// </summary>
		public void ClearCountNum()
		{
			// Hides the count child of the money, jewel, item and candy variants.
			MoneyImage.FindChild("ItemCount").gameObject.SetActive( false );
			JewelButton.transform.FindChild("ItemCount").gameObject.SetActive( false ); 
			ItemButton.transform.FindChild("ItemCount").gameObject.SetActive( false );
			CandyRoot.FindChild("ItemCount").gameObject.SetActive( false );
		}
		
		
		/// <summary>
		/// 選択状態の設定
		/// </summary>
		public void Select( bool sel = true )
		{
			Selected.gameObject.SetActive( sel );
		}
		/// <summary>
		/// 選択状態の取得
		/// </summary>
		public bool isSelected()
		{
			// activeSelf reports the object's own flag, even if a parent is inactive.
			return Selected.gameObject.activeSelf;
		}
	}

}
