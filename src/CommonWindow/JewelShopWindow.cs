/*
 * Runs the jewel shop window. It shows the player's paid and free jewel counts, lists seven jewel
 * packs, and takes a pack purchase from button click through store payment to server credit. A
 * purchase goes from onClickJewelBuy through a confirm dialog, a paid-jewel cap check, a server
 * query of the spend so far, and CheckMoneyLimit, which applies an age-based spending limit and
 * may first ask for a birthday. BuyJewel then calls the in-app purchase component, and
 * onBuyComplated saves the receipt locally before SendBuyJewel posts it. Make must run before a
 * purchase, and the "Processing" overlay and BackbuttonLock are shared state, turned on while a
 * step waits and turned off when a path ends or fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Belririx;
using Belririx.Api.Models.Player;
using Belririx.Api.Net.Player;
using Util;
using Entity;

namespace CommonWindow
{

	public class JewelShopWindow : UI.Window
	{
		public override string GetWindowName ()
		{
			return "JewelShopWindow";
		}
		/// <summary>
		/// Runs each frame: advances the shared waiter, then redraws the jewel counts, so the
		/// display follows playerDataUpdateFinish within a frame of it changing.
		/// </summary>
		protected override void OnUpdate() {
			playerDataUpdateWaiter.Update();
			DrawPlayerData();
		}

		//ダイアログ
		private Dialog dialogWindow;
		//誕生日設定ダイアログ
		private UserConfig userConfig;
		//現在のプレイヤーの所持ジュエル
		private int jewel;


		//自分のデータ
		private PlayerObject player;
		//プレイヤー情報取得フラグ
		private bool playerDataUpdateFinish;
		//プレイヤー情報更新終わったかどうか
		private Util.Waiter playerDataUpdateWaiter = new Util.Waiter();
		//プレイヤー情報更新終わったかどうか Old
		private bool playerDataUpdateFinishOld = true;
		/// <summary>
		/// Base scene used for jewel totals, web views and error dialogs; filled lazily by OnStart
		/// or Make, whichever runs first.
		/// </summary>
		private BaseScene scene;

		/// <summary>
		/// Purchase component taken from the Jewel panel in Make; while it is null, BuyJewel shows
		/// an error dialog instead of buying.
		/// </summary>
		private BelririxIAP belririxIAP;
		private bool isDialog = false;

		/// <summary>
		/// Close action built in Make; the back button, the hardware back key and the OK of a
		/// purchase error dialog all use it.
		/// </summary>
		private Action OnCloseJewelshop;
		//ボタンを一度しかクリックできないように管理する
		private bool isButtonClicked;

		Dialog jewelBuyDialog;

		/// <summary>
		/// One-based pack number (index + 1) of the purchase in progress, set by BuyJewel and read
		/// by onBuyComplated when it saves and sends the receipt; SendBuyJewel turns it back into a
		/// price with money[amount - 1].
		/// </summary>
		int skuId;

		//購入できるジュエルの個数
		private int[] tbl = new int[]{5, 25, 65, 105, 255, 430, 900};
		//ジュエルの値段
		private int[] money = new int[]{120, 480, 960, 1400, 3000, 4800, 9800};


		protected override void OnStart ()
		{

			if (scene == null) {
				scene = BaseScene.GetBaseScene();
			}
			//自分のデータ
			this.player = MyApplication.Instance.GetPlayerObject();

			// Each later dialog also adds its own Dialog component to this same object.
			gameObject.AddComponent<Dialog>();
			StartCoroutine(DelayedStart(0.5f));
		}

		/// <summary>
		/// Resends receipts saved by earlier unfinished purchases first, then waits the given delay
		/// (0.5 seconds from OnStart) and starts the player data refresh.
		/// </summary>
		IEnumerator DelayedStart(float delay)
		{
			yield return PurchaseCheck();
			yield return new WaitForSeconds(delay);
			//情報取得
			playerDataUpdata();
		}

		/// <summary>
		/// Called every frame. It compares playerDataUpdateFinish with its value from the previous
		/// frame, so the Processing overlay and back lock change only on a transition: a change to
		/// false shows the overlay and a change to true hides it. Since the old value starts true
		/// and the flag starts false, the first frame shows the overlay until the player data
		/// arrives.
		/// </summary>
		void DrawPlayerData() {
			//有償
			Transform jewelInfo = GetPanel ("Panel").FindChild ("Jewel/Jewel");
			if (playerDataUpdateFinish) {
				jewelsView (true);
			
				var jewelCnt = jewelInfo.FindChild ("Text_Count").GetComponent<Text> ();
				var jewelFreeCnt = jewelInfo.FindChild ("free/Text_Count").GetComponent<Text> ();
				var jewelNonFreeCnt = jewelInfo.FindChild ("nonfree/Text_Count").GetComponent<Text> ();

				int dispFreeJwel = MyApplication.Instance.FreeJewel;
				// Free and paid counts are shown capped at 9999, so 12000 shows as 9999; the total
				// from the scene is shown as it is.
				if ( dispFreeJwel > 9999 ) dispFreeJwel = 9999;
				int dispPaidJwel = MyApplication.Instance.PaidJewel;
				if ( dispPaidJwel > 9999 ) dispPaidJwel = 9999;

				jewel = scene.GetJewelNum();
				jewelCnt.text = jewel.ToString ();
				jewelFreeCnt.text = dispFreeJwel.ToString ();
				jewelNonFreeCnt.text = dispPaidJwel.ToString ();

				//playerDataが更新されてたらジュエルをセットすっぞ
				if (playerDataUpdateFinishOld != playerDataUpdateFinish) {
					GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
					BaseScene.BackbuttonLock = false;
				}
				this.playerDataUpdateFinishOld = playerDataUpdateFinish;
			} else {
				if (playerDataUpdateFinishOld != playerDataUpdateFinish) {
					BaseScene.BackbuttonLock = true;
					GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
				}
				this.playerDataUpdateFinishOld = playerDataUpdateFinish;

				jewelsView (false);
			}
		}

		/// <summary>
		/// Shows the count texts and icons when tf is true and the "info" child when it is false,
		/// so the two never show together.
		/// </summary>
		private void jewelsView(bool tf){
			Transform jewelInfo = GetPanel ("Panel").FindChild ("Jewel/Jewel");
			jewelInfo.FindChild ("Text").gameObject.SetActive (tf);
			jewelInfo.FindChild ("Image").gameObject.SetActive (tf);
			jewelInfo.FindChild ("Text_Count").gameObject.SetActive (tf);
			jewelInfo.FindChild ("nonfree").gameObject.SetActive (tf);
			jewelInfo.FindChild ("free").gameObject.SetActive (tf);

			jewelInfo.FindChild ("info").gameObject.SetActive (!tf);
		}

		/// <summary>
		/// Clearing the flag makes DrawPlayerData show the overlay on the next frame; the callback
		/// sets the flag again whatever the result holds, then runs onEnd.
		/// </summary>
		public void playerDataUpdata(Action onEnd=null){
			this.playerDataUpdateFinish = false;
			//プレイヤー情報取得
			GameServer.Instance.RetrievePlayerInfo(
				result => {
					this.playerDataUpdateFinish = true;
					if(onEnd != null)
						onEnd();
				}
			);
		}

		//UIを実態化して
		public void Make(Action close = null)
		{
			PlaySeTag("WindowOpen");
			if (scene == null) {
				scene = BaseScene.GetBaseScene();
			}
			var jewelshop = GetPanel("Panel").Find ("Jewel");
			var parentCategoryBtn = jewelshop.FindChild ("ShopList/Buy/Shyoutorihiki").GetComponent<Button>();
			var childCategoryBtn = jewelshop.FindChild ("ShopList/Buy/Shikinkessai").GetComponent<Button>();
			//既にボタンに何かつけてあればそれらを全解除
			parentCategoryBtn.onClick.RemoveAllListeners();
			childCategoryBtn.onClick.RemoveAllListeners();

			// The debug menu mode picks a different host for the same two legal pages.
			if (BelririxDebug.ShowDebugMenuMode)
			{
				parentCategoryBtn.onClick.AddListener(delegate() {
					scene.GetWebView("Important Information", "特定商取引法に基づく表示", "WebView_Standard").OpenUrl("http://203.0.113.10/kiyaku/tokushohou.html");
				});
				childCategoryBtn.onClick.AddListener(delegate() {
					scene.GetWebView("Important Information", "資金決済法に基づく表示", "WebView_Standard").OpenUrl("http://203.0.113.10/kiyaku//kessaihou.html");
				});
			} 
			else
			{
				parentCategoryBtn.onClick.AddListener(delegate() {
					scene.GetWebView("Important Information", "特定商取引法に基づく表示", "WebView_Standard").OpenUrl("https://legal.example/www/kiyaku/tokushohou.html");
				});
				childCategoryBtn.onClick.AddListener(delegate() {
					scene.GetWebView("Important Information", "資金決済法に基づく表示", "WebView_Standard").OpenUrl("https://legal.example/www/kiyaku/kessaihou.html");
				});
			}


			belririxIAP = jewelshop.GetComponent<BelririxIAP>();
			belririxIAP.OnInitializeFailedCb = delegate(string msg) {
				BaseScene.GetBaseScene ().ShowErrorDialog (msg,500);
			};


			// The buttons ItemSet_01 to ItemSet_07 map to indexes 0 to 6, the same indexes used in
			// tbl and money.
			for (int index = 0; index < 7; index++) { 
			var jewelbtn = jewelshop.FindChild(string.Format("ShopList/Scroll View/Viewport/ItemSet_0{0}/TitleBase",index+1)).GetComponent<Button>();
				//既にボタンに何かつけてあればそれらを全解除
				jewelbtn.onClick.RemoveAllListeners();
				// A copy is taken on each iteration because a closure over index would see its
				// final value, 7, for every button.
				int showIndex = index;
				jewelbtn.onClick.AddListener(delegate () {
					onClickJewelBuy(showIndex);
				});
		}

			// The current hardware back action is stashed here, and prevHardButton restores it
			// when the shop closes.
			BaseScene.StashHardButton();
			OnCloseJewelshop = delegate {
				BaseScene.prevHardButton();
			PlaySeTag("Cancel");
			Close ();
			if (close != null)
				close ();
			};
			SetButtonEvent ("Jewel/BackButton", delegate {
				OnCloseJewelshop();
				});

			//グリグリ入力を避けるハードボタンで戻るをちゃんと戻る化する
			BaseScene.HardButtonDefaultAction = false;
			// The hardware back key now runs the same close path as the on-screen BackButton.
			BaseScene.HardButtonAction = OnCloseJewelshop;
		}



		/// <summary>
		/// Starts a purchase: it blocks repeat clicks, shows the overlay and asks the player to
		/// confirm tbl[index] jewels. OK checks the paid-jewel cap and then asks the server for the
		/// spend so far before CheckMoneyLimit; Cancel hides the overlay and releases the lock.
		/// </summary>
		void onClickJewelBuy(int index){
			if (isDialog) {
				return;
			}

			// ボタンが一度しかクリックできないようにする
			if (isButtonClicked == true) {
				return;
			}
			// Only the dialog's OK and Cancel handlers clear this flag, so further pack clicks do
			// nothing until one of them runs.
			isButtonClicked = true;

			BaseScene.BackbuttonLock = true;
			GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);
			//とあるダイアログを実態化して
			int tblIndex = index;
			//ここからダイアログ処理 ジュエルの個数は決められた値段表(tbl)参照
			string msg = string.Format ("ジュエルを{0}個購入しますか？", tbl [tblIndex]);
			DrawDialoMassage (msg, Dialog.Kind.OkCancel, "Dialog_Information", "DialogOpen");

			//ダイアログを「OK」にしたとき
			dialogWindow.SetOkEvent (delegate() {

				// ボタンを表示できるようにする
				isButtonClicked = false;

				PlaySeTag("Ok");
				// The projected paid count subtracts adjust[tblIndex] from the pack size. With
				// 9700 paid jewels and the last pack, 9700 + 900 - 500 = 10100 exceeds 9999 and
				// the purchase is cancelled with a notice; with the second pack, 9700 + 25 - 5 =
				// 9720 passes.
				int[] adjust = new int[]{0,5,25,45,130,230,500};
				//購入後jewel最大値チェック
				int nextVal = MyApplication.Instance.PaidJewel + tbl[tblIndex] - adjust[tblIndex];
				if( nextVal > 9999 ){
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
					string dialogMsg = "ジュエル(有償分)の所持可能数を超過するため個数処理をキャンセルします。";
					dialogMsg += "お手持ちのジュエルをご利用後改めてご購入下さい。";
					DrawDialoMassage (dialogMsg, Dialog.Kind.Ok, "Dialog_Notice", "DialogOpen",null);
				}else{
					//購入額制限チェック
					Future<AccumulatedAmount.Response> With = AccumulatedAmount.Post (
						new AccumulatedAmount.Request());
					// A failed request only logs and hides the overlay. On success, Birthday
					// (empty when none is registered) and Amount go on to CheckMoneyLimit.
					With.SetCallback(future =>
						{
							if (future.HasException)
							{
								Debug.Log("Player AccumulatedAmount Post Error");
								GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
								BaseScene.BackbuttonLock = false;
								return;
							}
							CheckMoneyLimit(future.Result.Birthday,future.Result.Amount,tblIndex);
						}
					);
					StartCoroutine(With.GetEnumerator());

				}
			});
			//ダイアログを「キャンセル」にしたとき
			dialogWindow.SetCancelEvent (delegate() {
				// ボタンを表示できるようにする
				isButtonClicked = false;
				PlaySeTag("Cancel");
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
				BaseScene.BackbuttonLock = false;
			});
		}


		// 生年月日確認ダイアログ
		private void MakeCheckDialog(Dialog dialog)
		{
			// プレハブ、文章の設定
			dialog.Make (Dialog.Kind.OkCancel, "Dialog_CheckBirthday", null,null,"DialogOpen");
			dialog.setCloseAfter (true);

			//ダイアログ表示直後に実行 コンフィグつまみとか
			dialog.OnStartedHook = () => {
				// Runs once the dialog window exists, because the UserConfig component lives on
				// that window.
				userConfig = dialog.GetWindow().GetComponent<UserConfig>();
				Debug.Log(string.Format("Config:{0}",userConfig));
				userConfig.DrawYears();
				userConfig.DrawDays();

				// A stored "Y-M-D" birthday with at least three parts prefills the fields. The
				// selectors are offset, so year 1990, month 4 and day 9 give values 90, 3 and 8;
				// int.Parse throws on non-numeric parts.
				if(player.Player.Birthday != null)
				{
					var bday = player.Player.Birthday.Split('-');
					if(bday.Count() >= 3)
					{
						var tmp_y = int.Parse(bday[0]);
						var tmp_m = int.Parse(bday[1]);
						var tmp_d = int.Parse(bday[2]);
						userConfig.birthday.text = string.Format("{0}.{1}.{2}", bday[0], bday[1], bday[2]);
						userConfig.year.text = tmp_y.ToString();
						userConfig.month.text = tmp_m.ToString();
						userConfig.day.text = tmp_d.ToString();
						userConfig.years.value = tmp_y - 1900;
						userConfig.months.value = tmp_m - 1;
						userConfig.days.value = tmp_d - 1;
					}
				}

					
			};
		}

		//生年月日確認画面のokイベントセット
		private void SetCheckDialogOkEvent(Dialog dialog,int amount,int tblIndex)
		{
			int amountMoney = amount;
			int index = tblIndex;

			//スライダーの値を保持
			var userConfigWindow = dialog.GetWindow().GetComponent<UserConfig>();
			string year = null;
			string month = null;
			string day = null;
			if (userConfigWindow != null) {
				year = userConfigWindow.year.text;
				month = userConfigWindow.month.text;
				day = userConfigWindow.day.text;
			}

			Dialog confirmDialog = this.gameObject.AddComponent<Dialog> ();
			confirmDialog.Make(Dialog.Kind.OkCancel, "Dialog_ConfirmBirthday",null,null,"DialogOpen");
			//挙動調整
			confirmDialog.setCloseAfter (true);

			confirmDialog.OnStartedHook = () => {
				var confirm = confirmDialog.GetWindow().GetComponent<UserConfig>();
				if(year != null)
				{
					confirm.verifyYear.text = year;
					confirm.verifyMonth.text = month;
					confirm.verifyDay.text = day;
				}else{
					confirm.verifyYear.text = "2000";
					confirm.verifyMonth.text = "1";
					confirm.verifyDay.text = "1";
				}
			};



			// The shown values are joined as "Y-M-D" and posted. When the server returns a
			// birthday, CheckMoneyLimit runs again with it, so the age-based limit applies this
			// time instead of the birthday prompt.
			confirmDialog.SetOkEvent(
				delegate() {
					var confirm = confirmDialog.GetWindow().GetComponent<UserConfig>();
					BaseScene.BackbuttonLock = true;
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);
					//numにつまみの値を反映させる
					string numbirthday = string.Format("{0}-{1}-{2}",confirm.verifyYear.text,confirm.verifyMonth.text,confirm.verifyDay.text);

					//生年月日を送る
					Future<SetVerifiedInfo.Response> With = SetVerifiedInfo.Post(
						new SetVerifiedInfo.Request(numbirthday));
					With.SetCallback(future =>
						{
							if (future.HasException)
							{
								Debug.Log("Player SetVerifiedInfo Post Error");
								GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
								BaseScene.BackbuttonLock = false;
								return;
							}
							Debug.Log (future.Result.Birthday);
							// A successful reply with a null birthday is handled like a failure.
							if(future.Result.Birthday == null)
							{
								Debug.Log("誕生日の登録ができませんでした。");
								GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
								BaseScene.BackbuttonLock = false;
								return;
							}
							CheckMoneyLimit(future.Result.Birthday,amountMoney,index);
						}
					);
					StartCoroutine(With.GetEnumerator());
				});

			//生年月日確認のキャンセルイベントセット
			confirmDialog.SetCancelEvent(() => { 
				dialog = this.gameObject.AddComponent<Dialog>();
				MakeCheckDialog(dialog);
				dialog.SetOkEvent(
					delegate() {
						SetCheckDialogOkEvent(dialog,amountMoney ,index);
					});
				dialog.SetCancelEvent(delegate() {
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
				});

		
			});

		}

		//金額制限のチェックを行います。
		//birthday        生年月日情報
		//int    amount     課金xステージ毎で使用している分の累計金額
		//生年月日が登録されていない場合、birthdayは空です。
		private void CheckMoneyLimit(string birthday,int amount,int tblIndex)
		{
			int amountMoney = amount;
			int index = tblIndex;
			// With a birthday, GetMoneyLimit gives the cap: 0 means no limit; otherwise the spend
			// so far plus money[index] must stay within it. A player under 16 with 4000 spent may
			// buy the 960 pack (4960 ≤ 5000) but not the 1400 pack (5400).
			if (birthday != string.Empty) {
				//年齢の判断を行う
				var checkMoney = GetMoneyLimit(birthday);
				// -1 だったら誕生年齢ミスってるのでエラー
				if(checkMoney==-1)
				{
					Debug.Log ("年齢確認できませんでした。");
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
					return;
				}

				//0だったら制限なしのためBuyする
				//0以上は課金が制限されているが、使用金額+今回の課金値段が制限【checkMoney]以内であるかチェックし
				//trueだったらBuyする
				//true以外(超える)の場合は
				if (checkMoney == 0 || (amountMoney + money[index] <= checkMoney)) {

					Debug.Log("課金処理へ------------------");
					StartCoroutine(BuyJewel(index));
					return;

				} else {
					//ダイアログだしてやめさせる

					Debug.Log("超過------------------");
					DrawDialoMassage (null, Dialog.Kind.Ok, "Dialog_PaymentError", "UrtlaOk");
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
				}
			} else {
				//20歳未満で月の使用上限を超える場合には生年月日がまだ登録されていない場合には生年月日設定ダイアログを表示して
				//生年月日を入力して登録できたら
				//再度金額チェックして課金へ
				if(( amountMoney + money[index] ) > 5000)
				{
					// Without a birthday, a purchase whose total stays at or under 5000 goes ahead
					// at once; above that, for example 4000 spent plus 1400, the birthday dialogs
					// open first.
					var confirmDialog = this.gameObject.AddComponent<Dialog>();
					MakeCheckDialog(confirmDialog);
					confirmDialog.SetOkEvent(
						delegate() {
							SetCheckDialogOkEvent(confirmDialog,amountMoney ,index);
					});
					confirmDialog.SetCancelEvent(delegate() {
						GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
						BaseScene.BackbuttonLock = false;
					});
				}else{
					StartCoroutine(BuyJewel(index));
				}


			}
		}

		//上限金額取得
		private int GetMoneyLimit(string birthday)
		{
			DateTime t = DateTime.Now;
			int age = 0;
			var four = birthday.Split ('-');

			// Age in whole years: the year difference, minus one when this year's birthday month
			// and day have not yet come, so a difference of 17 before the birthday gives 16.
			age = t.Year - int.Parse (four [0]);
			//日にち調整
			if (t.Month < int.Parse (four [1]) || (t.Month == int.Parse (four [1]) && t.Day < int.Parse (four [2]))) {
				age--;
			}

			//0〜15歳用補正処理
			if (age <= 15) {
				age = 15;
				//16〜19歳用補正処理
			} else if(age >= 16 && age <= 19)
			{
				age = 19;
				//20歳以上
			} else if(age >= 20)
			{
				age = 20;
			}

			Debug.Log ("age:" + age);
			switch (age) {
			//0〜15歳の上限
			case 15:
				return 5000;
			//16〜19歳の上限
			case 19:
				return 20000;
			//20歳以上は制限なし
			case 20:
				return 0;
			default:
				Debug.Log (string.Format ("SetError Age:{0}", age));
				break;
			}

			return -1;

		}

		/// <summary>
		/// Shows an error and stops if Make has not set the purchase component. Otherwise it
		/// records skuId, waits 0.1 seconds, then checks each frame until the component finishes
		/// initializing or reports failure. Buy gets the zero-based index and the player's unique
		/// id, and the coroutine stays alive until the Buy callback has run onBuyComplated.
		/// </summary>
		IEnumerator BuyJewel (int index) {

			var basescene = GetSceneBehaviour<BaseScene> ();
			if (this.belririxIAP == null) {
				Debug.Log ("エラー------------------");
				var errorMessage = "決済システムのエラーです。\n"
					+ "<size=20>(Code:104)</size>";

				basescene.ShowErrorDialog (errorMessage, 501);
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
				BaseScene.BackbuttonLock = false;
				yield break;
			} else {
				Debug.Log ("NOエラー------------------");
			}


			this.skuId = index + 1;

			yield return new WaitForSeconds (0.1f);

			//ジュエル購入
			Debug.Log ("最終段階------------------");

			//初期化が終わるまで待つ
			while (!belririxIAP.InitializeFinished && !belririxIAP.PurchasFailed) {
				yield return null;
			}
			Debug.Log ("最終段階初期化終了------------------");

			// A failed initialization skips Buy and shows the account message through
			// onBuyComplated's error dialog.
			if (belririxIAP.PurchasFailed) {
				Debug.LogError ("belririxIAP.PurchasFailed");
				//購入失敗
				onBuyComplated (null, "このアカウントでは\n課金できません。");
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
				BaseScene.BackbuttonLock = false;

			} else {
				//ジュエル購入
				Debug.LogError("Call this.belririxIAP.Buy:" + index);
				var completeflag = false;
				belririxIAP.Buy (index, delegate(UnityEngine.Purchasing.PurchaseEventArgs args, string errcode) {
					onBuyComplated (args, errcode);
					completeflag = true;
				}, MyApplication.Instance.LocalUserData.data.PlayerUniqId);
				while (completeflag == false) {
					yield return null;
				}
			}

		}

		/// <summary>
		/// Handles the store result. A null result shows errorCode as the message, and a product
		/// without a receipt shows a failure message. Otherwise the receipt and transaction id are
		/// saved through PurchaseOperation and logged in local user data before they are sent, so
		/// PurchaseCheck can resend them at the next start if the send is cut short.
		/// </summary>
		void onBuyComplated(UnityEngine.Purchasing.PurchaseEventArgs e, string errorCode)
		{
			System.Action<string> ShowErrDialog = delegate(string msg)
			{
				Dialog errDialog = this.gameObject.AddComponent<Dialog>();
				PlaySeTag("WindowOpen");
				errDialog.Make(Dialog.Kind.Ok, "Dialog_Alert", null, msg,"DialogOpen");
				errDialog.SetOkEvent(()=>{
					PlaySeTag("Cancel");
					GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;

					// OK on an error dialog also closes the shop.
					OnCloseJewelshop();


				});
			};

			if (e == null)
			{
				ShowErrDialog(errorCode);
				return;
			}

			if (e.purchasedProduct == null ||
				!e.purchasedProduct.hasReceipt)
			{
				ShowErrDialog("購入に失敗しました");
				GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
				BaseScene.BackbuttonLock = false;
				return;
			}
			Debug.LogError(string.Format("onBuyComplated transactuionID:{0}",
				e.purchasedProduct.transactionID));
			string receipt = e.purchasedProduct.receipt;
			string signature = e.purchasedProduct.transactionID;
			var tempfn = PurchaseOperation.Save(receipt, signature, this.skuId);
			// The log entry is the saved name, a dot and the pack number, so pack 3 gives "<saved
			// name>.3".
			MyApplication.Instance.LocalUserData.data.PurchaceLog.Add(tempfn + "." + this.skuId.ToString());
			MyApplication.Instance.SaveLocalUserOperate();
			StartCoroutine(SendBuyJewel(receipt, signature, this.skuId, tempfn));
		}

		/// <summary>
		/// Sends the saved purchases one at a time and waits for each SendBuyJewel to finish; the
		/// saved date serves as the name that SendBuyJewel removes.
		/// </summary>
		private IEnumerator PurchaseCheck() {
			List<PurchaseOperation.Purchase> files = PurchaseOperation.Load ();
			while (files.Count > 0) {
				var p = files [0];
				yield return SendBuyJewel (p.receipt, p.signature, p.skuId, p.date);
				files.RemoveAt (0);
			}
		}

		private void DrawDialoMassage(string msg,Dialog.Kind kind,string prefab ,string setag="DialogOpen",Dictionary<string, string> OptionParam = null){
			// Each call adds a new Dialog component and points dialogWindow at it, so SetOkEvent
			// calls made right after refer to the newest dialog.
			dialogWindow = gameObject.AddComponent<Dialog> ();
			//ダイアログ作りますよ
			dialogWindow.Make (kind, prefab, string.Empty, msg,setag,OptionParam);
		}


		/// <summary>
		/// Posts a receipt with its pack number and repeats, one frame apart, while the server
		/// answers TRY_AGAIN. Success removes the saved receipt, stores the new free and paid
		/// counts, reports the pack's price from money[amount - 1] to the two tracking calls, and
		/// shows a success dialog. Other errors show a failure dialog; only error codes starting
		/// with "TNE" also remove the saved receipt, so the others stay for PurchaseCheck to
		/// resend.
		/// </summary>
		private IEnumerator SendBuyJewel(string receipt, string signature, int amount, string tempfn){
			bool needRetry = true;
			while (needRetry) {
				var resultF = Api.Net.Payment.Payment.Post(
				new Api.Net.Payment.Payment.Request (receipt, signature, amount));
				resultF.SetCallback (res => {
					// 正常なレスポンスが無い場合
					if (res.HasException || (res.Result.IsError && res.Result.ErrorCode != "TRY_AGAIN")) {		
						needRetry = false;
						//ジュエル購入に失敗しました
						DrawDialoMassage("ジュエル購入に失敗しました。",Dialog.Kind.Ok, "Dialog_Alert");
						dialogWindow.SetOkEvent(delegate() {
							PlaySeTag("Cancel");
							GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
							BaseScene.BackbuttonLock = false;
							isDialog = false;
						});
						if(res.Result != null && res.Result.IsError && res.Result.ErrorCode.StartsWith("TNE")){
							// error:送信失敗して、中断した　再度送信しない
							PurchaseOperation.Remove(tempfn);
						}
						// 本来リトライを行わないエラー
					}else if (res.Result.IsError && res.Result.ErrorCode == "TRY_AGAIN") {
						Debug.LogError ("Api.Net.Payment.Payment.Request 再試行");
						needRetry = true;
					}else{
						//成功
						PurchaseOperation.Remove(tempfn);
						needRetry = false;
						MyApplication.Instance.SetFreeJwel (res.Result.FreeCoin);
						MyApplication.Instance.SetPaidJewel (res.Result.PaidCoin);
						AdjustHelper.Instance.PurchaseEvent (money [amount - 1], signature);//Adjust
						Partytrack.sendPayment ("Jewel" + (double)(money[amount-1]),1,"JPY",(double)money[amount-1]);
						Debug.Log (string.Format ("無料Jewel:{0} 有料Jewel:{1}",MyApplication.Instance.FreeJewel,MyApplication.Instance.PaidJewel));
						if (jewelBuyDialog != null) {
							jewelBuyDialog.Close ();
							jewelBuyDialog = null;
						}
						DrawDialoMassage("ジュエル購入しました。",Dialog.Kind.Ok,"Dialog_Information","UrtlaOk");

						dialogWindow.SetOkEvent(delegate() {
							PlaySeTag("Ok");
							GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
							BaseScene.BackbuttonLock = false;
							isDialog = false;
						});

					}
				});
				// Runs the request to completion, so the callback has set needRetry before the
				// loop tests it.
				foreach (var yield_item in resultF) {
					yield return yield_item;
				}
				yield return null;
			}
		}
	}
}
