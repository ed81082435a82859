/*
 * Opens the in-game main menu. On start it pauses the ADV script, makes the back button close the
 * menu, builds a hidden bromide panel under the menu, and wires each menu button by name through
 * SetButtonAction. Buttons that open a sub-window share the enableButton flag: it is cleared on
 * press and restored in that sub-window's close callback. While the sub-window is up, the
 * back-button close is removed, and it is registered again on return. Closing plays a sound,
 * clears the static isMainmenuOpen flag and runs the callback stored by MakeMenu.
 * MyVerticalLayoutGroup runs a stored action after each vertical layout pass.
 */
using BranoTo;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Belririx;
using Entity;
using CommonWindow;

namespace CommonWindow
{
	public class MainMenuWindow : UI.Window {

		/// <summary>
		/// Holds the button root, panels and URLs; SetButtonAction fetches it again on every call.
		/// </summary>
		private MainMenu mainMenu;
		/// <summary>
		/// Bromide prefab instance, created inactive in OnStart and shown only by the bromide
		/// button.
		/// </summary>
		private Transform BromideWindow;

		/// <summary>
		/// Static so other code can test whether the menu is showing; only OnStart sets it and only
		/// OnClose clears it.
		/// </summary>
		public static bool isMainmenuOpen = false;

		/// <summary>
		/// ボタンが押された時の挙動を停止するために使用する
		/// </summary>
		private bool enableButton = true;

		public override string GetWindowName() { return "MainMenuWindow"; }

		protected override void OnStart() {
			isMainmenuOpen = true;

			PlaySeTag ("WindowOpen");
			// The back button now closes the menu until a sub-window removes this callback.
			onMenuHardClose();

			// メニュー中はioemを一時停止
			ADVCmds.GetInstance().PauseScript(true);
		
			mainMenu = this.GetWindowComponent<MainMenu>();
			// Routes MainMenu's own close through OnClose so the static flag and the MakeMenu
			// callback also run.
			mainMenu.OnClose = this.OnClose;

			BaseScene scene = this.GetSceneBehaviour<BaseScene>();

			// Read once here; the help buttons append this captured value to the inquiry URL.
			string userId = MyApplication.Instance.GetPlayerObject().Player.ShortNumber;
			GameObject BromideRoot = Resources.Load<GameObject>("UI/Menu/BromideMenu");
			// Created inactive and parented with worldPositionStays false so it takes the panel's
			// local layout; each OnStart makes a fresh instance.
			GameObject BromideWindowDup = Instantiate(BromideRoot) as GameObject;
			BromideWindowDup.SetActive(false);
			BromideWindow = BromideWindowDup.transform;
			BromideWindow.SetParent( mainMenu.Panel, false);

			// 左上システム
			SetButtonAction ("Button_system", () => {
				// The first press clears the guard, so later presses on any guarded button are
				// ignored until the opened window's close callback sets it back to true.
				if(enableButton == false){ return;}
				enableButton = false;
				PlaySeTag ("menubutton");
				OptionWindow window = scene.AddModalWindow<OptionWindow>();

				window.SetCloseEvent(()=>{
					onMenuHardClose();
					enableButton = true;
				});
				// The back-button close is removed while the option window is open; its close
				// event registers it again.
				onMenuHardCloseRemove ();
			});

			// 左上フレンド
			SetButtonAction ("Button_friend", () => {
				if(enableButton == false){ return;}
				enableButton = false;
				PlaySeTag ("menubutton");
				FriendWindow friendwindow = scene.AddModalWindow<FriendWindow>();

				// Make runs from the window's OnStartHook rather than right away; its callback
				// restores the back button and the guard.
				friendwindow.OnStartHook = () => {
					friendwindow.Make( () => {
						onMenuHardClose();
						enableButton = true;
					});
				};
				onMenuHardCloseRemove ();
			});

			// 左上ユーザー
			SetButtonAction ("Button_userconfig", () => {
				if(enableButton == false){ return;}
				enableButton = false;
				PlaySeTag ("menubutton");
				UserConfigWindow userConfigwindow = scene.AddModalWindow<UserConfigWindow>();
				userConfigwindow.OnStartHook = () => {
					userConfigwindow.Make( () => {
						onMenuHardClose();
						enableButton = true;
					});
				};
				onMenuHardCloseRemove ();
			});

			// アイテム
			SetButtonAction ("Button_item", () => {
				if(enableButton == false){ return;}
				enableButton = false;
				PlaySeTag ("menubutton");
				
				// The item panel belongs to the menu prefab; Setup receives the callback that
				// undoes the guard.
				mainMenu.ItemWindow.gameObject.SetActive(true);
				mainMenu.ItemWindow.GetComponent<ItemMenu>().Setup( () => {
					onMenuHardClose();
					enableButton = true;
				});

				onMenuHardCloseRemove ();
			});

			// ブロマイド
			SetButtonAction ("Button_bromaid", () => {
				if(enableButton == false){ return;}
				enableButton = false;
				PlaySeTag ("menubutton");
				
				BromideWindow.gameObject.SetActive(true);
				BromideWindow.GetComponent<BromideMenu>().Setup( () => {
					onMenuHardClose();
					enableButton = true;
				});
				
				onMenuHardCloseRemove ();
			});

			SetButtonAction ("Button_title", () => {
				if(enableButton == false){ return;}
				enableButton = false;
				// This button does not remove the back-button close. Cancel restores the guard,
				// while OK changes to the title scene without resetting it.
				PlaySeTag ("DialogOpen");
				CommonWindow.Dialog wd = scene.AddModalWindow<CommonWindow.Dialog>();
				wd.Make(CommonWindow.Dialog.Kind.OkCancel, "Dialog_Information", string.Empty, "タイトル画面に戻りますか？", "DialogOpen");
				wd.SetOkEvent(()=>{
					this.PlaySeTag("SuperOk");
					scene.ChangeScene( Belririx.Masterdata.Scenario.SceneType.Title, 1);
				});
				wd.SetCancelEvent(()=>{
					this.PlaySeTag("Cancel");
					enableButton = true;
				});
			});			

			// Twitter
			SetButtonAction ("Button_Twitter", () => {
				// This button and the web-view buttons skip enableButton, so they respond even
				// while a guarded sub-window is open.
				PlaySeTag ("menubutton");
				Application.OpenURL(mainMenu.KTSDK_Twitter);
			});

			// Debug menu mode uses the Sdbx URL of each page; titles and web-view prefabs are the
			// same in both branches.
			if(BelririxDebug.ShowDebugMenuMode){
				// 規約
				SetButtonAction ("Button_kiyaku", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("Terms of service information.", "拡張少女系トライナリー利用規約表示", "WebView_Menu").OpenUrl(this.mainMenu.TermUrlSdbx);
				});

				// クレジット 
				SetButtonAction ("Button_credit", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("CREDIT.", "拡張少女系トライナリースタッフクレジット", "WebView_Menu").OpenUrl(this.mainMenu.CreditUrlTextSdbx);
				});

				// インフォメーション 
				SetButtonAction ("Button_info", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation").OpenUrl(this.mainMenu.InformationUrlSdbx);
				});	

				// ヘルプ 
				SetButtonAction ("Button_help", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("Help and support.", "ヘルプ・サポート", "WebView_Menu").OpenUrl(this.mainMenu.KTSDK_ToiawaseUrlSdbx + userId);
				});	
			}else{
				// 規約
				SetButtonAction ("Button_kiyaku", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("Terms of service information.", "拡張少女系トライナリー利用規約表示", "WebView_Menu").OpenUrl(this.mainMenu.TermUrl);
				});
				
				// クレジット 
				SetButtonAction ("Button_credit", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("CREDIT.", "拡張少女系トライナリースタッフクレジット", "WebView_Menu").OpenUrl(this.mainMenu.CreditUrlText);
				});
				
				// インフォメーション 
				SetButtonAction ("Button_info", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation").OpenUrl(this.mainMenu.InformationUrl);
				});	
				
				// ヘルプ 
				SetButtonAction ("Button_help", () => {
					PlaySeTag ("menubutton");
					this.GetSceneBehaviour<BaseScene>().GetWebView("Help and support.", "ヘルプ・サポート", "WebView_Menu").OpenUrl(this.mainMenu.KTSDK_ToiawaseUrl + userId);
				});	
			}

			// Debug builds add extra buttons. Any name not found under ButtonRoot gets a clone of
			// Button_Template labelled with that name.
			if(Debug.isDebugBuild) {
				{
					// 旧シナリオコンバトのテスト用。 未だに念のため残している。
					SetButtonAction ("シナリオコンバーターテスト", () => {
						StartCoroutine(this.beginScenario(scene));
					});
					SetButtonAction ("デバッグメニュー", () => {
						GetPanel ("Panel").FindChild ("DebugMenu").gameObject.SetActive (true);
					});
					SetButtonAction ("セーブデータクリア",()=>{
						Storage.DeleteAll();				
						Application.Quit();
						this.OnClose ();
					});
				}
			}

			AuthOperate auth = new AuthOperate ();
			auth.LoadState (string.Empty);
			// Shows the device id from the loaded auth state in the top bar.
			UI.Window.SetText ( GetPanel ("Panel").FindChild ("TopBar/Panel/PlayerIdText"), auth.auth.DeviceId);
		}

		// メニューハード的な立ち位置がなくなったので関数でイベントを登録・解除できるようにした。
		public void onMenuHardClose(){
			// The second argument true registers OnClose as the base scene's back-button callback;
			// false in the next method removes it.
			BaseScene.GetBaseScene().SetBackButtonCallback(this.OnClose, true);
		}
		public void onMenuHardCloseRemove (){
			BaseScene.GetBaseScene().SetBackButtonCallback(this.OnClose, false);
		}

		private void OnClose() {
			PlaySeTag("Cancel");
			isMainmenuOpen = false;
			// OnCloseWindow runs after Close, so the MakeMenu callback sees the menu already
			// closing.
			Close ();

			// 復活
			if(OnCloseWindow != null) OnCloseWindow();
		}

		public void MakeMenu(Action f){
			// Replaces any earlier callback; only the last one set runs on close.
			OnCloseWindow = f;
		}
			
		// ボタンのイベント追加 メニュー中に増えたボタンに使う
		public void SetButtonAction(string resname, Action callback){
			// A name that exists is activated and its IconBack listeners are replaced, so a repeat
			// call swaps the handler. An unknown name adds a new clone on every call.
			mainMenu = this.GetWindowComponent<MainMenu>();		
			Transform trans = mainMenu.ButtonRoot.FindChild(resname);

			if(trans != null){
				trans.gameObject.SetActive (true);
				Button.ButtonClickedEvent buttonEvent = trans.FindChild("IconBack").GetComponent<Button>().onClick;
				buttonEvent.RemoveAllListeners ();
				buttonEvent.AddListener(()=>{
					callback();
				});
			}else{
				GameObject baseObject = (GameObject)Instantiate( mainMenu.ButtonRoot.FindChild("Button_Template").gameObject);
				baseObject.SetActive (true);
				baseObject.transform.SetParent (mainMenu.ButtonRoot);
				// SetParent keeps world position by default, which can alter scale, so localScale
				// is reset to one.
				baseObject.transform.localScale = Vector3.one;
				baseObject.transform.FindChild("Text").GetComponent<Text>().text = resname;
				Button.ButtonClickedEvent buttonEvent = baseObject.transform.FindChild("IconBack").GetComponent<Button>().onClick;
				buttonEvent.RemoveAllListeners ();
				buttonEvent.AddListener(()=>{
					callback();
				});
			}
		}

		// ADVスクリプトテスト起動処理
		private IEnumerator beginScenario(BaseScene scene ) {

				// Pauses the script, resets the fade waiter and clears the stage-open flag, then
				// polls each frame until home initialization reports done.
				ADVCmds.GetInstance ().PauseScript (true);
			ScreenFadeManager.Instance.ResetWaiter ();
				// スクリプト開始はTResourceにかかれている
				// スクリプトテスト用、レンタルルーム画面を抜けるとスクリプトを止める仕様になっています。IADVCmds.GetInstance().EndScript()で回避できます
				HomeSceneBehaviour.STAGE_OPEN_isAlready = false;
				while (HomeSceneScenario.isEndInitializeHome == false) {
					yield return null;
				}

			// With RealshopEventDisplay off, it runs the converter test on the given scene. With
			// it on, it runs normal scenario mode on the current base scene, using the event tag
			// and name from Constants.
			if (!Constants.Instance.RealshopEventDisplay) {
				ScenarioSelector.SetMode( ScenarioMode.ScenarioConvertTest);
				DaydraFader.ChangeSceneToScenario (scene, UsualDayUtility.GetScenarioEngine);
			} else {
				// Constants.Instance.RealshopEventDisplayを変更すれば、リアルイベント中にシナリオコンバーターを実験できるようになります。(ブロマイドを開いた時のリスト)
				ScenarioSelector.SetMode( ScenarioMode.Scenario);
				DaydraFader.ChangeSceneToScenario (
					BaseScene.GetBaseScene(),
					UsualDayUtility.GetScenarioEngine,
					Constants.Instance.RealshopEventTag,
					Constants.Instance.RealshopEventName
				);
			}
		}

	}

	public class MyVerticalLayoutGroup : VerticalLayoutGroup
	{
		Action action;
		public void SetAction(Action _action){
			action = _action;
		}
		// ここのイベントが呼ばれた後に有効になるくいんは使わない方がいい
		public override void SetLayoutVertical ()
		{
			// The base layout runs first, so the action sees this pass's child positions; it fires
			// on every vertical layout pass.
			base.SetLayoutVertical ();
			if(action != null) action();
		}
	}
}
