/*
 * Shared gacha-screen helpers: they post a draw request, toggle named panels under a canvas clone,
 * choose which clans a cut-in shows, and wrap the screen fades. GachaCutinEffect is the core path.
 * It splits a draw response into clan and non-clan rewards and narrows the clans to the highest
 * rarity. It picks one clan, finds its strongest affinity index and orders the display list with
 * that clan first, then writes clan ids into the caller's array and starts the scene's GachaCutin.
 * DestroyGachaCutin closes that same component afterwards, and the fade-out picks a loading panel
 * from LoadingScreen masterdata before fading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Gacha;
using Belririx.Api.Net.Gacha;
using Belririx.Api.Models.Gacha;
using Belririx.Masterdata.Scenario;

namespace CommonWindow
{
	/// <summary>
	///ガシャ画面共通の処理
	/// </summary>
	public class GachaShop
	{
		/// <summary>
		/// Ten zip box object names; the catalog window uses each name's position here as the index
		/// into its rarity list, so the order matters.
		/// </summary>
		public List<string> zipImageList = new List<string>{"ZipBoxImage01","ZipBoxImage02","ZipBoxImage03","ZipBoxImage04","ZipBoxImage05","ZipBoxImage06","ZipBoxImage07","ZipBoxImage08","ZipBoxImage09","ZipBoxImage10" };
		public List<string> iconImageList = new List<string>{"ClanIconImage01","ClanIconImage02","ClanIconImage03","ClanIconImage04","ClanIconImage05","ClanIconImage06","ClanIconImage07","ClanIconImage08","ClanIconImage09","ClanIconImage10" };
		/// <summary>
		/// These strings must match the DisplayKind member names, because ChangeDisplay builds its
		/// path from Enum.GetName while EraseDisplayKind builds it from these strings.
		/// </summary>
		private List<string> TopBarNameList = new List<string>{"Point","Clan","Shop"};
		public enum DisplayKind
		{
			Point,
			Clan,
			Shop
		}
		public GachaShop()
		{
		}

		public Util.Future<Draw.Response> GetDrawData(GachaObject gachaObject,ConsumeType kind)
		{
			//Ticketのidをrequestのidにしないとエラーが発生する
			Belririx.Masterdata.Item.GachaTicket ticketId = null;
			if(kind == ConsumeType.GachaTicket)
			{
				// When several ticket entries exist, the loop keeps overwriting ticketId, so the
				// last matching entry in ConsumeDataList is the one sent.
				foreach(Belririx.Api.Models.Gacha.ConsumeDataObject item in gachaObject.ConsumeDataList)
				{
					// The ticket consume entry's ticket is sent; with none, the request carries null.
					if(item.ConsumeType == ConsumeType.GachaTicket)
						ticketId = item.GachaTicket;
				}
			}
			return Draw.Post(new Draw.Request(gachaObject.GachaId,kind,ticketId));
		}

		private void EraseDisplayKind(string canvasName)
		{
			foreach(string item in TopBarNameList)
			{
				// Paths assume the canvas was instantiated from a prefab, hence the (Clone) suffix
				// on the root name.
				string objName = string.Format("{0}(Clone)/Panel/GachaList/{1}",canvasName,item);
				GameObject.Find(objName).gameObject.SetActive(false);
			}
		}

		public void ChangeDisplay(string canvasName,DisplayKind kind)
		{
			// For example, canvasName "Gacha" with DisplayKind.Clan gives
			// Gacha(Clone)/Panel/GachaList/Clan.
			string objName = string.Format("{0}(Clone)/Panel/GachaList/{1}",canvasName,Enum.GetName(typeof(DisplayKind),kind));
			GameObject.Find(objName).gameObject.SetActive(true);
		}

		/// <summary>
		/// Returns every reward tied for the top rarity. Sorting descending puts the maximum first,
		/// and each later item is kept only if its rarity equals that first entry; rarities 2,5,5,3
		/// sort to 5,5,3,2 and yield the two 5s. OrderByDescending is stable, so ties keep response
		/// order, and empty input gives an empty list.
		/// </summary>
		private List<Belririx.Api.Models.Reward.RewardObject> GetHighRarityClans(Belririx.Api.Models.Reward.RewardObject[] list)
		{
			Belririx.Api.Models.Reward.RewardObject[] teamList = list.OrderByDescending(x => x.Clan.Rarity).ToArray();
			List<Belririx.Api.Models.Reward.RewardObject> processList = new List<Belririx.Api.Models.Reward.RewardObject>();
			foreach(Belririx.Api.Models.Reward.RewardObject item in teamList)
			{
				if(processList.Count == 0)
				{
					processList.Add(item);
				}
				else if(processList[0].Clan.Rarity == item.Clan.Rarity)
				{
					processList.Add(item);
				}
			}
			return processList;
		}

		/// <summary>
		/// Picks one clan from the top-rarity list, which must hold at least one entry because
		/// clanList[0] is read first. With two or more, it prefers clans whose id is absent from
		/// getClanIdList: several give the smallest Clan.Id, one gives that clan, and none falls
		/// back to clanList[0]. For example, ids 7,3,9 with 3 remembered leave 7 and 9, so 7 is
		/// chosen.
		/// </summary>
		private Belririx.Api.Models.Reward.RewardObject GetSelectClan(List<Belririx.Api.Models.Reward.RewardObject> clanList)
		{
			List<Belririx.Api.Models.Reward.RewardObject> temporaryList = new List<Belririx.Api.Models.Reward.RewardObject>();
			List<int> longMemoryClanList = MyApplication.Instance.getClanIdList;//記憶にある同じクランID
			Belririx.Api.Models.Reward.RewardObject retClan = clanList [0];
			//選択範囲は2つ以上
			if (clanList.Count > 1) {
				foreach (Belririx.Api.Models.Reward.RewardObject clan in clanList) {
					if (longMemoryClanList.Where (x => x == clan.Clan.Id.Get ()).ToArray ().Count () == 0) {
						temporaryList.Add (clan);
					}
				}

				if (temporaryList.Count > 1) {
					retClan = temporaryList.OrderBy (x => x.Clan.Id).ToArray () [0];
				} else if (temporaryList.Count == 0) {
					temporaryList.Add (clanList [0]);
				} else {
					retClan = temporaryList [0];
				}
			}
			return retClan;
		}

		/// <summary>
		/// Returns the index in 0..trinaryCount, inclusive, of the highest Clan.Affinity value. The
		/// strict less-than keeps the earliest index on ties, so affinities 3,7,7 return 1; a
		/// negative trinaryCount returns 0. The result becomes the idx passed to GachaCutin.Play.
		/// </summary>
		private int CheckAffinity(Belririx.Api.Models.Reward.RewardObject selectClan)
		{
			int? temp;
			int retIndex;
			temp = null;
			retIndex = 0;
			for (int i = 0; i <= MyApplication.Instance.trinaryCount; i++)
			{
				if (temp == null)
				{
					temp = selectClan.Clan.Affinity(i);
				}
				else if(temp != null && temp < selectClan.Clan.Affinity(i))
				{
					temp = selectClan.Clan.Affinity(i);
					retIndex = i;
				}
			}
			return retIndex;
		}

		/// <summary>
		/// Builds the display order with selectClan first, then the list in its original order,
		/// skipping only the first entry that shares selectClan's Clan.Id because that entry
		/// already sits at the front. B,A,C with A selected gives A,B,C; A,B,A,C gives A,B,A,C.
		/// </summary>
		private List<Belririx.Api.Models.Reward.RewardObject> GetSortList(Belririx.Api.Models.Reward.RewardObject[] list,Belririx.Api.Models.Reward.RewardObject selectClan)
		{
			bool isCounter = false;
			List<Belririx.Api.Models.Reward.RewardObject> retList = new List<Belririx.Api.Models.Reward.RewardObject>();
			retList.Add(selectClan);
			foreach(Belririx.Api.Models.Reward.RewardObject item in list)
			{
				if(retList[0].Clan.Id != item.Clan.Id)
				{
					retList.Add(item);
				}
				else
				{
					if(!isCounter)
					{
						isCounter = true;
					}
					else
					{
						retList.Add(item);
					}
				}
			}

			return retList;
		}
		///<summary>
		///キャットインのタイミング
		///キャットインのタイミングでOnFinishを呼ぶ
		///</summary>
		public Belririx.Api.Models.Reward.RewardObject[] GachaCutinEffect(Draw.Response result,Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>[] clans,System.Action onFinish)
		{
			// The active scene must provide GachaSceneBehaviour; without it, the else branch runs
			// onFinish at once and returns null.
			GachaSceneBehaviour sceneBehaviour = BaseScene.GetSceneBehaviour<GachaSceneBehaviour>();
			int idx = 0;
			List<Belririx.Api.Models.Reward.RewardObject> rewards = new List<Belririx.Api.Models.Reward.RewardObject>();

			if (null != sceneBehaviour)
			{
				// Non-clan rewards are split off here; only the first of them is appended to the
				// returned array further down.
				Belririx.Api.Models.Reward.RewardObject[] notClanRewards = result.Rewards.Where(x => x.RewardType != Belririx.Masterdata.Reward.RewardType.Clan).ToArray();
				Belririx.Api.Models.Reward.RewardObject[] arrClanRewards = result.Rewards.Where(x => x.RewardType == Belririx.Masterdata.Reward.RewardType.Clan).ToArray();

				//ドロップ無し
				if(arrClanRewards.Count() == 0)
				{
					// With no clan drops, every slot of the caller's clans array is set to id 0.
					for (int i = 0; i < clans.Count();i++)
					{
						clans[i] = Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(0);
					}
				}
				else
				{
					rewards = GetHighRarityClans(arrClanRewards);
					Belririx.Api.Models.Reward.RewardObject selectClan = GetSelectClan(rewards);
					//高レアリティからランダムで選んだクランっと親和性
					idx = CheckAffinity(selectClan);
					rewards.Clear();
					//表示用クランリスト
					rewards = GetSortList(arrClanRewards,selectClan);

					// Writes into the caller's array in place: slot i gets the i-th display clan
					// id, and slots past the display list get 0. A 10-slot array with 3 clan
					// rewards gets three ids, then seven zeros.
					for(int i = 0;i < clans.Count();i++)
					{
						if(i < rewards.Count())
						{
							clans[i] = rewards[i].Clan.Id;
						}
						else
						{
							clans[i] = Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(0);
						}
					}
				}

				//クランじゃないドロップ時のカード追加
				if(notClanRewards.Count() != 0)
				{
					// The returned array therefore holds the display-ordered clan rewards plus at
					// most one non-clan reward; with no clan drops it holds only that reward, or
					// nothing.
					rewards.Add(notClanRewards[0]);
				}

				Belririx.Api.Models.Reward.RewardObject[] arrRetRewards = new Belririx.Api.Models.Reward.RewardObject[rewards.Count];
				for(int i = 0;i < rewards.Count;i++)
				{
					arrRetRewards[i] = rewards[i];
				}

				GachaCutin cutin = sceneBehaviour.GetComponent<GachaCutin>();
				// idx stays 0 when there are no clan drops; onFinish is handed to the cut-in
				// rather than called here.
				cutin.Play(idx, clans, onFinish);
				return arrRetRewards;
			}
			else
			{
				Debug.LogError("GachaSceneBehaviourがありません");
				onFinish.Invoke();
			}
			return null;
		}

		public void DestroyGachaCutin()
		{
			GachaSceneBehaviour sceneBehaviour = BaseScene.GetSceneBehaviour<GachaSceneBehaviour>();
			// This expects the scene behaviour and the GachaCutin used by GachaCutinEffect to
			// still exist.
			GachaCutin cutin = sceneBehaviour.GetComponent<GachaCutin>();
			cutin.Close();
		}

		///<summary>
		///ホームか神殿かでボタンの強調を変える
		///</summary>
		public void DrawLuncherMenu(string canvasName,bool isHome)
		{
			Transform luncherMenu = GameObject.Find(string.Format("{0}{1}",canvasName,"(Clone)")).transform.FindChild("Panel/LuncherMenu");
			// Button emphasis changes only while LuncherMenu is active, and exactly one of Home
			// and Spiritual is left shown.
			if(luncherMenu.gameObject.activeSelf)
			{
				luncherMenu.transform.FindChild("Home").gameObject.SetActive(isHome);
				luncherMenu.transform.FindChild("Spiritual").gameObject.SetActive(!isHome);
			}
		}
		///<summary>
		///ホームか神殿かで色合いが変わるのでメニュー部分を切り替える
		///</summary>
		public void DrawMenuWindow(bool isHome)
		{
		}
		///<summary>
		///ガシャで利用する引数はSceneType,SceneTypeのみ
		///</summary>
		public void StartFadeOutAnimation(System.Action fadeOutFunc,SceneType Reason,SceneType target)
		{
			//MasterDataにローディング画面があればロード開始から画面を表示してくれる
			LoadingScreen loadingScreen = null;
			// The first LoadingScreen row matching both Reason and target supplies the panel tag;
			// with no match, the loading panel is cleared by passing null.
			if(LoadingScreen.All().Any(x=>x.Reason == Reason && x.Target == target))
			{
				loadingScreen = LoadingScreen.All().FirstOrDefault(x=>x.Reason == Reason && x.Target == target);
				ScreenFadeManager.Instance.SetLoadingPanel(loadingScreen.Tag);//ローディングデータがある場合はLoadingスクリーンをだす
			}
			else
			{
				ScreenFadeManager.Instance.SetLoadingPanel(null);//ローディングデータを用意していない場合
			}
			// fadeOutFunc runs only from the completion callback of the 0.5-second white fade.
			ScreenFadeManager.Instance.FadeOut(0.5f,Color.white,() => {
				fadeOutFunc();
			});
		}
		public void StartFadeInAnimation()
		{
			// A 1-second white fade back in, with nothing to do on completion.
			ScreenFadeManager.Instance.FadeIn(1f,Color.white,() => {
				//なにも処理なし
			});
		}
	}	
}
