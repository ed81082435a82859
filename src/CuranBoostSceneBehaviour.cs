/*
 * Drives the clan boost screen for one character. OnStart picks that character's boost chapters,
 * then Initialize compares the server's acquired clans with the locally recorded ones to find
 * newly arrived clans, and then opens the menu. The menu lists one panel per chapter of the
 * current category, and clicking a panel runs SetupMainMission. SetupMainMission fills the five
 * boost panels, plays a fanfare for each new clan, reports the resulting selection tags to the
 * scenario API and refreshes character stats. The shared newArriveClanList and MyApplication's
 * AcquiredClanList must both be filled before any panel is built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Belririx;
using System;
using UnityEngine.UI;
using Entity;

public partial class CuranBoostSceneBehaviour : BaseScene
{
	/// <summary>
	/// Screen state. Information is set while a boost's info window is open on top of the main
	/// view, so the close button knows to hide only that window.
	/// </summary>
	private enum Mode
	{
		MenuMode,
		MainMode,
		Information,
	}

	/// <summary>
	/// Menu tab. Special lists chapters with a non-zero Specialid, and Main lists those with zero.
	/// </summary>
	private enum Category
	{
		Main,
		Special,
	}

	private Mode mode;
	/// <summary>
	/// Trinary number (1 to 5) of the boost character, set from the menu panel clicked and used to
	/// pick ClanBoost rows and the body picture.
	/// </summary>
	private int characterId;
	private string cid;
	private int missionIndex;
	private int specialId;
	private String title;
	private int chapter;
	private int chrno;
	private List<BoostPanel> boostPanel;
	private int seltag;
	private List<Belririx.Api.Models.Scenario.SelectionObject> tags;
	/// <summary>
	/// The tu_ fields hold the arguments of the last menu panel built, so the tutorial can open
	/// that mission itself.
	/// </summary>
	private int tu_trinaryindex;
	private int tu_index;
	private string tu_missionname;
	private int NumMissions { get { return 5; } }
	private Category nowCategory;
	private bool isLimited = false;
	private bool isTutorial = false;

	public Transform MenuCanvas;
	public Transform MainCanvas;
	public Transform MainMissionContent;
	public Transform LimitedMissionContent;
	public Transform MainMissionTitlePanel;
	public Transform LimitedMissionTitlePanel;

	/// <summary>
	/// Reported to the tutorial through tutorialReady. Set once menu panels exist, and once a main
	/// mission has finished its fanfare.
	/// </summary>
	private bool cbButtonReady = false;
	private bool cbFanfaleReady = false;

	/// <summary>
	/// Boost chapters for this character in master-data order. Indices into this list are used for
	/// the menu buttons and for left/right navigation.
	/// </summary>
	private List<Belririx.Masterdata.Clan.ClanBoostChapter> missionList;
	private bool initialized;
	/// <summary>
	/// Clan ids the server reports as ever acquired, filled by Initialize.
	/// </summary>
	private int[] acquiredClanList;
	private BoostPanel currentBoostPanel;

	public override string GetBgmName (){ return "M25"; }

	/// <summary>
	/// Hardware back handler. While the tutorial flag is below 10 it only shows a notice dialog.
	/// Otherwise it closes any modal window first, so OnCloseButton acts on the screen and not on
	/// the dialog.
	/// </summary>
	private void onClickHardButton() {
		if (Entity.MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 10) {
			var window = DrawDialogMassage("チュートリアル中は\n戻るボタンは使えません。", CommonWindow.Dialog.Kind.Ok, "Dialog_Notice");
			window.SetSortOrder(100);
			window.SetOkEvent(() => {
				PlaySeTag("Cancel");
			}); 
			return;
		}

		if (HasModalWindow()) {
			ClosedModalWindow();
		}
		OnCloseButton();
	}
	#region Implimentation MonoBehaviour
	/// <summary>
	/// Reads the character with the boost trinary selected (see GetCharacterObject). A chapter id
	/// of 0 counts as chapter 1. Special chapters are always included, and normal chapters up to
	/// the current one. Example: with chap 3, normal rows for chapters 1 to 3 plus every special
	/// row for this cid.
	/// </summary>
	protected override void OnStart () {
		SetBackButtonCallback( onClickHardButton, true );
		var ch = GetCharacterObject();
		cid = ch.Character.Cid;

		var chap = ch.Chapter.Id.Get();
		if (chap == 0) chap = 1;
		missionList = Belririx.Masterdata.Clan.ClanBoostChapter.All().Where(cb => 
			(cb.Cid==cid&&cb.Specialid!=0)|| // リミミバ出現条件変更
			(cb.Cid == cid && cb.Chapter <= chap)
		).ToList();

		// Both coroutines run to their first yield inside these calls. The menu only appears once
		// Initialize's server call returns.
		StartCoroutine(TopbarInitialize ());
		StartCoroutine(Initialize());
		tutorial.OnFinishedTutorial = tutorialFinishCallback;
		tutorial.isReadyToTutorial = tutorialReady;

		// The special tab only works when at least one special chapter exists. Otherwise its title
		// is masked and OnClickMainmission and OnClickSpecialmission do nothing.
		var opened = false;
		foreach(var m in missionList) {
			if ( m.Specialid != 0 ) opened = true;
		}

		if (!opened) {
			isLimited = false;
		
			// 条件未達成
			MainMissionTitlePanel.Find("Panel_TAB_SPBattle/Text_SPBattle").GetComponent<Text>().text = "? ? ? ? ?" ;
			MainMissionTitlePanel.Find("Panel_TAB_SPBattle/Text_SPBattleSub").GetComponent<Text>().text = "Not available.";

		} else {
			isLimited = true;
		}
	}
    
	/// <summary>
	/// Answers the tutorial's readiness query. The three CB tags return 0 until their flag is set,
	/// then 1 or 2 as listed, and every other tag returns 1.
	/// </summary>
	private int tutorialReady(string tutorial) {
		switch(tutorial) {
		case "TutorialCB2A":
			return cbButtonReady ? 2 : 0;
		case "TutorialCB3A": // 汎用
			return cbFanfaleReady ? 1 : 0;
		case "TutorialCB3B":
			return cbFanfaleReady ? 2 : 0;
		}
		return 1;
	}

    /// <summary>
    /// For TutorialCB2A, opens the mission recorded in tu_*. isTutorial is reset as soon as
    /// OnClickMenuBar returns, so SetupMainMission only sees it as true if it reaches its tutorial
    /// check before its first yield.
    /// </summary>
    private void tutorialFinishCallback(string tutorial)
    {
        switch (tutorial)
        {
            case "TutorialCB2A":
				// 初代ミッションに遷移する
				isTutorial = true;
				OnClickMenuBar(tu_trinaryindex, tu_index, tu_missionname);
				isTutorial = false;
				break;
            case "TutorialCB3B":
               	ChangeScene (Belririx.Masterdata.Scenario.SceneType.Home, 0.5f); // メニューに戻る
                break;
        }
    }
	/// <summary>
	/// Switches canvases and rebuilds the matching view, then starts the tutorial for that canvas.
	/// Main mode builds from missionIndex, so callers set it first.
	/// </summary>
	private void SetMode(Mode mode)
	{
		this.mode = mode;
		if (mode == Mode.MenuMode) {
			MenuCanvas.gameObject.SetActive(true);
			MainCanvas.gameObject.SetActive(false);
			SetupMenu(nowCategory);
			StartCoroutine(tutorial.TutorialStart(()=>{},
				MenuCanvas.FindChild("Panel"),"CB_Menu_Canvas"));
			
		}
		else if ( mode == Mode.MainMode ) {
			PlaySeTag("PanelStart");
			MenuCanvas.gameObject.SetActive(false);
			MainCanvas.gameObject.SetActive(true);
			StartCoroutine(SetupMainMission(missionIndex));
			StartCoroutine(tutorial.TutorialStart(()=>{},MainCanvas.FindChild("Panel"),"CB_Main_Canvas"));
			
		}
	}

	/// <summary>
	/// Runs once per scene because of initialized. Fills the top bar with the player's name and
	/// level and scales the EXP gauge to progress within the current level.
	/// </summary>
	private IEnumerator TopbarInitialize(){
		// トップバーキャンバス
		if (initialized) {
			yield break;
		}
		setWaitCanvas(true);

		yield return Belririx.GameServer.Instance.RetrievePlayerInfoCoroutine(result => {
			var redPanel = GameObject.Find("CB_TopBar_Canvas/Panel/TopBar/RedPanel").transform;
			redPanel.Find("Text_UserName").transform.GetComponent<Text>().text = result.Player.Player.Name;
			redPanel.Find("LVPanel/Text_LV").transform.GetComponent<Text>().text = ""+result.Player.Level;

			var exp = result.Player.Exp;
			var level = (double)result.Player.Level;
            var lvmounting = 0D;

            // Level 1 has no previous threshold, so its base stays 0.
            if (level > 1D)
            {
                lvmounting = Math.Pow(Math.Pow((float)level - 1, 1.7D) + 3D, 2D) * 1.5D;
            }
			// Threshold for reaching the next level. Example: level 2 gives base (1+3)^2*1.5 = 24
			// and next (2^1.7+3)^2*1.5 ≈ 58.6, so 41 exp scales the gauge to about 17/34.6 ≈ 0.49.
			double next = Math.Pow(Math.Pow((float)level, 1.7D) + 3D, 2D) * 1.5D;
			double percent = (exp - lvmounting) / (next - lvmounting);
			redPanel.Find("LVPanel/Guage_EXP").transform.localScale = new Vector3((float)percent, 1f, 1f);
		});

		initialized = true;

	}

	/// <summary>
	/// Fetches acquired clans. On failure it shows an error dialog and stops, so the menu is never
	/// built.
	/// </summary>
	private IEnumerator Initialize ()
	{
		Util.Future<Belririx.Api.Net.Clan.Acquired.Response> clanListF = Belririx.Api.Net.Clan.Acquired.Post (new Belririx.Api.Net.Clan.Acquired.Request ());

		foreach (var v in clanListF) {
			yield return v;
		}

		if (clanListF.HasException) {
			BaseScene.GetBaseScene ().ShowErrorDialog ("ゲームサーバーに接続できません。\n<size=20>(Code:004)</size>", 207); 
			yield break;
		}

		acquiredClanList = clanListF.Result.ClanIds;

		// ファンファーレ済フラグ
		var localList = MyApplication.Instance.AcquiredClanList;
		// Creates an entry for every ClanBoost id, even an empty one. SetupMainMission indexes
		// this dictionary directly by boost id, so it relies on this.
		newArriveClanList = new Dictionary<int, List<int>> ();
		foreach (var boost in Belririx.Masterdata.Clan.ClanBoost.All ()) {
			newArriveClanList [boost.Id.Get ()] = new List<int> ();
			// A clan counts as newly arrived when the server lists it but the local list for that
			// boost does not. Example: server has 12, local list for boost 3 is empty, so boost 3
			// maps to [12].
			foreach (var clanid in GetBoostCuran(boost)) {
				if (clanListF.Result.ClanIds.Contains (clanid)) {
					// サーバで所持したことがあるなら、masterdbでファンファーレ済
					// Datbaseデータベースになくて、Serverにだけある = New!!
					if (!localList.ContainsKey (boost.Id.Get ())) {
						// Ensures a local entry exists for any boost with a server-held clan,
						// though the clan itself is not added here. SetNewArriveClan adds it after
						// the fanfare.
						localList.Add (boost.Id.Get (), new List<int> ());
					}
					if (!localList [boost.Id.Get ()].Contains (clanid)) {
						newArriveClanList [boost.Id.Get ()].Add (clanid);
					}
				}
			}
		}
		Debuglogger.Log ("### 所持したことがある:" + acquiredClanList.Count());
		Debuglogger.Log ("### クランパネル（中身はファンファーレ済クラン）:" + localList.Count());
		Debuglogger.Log ("### NEWクラン:" + newArriveClanList.Count());

		// Must come after newArriveClanList is built, because the menu's progress badges read it.
		SetMode(Mode.MenuMode);
	}

	private void SetupMenu(Category category) {
		strage.LoadVd();
		SetUpMenuCore(category);
	}

	/// <summary>
	/// The current trinary is switched to the boost trinary only for this read and then restored,
	/// so other code keeps its selection.
	/// </summary>
	private Belririx.Api.Models.Character.CharacterObject GetCharacterObject() {
		int trit = MyApplication.Instance.GetCurrentTrinaryIndex();
		MyApplication.Instance.SetCurrentTrinary(MyApplication.Instance.GetBoostTrinaryIndex());
        Belririx.Api.Models.Character.CharacterObject characterObject = MyApplication.Instance.GetCurrentCharacterObject();
        MyApplication.Instance.SetCurrentTrinary(trit);
		return characterObject;
	}

	/// <summary>
	/// Unity's Destroy is deferred to the end of the frame, so childCount does not shrink while
	/// this loop runs.
	/// </summary>
	private void SetUpMenuCore(Category category) {
		// 現在の進捗までの全ミッション

		var missionPanel = UnityEngine.Resources.Load("UI/CuranBoost/Panel_missionBase") as GameObject;
		// 全削除
		for (var i = 0; i < MainMissionContent.childCount; ++i) {
			Destroy (MainMissionContent.GetChild (i).gameObject);
		}

		var p = MainMissionContent;

		missionIndex = 0;
		// Builds one panel per chapter in the current tab. The index captured for the button is
		// the position in the full missionList, not in the filtered list.
		foreach (var ms in missionList) {
			if (nowCategory == Category.Special && ms.Specialid == 0) continue;
			if (nowCategory == Category.Main && ms.Specialid != 0) continue;
			GameObject g = GameObject.Instantiate (missionPanel);
			g.transform.SetParent (p);
			g.transform.localScale = Vector3.one;

			// Title groupper
			var tn = ms.Chapter;
			if (ms.Chapter > 4) {
				tn -= 3;
			} else {
				tn = 1;
			}

			var titlenumber = g.transform.FindChild ("Panel_mission/Panel_mission/Text_Title_Num");
			SetText (titlenumber, string.Format ("{0}", tn));

			var title = g.transform.FindChild ("Panel_mission/Panel_mission/Text_contents");
			SetText (title, ms.Name);

			// Character Icon
			var icon = g.transform.FindChild ("Panel_mission/Panel_mission/Image_mission");
			// Only Image_(trinary-1) is shown. Example: trinary 3 shows Image_2.
			var trinary = Entity.NameUtil.GetTrinaryNumberDictionary () [ms.Cid];
			for (int i = 1; i < 6; i++) {
				icon.FindChild ("Image_" + (i - 1)).gameObject.SetActive (trinary == i);
			}

			// 関連Newアイコン
			var missionNewIcon = g.transform.FindChild("Panel_mission/Image_New");

			// St
			var stParentA = g.transform.FindChild ("Panel_St/Panel_A");
			var stParentB = g.transform.FindChild ("Panel_St/Panel_B");
			var stParentC = g.transform.FindChild ("Panel_St/Panel_C");

			bool reach;
			// Badge C at 100% or more. Badge B with the percentage when a new clan is waiting
			// (reach). Otherwise badge A with the percentage.
			var progress = this.GetProgress (ms, out reach);
			if (progress >= 100) {
				stParentA.gameObject.SetActive (false);
				stParentB.gameObject.SetActive (false);
				stParentC.gameObject.SetActive (true);
			} else if (reach) {
				stParentA.gameObject.SetActive (false);
				stParentB.gameObject.SetActive (true);
				stParentC.gameObject.SetActive (false);
				SetText (stParentB.FindChild ("TextPer"), string.Format ("{0}%", progress));
			} else {
				stParentA.gameObject.SetActive (true);
				stParentB.gameObject.SetActive (false);
				stParentC.gameObject.SetActive (false);
				SetText(stParentA.FindChild("TextPer"), string.Format("{0}%", progress));
			}

			missionNewIcon.gameObject.SetActive (false);
			// The new mark comes from ArrivalMark storage for this menu, trinary slot and chapter
			// id. Clicking the panel saves it as viewed before opening.
			if (strage.isNew ((int)Entity.MenuLists.clanboost, trinary - 1,ms.Id.Get())) {
				missionNewIcon.gameObject.SetActive (true);
			}

			// タッチLESTENER
			var button = g.transform.FindChild("Panel_mission").GetComponent<UnityEngine.UI.Button>();
			button.onClick.RemoveAllListeners ();
			var index = missionList.IndexOf(ms);
			var missionname = ms.Name;
			var mid = ms.Id.Get();
			button.onClick.AddListener(()=>{
				strage.SaveVd((int)Entity.MenuLists.clanboost, mid, trinary-1);
				OnClickMenuBar(trinary, index, missionname);
			});

			// These are overwritten on every pass, so they end up holding the last panel built.
			tu_index = index;
			tu_trinaryindex = trinary;
			tu_missionname = missionname;

			cbButtonReady = true;

			setWaitCanvas(false);
			++missionIndex;
		}
		missionIndex = 0;
	}

	/// <summary>
	/// Returns the ClanBoost rows whose character trinary number, chapter and special id all match.
	/// The result may be empty.
	/// </summary>
	private static Belririx.Masterdata.Clan.ClanBoost[] GetClanBoost (int cid, int chapter, int specialid)
	{
		return Belririx.Masterdata.Clan.ClanBoost.All().Where(cb=>Entity.NameUtil.GetTrinaryNumberDictionary()[cb.Cid]==cid
			&& cb.Chapter==chapter
			&& cb.Specialid==specialid).ToArray ();
	}

	/// <summary>
	/// Builds the five boost panels for missionList[index]. The back button and a shield are locked
	/// until the fanfares and waits at the end finish.
	/// </summary>
	private IEnumerator SetupMainMission(int index)
	{
		// ロック
		BaseScene.BackbuttonLock = true;
		MainCanvas.Find("Panel/Sheld").gameObject.SetActive(true);

		var mission = missionList[index];
		title = mission.Name;

		CB_Main_Canvas cbMainCanvas = MainCanvas.GetComponent<CB_Main_Canvas>();
		missionIndex = index;
		specialId = mission.Specialid;
		var cblist = GetClanBoost(this.characterId,mission.Chapter,specialId);

		if (cblist == null) {
			Debuglogger.LogError (string.Format ("Boostデータがありません。cid:{0}, chap:{1}, sp:{2}", this.characterId, mission.Chapter, specialId));
			yield break;
		}

		var chrgraph = MainCanvas.FindChild ("Panel/MainPanel/KaradaPic/ch0" + characterId);
		chrgraph.gameObject.SetActive(true);

		boostPanel = new List<BoostPanel>();
		int totalneeds = 0;
		int totalexist = 0;
		bool hasNewArraiveAny = false;
		// Indexed by Boostnumber - 1, so Boostnumber is expected to be 1 to 5. A slot is set only
		// when that boost's shown clan is newly arrived.
		var icons = new Transform[5];

		foreach (var cb in cblist) {
			int boostnumber = cb.Boostnumber - 1;
			var panel = cbMainCanvas.GetBoostPanel (boostnumber);

			int exist = 0;
			int bexist = 0;
			string curanname = "？？？？？";

			int[] clans = GetBoostCuran(cb);

			List<UnityEngine.Sprite> iconSprite = new List<UnityEngine.Sprite>();
			// 改修中停止：icon4つは当分維持するけど、1種統一でbPanel内で左端のみ表示するが用途は不明
			for (int i = 0; i < 1; ++i) {
				var icon = cbMainCanvas.GetBoostPanelCuran (boostnumber, i);
				icon.FindChild("getEffect").gameObject.SetActive(false);

				var image = icon.GetComponent<UnityEngine.UI.Image>() ;

				if (i < clans.Count()) {
					image.color = UnityEngine.Color.white;
				
					var clanid = clans [i];
					var clan = Belririx.Masterdata.Clan.Clan.All ().FirstOrDefault (cm => cm.Id.Get () == clanid);
					if (acquiredClanList.Contains (clanid) && clan!=null) {
						curanname = clan.Name;
						image.overrideSprite = Belririx.KuranIcon.LoadClanIcon(clan);
						image.color = UnityEngine.Color.white;
						iconSprite.Add(image.overrideSprite);

						// サーバー所持とクライアント所持の差があれば
						// newArriveClanList: Serverにはあるけど、client(masterdb)になくて、ファンファーレ未処理
						if (newArriveClanList [cb.Id.Get ()].Contains (clanid)) {
							icons [boostnumber] = icon;	//下部でまとめてNEW処理
						} else {
							// bexist counts only clans that were already owned before this visit.
							// exist also includes newly arrived ones.
							bexist++;
						}
						exist++;
					} else {
						// 未獲得
						image.overrideSprite = Belririx.KuranIcon.LoadClanIcon (clanid);
						image.color = new UnityEngine.Color (0.31f, 0.31f, 0.31f, 1f);
						iconSprite.Add(image.overrideSprite);
					}
				} else {
					// Noneclan
					image.overrideSprite = null;
					image.color = new UnityEngine.Color (0f, 0f, 0f, 0f);
				}
			}
			totalexist += exist;
			totalneeds += clans.Count ();

			var param = cb.Param;
			// Item and costume boosts display "+1" instead of their Param.
			if (cb.Kind == "ITEM" || cb.Kind == "COSTUME") {
				param = 1;
			}
			cbMainCanvas.SetBoostParam(boostnumber, cb.Boostname, cb.Kinddescription, "+"+param, string.Format ("{0}/{1}", exist, clans.Count()),
				exist==cb.Numclans,
				bexist < cb.Requireclans && !(exist < cb.Requireclans),
				curanname);

			//色分け：これをしないと揃わなかった場合緑が残ることがある
			cbMainCanvas.SetBaseColor (boostnumber, exist == cb.Numclans ? CB_Main_Canvas.ColorType.Blue : exist < cb.Requireclans ? CB_Main_Canvas.ColorType.Red : CB_Main_Canvas.ColorType.Green);

			boostPanel.Add (new BoostPanel(){ ClanBoost = cb, ClanIconSprite = iconSprite, ExistCount = exist} );
		}
		cbMainCanvas.SetOnLeftButton(OnClickLeftButton);
		cbMainCanvas.SetOnRightButton(OnClickRightButton);
		cbMainCanvas.SetOnCloseButton(OnCloseButton);
		cbMainCanvas.SetOnClickBoostPanel(ShowInformation);
		cbMainCanvas.SetOnClanTalk (OnClanTalk);
		// Neighbour chapters are -1 at either end of missionList. The last value is
		// totalexist*200/totalneeds, for example 3 of 6 gives 100, and 0 when there are no clans.
		cbMainCanvas.SetMission(mission.Chapter, title, missionIndex<=0?-1:missionList[missionIndex-1].Chapter, missionIndex>=missionList.Count-1?-1:missionList[missionIndex+1].Chapter, totalneeds==0?0:totalexist*200/totalneeds);

		// ストーリー
		switch(cid) {
		case "tsubame": chrno = 1; break;
		case "ayami": chrno = 2; break;
		case "gabriella": chrno = 3; break;
		case "miyabi": chrno = 4; break;
		case "kagura": chrno = 5; break;
		}
		chapter = mission.Chapter;

		tags = new List<Belririx.Api.Models.Scenario.SelectionObject>();
		var seltag = new int[5];
		var isSel = false;
		// Second pass: plays each new clan's fanfare in boost order. Each one takes 4 seconds of
		// waiting.
		foreach (var cb in cblist) {
			int boostnumber = cb.Boostnumber - 1;

			var clanff = GetBoostCuran(cb);
			var clanid = clanff[0];
			// ファンファーレおよびダブってる場合あり（変更→１つでもいいから所持ならOK）
			if (icons[boostnumber]) {
				// Example tag: chrno 2, chapter 3, boost 4 gives "cbsel_ch02_3_4". These tags are
				// sent later by curanBoostFinished.
				tags.Add (new Belririx.Api.Models.Scenario.SelectionObject(Belririx.Masterdata.Scenario.SelectionType.Sel, string.Format ("cbsel_ch0{0}_{1}_{2}", chrno, chapter, cb.Boostnumber), string.Empty, string.Empty));
				isSel = true;
				cbMainCanvas.SetBaseColor (boostnumber, CB_Main_Canvas.ColorType.Blue);
				PlaySeTag ("FlashIcon");
				icons [boostnumber].FindChild ("getEffect").gameObject.SetActive (true);
				hasNewArraiveAny = true;
				// Moves the clan from newly arrived to locally acquired, so the next visit does
				// not replay this fanfare.
				SetNewArriveClan(cb, clanid);
				yield return new WaitForSeconds (0.5f);
				PlaySeTag ("GetPanel");
				int trinary = MyApplication.Instance.GetBoostTrinaryIndex();
				cbMainCanvas.ShowResultCutin(trinary, cb.Kind, cb.Kinddescription, cb.Param, GetTrinaryPropterty(cb.Kind));

				yield return new WaitForSeconds (3.5f);
			}
		}
		// Runs only after every fanfare has finished, so tags holds all of this visit's selections
		// before the scenario is reported.
		if (hasNewArraiveAny) {
			// イベント見たから進める
			if (isSel) {
				StartCoroutine(curanBoostFinished(errorOccurd));
			}
			MyApplication.Instance.SaveLocalUserOperate(); 

			// Cutinカード：左からランダムになっていることがあるので、左からクランの名前とアイコンを並べる
			// すでに保障済：そして、所持クランをサーバーに送る(これは最初一度だけでいいかな)
			StartCoroutine (RecalcTrinaryBoost ());
		}

		if (isTutorial) {
			//CBお披露目の終了
			yield return new WaitForSeconds (2f);
		}

		cbFanfaleReady = true;

		MainCanvas.Find("Panel/Sheld").gameObject.SetActive(false);
		// アンロック
		BaseScene.BackbuttonLock = false;
	}

	/// <summary>
	/// Adds the clan to the boost's local list, removes it from newArriveClanList, writes the
	/// dictionary back to MyApplication and triggers a server backup of user data.
	/// </summary>
	private void SetNewArriveClan(Belririx.Masterdata.Clan.ClanBoost boost, int clanid) {
		var localList = MyApplication.Instance.AcquiredClanList;
		if (!localList.ContainsKey (boost.Id.Get ())) {
			localList [boost.Id.Get ()] = new List<int> ();
		}
		localList [boost.Id.Get ()].Add (clanid);

		// リストから外す
		newArriveClanList [boost.Id.Get ()].Remove (clanid);

		MyApplication.Instance.AcquiredClanList = localList;

		// 解禁したので保存
		GameServer.Instance.BackupUserData(null);
	}

	/// <summary>
	/// Returns the boost character's current stat for ATK, DEF, HEAL, AGILITY or HP, and 0 for any
	/// other kind. The cut-in displays it.
	/// </summary>
	private int GetTrinaryPropterty(string kind, bool buff = false) {

		var chObj = GetCharacterObject ();
		switch (kind) {
		case "ATK":
			return chObj.Atk;
		case "DEF":
			return chObj.Defense;
		case "HEAL":
			return chObj.Heal;
		case "AGILITY":
			return chObj.Agi;
		case "HP":
			return chObj.Hp;
		}
		return 0;
	}
	#endregion
    
	#region MenuMode's Logic
	#region [ダサい] == ダサいからMainMissionと同じ処理コピペしない
	/// <summary>
	/// Menu progress, worked out without building panels. It counts the boosts whose first clan is
	/// in the local acquired list and divides by a fixed 5. Example: 2 owned gives 40. reach
	/// becomes true if any boost's first clan is still newly arrived.
	/// </summary>
	public int GetProgress(Belririx.Masterdata.Clan.ClanBoostChapter mission, out bool reach)
	{
		List<int> clist = new List<int>();
        var dict = MyApplication.Instance.AcquiredClanList;
		int chap = mission.Chapter;
		int trit = Entity.NameUtil.GetTrinaryNumberDictionary()[mission.Cid];
		reach = false;

		// 進化度：達成しているミッション数 / 総ミッション数
		string cid = Entity.NameUtil.GetCids()[trit];
		var cblist = GetClanBoost(trit,chap,mission.Specialid);
		if (cblist == null) {
			Debuglogger.LogError (string.Format ("Boostデータがありません。cid:{0}, chap:{1}, sp:{2}", trit, chap, mission.Specialid));
			return 0;
		}

		int totalneeds = 0;
		int totalexist = 0;
		foreach (var cb in cblist) {
			// cb.Kindclan --キャラつきならiterationいらない
			var clanid = GetBoostCuran(cb)[0];

			// 所持
			if (dict.TryGetValue(cb.Id.Get (), out clist)) {
				if (dict[cb.Id.Get ()].IndexOf (clanid) != -1) {
					totalexist++;
				}
			}
			// new
			if (newArriveClanList.ContainsKey (cb.Id.Get ())) {
				if (newArriveClanList [cb.Id.Get ()].Contains (clanid)) {
					reach = true;
				}
			}
		}

		totalneeds = 5;
		return totalexist * 100 / totalneeds;
	}
	#endregion
    
	/// <summary>
	/// Posts scenario start and then finish for "cbev_ch0{chrno}_{chapter}", sending the collected
	/// selection tags. If start fails, finish is never sent and onError is called.
	/// </summary>
	public IEnumerator curanBoostFinished(System.Action<Exception> onError)
	{
		var evtag = string.Format("cbev_ch0{0}_{1}", chrno, chapter);
		var req1 = new Belririx.Api.Net.Scenario.Start.Request(Belririx.Masterdata.Scenario.Scenario.GetByTag(evtag));
		var scenarioStartF = Belririx.Api.Net.Scenario.Start.Post(req1);
		scenarioStartF.SetCallback(_=>{});

		foreach (object v in scenarioStartF) yield return v;
		if (scenarioStartF.HasException) {
			onError(scenarioStartF.Exception);
			yield break;
		}


		var changeCostumeState = new Belririx.Api.Models.Scenario.CostumeObject[0];
		var selection_logs = new Belririx.Api.Models.Scenario.SelectionLogObject[0];
		var req2 = new Belririx.Api.Net.Scenario.Finish.Request(Belririx.Masterdata.Scenario.Scenario.GetByTag(evtag), tags.ToArray(), changeCostumeState, selection_logs);
		var scnarioFinishF = Belririx.Api.Net.Scenario.Finish.Post(req2);
		scnarioFinishF.SetCallback(_=>{});

		foreach (object v in scnarioFinishF) yield return v;
		if (scnarioFinishF.HasException) {
			onError(scnarioFinishF.Exception); 
			yield break;
		}
	}

	/// <summary>
	/// 強化状態の再取得: the characters' boosted values after a new clan boost.
	/// </summary>
	IEnumerator RecalcTrinaryBoost () {
		// Fetches the boosted character properties from the server and replaces the cached
		// character objects. On failure it shows the connection error dialog.
		var propertyF = Belririx.Api.Net.Character.GetCharactersProperty.Post (new Belririx.Api.Net.Character.GetCharactersProperty.Request ());
		foreach (object v in propertyF) yield return v;
		if (propertyF.HasException) {
			errorOccurd (propertyF.Exception);
			yield break;
		}
		MyApplication.Instance.UpdateCharacterObjects (propertyF.Result.Characters);
	}

	private void errorOccurd (Exception ex)
	{
		ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(Code:006)</size>", 209);
	}

	#endregion MenuMode's Logic

	#region MainMode's Logic

	/// <summary>
	/// Clanid1 is always included, even when it is zero. Clanid2 to Clanid5 are included only when
	/// non-zero, in that order. Example: (12,0,7,0,0) gives [12,7].
	/// </summary>
	private static int[] GetBoostCuran(Belririx.Masterdata.Clan.ClanBoost cb) {
		var curans = new List<int>();
		curans.Add(cb.Clanid1);
		if (cb.Clanid2 != 0) curans.Add(cb.Clanid2);
		if (cb.Clanid3 != 0) curans.Add(cb.Clanid3);
		if (cb.Clanid4 != 0) curans.Add(cb.Clanid4);
		if (cb.Clanid5 != 0) curans.Add(cb.Clanid5);
		return curans.ToArray();
	}
	/// <summary>
	/// Ignored while the tutorial flag is below 10. Remembers the panel so ClanTalk can find that
	/// boost's event tag.
	/// </summary>
	private void ShowInformation(int index)
	{
		if (Entity.MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 10) {
			return;
		}

		PlaySeTag ("ShowInfo");
		var panel = boostPanel [index];
		var clanff = GetBoostCuran(panel.ClanBoost);
		mode = Mode.Information;
		CB_Main_Canvas cbMainCanvas = MainCanvas.GetComponent<CB_Main_Canvas> ();

		cbMainCanvas.SetInformationParam(panel.TotalSlot, panel.Require, panel.ExistCount, 
		panel.ClanIconSprite,
		clanff[0],panel.ClanBoost.Boostname, panel.ClanBoost.Description, panel.ClanBoost.Kind, panel.ClanBoost.Kinddescription,panel.ClanBoost.Param);
		cbMainCanvas.InfoWindow.gameObject.SetActive(true);

		StartCoroutine(tutorial.TutorialStart(()=>{},cbMainCanvas.InfoWindow, "CB_InfoWindow"));
		// 画面によるタッチ開き B-610
		currentBoostPanel = panel;
	}

	void HideInformation() {
		CB_Main_Canvas cbMainCanvas = MainCanvas.GetComponent<CB_Main_Canvas> ();
		cbMainCanvas.InfoWindow.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the mission and character before SetMode, because main mode builds from these fields.
	/// </summary>
	private void OnClickMenuBar(int tindex, int index, string title)
	{
		missionIndex = index;
		characterId = tindex;
		this.title = title;
		SetMode(Mode.MainMode);
	}

	/// <summary>
	/// Both tab handlers do nothing unless special chapters exist. Each rebuilds the menu for its
	/// category.
	/// </summary>
	public void OnClickMainmission () {
		if (!isLimited) return;
		PlaySeTag("CateButton");
		nowCategory = Category.Main;
		MainMissionTitlePanel.gameObject.SetActive(true);
		LimitedMissionTitlePanel.gameObject.SetActive(false);
		SetMode(Mode.MenuMode);
	}
	public void OnClickSpecialmission () {
		if (!isLimited) return;
		PlaySeTag("CateButton");
		nowCategory = Category.Special;
		MainMissionTitlePanel.gameObject.SetActive(false);
		LimitedMissionTitlePanel.gameObject.SetActive(true);
		SetMode(Mode.MenuMode);
	}

	/// <summary>
	/// Any open chat is closed first. From Information it only hides the window and returns to main
	/// mode without rebuilding. From the menu it leaves for the clan menu scene. From main mode it
	/// goes back to the menu.
	/// </summary>
	public void OnCloseButton()
	{
		PlaySeTag("Cancel");

		if( chatWindow != null ) OnClanTalk ();

		if (mode == Mode.Information) {
			HideInformation();
			mode = Mode.MainMode;
		}
		else if (mode == Mode.MenuMode) {
			// ClanmenuSceneBehaviourに戻る
			ChangeScene(Belririx.Masterdata.Scenario.SceneType.Clanmenu, 0.5f);
		}
		else {
			SetMode(Mode.MenuMode);
		}
	}

	/// <summary>
	/// Navigation steps through the whole missionList, so it can reach chapters of the other tab.
	/// </summary>
	public void OnClickLeftButton() {
		// 左ナビ
		if (missionIndex > 0) {
			PlaySeTag("ChapterMove");
			StartCoroutine(SetupMainMission(missionIndex - 1));
		}
	}
	public void OnClickRightButton() {
		// 右ナビ
		if (missionIndex < missionList.Count - 1) {
			PlaySeTag("ChapterMove");
			StartCoroutine(SetupMainMission(missionIndex + 1));
		}
	}
	/// <summary>
	/// Toggles the talk. Closing it here sets chatWindow to null, which makes a running ClanTalk
	/// stop at its next check.
	/// </summary>
	private void OnClanTalk() {
		// 各クランのトークタイムイベント
		if (chatWindow != null) {
			chatWindow.CloseChat();
			chatWindow.Close();
			chatWindow = null;
			PlayBgm ( GetBgmName(), true );
		} else {
			PlaySeTag("LunchTalk");
			StartCoroutine(ClanTalk());
		}
	}

	Dictionary<string, List<Dictionary<string, string>>> curantalkData;
	CommonWindow.ChatWindow chatWindow;

	/// <summary>
	/// The talk data is downloaded and parsed once, then cached. A missing event tag produces a
	/// single line that names the tag.
	/// </summary>
	private IEnumerator ClanTalk() {
		if (curantalkData == null) {
			yield return AssetLoader.DownloadOperation<TextAsset>( "BundleResources/Individual/Texts/curantalk", 
				s=>curantalkData = LitJson.JsonMapper.ToObject<Dictionary<string, List<Dictionary<string, string>>>>(s.text)
				);
		}

		var tag = currentBoostPanel.ClanBoost.Eventtag;
		List<Dictionary<string, string>> curdata;
		if (curantalkData.ContainsKey(tag)) {
			curdata = curantalkData[tag];
		} else {
			var nosuch = new Dictionary<string, string>();
			nosuch.Add("serif", tag+"がありません");
			curdata = new List<Dictionary<string, string>>();
			curdata.Add(nosuch);
		}

		// 連続もぐもぐタイムを流す
		chatWindow = this.AddModalWindow<CommonWindow.ChatWindow>();
		ClosedModalWindow ();

		// Each entry may change the BGM, play a sound effect or voice, and show a line. Lines with
		// no name, or with the player name, go on the player's side.
		foreach (var element in curdata) {
			if (element.ContainsKey ("bgm")) {
				PlayBgm (element ["bgm"], true);
			}
			if (element.ContainsKey ("se")) {
				PlaySe (element ["se"], true);
			}
			if (element.ContainsKey ("voice")) {
				PlayVoice (element ["voice"], 1);
			}

            if (element.ContainsKey ("serif")) {
				string cid = string.Empty;
				if (element.ContainsKey ("name") && element ["name"] != "プレイヤー") {
					cid = element ["name"];
				}
				var param = new CommonWindow.ChatTextParameter () {
					Cid = cid,
					Text = element ["serif"],
					BalloonParam = new CommonWindow.BalloonParameter () { FontName = "Roboto-Black", FontSize = 8, LineSpacing = 0.7f, Color = Color.black },
					IsMyText = string.IsNullOrEmpty (cid),
					Stamp = string.Empty,
				};
				if (param.IsMyText) {
					chatWindow.AddMyText (param.Text, param.Stamp);
				} else {
					chatWindow.AddText (param.Cid, BranoTo.ChatCommand.BreakLine(param.Text), param.BalloonParam);
				}

				// Each line stays up to 5 seconds, or until a mouse button is released.
				float duration = 5f;
				while (duration>0) {
					yield return null;
					duration -= Time.deltaTime;
					if(Input.GetMouseButtonUp(0)) break;
				}

				if( chatWindow == null ) yield break;
			}
		}
		// Reached only when every line has played. The window is then closed and the screen's own
		// BGM restored.
		chatWindow.CloseChat();
		chatWindow.Close();
		chatWindow = null;
		PlayBgm ( GetBgmName(), true );
	}
	#endregion MainMode's Logic

	private void setWaitCanvas(bool tf) {
		MenuCanvas.FindChild ("Panel/Loading").gameObject.SetActive (tf);
	}
    /// <summary>
    /// Adds a new Dialog component to this object on every call and sets it up with the given
    /// message and close callback.
    /// </summary>
    private CommonWindow.Dialog DrawDialogMassage(string msg, CommonWindow.Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null)
    {
        var Cw = this.gameObject.AddComponent<CommonWindow.Dialog>();
        Cw.Make(kind, prefab, "", msg, setag, OptionParam);
        Cw.OnCloseWindow = onClose;
        return Cw;
    }

	#region Fields
	private string currentScenarioTag = string.Empty;
	private ArrivalMark strage = new ArrivalMark();

	/// <summary>
	/// Boost id mapped to clan ids held on the server but not yet recorded locally, meaning their
	/// fanfare has not played yet.
	/// </summary>
	private Dictionary<int, List<int>> newArriveClanList = new Dictionary<int, List<int>> ();
	private Belririx.CutinTutorial tutorial = new Belririx.CutinTutorial();
	#endregion

	/// <summary>
	/// Per-panel data kept for the info window. TotalSlot and Require read straight from the
	/// ClanBoost row.
	/// </summary>
	private class BoostPanel {
		public int TotalSlot { get { return ClanBoost.Numclans; } }
		public int Require { get { return ClanBoost.Requireclans; } }
		public Belririx.Masterdata.Clan.ClanBoost ClanBoost { get; set; }
		public List<UnityEngine.Sprite> ClanIconSprite { get; set;}
		public int ExistCount { get; set; }	// ここは集める時だけつかって後で削る
		public Belririx.Masterdata.Clan.Clan ClanData { get ; set;}
	}
}
