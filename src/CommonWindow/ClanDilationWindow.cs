/*
 * Buys five more clan slots for five jewels. OnClickDilationClan locks the back button, refreshes
 * player info from the server and then calls OnClickDilationClanCore, which chooses one outcome:
 * the slot limit is already reached, jewels are short and the jewel shop is offered, paid jewels
 * alone cover the cost, or all paid jewels plus some free ones are spent. Confirming a purchase
 * calls OnDilation, which posts the expansion, stores the new slot count and the jewel balances
 * worked out beforehand, runs the optional checkClanLimit callback and shows a result dialog.
 * DrawMassage maps each dialog kind to a prefab and a button layout, and the exit paths re-enable
 * ButtonList.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Belririx;
using Belririx.Api;
using Belririx.Api.Net;
using Belririx.Api.Net.Player;
using Belririx.Api.Net.Shop;
using Belririx.Api.Models.Player;
using Util;

namespace CommonWindow
{
	public class ClanDilationWindow : UI.Window
	{
		PlayerObject player;
		/// <summary>
		/// Advanced every frame from OnUpdate.
		/// </summary>
		Util.Waiter playerDataUpdateWaiter = new Util.Waiter();
		BaseScene scene;
		/// <summary>
		/// Cleared when a refresh starts and set once the player info response arrives.
		/// </summary>
		bool playerDataUpdateFinish = false;
		Dialog dialogWindow;

		public List<Button> ButtonList; 

		/// ボタンを押せないようにしたくて、HomeScene(BaseScene)で作られたボタンのリストがほしい

		System.Action checkClanLimit;

		/// <summary>
		/// The callback passed to OnClickDilationClanCore, kept until OnDilation succeeds.
		/// </summary>
		public ClanDilationWindow() : base()
		{
		}

		public override string GetWindowName()
		{
			return "ClanDilationWindow";
		}

		protected override void OnUpdate()
		{
			playerDataUpdateWaiter.Update();
		}

		protected override void OnStart()
		{
		}

		public void OnClickDilationClan(Action clanLimit = null)
		{
			// プレイヤーのステータスを再取得
			BaseScene.BackbuttonLock = true;
			GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);
			if (scene == null) {
				scene = BaseScene.GetBaseScene();
			}
			player = MyApplication.Instance.GetPlayerObject();
			// The purchase decision is made only after the refresh, so the jewel and slot counts
			// it reads are current.
			playerDataUpdata (() => {
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
				BaseScene.BackbuttonLock = false;
				OnClickDilationClanCore(clanLimit);
			});
		}

		public void playerDataUpdata(Action onEnd = null)
		{
			playerDataUpdateFinish = false; 
			GameServer.Instance.RetrievePlayerInfo(delegate(PlayerInfo.Response result)
				{
					playerDataUpdateFinish = true;
					if (onEnd != null) {
						onEnd ();
					}
				});
		}

		public void OnClickDilationClanCore(Action clanLimit = null)
		{
			// プレイヤーのジュエルがいくつあるかを表示
			string msg = string.Empty;
			// Stored so the successful expansion in OnDilation can call it later.
			checkClanLimit = clanLimit;

			int clanMaxCount = MyApplication.Instance.ClanMaxCount;
			int clanLimitNum = MyApplication.Instance.ClanLimitCount;

			// Once the current slot count reaches the limit, only an OK dialog is shown; it
			// re-enables the buttons and closes this window.
			if (clanMaxCount >= clanLimitNum) {
				// 枠上限到達のダイアログ表示
				msg = string.Format("現在サーバントクラン所持枠は最大です。\nこれ以上サーバントクラン所持枠を拡張できません。");
				//ダイアログ表示
				dialogWindow = gameObject.AddComponent<Dialog>();
				dialogWindow.Make(Dialog.Kind.Ok, "Dialog_Alert", null, msg, "DialogOpen");;
				dialogWindow.SetSortOrder(11);
				dialogWindow.SetOkEvent(() => {
					ButtonControl.ChangeButtonActive(ButtonList, true);
					Close();
					dialogWindow.Close();	
				});
				return;
			}

			// Five is both the jewel cost and the number of slots bought; OnDilation requests the
			// same five.
			int kazu = 5;
			msg = string.Format("ジュエルを<color=red>{0}個</color>消費して\nサーバントクラン所持枠を <color=green>{1}枠</color>\n購入します。よろしいですか？", kazu,kazu);
			int jewel = MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel;
			// Free and paid jewels are pooled for this check: 1 free plus 3 paid is 4, fewer than
			// 5, so the shortage dialog offers the jewel shop.
			if (jewel < kazu) {
				msg = "ジュエルが不足しています。\nジュエルを購入しますか？";
				Dictionary<string,string> paramDic;
				 paramDic = new Dictionary<string, string> (){
					{"PicArea/Jewels/Before1", jewel.ToString()}
				};
				DrawMassage(msg, GachaSceneBehaviour.DialogKind.WantJewel, () => {
					PlaySeTag("WindowOpen");
					// [はい]の場合の処理
					JewelShopWindow jewelShop = gameObject.AddComponent<JewelShopWindow>();
					// Make runs in the start hook so the shop is built only after its window has
					// started; closing the shop re-enables the buttons.
					jewelShop.OnStartHook = delegate () {
						jewelShop.Make(() => {
							ButtonControl.ChangeButtonActive(ButtonList, true); 
						});
					};
				}, () => {
					PlaySeTag("Cancel");
					ButtonControl.ChangeButtonActive(ButtonList, true);
				},"DialogOpen",paramDic);
				return;
			} else if (MyApplication.Instance.PaidJewel >= kazu) {
				//有償でジュエル足りているか確認
				Dictionary<string,string> paramDic;
				 paramDic = new Dictionary<string, string> (){
					{"WakuArea/Wakus/Before1", MyApplication.Instance.ClanMaxCount.ToString("D")},
					{"WakuArea/Wakus/After1", (MyApplication.Instance.ClanMaxCount + kazu).ToString("D")},
					{"PicArea/Jewels/Before1", MyApplication.Instance.PaidJewel.ToString("D")},
					{"PicArea/Jewels/After1", (MyApplication.Instance.PaidJewel - kazu).ToString("D")},
					{"PicArea/Jewels/Before2", MyApplication.Instance.FreeJewel.ToString("D")},
					{"PicArea/Jewels/After2", MyApplication.Instance.FreeJewel.ToString("D")}
				};
				DrawMassage(msg, GachaSceneBehaviour.DialogKind.ClanWaku, () => {
					// メッセージを閉じて良いので閉じてOK
					OnDilation(MyApplication.Instance.FreeJewel, MyApplication.Instance.PaidJewel - kazu);
				}, () => {
					PlaySeTag("Cancel");
					// [いいえ]の場合の処理なので特に何もしない
					ButtonControl.ChangeButtonActive(ButtonList, true);
				},"DialogOpen",paramDic);
			} else { // 購入の計算
				// With 2 paid and 10 free, buyCnt is 3 and newFreeJewel is 7; paid drops to 0, and
				// these balances are passed on to OnDilation.
				int buyCnt = kazu - MyApplication.Instance.PaidJewel;
				int newFreeJewel = MyApplication.Instance.FreeJewel - buyCnt;
				//ジュエルの表示個数はここで変更する。newFree = サーバー処理の終わったあとのジュエルの数
				Dictionary<string,string> paramDic;
				 paramDic = new Dictionary<string, string> (){
					{"WakuArea/Wakus/Before1", MyApplication.Instance.ClanMaxCount.ToString("D")},
					{"WakuArea/Wakus/After1", (MyApplication.Instance.ClanMaxCount + kazu).ToString("D")},
					{"PicArea/Jewels/Before1", MyApplication.Instance.PaidJewel.ToString("D")},
					{"PicArea/Jewels/After1", (0).ToString("D")},
					{"PicArea/Jewels/Before2", MyApplication.Instance.FreeJewel.ToString("D")},
					{"PicArea/Jewels/After2", newFreeJewel.ToString("D")}
				};
				DrawMassage(msg, GachaSceneBehaviour.DialogKind.ClanWaku, () => {
					// メッセージを閉じて良いので閉じてOK
					OnDilation(newFreeJewel, 0);
				}, () => {
					PlaySeTag("Cancel");
					// [いいえ]の場合の処理なので特に何もしない
					ButtonControl.ChangeButtonActive(ButtonList, true);
				},"DialogOpen",paramDic);
			}
		}

		/// <summary>
		/// free and paid are the balances computed before the dialog and are written locally after
		/// success; only the slot count comes from the server response.
		/// </summary>
		private void OnDilation(int free,int paid)
		{
			BaseScene.BackbuttonLock = true;
			GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);

			var clanFuture = ExpandMaxClan.Post(new ExpandMaxClan.Request(5));
			clanFuture.SetCallback(delegate(Future<ExpandMaxClan.Response> future) {
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
				BaseScene.BackbuttonLock = false;
				// On failure the overlay is already hidden; an OK dialog re-enables the buttons
				// and closes this window, and no local counts change.
				if (future.HasException) {
					Debug.Log ("ShopExpandMaxClan Error!");
					Dialog errorDialog = gameObject.AddComponent<Dialog>();
					errorDialog.Make(Dialog.Kind.Ok, "Dialog_Alert", null, "サーバントクラン所持枠の拡張に失敗しました。", "DialogOpen");
					errorDialog.SetSortOrder(11);
					errorDialog.SetOkEvent(() => {
						ButtonControl.ChangeButtonActive(ButtonList, true);
						Close();
						errorDialog.Close();
					});
					return;
				}
				var response = future.Result;

				// プレイヤーの情報を更新するおまじない
				int before = MyApplication.Instance.ClanMaxCount;
				MyApplication.Instance.SetClanMaxCount(response.MaxClanCount);
				MyApplication.Instance.SetFreeJwel(free);
				MyApplication.Instance.SetPaidJewel(paid);

				if (checkClanLimit != null) {
					checkClanLimit();
				}

				string msg2 = string.Format("サーバントクラン所持枠を\n{0}枠購入しました！", 5);
				Dictionary <string,string> paramDic;
				 paramDic = new Dictionary<string, string> (){
					{"PicArea/Wakus/Before1", before.ToString("D")},
					{"PicArea/Wakus/After1", MyApplication.Instance.ClanMaxCount.ToString("D")}
				};
				// ClanOver falls to the default layout, where the single button runs this second
				// action.
				DrawMassage(msg2, GachaSceneBehaviour.DialogKind.ClanOver,null, () => {
					// メッセージを閉じてOKの場合の処理
					//非表示だったシーン遷移のボタンを有効にする
					if (ButtonList != null) {
						ButtonControl.ChangeButtonActive(ButtonList, true);
					}
				},"UrtlaOk",paramDic);

			});
			StartCoroutine (clanFuture.GetEnumerator());
		}

		/// <summary>
		/// r and c become the right and center actions; which dialog button triggers each depends
		/// on the kind handled in the start hook.
		/// </summary>
		private void DrawMassage(string msg, GachaSceneBehaviour.DialogKind kind, Action r, Action c, string setag = "DialogOpen", Dictionary<string,string> OptionParam = null)
		{
			// ダイアログのテキスト表示を行う
			string filename = null;
			Transform picArea = null;
			Dialog.Kind kindNumber = Dialog.Kind.Auto;
			Action right = r;
			Action center = c;
			GachaSceneBehaviour.DialogKind dialgKind = kind;
			string blackLine = string.Empty;

			// NormalInfo uses OkCancel and unlisted kinds use Ok; all other kinds keep Auto.
			switch(dialgKind)
			{
			case GachaSceneBehaviour.DialogKind.WantJewel:
				filename = "Dialog_NoticeShortageJewel";
				break;
			case GachaSceneBehaviour.DialogKind.Confirmation:
				filename = "Dialog_Info_Jewel";
				break;
			case GachaSceneBehaviour.DialogKind.ClanWaku:
				filename = "Dialog_Info_Waku";
				break;
			case GachaSceneBehaviour.DialogKind.NormalInfo:
				filename = "Dialog_Information";
				kindNumber = Dialog.Kind.OkCancel;
				break;
			default:
				filename = "Dialog_Info_Waku2";
				kindNumber = Dialog.Kind.Ok;
				break;
			}

			if (filename == null) return;
			dialogWindow = gameObject.AddComponent<Dialog>();
			dialogWindow.Make(kindNumber, filename, blackLine, msg,setag,OptionParam);
			// Buttons are configured in the start hook because PicArea exists only after the
			// dialog's panel is built.
			dialogWindow.OnStartHook = () => {
				picArea = dialogWindow.GetPanel ("Panel").FindChild ("PicArea"); 
				// Default Yes and No events close both windows; the kind-specific cases below
				// replace the Yes event and add a Cancel event.
				dialogWindow.SetYesEvent (() => {         
					dialogWindow.Close ();
					Close ();
				});            
				dialogWindow.SetNoEvent (() => {
					dialogWindow.Close ();
					Close ();
				});            
				switch (dialgKind) {
				case GachaSceneBehaviour.DialogKind.WantJewel:
					picArea.FindChild ("RightButton").gameObject.SetActive (true);            
					picArea.FindChild ("LeftButton").gameObject.SetActive (true);            
					picArea.FindChild ("CenterButton").gameObject.SetActive (false);            

					dialogWindow.SetYesEvent (() => {       
						right ();
					});
					dialogWindow.SetCancelEvent (() => {
						center ();
					});
					break; 
				//枠
				case GachaSceneBehaviour.DialogKind.Confirmation:
				case GachaSceneBehaviour.DialogKind.ClanWaku:
				case GachaSceneBehaviour.DialogKind.NormalInfo:
					picArea.FindChild ("RightButton").gameObject.SetActive (true);            
					picArea.FindChild ("LeftButton").gameObject.SetActive (true);            
					picArea.FindChild ("CenterButton").gameObject.SetActive (false);            

					dialogWindow.SetYesEvent (() => {         
						right ();
					});            
					// Cancel also re-enables ButtonList and closes this window, so callers' cancel
					// actions run before the window goes away.
					dialogWindow.SetCancelEvent (() => { 
						center ();
							//ダイアログは必ずボタンが消えるので、消えてるやつが一回もどって上がれる
						ButtonControl.ChangeButtonActive (ButtonList, true);
						Close ();
					});            
					break;
				case GachaSceneBehaviour.DialogKind.WantPoint:
				case GachaSceneBehaviour.DialogKind.ClanPFreeConfirmation:
				default:
					picArea.FindChild ("RightButton").gameObject.SetActive (true);            
					picArea.FindChild ("LeftButton").gameObject.SetActive (false);            
					picArea.FindChild ("CenterButton").gameObject.SetActive (false);            
					// Only the right button is visible, and it runs the center action, since
					// OnDilation passes null for the right action and places the re-enable step in
					// the center one.
					dialogWindow.SetYesEvent (() => {         
						if (center != null) {
							center ();
						}
						//ダイアログは必ずボタンが消えるので、消えてるやつが一回もどって上がれる
						ButtonControl.ChangeButtonActive (ButtonList, true);
						Close (); //自分のことクローズしないとボタンもどってきても残ってそう
					});            
					break;
				}
			};          
		}
	}
}
