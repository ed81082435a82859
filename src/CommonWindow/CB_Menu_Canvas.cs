/*
 * Builds the clan boost screen for the character of the boost trinary, in two levels: a list of
 * missions, and then one mission's boost panels. setUp reads the character and filters
 * ClanBoostChapter rows into missionList, then starts two coroutines at once: the top bar fetch
 * and Initialize. Initialize asks the server for acquired clans and works out, for each boost,
 * which of them are not yet in MyApplication.Instance.AcquiredClanList. It then calls
 * SetMode(MenuMode), which builds the rows. Tapping a row goes through OnClickMenuBar and
 * SetMode(MainMode) to SetupMainMission, which draws the panels, plays an effect for each newly
 * arrived clan and records it locally. It then reports the event as a scenario start and finish
 * and reloads character properties. missionIndex, characterId and newArriveClanList are shared
 * between these steps, and setUp must run first because missionList is null until then.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;
using Util;
using String = System.String;
using LitJson;
using Belririx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonWindow;
using Belririx.Api.Models.Scenario;
using Belririx.Api.Net.Scenario;
using Belririx.Api.Net;
using Belririx.Api.Models;
using Belririx.Masterdata.Clan;
using Belririx.Api.Net.Clan;
using Belririx.Api.Net.Character;
using Belririx.Api.Net.Player;
using Entity;
using Belririx.Masterdata.Scenario;


namespace CommonWindow
{
	public partial class CB_Menu_Canvas : UI.Window
	{
		// cbmenupageパネル全体
		public Transform MenuCanvas;
		// cb_boostpageパネル全体
		public Transform MainCanvas;

		/// <summary>
		/// メインミッションのコンテン
		/// </summary>
		public Transform MainMissionContent;
		/// <summary>
		/// リミテッドミッションのテキストパネル
		/// </summary>
		public Transform LimitedMissionContent;
		/// <summary>
		/// メインミッションのテキストパネル
		/// </summary>
		public Transform MainMissionTitlePanel;
		/// <summary>
		/// リミテッドミッションのテキストパネル
		/// </summary>
		public Transform LimitedMissionTitlePanel;
		/// <summary>
		/// トップバー
		/// </summary>
		public Transform TopbarCanvas;
		/// <summary>
		/// 画面のモード
		/// </summary>
		private Mode mode = Mode.MenuMode;
		/// <summary>
		/// キャラクターID
		/// </summary>
		int characterId = 0;
		/// <summary>
		/// キャラクターID
		/// </summary>
		string cid = null;
		/// <summary>
		/// ミッションのindex
		/// </summary>
		int missionIndex = 0;
		/// <summary>
		/// スペシャルID
		/// </summary>
		int specialId = 0;
		/// <summary>
		/// ミッションのタイトル
		/// </summary>
		string title = null;
		/// <summary>
		/// 現在のチャプター
		/// </summary>
		int chapter = 0;
		/// <summary>
		/// キャラクター表示
		/// </summary>
		int chrno = 0;
		/// <summary>
		/// 表示しているクランブーストパネル情報のリスト
		/// </summary>
		List<BoostPanel> boostPanel;
		/// <summary>
		/// 現在選ばれているシナリオタグ
		/// </summary>
		string currentScenarioTag = string.Empty;
		/// <summary>
		/// 選択したクランクーラン隊
		/// </summary>
		int seltag;
		/// <summary>
		/// 付けたタグのリスト
		/// </summary>
		List<SelectionObject> tags;
		/// <summary>
		/// 選択したクランクーラン隊
		/// </summary>
		int tu_trinaryindex;
		/// <summary>
		/// 選択したクランクーラン隊
		/// </summary>
		int tu_index;
		/// <summary>
		/// 選択したクランクーラン隊
		/// </summary>
		string tu_missionname;
		/// <summary>
		/// チュートリアル中
		/// </summary>
		bool isTutorial;
		/// <summary>
		/// カテゴリ
		/// </summary>
		private Category nowCategory = Category.Main;
		/// <summary>
		/// リミテッドミッションのフラグ
		/// </summary>
		private bool isLimited;
		/// <summary>
		/// NEW判定のストレージ
		/// </summary>
		private Entity.ArrivalMark strage = new Entity.ArrivalMark();
		/// <summary>
		/// ボタンが押された
		/// </summary>
		private bool cbButtonReady = false;
		/// <summary>
		/// タグが押された（ファンファーレ再生可）
		/// </summary>
		private bool cbFanfaleReady = false;
		/// <summary>
		/// チュートリアル
		/// </summary>
		private CutinTutorial tutorial = new CutinTutorial();

		/// <summary>
		/// 総ミッション数
		/// </summary>
		private int NumMissions{
			get {
				// Fixed at 5; it does not depend on missionList or on the master data.
				return 5;
			}
		}

		/// <summary>
		/// ウィンドウ名
		/// </summary>
		/// <returns>The window name.</returns>
		public override string GetWindowName()
		{
			// Returned to the UI.Window base as this window's name, in folder/name form.
			return "CuranBoost/CB_Menu_Canvas";
		}

		/// <summary>
		/// 開始時
		/// </summary>
		protected override void OnStart ()
		{
		}


		/// <summary>
		/// メニュー画面をセットアップ
		/// </summary>
		public void setUp() {

			// クーラン情報の取得/保存
			Belririx.Api.Models.Character.CharacterObject characterObject = GetCharacterObject ();
			// cid is the character's string id; it filters missionList below and chooses chrno in
			// SetupMainMission.
			cid =characterObject.Character.Cid;

			int chap = characterObject.Chapter.Id.Get();
			// A chapter id of 0 is treated as 1, so chapter-1 main missions are still listed.
			if(chap==0) chap = 1;

			// Keeps every special row for this character whatever its chapter, plus rows up to the
			// current chapter. For example, with chap 3 it keeps special rows and rows of chapters
			// 1 to 3. Main and special rows share one list in ClanBoostChapter.All() order, and
			// missionIndex always indexes this whole list.
			missionList = ClanBoostChapter.All ().Where (cb => (cb.Cid == cid && cb.Specialid !=0) || (cb.Cid == cid && cb.Chapter <= chap)).ToList ();
			StartCoroutine (TopbarInitialize ());
			// The two coroutines run side by side; the menu rows only appear when Initialize
			// reaches SetMode after its request.
			StartCoroutine (Initialize ());


			// チュートリアルの設定
			tutorial.OnFinishedTutorial = tutorialFinishCallback;
			// CutinTutorial asks tutorialReady, with a tutorial tag, whether it may go on.
			tutorial.isReadyToTutorial = tutorialReady;

			// 必要データが無かったら簡素化する
			bool hasSpecial = false;
			foreach (ClanBoostChapter mission in missionList) {
				if (mission.Specialid != 0) {
					hasSpecial = true;
				}
			}
			// With no special mission, isLimited stays false, which makes both category tab
			// handlers return early. The special tab also gets placeholder text.
			if (!hasSpecial) {
				isLimited = false;
				MainMissionTitlePanel.Find ("Panel_TAB_SPBattle/Text_SPBattle").GetComponent<Text> ().text = "? ? ? ? ?";
				MainMissionTitlePanel.Find ("Panel_TAB_SPBattle/Text_SPBattleSub").GetComponent<Text> ().text = "Not available.";
			} else {
				isLimited = true;
			}

			// The hardware back button is stashed and sent to OnCloseButton; the prevHardButton
			// calls in OnCloseButton and tutorialFinishCallback undo this on close.
			BaseScene.StashHardButton ();
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = () => {
				OnCloseButton();
			};
		}


		/// <summary>
		/// ボタンアクションの分岐
		/// </summary>
		/// <param name="tutorial">tagでチュートリアルしている</param>
		/// <returns>The Action-type</returns>
		private int tutorialReady(string tutorial) {

			// Returns 0 while the needed flag is still false. TutorialCB2A waits for
			// cbButtonReady, set once SetUpMenuCore builds a row. TutorialCB3A and 3B wait for
			// cbFanfaleReady, set at the end of SetupMainMission. CutinTutorial decides what the
			// codes 1 and 2 do.
			switch (tutorial) {
			case "TutorialCB2A":
				if (!this.cbButtonReady) {
					return 0;
				} else {
					return 2;
				}
			case "TutorialCB3A":
				if (!this.cbFanfaleReady) {
					return 0;
				} else {
					return 1;
				}
			case "TutorialCB3B":
				if (!this.cbFanfaleReady) {
					return 0;
				} else {
					return 2;
				}
			default:
				// ボックス終了
				return 1;
			}
		}
		/// <summary>
		/// チュートリアル終了後の設定
		/// </summary>
		/// <param name="tutorial">any.</param>
		private void tutorialFinishCallback(string tutorial) {

			switch(tutorial){
			case "TutorialCB2A":
				// タブを自動で開く
				this.isTutorial =true;
				// The tu_* fields hold the values of the last row SetUpMenuCore built, so the
				// tutorial opens that mission.
				this.OnClickMenuBar (this.tu_trinaryindex, this.tu_index, this.tu_missionname);
				this.isTutorial = false;
				break;
			case "TutorialCB3B":
				// クラントップを開く
				BaseScene.prevHardButton ();
				BaseScene.prevHardButton ();
				if (this.OnCloseWindow != null) {
					this.OnCloseWindow.Invoke ();
				}
				// The grand menu is found by object name; if it is missing, the window still
				// closes but nothing else changes.
				GameObject t = GameObject.Find ("GrandMenuCanvas");
				if (t != null) {
					t.GetComponent<GrandMenu> ().ClickButton (SceneType.Home);
				}
				break;
			default:
				break;

			}
		}

		/// <summary>
		/// 画面のモードを変更
		/// </summary>
		/// <param name="mode">Mode.</param>
		private void SetMode(Mode mode) {
			this.mode = mode;
			if (mode == Mode.MenuMode) {
				// メニューを表示する
				MenuCanvas.Find ("Panel").gameObject.SetActive (true);
				MainCanvas.Find ("Panel").gameObject.SetActive (false);

				// Menu mode rebuilds every row each time, so going back from a mission shows newly
				// recorded clans and NEW marks.
				SetupMenu (this.nowCategory);

				// tutorial
				StartCoroutine (tutorial.TutorialStart (() => {}, MenuCanvas.FindChild("Panel"), "CB_Menu_Canvas"));
				return;
			} else {
				PlaySeTag ("PanelStart");
				MenuCanvas.Find ("Panel").gameObject.SetActive (false);
				MainCanvas.Find("Panel").gameObject.SetActive(true);
				// ミッションの設定
				StartCoroutine(SetupMainMission(missionIndex));

				// tutorial
				StartCoroutine (tutorial.TutorialStart (() => {}, MainCanvas.FindChild("Panel"), "CB_Main_Canvas"));
				return;

			}
		}


		// 初期化コレーティン

		/// <summary>
		/// The initialized.
		/// </summary>
		bool initialized = false;

		/// <summary>
		/// TopBarの初期化
		/// </summary>
		/// <returns>コレーティン</returns>
		IEnumerator TopbarInitialize () {

			// initialized is set only after the player info response, so a second call after that
			// point fetches nothing.
			if (initialized)
				yield break;

			// The loading overlay turned on here is turned off inside SetUpMenuCore's row loop,
			// not by this coroutine.
			this.setWaitCanvas (true);
			// 実際の通信
			yield return GameServer.Instance.RetrievePlayerInfoCoroutine(result => {
				// 表示がトップバーである
				Transform playerName = TopbarCanvas.Find ("Panel/TopBar/RedPanel").transform;
				playerName.Find ("Text_UserName").transform.GetComponent<Text> ().text = result.Player.Player.Name;
				playerName.Find ("LVPanel/Text_LV").transform.GetComponent<Text> ().text = result.Player.Level.ToString();
				// 累計経験値:((LV^1.7+3)^2)*1.5
				// プレイヤーが持っている累計経験値：result.Player.Exp
				double now = result.Player.Exp;
				double level = result.Player.Level;
				double nowExp = 0;
				if (level > 1) {
					nowExp = Math.Pow (Math.Pow (level-1, 1.7) + 3, 2) * 1.5;
				}
				double nextExp = Math.Pow (Math.Pow (level, 1.7) + 3, 2) * 1.5;
				double percent = (now - nowExp)/(nextExp-nowExp);
				// The fraction is used as the x scale without clamping.
				playerName.Find ("LVPanel/Guage_EXP").transform.localScale = new Vector3 ((float)percent, 1f, 1f);

			});

			initialized = true;
		}

		/// <summary>
		/// キャラクターデータからとってくる
		/// </summary>
		/// <returns>The character object.</returns>

		Belririx.Api.Models.Character.CharacterObject GetCharacterObject() {
			// 最新のを保存する
			int com = MyApplication.Instance.GetCurrentTrinaryIndex();

			// 3すくみを設定する
			MyApplication.Instance.SetCurrentTrinary (MyApplication.Instance.GetBoostTrinaryIndex ());
			// The current trinary is switched to the boost trinary only long enough to read that
			// character, and the saved index com is put back afterwards.
			Belririx.Api.Models.Character.CharacterObject character = MyApplication.Instance.GetCurrentCharacterObject ();
			// 元に戻す
			MyApplication.Instance.SetCurrentTrinary (com);

			return character;
		}

		/// <summary>
		/// リスト取る、各3すくみ解放済クラン分コーラン
		/// </summary>
		/// <returns>The curan mission.</returns>
		IEnumerator Initialize () {
			// Enumerating the Future drives the request; each yielded object is handed back to
			// Unity's coroutine runner.
			Future<Belririx.Api.Net.Clan.Acquired.Response> clanListF = Belririx.Api.Net.Clan.Acquired.Post (new Belririx.Api.Net.Clan.Acquired.Request ());
			foreach (object v in clanListF) {
				yield return v;
			}

			// On failure an error dialog is shown and SetMode is never reached, so no menu rows
			// are built.
			if (clanListF.HasException) {
				//エラー処理
				BaseScene.GetBaseScene ().ShowErrorDialog ("ゲームサーバーに接続できません。\n<size=20>(Code:004)</size>", 207);
				yield break;
			}

			// 使ったクランリスト
			this.acquiredClanList = clanListF.Result.ClanIds;

			// ローカルリスト
			Dictionary<int, List<int>> localList = MyApplication.Instance.AcquiredClanList;
			// Rebuilt here: for each boost id, the clans the server reports acquired that are not
			// yet in the local record. For example, boost 7 with clans [12, 15], both acquired,
			// and local[7] = [12] gives new[7] = [15].
			this.newArriveClanList = new Dictionary<int, List<int>> ();

			// あったらローカルリスト、なかったら追加
			foreach (ClanBoost boost in ClanBoost.All ()) {
				this.newArriveClanList [boost.Id.Get ()] = new List<int> ();
				foreach (int clanid in GetBoostCuran (boost)) {

					if (clanListF.Result.ClanIds.Contains (clanid)) {
						// 対応するリストが存在しなかったら追加
						if (!localList.ContainsKey (boost.Id.Get ())) {
							// This adds an empty entry to the dictionary returned by
							// AcquiredClanList for every boost with an acquired clan.
							localList.Add (boost.Id.Get (), new List<int> ());
						}
						if (!localList [boost.Id.Get ()].Contains (clanid)) {
							this.newArriveClanList [boost.Id.Get ()].Add (clanid);
						}
					}
				}
			}
			// 所持済クラン
			Debuglogger.Log("### 所持したことがある:" + acquiredClanList.Count());
			// ブーストパネル所持済クラン
			Debuglogger.Log("### クランパネル（中身はファンファーレ済クラン）:" + localList.Count());
			// New!クラン
			Debuglogger.Log("### NEWクラン:" + newArriveClanList.Count());

			// Runs only after both clan lists exist, because the rows' progress and reach depend
			// on them.
			this.SetMode(Mode.MenuMode);
		}
		private List<ClanBoostChapter> missionList;

		/// <summary>
		/// 所持済クランのID
		/// </summary>
		private int[] acquiredClanList;

		/// <summary>
		/// 新規に入手したクランのリスト
		/// </summary>
		private Dictionary<int, List<int>> newArriveClanList = new Dictionary<int, List<int>> ();

		/// <summary>
		/// メニューのセットアップ
		/// </summary>
		/// <param name="category">カテゴリ.</param>
		private void SetupMenu (Category category) {
			// ストレージからロードして、メニューのセットアップをコールする
			strage.LoadVd ();
			// NEW-mark storage is reloaded by LoadVd before the rows query isNew.
			this.SetUpMenuCore (category);
		}

		/// <summary>
		/// メニューのセットアップ
		/// </summary>
		/// <param name="category">カテゴリ.</param>
		private void SetUpMenuCore (Category category) {

			// Get Assets
			GameObject missionBase = Resources.Load ("UI/CuranBoost/Panel_missionBase") as GameObject;
			// 配置対象を初期化
			Transform mission = MainMissionContent;
			// Destroy is deferred by Unity until the end of the frame, so childCount and
			// GetChild(j) stay stable during this loop.
			for (int j = 0; j < mission.childCount; j ++) {
				//配置対象を初期化
				Destroy (mission.GetChild (j).gameObject);
			}
			missionIndex = 0;
			foreach (var mm in missionList) {
				// Main shows rows with Specialid 0; Special shows the rest.
				if (nowCategory == Category.Main && mm.Specialid != 0) {
					continue;
				} else if (nowCategory == Category.Special && mm.Specialid == 0)
					continue;
				
				// インスタウィ
				GameObject o = GameObject.Instantiate (missionBase) as GameObject;
				o.transform.SetParent (mission);
				o.transform.localScale = Vector3.one;

				// メインミッションは、1から、
				int chap = mm.Chapter;
				// Chapters 1 to 4 all show 1, and later chapters show Chapter-3: 5 shows 2 and 7
				// shows 4.
				if (mm.Chapter > 4) {
					chap = mm.Chapter - 3;
				} else {
					chap = 1;
				}
				// 各パネル
				Transform title = o.transform.FindChild ("Panel_mission/Panel_mission/Text_Title_Num");
				UI.Window.SetText (title, string.Format ("{0}", chap));

				Transform name = o.transform.FindChild ("Panel_mission/Panel_mission/Text_contents");
				UI.Window.SetText (name, mm.Name);

				Transform image = o.transform.FindChild ("Panel_mission/Panel_mission/Image_mission");
				// The loop activates Image_(i-1) only when trinaryindex equals i, for i from 1 to
				// 5. Exactly one image shows for an index from 1 to 5, and none shows otherwise.
				int trinaryindex = NameUtil.GetTrinaryNumberDictionary () [mm.Cid];
				for (int i =1; i <6; i++) {
					image.FindChild ("Image_" + (i-1).ToString()).gameObject.SetActive (trinaryindex == i);
				}

				Transform isnew = o.transform.FindChild ("Panel_mission/Image_New");
				Transform statePanelA = o.transform.FindChild ("Panel_St/Panel_A");
				Transform statePanelB = o.transform.FindChild ("Panel_St/Panel_B");
				Transform statePanelC = o.transform.FindChild ("Panel_St/Panel_C");


				bool reach;
				int progress = GetProgress (mm, out reach);
				// Panel C shows when every boost's clan is recorded (progress 100). Panel B shows
				// with the percent when some boost has an unrecorded new clan (reach). Panel A
				// shows the percent in all other cases.
				if (progress >= 100) {
					statePanelA.gameObject.SetActive (false);
					statePanelB.gameObject.SetActive (false);
					statePanelC.gameObject.SetActive (true);
				} else if (reach) {
					// 攻略可 ％表示
					statePanelA.gameObject.SetActive (false);
					statePanelB.gameObject.SetActive (true);
					statePanelC.gameObject.SetActive (false);
					UI.Window.SetText (statePanelB.FindChild ("TextPer"), string.Format ("{0}%", progress));
				} else {
					statePanelA.gameObject.SetActive (true);
					statePanelB.gameObject.SetActive (false);
					statePanelC.gameObject.SetActive (false);
					UI.Window.SetText (statePanelA.FindChild ("TextPer"), string.Format ("{0}%", progress));
				}
				isnew.gameObject.SetActive (false);
				// The tap handler below calls SaveVd with the same 4, the same zero-based trinary
				// index and the same mission id.
				if (this.strage.isNew (4, trinaryindex - 1, mm.Id.Get ())) {
					isnew.gameObject.SetActive (true);
				}

				Button b = o.transform.FindChild ("Panel_mission").GetComponent<Button>();
				b.onClick.RemoveAllListeners ();
				// This is the position in the whole missionList, not in the filtered rows, because
				// SetupMainMission indexes missionList. index, missionname and mid are
				// per-iteration locals, so each lambda keeps its own row's values.
				int index = missionList.IndexOf (mm);
				string missionname = mm.Name;
				int mid = mm.Id.Get ();
				b.onClick.AddListener(() => {
					// ストレージにID保存、バーは残しておこう
					this.strage.SaveVd (4, mid, (trinaryindex - 1));
					// OnClickMenuBar
					OnClickMenuBar(trinaryindex, index, missionname);
				});

				// Overwritten on each row, so after the loop they describe the last row; the
				// TutorialCB2A callback opens it.
				this.tu_index = index;
				this.tu_trinaryindex = trinaryindex;
				this.tu_missionname = missionname;
				cbButtonReady =true;

				this.setWaitCanvas (false);
				missionIndex ++;
			}
			// missionIndex only counts rows during the loop and is reset to 0 afterwards.
			missionIndex = 0;
		}

		/// <summary>
		/// ミッションごとのブーストを取得する
		/// </summary>
		/// <returns>The clan boost.</returns>
		/// <param name="cid">Cid.</param>
		/// <param name="chapter">Chapter.</param>
		/// <param name="specialid">Specialid.</param>
		private static ClanBoost[] GetClanBoost (int cid, int chapter, int specialid) {
			// The cid parameter here is a trinary number, compared with each boost's Cid mapped
			// through the dictionary. When nothing matches, the result is an empty array, not
			// null.
			return ClanBoost.All ().Where (cb => NameUtil.GetTrinaryNumberDictionary () [(cb.Cid)] == cid &&  cb.Chapter == chapter && cb.Specialid == specialid).ToArray ();
		}


		/// <summary>
		/// 画面に設定
		/// </summary>
		/// <param name="index">Index.</param>
		private IEnumerator SetupMainMission(int index) {
			// バックボタンを禁止
			BaseScene.BackbuttonLock = true;
			// The back button stays locked and the shield stays up through the whole method,
			// including the effect waits, until the end.
			this.MainCanvas.Find("Panel/Sheld").gameObject.SetActive(true);

			// ミッションの取得を選択する
			ClanBoostChapter mission = missionList[index];

			this.title = mission.Name;

			CB_Main_Canvas cbMainCanvas = this.MainCanvas.GetComponent<CB_Main_Canvas>();

			// タイトルなどを反映
			missionIndex = index;
			cbMainCanvas.ClearBoostPanel ();

			specialId = mission.Specialid;
			// characterId is the trinary index that OnClickMenuBar stored for the tapped row.
			ClanBoost[] cblist = GetClanBoost(characterId, mission.Chapter, specialId);
			if (cblist == null) {
				// データがないのでダミーなど詰める
				Debuglogger.LogError(string.Format("Boostデータがありません。cid:{0}, chap:{1}, sp:{2}",characterId, mission.Chapter, specialId));
				yield break;
			}

			// 差分のスプライトを呼ぶ。
			Transform chrgraph = this.MainCanvas.FindChild (string.Format ("Panel/MainPanel/KaradaPic/ch0{0}", characterId));
			chrgraph.gameObject.SetActive (true);

			// ブースト情報を取得する
			this.boostPanel = new List<BoostPanel> ();

			// サイズ調整用
			int totalneeds = 0;
			int totalexist = 0;
			bool hasNewArraiveAny = false;

			// 取得済アイコン
			Transform[] icons = new Transform[5];
			foreach (ClanBoost cb in cblist) {
				// Boostnumber is 1-based, so a value of 1 to 5 maps to panel 0 to 4 and fits the
				// 5-slot icons array.
				int index2 = cb.Boostnumber - 1;
				Transform panel = cbMainCanvas.GetBoostPanel (index2);
				int exist = 0;
				int bexist = 0;
				string curanName = "？？？？？";
				int[] clans = GetBoostCuran(cb);
				List<Sprite> iconSprite = new List<Sprite>();
				// クランアイコン
				for (int i2 = 0; i2 < 1; i2++) {
					Transform icon = cbMainCanvas.GetBoostPanelCuran (index2, i2);


					//デフォルトのエフェクトを消しておく
					icon.FindChild ("getEffect").gameObject.SetActive (false);

					UnityEngine.UI.Image image = icon.GetComponent<Image> ();
					if (i2 < clans.Count ()) {
						image.color = Color.white;
						int clanid = clans [i2];
						Clan clan = Clan.All ().FirstOrDefault (cm => cm.Id.Get () == clanid);

						// 所持済クラン
						if (this.acquiredClanList.Contains (clanid) && clan != null) {
                            //ミッションに対応するmasterdate.clanからname取る
							curanName = clan.Name;
                            image.overrideSprite = KuranIcon.LoadClanIcon(clan);
							image.color = Color.white;
							iconSprite.Add (image.overrideSprite);

							// NEW！ワークは取得済かつ新規挿入オブジェクト
							if ( this.newArriveClanList [cb.Id.Get()].Contains (clanid ) ) {
								// 取得済み演出が必要
								icons [index2] = icon;
							} else {
								bexist++;
							}
							exist++;
						} else {

							// 未所持クランアイコン
							image.overrideSprite = KuranIcon.LoadClanIcon (clanid);
							// Clans not owned get a grey tint.
							image.color = new Color (0.31f, 0.31f, 0.31f, 1f);

							// クランアイコン
							iconSprite.Add (image.overrideSprite);
						}
					} else {
						// to be blank
						image.overrideSprite = null;
						image.color = new Color(0f, 0f, 0f, 0f);
					}
				}

				// サイズ調整用
				totalexist += exist;
				// The totals feed the percentage passed to SetMission below.
				totalneeds += clans.Count ();

				// XX:ITEM:1
				int param = cb.Param;
				// Item and costume boosts always show +1, whatever Param holds.
				if (cb.Kind == "ITEM" || cb.Kind == "COSTUME") {
					param = 1;
				}
				// The first flag is true when every slot is filled. The second is true only when
				// exist reaches Requireclans while bexist is still below it, meaning the
				// requirement is met through unrecorded clans. With Require 1, exist 1 and bexist
				// 0 it is true; once the clan is recorded, bexist becomes 1 and it turns false.
				cbMainCanvas.SetBoostParam (index2, cb.Boostname, cb.Kinddescription, "+" + param.ToString(), exist + "/" + clans.Count ()
					, exist == cb.Numclans, 
					(bexist >= cb.Requireclans) || (exist < cb.Requireclans) ? false : true
					, curanName);

				// ブーストベース色（ブーストの達成数で色分け）
				// 達成できてない状態
				// 達成できている状態で、Clannumがすべて取れている状態
				// 達成できている状態で、Clannumがすべて取れていないくて、現在取れている状態
				cbMainCanvas.SetBaseColor (index2, 
					(exist != cb.Numclans ) ? ((exist < cb.Requireclans) ? CB_Main_Canvas.ColorType.Red : CB_Main_Canvas.ColorType.Green ) : (CB_Main_Canvas.ColorType.Blue)
				);


				boostPanel.Add (new BoostPanel () { ClanBoost = cb, ClanIconSprite = iconSprite, ExistCount = exist } );
			}

			// ボタンの設定
			cbMainCanvas.SetOnLeftButton (OnClickLeftButton);
			cbMainCanvas.SetOnRightButton (OnClickRightButton);
			cbMainCanvas.SetOnCloseButton (OnCloseButton);
			cbMainCanvas.SetOnClickBoostPanel (ShowInformation);
			cbMainCanvas.SetOnClanTalk (OnClanTalk);

			// A neighbour chapter is -1 at either end of missionList. The last value is
			// totalexist*200/totalneeds, so 1 of 2 gives 100 and 2 of 2 gives 200, with 0 when
			// nothing is needed.
			cbMainCanvas.SetMission( mission.Chapter, title, missionIndex <= 0 ? -1 : missionList [missionIndex - 1].Chapter,  missionIndex >= (missionList.Count - 1) ? -1 : missionList [missionIndex + 1].Chapter, (totalneeds == 0 ? 0 : totalexist * 200 / totalneeds) );



			// A cid not listed here leaves chrno at its previous value, which starts at 0.
			switch (this.cid) {
				case "tsubame":
					chrno = 1;
					break;
				case "ayami":
					chrno = 2;
					break;
				case "gabriella":
					chrno = 3;
					break;
				case "miyabi":
					chrno = 4;
					break;
				case "kagura":
					chrno = 5;
					break;
			}
			this.chapter = mission.Chapter;

			// 選択データ
			this.tags = new List<SelectionObject>();
			int[] seltag = new int[5];
			bool isSel = false;
			// This second pass plays the effects one panel at a time. Each new panel adds a
			// selection tag; for example, chrno 2, chapter 5 and Boostnumber 3 give
			// "cbsel_ch02_5_3".
			foreach (ClanBoost cb in cblist) {
				int index2 = cb.Boostnumber - 1;
				int[] clans = GetBoostCuran(cb);
				var c = clans.FirstOrDefault();
				// アイコンは再生するが
				if (icons[index2]) {
					// 選択タグを設定し
					this.tags.Add(new SelectionObject (
						SelectionType.Sel,
                        //クーランのシナリオと一緒にすること
						String.Format("cbsel_ch0{0}_{1}_{2}",this.chrno, this.chapter, cb.Boostnumber),
						string.Empty,
						string.Empty
                    ));

					// ファンファーレを演出し
					isSel = true;

					// 選択色設定
					cbMainCanvas.SetBaseColor (index2,  CB_Main_Canvas.ColorType.Blue);
					PlaySeTag ("FlashIcon");
					icons [index2].FindChild ("getEffect").gameObject.SetActive (true);

					// New設定
					hasNewArraiveAny = true;

					// NEWに使用したクラン
					this.SetNewArriveClan (cb, c);

					// Each new panel takes 0.5 s plus 3.5 s, so three new panels keep the shield
					// up for about 12 s.
					yield return new WaitForSeconds (0.5f);

					// ポップ
					PlaySeTag ("GetPanel");
					// トリナリー
					int trinary = MyApplication.Instance.GetBoostTrinaryIndex ();

					// トリナリー補正
					cbMainCanvas.ShowResultCutin (trinary, cb.Kind, cb.Kinddescription, cb.Param, GetTrinaryPropterty(cb.Kind));

					yield return new WaitForSeconds (3.5f);
				}
			}

			// シナリオの演出を再生
			if (hasNewArraiveAny) {

				// ログの報告
				if (isSel) {

					StartCoroutine (curanBoostFinished ((System.Exception ex) => {
						errorOccurd (ex);
					}));
				}

				// 保存、報告
				MyApplication.Instance.SaveLocalUserOperate ();

				// コーランの再取得: curanBoostFinished does it once the report is answered (the report is what
				// gives the boost's effect), as isSel is always set here.
			}

			// チュートだったらちょっと待つ
			if (isTutorial) {
				yield return new WaitForSeconds (2.0f);
			}
			// Lets the TutorialCB3A and 3B steps go on through tutorialReady.
			cbFanfaleReady = true;
			this.MainCanvas.Find("Panel/Sheld").gameObject.SetActive(false);

			BaseScene.BackbuttonLock = false;

		}

		/// <summary>
		/// 初入手のクランに
		/// </summary>
		/// <param name="boost"></param>
		/// <param name="clanid"></param>
		private void SetNewArriveClan (ClanBoost boost, int clanid) {
			// Moves the clan from the new list into the local record and assigns the dictionary
			// back. Initialize puts a clan in the new list only if the local record lacks it, so
			// Add here does not duplicate it.
			Dictionary<int, List<int>> localList = MyApplication.Instance.AcquiredClanList;
			if (!localList.ContainsKey (boost.Id.Get())) {
				localList [boost.Id.Get ()] = new List<int> ();
			}
			localList [boost.Id.Get ()].Add (clanid);
			// After removal, GetProgress no longer reports reach for this clan.
			this.newArriveClanList [boost.Id.Get ()].Remove (clanid);
			MyApplication.Instance.AcquiredClanList = localList;

			// 各バックアップ
			GameServer.Instance.BackupUserData (null);
		}

		/// <summary>
		/// 3すくみ補正値
		/// </summary>
		/// <returns>The trinary propterty.</returns>
		/// <param name="kind">Kind.</param>
		/// <param name="buff">If set to <c>true</c> buff.</param>
		private int GetTrinaryPropterty(string kind, bool buff = false) {
			// 補正値
			Belririx.Api.Models.Character.CharacterObject characterObject = GetCharacterObject ();

			// Maps a boost kind to the character's stat; any other kind, such as ITEM, gives 0.
			switch (kind) {
			case "ATK":
				return characterObject.Atk;
			case "DEF":
				return characterObject.Defense;
			case "HEAL":
				return characterObject.Heal;
			case "AGILITY":
				return characterObject.Agi;
			case "HP":
				return characterObject.Hp;
			}
			return 0;

		}

		/// <summary>
		/// Gets the progress.
		/// </summary>
		/// <returns>The progress.</returns>
		/// <param name="mission">Mission.</param>
		/// <param name="reach">If set to <c>true</c> reach.</param>
		public int GetProgress(Belririx.Masterdata.Clan.ClanBoostChapter mission, out bool reach) {
			// Progress is the percentage of the mission's boosts whose first clan is in the local
			// record, truncated by integer division: 3 of 4 gives 75 and 2 of 3 gives 66. reach is
			// true when any boost's first clan is still in newArriveClanList.
			List<int> clans = new List<int>();
			Dictionary<int, List<int>> localList = MyApplication.Instance.AcquiredClanList;
			int chap = mission.Chapter;
			int characterId = NameUtil.GetTrinaryNumberDictionary ()[mission.Cid];
			reach = false;
			string cid = NameUtil.GetCids() [characterId];

			ClanBoost[] cbllist = GetClanBoost(characterId, chap, mission.Specialid);
			// No boosts means 0 and reach false; returning here also keeps num from being 0 in the
			// division.
			if (cbllist == null || cbllist.Length == 0) {
				// データがないのでダミーなど詰める
				Debuglogger.LogError(string.Format("Boostデータがありません。cid:{0}, chap:{1}, sp:{2}",characterId, chap, mission.Specialid));
				return 0;
			}
			int num = 0;
			int exnum = 0;
			foreach (ClanBoost cb in cbllist) {
				int[] clans2 = GetBoostCuran (cb);
				if (localList.TryGetValue (cb.Id.Get (), out clans)) {
					if (localList [cb.Id.Get ()].IndexOf (clans2 [0]) != -1) {
						exnum++;
					}
				}

				// 新着データがあるか
				if (this.newArriveClanList.ContainsKey (cb.Id.Get ())) {
					if (this.newArriveClanList[cb.Id.Get ()].Contains (clans2[0])) {
						reach = true;
					}
				}
			}
			num = cbllist.Count ();


			return (exnum * 100 / num);
		}


		/// <summary>
		/// シナリオの開始を通知、クーラン通知
		/// </summary>
		/// <returns>The scenario.</returns>
		public IEnumerator curanBoostFinished(Action<Exception> onError) {
			// シナリオの選択肢がなかったらtag存在しないはず、あったら拾う
			string evtag = string.Format ("cbev_ch0{0}_{1}", this.chrno, this.chapter);
			var req1 = new Belririx.Api.Net.Scenario.Start.Request (Scenario.GetByTag (evtag));
			var scenarioStartF = Belririx.Api.Net.Scenario.Start.Post (req1);
			// The response is not used; the Future's HasException is all that is checked.
			scenarioStartF.SetCallback (r => { });
			foreach (object v in scenarioStartF) {
				yield return v;
			}
			if (scenarioStartF.HasException) {
				onError (scenarioStartF.Exception);
				yield break;
			}

			CostumeObject[] changeCostumeState = new CostumeObject[0];

			SelectionLogObject[] selection_logs = new SelectionLogObject[0];
			var req2 = new Belririx.Api.Net.Scenario.Finish.Request (
				Scenario.GetByTag (evtag),
				this.tags.ToArray (),
				changeCostumeState,
				selection_logs
			);
			var scnarioFinishF = Belririx.Api.Net.Scenario.Finish.Post (req2);
			scnarioFinishF.SetCallback (r => { });
			foreach (object v in scnarioFinishF) {
				yield return v;
			}
			if (scnarioFinishF.HasException) {
				onError (scnarioFinishF.Exception);
				yield break;
			}
			// Waits for the property reload to finish, so the coroutine ends only after character
			// values are updated.
			yield return StartCoroutine (RecalcTrinaryBoost ());
		}

		private void errorOccurd (System.Exception ex) {
		}

		/// <summary>
		/// 強化状態の再取得: the characters' boosted values after a new clan boost.
		/// </summary>
		IEnumerator RecalcTrinaryBoost () {
			// On success the characters' properties are handed to UpdateCharacterObjects; on
			// failure nothing is updated.
			var propertyF = Belririx.Api.Net.Character.GetCharactersProperty.Post (new Belririx.Api.Net.Character.GetCharactersProperty.Request ());
			foreach (object v in propertyF) {
				yield return v;
			}
			if (propertyF.HasException) {
				errorOccurd (propertyF.Exception);
				yield break;
			}
			MyApplication.Instance.UpdateCharacterObjects (propertyF.Result.Characters);
		}

		/// <summary>
		/// Gets the boost curan.
		/// </summary>
		/// <returns>The boost curan.</returns>
		/// <param name="cb">Cb.</param>
		private static int[] GetBoostCuran(ClanBoost cb) {
			// Clanid1 is always included, and Clanid2 to 5 are skipped when 0, so the result stays
			// packed: 10, 0, 14, 0, 0 gives [10, 14].
			List<int> clans = new List<int> ();
			clans.Add(cb.Clanid1);
			if (cb.Clanid2 != 0) {
				clans.Add (cb.Clanid2);
			}
			if (cb.Clanid3 != 0) {
				clans.Add (cb.Clanid3);
			}
			if (cb.Clanid4 != 0) {
				clans.Add (cb.Clanid4);
			}
			if (cb.Clanid5 != 0) {
				clans.Add (cb.Clanid5);
			}

			return clans.ToArray ();

		}

		/// <summary>
		/// インフォメーション画面表示
		/// </summary>
		/// <param name="index">Index.</param>
		private void ShowInformation(int index) {

			// The information panel does nothing until the tutorial flag reaches 10.
			int chara = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);
			if (chara < 10)
				return;
			
			PlaySeTag ("ShowInfo");
			BoostPanel boost = this.boostPanel [index];
			// Only ids[0], the first clan, goes to the panel, which matches the single drawn slot.
			int[] ids = GetBoostCuran (boost.ClanBoost);

			// In Information mode, the back button closes only this panel.
			mode = Mode.Information;

			CB_Main_Canvas cbMainCanvas = this.MainCanvas.GetComponent<CB_Main_Canvas>();

			// インフォメーション情報を準備
			cbMainCanvas.SetInformationParam(boost.TotalSlot, boost.Require, boost.ExistCount, boost.ClanIconSprite, ids[0], boost.ClanBoost.Boostname, boost.ClanBoost.Description, boost.ClanBoost.Kind, boost.ClanBoost.Kinddescription, boost.ClanBoost.Param);

			// 表示に切り替え
			cbMainCanvas.InfoWindow.gameObject.SetActive(true);
			// tutorial
			StartCoroutine (tutorial.TutorialStart (() => {}, cbMainCanvas.InfoWindow, "CB_InfoWindow"));

			// 現在のBoostPanel
			currentBoostPanel = boost;
		}

		/// <summary>
		/// インフォメーション表示を隠す
		/// </summary>
		private void HideInformation() {
			CB_Main_Canvas cbMainCanvas = this.MainCanvas.GetComponent<CB_Main_Canvas>();
			cbMainCanvas.InfoWindow.gameObject.SetActive(false);
		}

		/// <summary>
		/// メニューバーをタップした時
		/// </summary>
		private void OnClickMenuBar(int tindex, int index, string title) {

			this.missionIndex = index;
			this.characterId = tindex;
			this.title = title;
			this.SetMode (Mode.MainMode);

		}

		/// <summary>
		/// メインミッション選択
		/// </summary>
		public void OnClickMainmission() {
			if (!isLimited)
				return;

			PlaySeTag ("CateButton");
			nowCategory = Category.Main;
			MainMissionTitlePanel.gameObject.SetActive (true);
			LimitedMissionTitlePanel.gameObject.SetActive (false);
			SetMode (Mode.MenuMode);
		}

		/// <summary>
		/// スペシャル選択
		/// </summary>
		public void OnClickSpecialmission() {
			if (!isLimited)
				return;

			PlaySeTag ("CateButton");
			nowCategory = Category.Special;
			MainMissionTitlePanel.gameObject.SetActive (false);
			LimitedMissionTitlePanel.gameObject.SetActive (true);
			SetMode (Mode.MenuMode);
		}

		/// <summary>
		/// もどるボタン
		/// </summary>
		public void OnCloseButton() {
			PlaySeTag ("Cancel");
			// An open chat is closed first; OnClanTalk acts as a toggle.
			if (this.chatWindow != null) {
				OnClanTalk ();
			}
			// Back steps by mode: Information hides the panel and goes back to MainMode; MenuMode
			// restores the back button and closes the window; MainMode rebuilds the menu.
			if (this.mode == Mode.Information) {
				// 情報ウィンドウが開いているのを一度閉じる
				HideInformation ();
				this.mode = Mode.MainMode;
			} else if(mode == Mode.MenuMode) {
					BaseScene.prevHardButton();
					if (this.OnCloseWindow != null) {
						this.OnCloseWindow.Invoke();
					}
					return;
			} else {
				// クラントップ画面に戻す
				SetMode (Mode.MenuMode);
			}
		}
		/// <summary>
		/// Raises the click left button event.
		/// </summary>
		public void OnClickLeftButton() {
			// Moves through the whole missionList, so next to a main mission there may be a
			// special one even though the menu filters by category.
			if (missionIndex > 0) {
				PlaySeTag("ChapterMove");
				StartCoroutine(SetupMainMission(missionIndex - 1));
			}
		}

		/// <summary>
		/// Raises the click right button event.
		/// </summary>
		public void OnClickRightButton() {
			if (missionIndex < missionList.Count - 1) {
				PlaySeTag("ChapterMove");
				StartCoroutine(SetupMainMission(missionIndex + 1));
			}
		}

		/// <summary>
		/// 現在表示されているクランパネル情報
		/// </summary>
		private BoostPanel currentBoostPanel;

		/// <summary>
		/// もどるフラグ
		/// </summary>
		public System.Action OnCloseWindow;

		/// <summary>
		/// チャットウィンドウ
		/// </summary>
		private ChatWindow chatWindow;

		/// <summary>
		/// クランチャットデータ
		/// </summary>
		Dictionary<string, List<Dictionary<string, string>>> curantalkData = null;

		/// <summary>
		/// ボタン押下
		/// </summary>
		private void OnClanTalk() {
			// Pressing again while the chat is open closes it and sets the music back to "M09".
			if(this.chatWindow != null) {
				this.chatWindow.CloseChat();
				this.chatWindow.Close();
				this.chatWindow = null;
				PlayBgm ("M09");

				return;
			}

			PlaySeTag ("LunchTalk");
			//クランチャットを表示する
			StartCoroutine (ClanTalk());
		}

		/// <summary>
		/// クランチャット処理
		/// </summary>
		IEnumerator ClanTalk () {

			// The chat data is downloaded once and then kept in curantalkData.
			if(this.curantalkData == null) {
				yield return AssetLoader.DownloadOperation<TextAsset>("BundleResources/Individual/Texts/curantalk",
				                                                      (s)=> {
					this.curantalkData = JsonMapper.ToObject<Dictionary<string, List<Dictionary<string, string>>>>(s.text);
				}
				,false);
			}

			// クランチャットを探す
			string tag = currentBoostPanel.ClanBoost.Eventtag;
			List<Dictionary<string, string>> curdata;
			// A tag with no data shows one line naming the missing tag.
			if(curantalkData.ContainsKey(tag)) {
				curdata = curantalkData[tag];
			} else {
				// 該当するデータがないのでメッセージを作成
				Dictionary<string, string> nosuch = new Dictionary<string, string>();
				nosuch.Add("serif", tag + "がありません");
				curdata = new List<Dictionary<string, string>>();
				curdata.Add(nosuch);
			}
			// チャットウィンドウを作成
			this.chatWindow = this.gameObject.AddComponent<ChatWindow>();
			foreach(var element in curdata) {
				if(element.ContainsKey("bgm")) {
					PlayBgm(element["bgm"]);
				}
				if(element.ContainsKey("se")) {
					PlaySe(element["se"]);
				}
				if(element.ContainsKey("voice")) {
					PlayVoice(element["voice"]);
				}
				if(element.ContainsKey("serif")) {
					string cid = string.Empty;
					// A line with no name, or with the name "プレイヤー", gets an empty cid and is
					// shown as the player's own text.
					if(element.ContainsKey("name") && element["name"] != "プレイヤー") {
						cid = element["name"];
					}
					ChatTextParameter chatTextParameter = new ChatTextParameter() {
						Cid = cid,
						Text = element["serif"],
						BalloonParam = new BalloonParameter() {
							FontName = "Roboto-Black",
							FontSize = 8,
							LineSpacing = 0.7f,
							Color = Color.black,
						},
						IsMyText = string.IsNullOrEmpty(cid),
						Stamp = string.Empty,
					};

					// 表示
					if(chatTextParameter.IsMyText) {
						this.chatWindow.AddMyText(chatTextParameter.Text, chatTextParameter.Stamp);
					} else {
						this.chatWindow.AddText(chatTextParameter.Cid, 
						                   BranoTo.ChatCommand.BreakLine(chatTextParameter.Text), 
						                   chatTextParameter.BalloonParam);
					}

					// 表示時間
					float duration = 5.0f;
					// Each line stays up to 5 seconds, or until a mouse or touch release.
					while(duration > 0) {
						yield return null;
						duration -= Time.deltaTime;
						//タッチで次の作業に進む
						if(Input.GetMouseButtonUp(0)){
							break;
						}
					}

					// チャットが閉じられていたら終了
					if(this.chatWindow == null) {
						yield break;
					}
				}
			}
			// force closing chat window
			this.chatWindow.CloseChat();
			this.chatWindow.Close();
			this.chatWindow = null;
			PlayBgm ("M09");
		}

		/// <summary>
		/// 通信待ち表示の切り替え
		/// </summary>
		/// <param name="tf">表示するか</param>
		private void setWaitCanvas(bool tf) {
			// The loading overlay sits under the menu canvas, so it is only seen in menu mode.
			MenuCanvas.FindChild ("Panel/Loading").gameObject.SetActive (tf);
		}

		/// <summary>
		/// Boostパネル情報
		/// </summary>
		private class BoostPanel
		{
			/// <summary>
			/// Boostデータ
			/// </summary>
			public ClanBoost ClanBoost;

			/// <summary>
			/// スロット
			/// </summary>
			public int TotalSlot
			{
				get
				{
					// Slot count comes straight from the master Numclans.
					return this.ClanBoost.Numclans;
				}
			}

			/// <summary>
			/// 要求数
			/// </summary>
			public int Require
			{
				get
				{
					// Required count comes straight from the master Requireclans.
					return this.ClanBoost.Requireclans;
				}
			}

			/// <summary>
			/// クランの画像
			/// </summary>
			public List<Sprite> ClanIconSprite;

			/// <summary>
			/// 存在数
			/// </summary>
			public int ExistCount;

			/// <summary>
			/// クランのデータ
			/// </summary>
			public Clan ClanData;

		}

		/// <summary>
		/// カテゴリー
		/// </summary>
		private enum Category
		{
			/// <summary>
			/// メイン
			/// </summary>
			Main,

			/// <summary>
			/// スペシャル
			/// </summary>
			Special,
		}

		/// <summary>
		/// 画面のモード
		/// </summary>
		private enum Mode 
		{
			/// <summary>
			/// メニュー
			/// </summary>
			MenuMode,

			/// <summary>
			/// クランブースト
			/// </summary>
			MainMode,

			/// <summary>
			/// インフォメーションのウィンドウ
			/// </summary>
			Information
		}

		/// <summary>
		/// ポップメッセージ
		/// </summary>
		/// <param name="msg">Message.</param>
		/// <param name="kind">Kind.</param>
		/// <param name="prefab">Prefab.</param>
		/// <param name="setag">Setag.</param>
		/// <param name="OptionParam">Option parameter.</param>
		private Dialog DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag="DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose =  null) {
			// The Dialog is added as a component on this window's GameObject; onClose is attached
			// after Make.
			Dialog dialog = this.gameObject.AddComponent<Dialog>();
			dialog.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
			dialog.OnCloseWindow = onClose;
			return dialog;
		}
	}
}
