/*
 * Runs the screen shown after a gacha draw. Make stores the draw response, hides the gacha scene
 * panel, the grand menu and the home background, and lights one zip-box image per reward rarity.
 * It then sets autoClick, so the next OnUpdate calls OnClickDisplay. OnClickDisplay runs the
 * GachaShop cut-in, and its callback calls DrawResult, which fades in a GachaResultWindow added to
 * this game object and gives it every reward. When that window closes, OnClose restores the menu
 * and background and fires the close callbacks. OnClose reads gachaObject, so SetRepeat must have
 * been called before the result window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Belririx.Api.Models.Gacha;
using Belririx.Api.Models.Reward;
using Belririx.Api.Net;
using static Belririx.Api.Net.Gacha.Draw;
using Belririx.Masterdata.Gacha;
using Belririx.Masterdata.Reward;
using UnityEngine.UI;
using Util;
using Belririx.Api.Models.Clan;
using Belririx.Masterdata.Clan;

namespace CommonWindow {
	public class GetItemCatalogWindow:UI.Window {
		/// <summary>
		///  ガチャシーンビヘイビヤー
		/// </summary>
		private GachaSceneBehaviour scene;
		
		/// <summary>
		/// ガチャ結果ウィンドウ
		/// </summary>
		private GachaResultWindow resultWindow;
		
		/// <summary>
		/// グランドメニュー
		/// </summary>
		private GrandMenu grandMenu;
		
		/// <summary>
		/// ランダム演出ロジックインスタンス
		/// </summary>
		private GachaShop gachaShop = new GachaShop();
		
		/// <summary>
		/// ガチャオブジェクト
		/// </summary>
		private GachaObject gachaObject;
		
		/// <summary>
		/// 暗号を保存する変数
		/// </summary>
		private List<string> imageList = new List<string> { "ZipBoxImage" };

		/// <summary>
		/// 結果一覧
		/// </summary>
		private List<RandomGachaItemType> itemTypeList = new List<RandomGachaItemType>();

		/// <summary>
		/// 画像名（Img & CS名)
		/// </summary>
		private List<string> iconImgNameList = new List<string>();
		
		/// <summary>
		/// ガチャ消費区分
		/// </summary>
		private ConsumeType kind;
		
		/// <summary>
		/// ガチャ実行処理の結果
		/// </summary>
		private Belririx.Api.Net.Gacha.Draw.Response result;

		/// <summary>
		/// リピートガチャしたときにセットされる数値
		/// </summary>
		private string numTxt;
		
		/// <summary>
		/// レア度
		/// </summary>
		private string rare;
		
		/// <summary>
		///  ポイント購入か
		/// </summary>
		private bool isPoint;
		
		/// <summary>
		/// 自プレイヤー更新処理
		/// </summary>
		private Action pointUpdata;
		
		/// <summary>
		/// ボタンカラー変更処理
		/// </summary>
		private Action buttonColorCheck;
		
		/// <summary>
		/// ガチャを閉じるときの処理.
		/// </summary>
		public Action OnCloseCB;
		/// <summary>
		/// ガチャ引くたびに、呼ぶ場合はこっち
		/// </summary>
		public Action<bool> OnCloseAlwaysCB;
		
		/// <summary>
		/// キャンバスの名前を取得
		/// </summary>
		private string canvas;
		
		/// <summary>
		/// クランリスト
		/// </summary>
		private List<TaggedInt32<ClanTag>> clans;
		/// <summary>
		/// StartGageAnimation creates both easings, and each one sets its own field back to null in
		/// its finish event.
		/// </summary>
		private Shand.EasingVector2 ProgressAnimation;
		private Shand.Easing UnZipCounter;
		private float duration=1f;
		/// <summary>
		/// Set at the end of Make and cleared in OnUpdate before use, so OnClickDisplay runs once,
		/// on a frame after Make has returned.
		/// </summary>
		private bool autoClick;
		
		/// <summary>
		/// ウィンドウ名を返す
		/// </summary>
		public override string GetWindowName() {
			return "GetItemCatalogWindow";
		}

		protected override void OnUpdate () {
			if(autoClick){
				autoClick=false;
				OnClickDisplay();
			}
		}
	
		/// <summary>
		/// ウィンドウの初期化.
		/// </summary>
		/// <param name="res">ガチャ実行処理の結果</param>
		/// <param name="numTxt">リピートガチャしたときにセットされる数値</param>
		/// <param name="isPoint">ポイント購入か</param>
		/// <param name="playerUpdata">自プレイヤー更新処理</param>
		public void Make(Belririx.Api.Net.Gacha.Draw.Response res, string numTxt, bool isPoint, System.Action playerUpdata = null) {
			result = res;
            this.numTxt = numTxt;
            this.isPoint = isPoint;
            this.pointUpdata = playerUpdata;

            //シーンビヘイビヤを取得
            scene = BaseScene.GetSceneBehaviour<GachaSceneBehaviour>();
            // The scene's Panel is hidden here, and nothing in this class shows it again.
            scene.GetGameObject().transform.FindChild("Panel").gameObject.SetActive(false);
            
			SetButtonEvent("TouchButton",OnClickDisplay,false);
			// NoEffectPanel is switched on here and in OnClickDisplay. Only the gauge animation's
			// finish event switches it off.
			GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(true);
			GameObject GrandMenu=GameObject.Find("GrandMenuCanvas");
			if (GrandMenu!=null) {
				grandMenu=GrandMenu.GetComponent<GrandMenu>();
			}
			// grandMenu is only assigned when GrandMenuCanvas exists.
			if (grandMenu != null) grandMenu.Show(false);
			scene.showHomeBackground(false);
			// DrawZipBox reads result.Rewards, so result must be assigned before this call.
			DrawZipBox();
			autoClick=true;
		}
		
		/// <summary>
		/// ウィンドウの初期化.
		/// </summary>
		/// <param name="canvasName">ガチャのキャンバス名を取得する.</param>
		public void SetCanvasName(string canvasName){
			this.canvas=canvasName;
		}
	
		/// <summary>
		/// ランダムガチャをリピートガチャするのに必要なデータ.
		/// </summary>
		/// <param name="item">ガチャオブジェクト</param>
		/// <param name="kind">ガチャ消費区分</param>
		/// <param name="numTxt">リピートガチャしたときにセットされる数値</param>
		public void SetRepeat(GachaObject item, ConsumeType kind, string numTxt) {
			gachaObject = item;
			this.kind = kind;
			this.numTxt = numTxt;
		}
		public void SetButtonColorCheck(Action f){
			buttonColorCheck=f;
		}
		/// <summary>
		/// 暗号を表示.
		/// </summary>
		private void DrawZipBox() {
			RandomGachaItemType itemType;
			var img = GetPanel("Panel").FindChild("ZipBoxImage");
			img.gameObject.SetActive(true);
			// Rarity and item types are collected in reward order; itemTypeList is only ever
			// appended to, and so is the clan list for the cut-in.
			this.clans = new List<TaggedInt32<ClanTag>>();
			// Stops at the first reward without a Clan and adds id 0 for it. For rewards [SR clan,
			// clanless item, R clan], clans becomes [SR id, 0] and itemTypeList becomes [ClanSr],
			// so the third reward is skipped.
			foreach (RewardObject item in this.result.Rewards) {
				if (item.Clan == null) {
					this.clans.Add(TaggedInt32<ClanTag>.Make(0));
					break;
				}

				// Only Clan-type rewards add their id, but every reward that has a Clan adds its
				// rarity below.
				if (item.RewardType == RewardType.Clan)
					this.clans.Add(item.Clan.Id);
				itemType = (RandomGachaItemType)item.Clan.Rarity;
				// ClanN shares the HN zip image here, and Item and GachaTicket share SSR. A rarity
				// that matches no case leaves rare at its previous value.
				switch (itemType) {
				case RandomGachaItemType.ClanN:
				case RandomGachaItemType.ClanHn:
					rare="HN";
					break;
				case RandomGachaItemType.ClanR:
					rare="R";
					break;
				case RandomGachaItemType.ClanSr:
					rare="SR";
					break;
				case RandomGachaItemType.ClanSsr:
				case RandomGachaItemType.Item:
				case RandomGachaItemType.GachaTicket:
					rare="SSR";
					break;
				case RandomGachaItemType.ClanUr:
					rare="UR";
					break;
				}
				// Several Zip_ children can end up active. After the loop, rare holds the last
				// reward's rarity, which is the one StartGageAnimation animates.
				img.FindChild(string.Format("Zip_{0}", rare)).gameObject.SetActive(true);
				this.itemTypeList.Add(itemType);
			}
			{
				Button tapButton=GetPanel("Panel").FindChild("TouchButton").GetComponent<Button>();
				tapButton.gameObject.SetActive(true);
			}
		}
		/// <summary>
		/// Animates the zip gauge of the rarity last stored by DrawZipBox. A vector moves from
		/// (0,23) to (236,23) while a counter runs from 1 to 100, both over duration with
		/// CircularOut easing.
		/// </summary>
		public void StartGageAnimation(){
			Vector2 start=new Vector2(0,23);
			Vector2 end=new Vector2(236,23);
			string path=string.Format("ZipBoxImage/Zip_{0}/UnZipGage", rare);
			ProgressAnimation=new Shand.EasingVector2();
			UnZipCounter=new Shand.Easing();
			// When the bar finishes, this shows GageEnd, the touch button and its Text, and
			// switches off NoEffectPanel.
			ProgressAnimation.SetFinishEvent(()=>{
				ProgressAnimation=null;
				GetPanel("Panel").FindChild(path+"/GageEnd").gameObject.SetActive(true);
				Button tapButton=GetPanel("Panel").FindChild("TouchButton").GetComponent<Button>();
				tapButton.gameObject.SetActive(true);
				tapButton.transform.FindChild("Text").GetComponent<Text>().gameObject.SetActive(true);
				GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(false);
				
			});
			UnZipCounter.SetFinishEvent(()=>{
				UnZipCounter=null;
			});
			GetPanel("Panel").FindChild(path).gameObject.SetActive(true);
			GetPanel("Panel").FindChild(path+"/Gage").gameObject.SetActive(true);
			GetPanel("Panel").FindChild(path+"/GageBigin").gameObject.SetActive(true);
			ProgressAnimation.Start(Shand.EasingPattern.CircularOut,duration,start,end);
			UnZipCounter.Start(Shand.EasingPattern.CircularOut,duration,1,100);
		}
		/// <summary>
		/// 表示のタップした.
		/// </summary>
		private void OnClickDisplay() {
			GetPanel("Panel").FindChild("NoEffectPanel").gameObject.SetActive(true);
			// Hides the whole panel of the object named GetItemCatalogWindow(Clone) so the cut-in
			// can be seen.
			GameObject ig=GameObject.Find("GetItemCatalogWindow(Clone)/Panel");
			ig.gameObject.SetActive(false);
		    // The reward array returned by the cut-in replaces result.Rewards. DrawResult later
		    // iterates result.Rewards, so it draws the returned array.
		    this.result.Rewards = this.gachaShop.GachaCutinEffect(
               this.result,this.clans.ToArray(), () => {
                    this.DrawResult();
                }
            );
        }

		/// <summary>
		/// 結果描画.
		/// </summary>
		private void DrawResult() {
			// 新キャラフラグ用
			bool isNew = true;
            // 1枚目は一度だけ
            bool isOnce = true;
            string rera = null;
			// 背景画像
			string ImageName = "Clan_";
			// キャラ丸絵
			string iconImageName = "GetClanRectIcon_";
			this.FadeAnimation("GachaResultWindow(Clone)", () => {
                GetPanel("Panel").FindChild("TouchButton").GetComponent<Button>().gameObject.SetActive(false);
                // The result window is added as a component on this same game object, not created
                // as a separate window.
                this.resultWindow = this.gameObject.AddComponent<GachaResultWindow>();
            }, () =>
					{
						// ImageName and iconImageName keep growing across iterations. For [ClanSr,
						// ClanR], the icon list becomes "GetClanRectIcon_SR" and then
						// "GetClanRectIcon_SRR". A type with no case reuses the previous rera, or
						// null on the first pass.
						foreach (RandomGachaItemType item in this.itemTypeList) {
							switch (item) {
							case RandomGachaItemType.ClanN:
								rera="N";
								break;
							case RandomGachaItemType.ClanHn:
								rera="HN";
								break;
							case RandomGachaItemType.ClanR:
								rera="R";
								break;
							case RandomGachaItemType.ClanSr:
								rera = "SR";
								break;
							case RandomGachaItemType.ClanSsr:
								rera="SSR";
								break;
							case RandomGachaItemType.ClanUr:
								rera="UR";
								break;
							}
							ImageName = string.Format("{0}{1}", ImageName, rera);
							iconImageName=string.Format("{0}{1}", iconImageName, rera);
							this.iconImgNameList.Add(iconImageName);
						}
						bool isBonus = false;
						// Make on the result window is deferred until its start hook fires. Its
						// first callback passes the repeat data, with Close as the repeat
						// callback, and then draws each reward.
						resultWindow.OnStartedHook=()=>{
							resultWindow.Make(()=>{
								resultWindow.SetRepeat(this.gachaObject, this.kind, this.numTxt,new Action(this.Close));
								foreach (RewardObject item in this.result.Rewards) {
									this.resultWindow.SetIsEnd();
									// Finds the ClanObject in result.Clans whose Clan.Id matches
									// the reward's. The result is null when the reward has no Clan
									// or nothing matches.
									ClanObject clan = null;
									if (item.Clan != null) {
										foreach (ClanObject c in result.Clans) {
											if (item.Clan.Id == c.Clan.Id) {
												clan = c;
												break;
											}
										}
									}
									// Every reward is drawn with the same index 0.
									this.resultWindow.DrawResult(0, item, clan);
								}
								resultWindow.SetCanvasName(canvas);
								resultWindow.SetButtonColorCheck(buttonColorCheck);
								// The cut-in is destroyed only after all rewards have been handed
								// to the result window.
								this.gachaShop.DestroyGachaCutin();
							}, (bool GachaWindowClose) => {
								this.OnClose(GachaWindowClose);
							}, numTxt, isOnce, isBonus, isPoint, pointUpdata, OnCloseAlwaysCB);
						};
					}, () => {
						if(!isNew)
						{
						GameObject.Find("GachaResultWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(false);
						}
					}
			);
		}
		
		/// <summary>
		/// 結果画面が閉じたときの処理
		/// </summary>
		private void OnClose(bool gachaClose=false) {
			// Undoes the hiding of the grand menu and home background done in Make.
			if (grandMenu != null) grandMenu.Show(true);
			scene.showHomeBackground(true);
			// OnCloseAlwaysCB is also passed into the result window's Make, and here it receives
			// whether the gacha window itself is closing.
			if (OnCloseAlwaysCB != null)
				this.OnCloseAlwaysCB(gachaClose);
			Close();
			// Close has already run by this point. OnCloseCB fires only for Tutorial and Onetime
			// group gachas.
			if (this.gachaObject.GroupType == GroupType.Tutorial || this.gachaObject.GroupType == GroupType.Onetime) {
				// チュートリアルガチャ・初回限定ガチャの場合のみ呼ぶ
				if (this.OnCloseCB != null)
					this.OnCloseCB();
			}
		}
	}
}
