/*
 * Runs the story selection screen. It builds one panel prefab per screen mode from Resources and
 * fills scroll lists of story roots and sub-stories. Those lists come from master data, filtered
 * by schedule, weekday, the selected character and the opened-story ids the game server reports.
 * Every move between modes goes through the ModeChange coroutine. ModeChange locks the back button
 * and shows the "Sheld" blocker, saves the scroll position of the mode being left and builds the
 * new mode. It then lets PlatePerformer animate newly unlocked plates, offer a jump to a new
 * chapter and ask whether to run the first new story. Static fields such as lastStory,
 * lastSelectStory, lastMode and scrollPos outlive the instance, so SetupLast can reopen the
 * previous screen, and the enableButton flag gates every handler while dialogs are open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;

using Belririx;
using Belririx.Masterdata;
using Belririx.Masterdata.Story;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Reward;
using Entity;
using Util;
using BranoTo;

namespace CommonWindow
{
	/// <summary> 
	/// ストーリーシーンのメインビュー
	/// </summary>
	public partial class StoryMainView : MonoBehaviour
	{
		/// <summary>
		/// Copied from the debug flag in Start; in a debug build inSchedule then accepts every
		/// story regardless of its start and end dates.
		/// </summary>
		public bool AllInScadule;

		/// <summary>
		/// The Dialog most recently added by DrawDialogMassage; callers attach their OK and cancel
		/// handlers to it right after each call, so every call replaces this reference.
		/// </summary>
		Dialog dialogWindow = null;

		GameObject TopBar = null;
		/// <summary>
		/// Used by OnTrinaryChanged outside the Home scene; inside Home the static top bar on
		/// HomeSceneBehaviour is updated instead.
		/// </summary>
		TopBar TopBarSc = null;
		/// <summary>
		/// Reward progress panel opened by the reward button on enabled battle plates and hidden
		/// again by closeBattleInfo.
		/// </summary>
		public Transform PanelHosyu = null;
		public Panel_BOX PanelBox = null;

		/// <summary>
		/// Small loading icon; ModeChange shows it for non-root modes, SetUpEnd hides it, and it is
		/// passed to AllLoadingCancel.
		/// </summary>
		public Transform LoadingSmall = null;

		/// <summary>
		/// Hosts the EventInfoDialog that EventInfoViewOpen fills and shows.
		/// </summary>
		public Transform evpWindow = null;

		/// <summary>
		/// Invoked when back is pressed in Episode or SpecialBattle, so it must be assigned before
		/// either of those modes is shown.
		/// </summary>
		public System.Action OnClose;
		/// <summary>
		/// Receives the chosen sub-story, the filter string "event" when nowMode is EventMain or
		/// "story" otherwise, and a callback that turns enableButton back on.
		/// </summary>
		public System.Action<MainStory, string, System.Action> OnSelectMainStory;

		/// <summary>
		/// Listed in the same order as the Trinaries values.
		/// </summary>
		List<string> trinaryIconName = new List<string> { "ChatIconTsubame", "ChatIconAyami", "ChatIconGabriella", "ChatIconMiyabi", "ChatIconKagura" };
		/// <summary>
		/// Seeded in Awake by casting the application's index, so indices 0 to 4 map to the
		/// Trinaries values in declaration order.
		/// </summary>
		private Trinaries currentTrinary = Trinaries.Tsubame;

		Shand.Easing windowMoveAnimation = null; //チャット閉じるときの移動アニメーション
		/// <summary>
		/// PlatePerformer clears this before each PlateScroll and polls it each frame until the
		/// easing's finish event in setEasing sets it.
		/// </summary>
		private bool isScrollEnd;

		/// <summary>
		/// Every button and toggle listener returns at once while this is false; it is cleared
		/// while a confirmation dialog is open and set again in the dialog callbacks.
		/// </summary>
		bool enableButton = true;

		/// <summary>
		/// Root modes list StoryRoot entries, Main modes list the sub-stories of one root, and
		/// Episode and SpecialBattle form a tabbed pair. setCurrentMode walks these values in
		/// declaration order, and each root is declared before the list mode it is paired with.
		/// </summary>
		private enum Mode
		{
			StoryRoot,
			StoryMain,
			EventRoot,
			EventMain,
			Episode,
			SpecialBattle,
		}

		/// <summary>
		/// The value names double as child object names under TopBar/Panel/TrinaryList, and their
		/// lower-case forms are compared with MainStory.Cid, so a rename must match both.
		/// </summary>
		private enum Trinaries
		{
			Tsubame,
			Ayami,
			Gabriella,
			Miyabi,
			Kagura,
		}

		/// <summary>
		/// Only list modes have entries; PlatePerformer looks up its mode here, and it runs only
		/// for StoryMain, EventMain, Episode and SpecialBattle.
		/// </summary>
		Dictionary<Mode, StoryType> toStoryType = new Dictionary<Mode, StoryType> { { Mode.StoryMain, StoryType.StoryType }, { Mode.EventMain, StoryType.QuestType }, { Mode.Episode, StoryType.EpisodeType }, { Mode.SpecialBattle, StoryType.SpecialType } };

		/// <summary>
		/// Each name is loaded from "UI/story/" plus the name, and DestroyBoard also removes any
		/// child whose name contains one of these strings.
		/// </summary>
		Dictionary<Mode, string> prefabNameDic = new Dictionary<Mode, string> { { Mode.StoryRoot, "00_STORY_MAIN_TOP" }, { Mode.StoryMain, "01_STORY_MAIN" }, { Mode.EventRoot, "02_EVENT_MAIN_TOP" }, { Mode.EventMain, "03_EVENT_MAIN" }, { Mode.Episode, "06_Episode" }, { Mode.SpecialBattle, "07_Special" } };
		/// <summary>
		/// Entries stay null until setCurrentMode instantiates a panel, and DestroyBoard sets them
		/// back to null.
		/// </summary>
		Dictionary<Mode, Transform> Prefab = new Dictionary<Mode, Transform> { { Mode.StoryRoot, null }, { Mode.StoryMain, null }, { Mode.EventRoot, null }, { Mode.EventMain, null }, { Mode.Episode, null }, { Mode.SpecialBattle, null } };
		/// <summary>
		/// Keyed by MainStory.Cid for dialog text. For "all" the value is empty and the dialogs
		/// also drop the joining particle, so no character name is shown.
		/// </summary>
		Dictionary<string, string> fullname = new Dictionary<string, string> { { "all", "" }, { "tsubame", "<color=red>逢瀬つばめ</color>" }, { "ayami", "<color=blue>國政綾水</color>" }, { "gabriella", "<color=green>ガブリエラ</color>" }, { "miyabi", "<color=purple>恋ヶ崎みやび</color>" }, { "kagura", "<color=orange>卯月神楽</color>" } };
		/// <summary>
		/// Keyed by StoryKind for dialog text; a kind with no entry makes the dialog builders throw
		/// KeyNotFoundException.
		/// </summary>
		Dictionary<StoryKind, string> kindname = new Dictionary<StoryKind, string> { { StoryKind.Anime, "アニメストーリー" }, { StoryKind.Battle, "バトル" }, { StoryKind.Battleevent, "ココロスフィア" }, { StoryKind.Daydra, "ストーリー" }, { StoryKind.Himegoto, "ヒメゴトチャット" }, };

		/// <summary>
		/// Set by setCurrentMode and SetupSub; the back-button delegate from Start reads it when
		/// pressed, and isNoRootStory reads it too.
		/// </summary>
		Mode currentMode;
		/// <summary>
		/// Makes resetObject clear the list contents only once per instance.
		/// </summary>
		bool resetobject = false;

		/// <summary>
		/// When set, ModeChange stores its normalized position into scrollPos under the mode being
		/// left.
		/// </summary>
		ScrollRect nowScrollview = null;
		/// <summary>
		/// The mode last entered through ModeChange; when the next call targets the same mode, the
		/// event info window is not opened automatically.
		/// </summary>
		Mode nowMode;
		/// <summary>
		/// Plates waiting for their unlock animation, each paired with its sub-story;
		/// PlatePerformer plays them in reverse enumeration order.
		/// </summary>
		Dictionary<GameObject, MainStory> PerformList = new Dictionary<GameObject, MainStory>();
		/// <summary>
		/// One-shot switch: SetupLast clears it to hide the small loading icon for the next
		/// ModeChange, and ModeChange sets it back to true.
		/// </summary>
		bool loadingMiniIconActive = true;
		/// <summary>
		/// Static normalized vertical position per mode. scrollPosSet treats 0 as unset and then
		/// centres the list on the first enabled plate.
		/// </summary>
		static Dictionary<Mode, float> scrollPos = new Dictionary<Mode, float> { { Mode.StoryRoot, 0 }, { Mode.StoryMain, 0 }, { Mode.EventRoot, 0 }, { Mode.EventMain, 0 }, { Mode.Episode, 0 }, { Mode.SpecialBattle, 0 }, };
		/// <summary>
		/// Root whose sub-story list is open. It is static so SetupLast can reopen it, and
		/// changeOmoideStory sets it to null.
		/// </summary>
		public static StoryRoot lastStory;
		/// <summary>
		/// Root the player last picked; GetMaxEnableStory compares its Order with the highest
		/// opened anime root.
		/// </summary>
		public static StoryRoot lastSelectStory;
		public static Dictionary<string, bool> eventEnable = new Dictionary<string, bool>();
		public static bool chapterEnable = false;
		public static string oldSub;

		/// <summary>
		/// Written by every ModeChange; SetupLast reads it only when lastStory is null.
		/// </summary>
		static Mode lastMode = Mode.StoryRoot;
		static Trinaries lastChara = Trinaries.Tsubame;

		/// <summary>
		/// Chapter-jump data set by getNextMainStoryStatus; cellButtonMake captures the matching
		/// root cell into performChapterRootPrefab. PlatePerformer clears all three after the jump.
		/// </summary>
		MainStory performChapterSub = null;
		StoryRoot performChapterRoot = null;
		StoryCellButton performChapterRootPrefab = null;
		bool fromScenario = false;

		private CutinTutorial tutorial = new CutinTutorial();
		/// <summary>
		/// Keeps the tags whose event info window was already shown: loaded in Start, checked by
		/// isStoryRead and written by SaveStoryVd.
		/// </summary>
		private ArrivalMark strage = new ArrivalMark();

		private BaseScene scene
		{
			// Looks up the object named "SceneBehaviour" on every access.
			get { return GetSceneBehaviour<BaseScene>(); }
		}

		/// <summary>
		/// Both close actions are non-null only while their window is open, and backButtonProcess
		/// runs them before any mode navigation.
		/// </summary>
		System.Action evpInfoClose = null;
		System.Action battleInfoClose = null;

		/// <summary>
		/// Kept in a field so OnDestroy unregisters the same delegate instance that Start
		/// registered.
		/// </summary>
		UnityEngine.Events.UnityAction OnBackButton;
		/// <summary>
		/// PlatePerformer waits on storyListReady before doing anything and on storyListStandby
		/// before it starts scrolling plates.
		/// </summary>
		bool storyListStandby = false;
		bool storyListReady = false;

		/// <summary>
		/// オモイデ系の表示か
		/// </summary>
		public bool isNoRootStory
		{
			get
			{
				return currentMode == Mode.Episode || currentMode == Mode.SpecialBattle; 
			}
		}

		Dictionary<string, bool> nextAnimeOpend = new Dictionary<string, bool>();

		private void Awake()
		{
			// The cast assumes the application returns an index from 0 to 4.
			currentTrinary = (Trinaries)(MyApplication.Instance.GetCurrentTrinaryIndex());
		}

		/// <summary>
		/// いろいろ初期化処理
		/// </summary>
		void Start()
		{
			AllInScadule = BelririxDebug.IgnoreStoryDateMode;
			// The lambda reads currentMode when the button is pressed, not when it is registered.
			OnBackButton = () => { backButtonProcess(currentMode); };
			BaseScene.GetBaseScene().SetBackButtonCallback(OnBackButton, true);
			strage.LoadStoryVd();
		}

		/// <summary>
		/// delegateを解除
		/// </summary>
		void OnDestroy()
		{
			// The scene object may already be gone during teardown; in that case nothing is
			// unregistered.
			GameObject sceneBehaviour = GameObject.Find("SceneBehaviour");

			if (sceneBehaviour != null)
			{
				sceneBehaviour.GetComponent<BaseScene>().SetBackButtonCallback(OnBackButton, false);
			}
		}

		/// <summary>
		/// 各オブジェクトのアップデート処理
		/// </summary>
		void Update()
		{
			// The scroll easing is driven by hand with deltaTime here, so it advances only while
			// this component receives Update.
			if (windowMoveAnimation != null)
			{
				windowMoveAnimation.Update(Time.deltaTime);
			}
		}

		/// <summary>
		/// モードを変更
		/// </summary>
		/// <param name="newMode"></param>
		private IEnumerator ModeChange(Mode newMode, bool scrollPosReset = false, bool infoWindowOff = false)
		{
			BaseScene.BackbuttonLock = true;
			base.gameObject.transform.Find("Sheld").gameObject.SetActive(true);
			// The small loading icon appears only for list modes, and only if SetupLast has not
			// asked to hide it for this call.
			if (newMode != Mode.StoryRoot && newMode != Mode.EventRoot && loadingMiniIconActive) LoadingSmall.gameObject.SetActive(true);
			loadingMiniIconActive = true;

			yield return AssetBundleManager.AllLoadingCancel(LoadingSmall);

			yield return new WaitForSeconds(0.3f);

			// scrollPosReset stores 0, which makes scrollPos treat the mode as unset so the list
			// is re-centred on its first enabled plate.
			if (nowScrollview != null)
			{
				if (scrollPosReset)
				{
					scrollPos[nowMode] = 0;
				}
				else
				{
					scrollPos[nowMode] = nowScrollview.verticalNormalizedPosition;
				}
			}

			bool sameflag = false;
			// A repeat call for the mode already shown is noted so the event info window is not
			// reopened automatically.
			if (nowMode == newMode)
			{
				sameflag = true;
			}
			nowMode = newMode;

			lastMode = newMode;

			switch (nowMode)
			{
				case Mode.StoryRoot:
					SetupMainStory();
					GrandMenuOpen(true);
					
					yield return SetUpEnd();
					break;

				case Mode.EventRoot:
					SetupEventQuest();
					GrandMenuOpen(true);
					StartCoroutine(tutorial.TutorialStart(() =>
					{

					}, this.gameObject.transform.Find("Tu03"), "Tu03"));
					yield return SetUpEnd();
					break;

				case Mode.StoryMain:
				case Mode.EventMain:
					if (nowMode == Mode.StoryMain)
					{
						// Story lists may open a later root than the one clicked, as chosen by
						// GetMaxEnableStory; event lists always use lastStory as it is.
						lastStory = GetMaxEnableStory(lastSelectStory);
					}
					var story = lastStory;
					SetupSub(story);
					GrandMenuOpen(false);

					yield return SetUpEnd();
					// Plate animations, dialogs and the chapter jump all finish inside
					// PlatePerformer before the blocker is removed below.
					yield return PlatePerformer(nowMode);
					if (story.TagName == "story_01")
					{
						StartCoroutine(tutorial.TutorialStart(() =>
						{

						}, this.gameObject.transform.Find("Tu02"), "Tu02"));
					}
					// When the same mode is reselected, infoWindowOff is forced on so the info
					// window does not open again on its own.
					EventInfoViewOpen(nowMode, story, sameflag ? true : infoWindowOff);

					// Shows free plus paid jewels on the panel.
					Prefab[nowMode].Find("Jewel/Waku/JewelNum").GetComponent<UnityEngine.UI.Text>().text = GetJewelNum().ToString();

					break;

				case Mode.Episode:
				case Mode.SpecialBattle:

					// Both panels of the pair are hidden and their tabs reset to the inactive
					// state; then only the target panel is shown again.
					Prefab[Mode.Episode].gameObject.SetActive(false);
					Prefab[Mode.SpecialBattle].gameObject.SetActive(false);
					setActiveButton(Mode.Episode, false);
					setActiveButton(Mode.SpecialBattle, false);
					Prefab[nowMode].gameObject.SetActive(true);
					GrandMenuOpen(false);

					yield return SetUpEnd();
					yield return PlatePerformer(nowMode);
					break;
			}

			// Reached after PlatePerformer returns, including when the player declines the chapter
			// jump.
			this.gameObject.transform.Find("Sheld").gameObject.SetActive(false);
			GrandMenu.GetInstance().DisableButton(false);
			BaseScene.BackbuttonLock = false;
		}

		private void GrandMenuOpen(bool grandMenuSwitch)
		{
			// GrandMenu may be absent, so the call is skipped when there is no instance.
			var g = GrandMenu.GetInstance();
			if (g != null)
			{
				g.Show(grandMenuSwitch);
			}
		}

		private IEnumerator SetUpEnd()
		{
			// Waits one frame after hiding the loading icon before the caller continues.
			LoadingSmall.gameObject.SetActive(false);

			yield return null;

		}

		/// <summary>
		/// プレイスの感情表現アニメ
		/// </summary>
		/// <returns></returns>
		private IEnumerator PlatePerformer(Mode mode)
		{
			while (!storyListReady)
			{
				yield return null;
			}

			// Does nothing unless there are queued plates or a pending chapter jump.
			if (PerformList.Count() != 0 || performChapterSub != null)
			{
				var cententRoot = mode;
				// Ids of opened main stories, passed to setPlateParameter when each plate is
				// redrawn.
				int[] openIds = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.StoryType).Select(s => s.MainStory.Id.Get()).ToArray();

				ScrollRect scrollview = Prefab[cententRoot].FindChild("ScrollView").GetComponent<ScrollRect>();

				float waku_H = Prefab[cententRoot].FindChild("ScrollView").GetComponent<RectTransform>().sizeDelta.y;
				float scroll_H = Prefab[cententRoot].FindChild("ScrollView/Viewport/ScrollContent").GetComponent<RectTransform>().sizeDelta.y;
				// Row height used for the plates; PlateScroll receives it but computes its target
				// from the plate's own position.
				float obj_H = 156.0f;

				GameObject firstObj = null;
				MainStory firstStory = null;
				List<GameObject> go = new List<GameObject>();
				List<MainStory> ms = new List<MainStory>();

				// Copied into parallel lists so they can be walked by index from the end.
				foreach (var plate in PerformList)
				{
					go.Add(plate.Key);
					ms.Add(plate.Value);
				}

				yield return new WaitForSeconds(0.2f);

				while (!storyListStandby)
				{
					yield return null;
				}

				// Goes from the last entry to the first; the first one handled, the last entry,
				// becomes the story offered in the final dialog.
				for (var i = go.Count - 1; i >= 0; i--)
				{
					if (firstObj == null)
					{
						firstObj = go[i];
						firstStory = ms[i];
					}

					//演出
					isScrollEnd = false;

					PlateScroll(go[i], cententRoot, scrollview, waku_H, scroll_H, obj_H);

					while (!isScrollEnd)
					{
						yield return null;
					}

					PlaySeTag("GetEvent");

					var goObj = (go[i].transform.FindChild("StoryPanel")).gameObject;
					goObj.transform.FindChild("GetEffect").gameObject.SetActive(true);

					// Redraws the plate in its enabled state, with title, icons, reward and click
					// handler.
					setPlateParameter(toStoryType[mode], ms[i], goObj, openIds, cententRoot, scrollview, true);

					yield return new WaitForSeconds(1f);

				}

				bool scrollOption = true;

				// A pending chapter jump first asks whether to move to the new chapter.
				if( performChapterSub != null )
				{
					Debuglogger.Log( "################## chapter change ###############" );
					yield return new WaitForSeconds(0.1f);

					// Polled below; the OK handler sets it to "ok" and the cancel handler to "ng".
					string isOk = null;
					string msg = string.Format( 
						"<size=24>新しいエピソード\n<color=green>【{0}】</color>が\n解放されました！\n\n次のエピソードに移動しますか？</size>"
						, performChapterRoot.StoryName
					);

					DrawDialogMassage(msg, Dialog.Kind.OkCancel, "Dialog_Information", "UrtlaOk");

					dialogWindow.SetOkEvent(() =>//OKボタン
					{
						PlaySeTag("SuperOk");
						PlayBgm("M46", false);
						isOk = "ok";
					});
					dialogWindow.SetCancelEvent(() =>//NGボタン
					{
						enableButton = true;
						PlaySeTag("Cancel");
						isOk = "ng";
					});

					// The blocker and back-button lock are lifted so the dialog can take input,
					// then restored once an answer arrives.
					enableButton = false;
					base.gameObject.transform.Find("Sheld").gameObject.SetActive(false);
					BaseScene.BackbuttonLock = false;

					while( string.IsNullOrEmpty( isOk ) )
					{
						yield return null;
					}

					enableButton = true;
					base.gameObject.transform.Find("Sheld").gameObject.SetActive(true);
					BaseScene.BackbuttonLock = true;

					if( isOk == "ng" )
					{
						// Declining ends the whole sequence, so the final "run it now" dialog is
						// not shown either.
						yield break;
					}

					// After the jump, the final dialog offers the chapter's new sub-story instead
					// of the first animated plate.
					firstStory = performChapterSub;

					ScreenFadeManager.Instance.SetLoadingPanel( string.Empty );
					PlaySeTag( "CharaViewer" );

					isOk = null;
					ScreenFadeManager.Instance.FadeOut( 0.5f, Color.white, () => { } );
					yield return new WaitForSeconds( 0.5f );

					// Resetting the root scroll first makes the root list open centred on its
					// first enabled plate.
					scrollPos[Mode.StoryRoot] = 0;
					yield return ModeChange( Mode.StoryRoot, true, false );

					base.gameObject.transform.Find("Sheld").gameObject.SetActive(true);
					ScreenFadeManager.Instance.FadeIn( 1f, Color.white, () =>
					{ 
						GrandMenu.GetInstance().DisableButton(true);
					} );
					yield return new WaitForSeconds( 1f );

					// Until the root list is ready, the captured cell replays its locked-state
					// animation.
					while (!storyListStandby)
					{
						if( performChapterRootPrefab != null )
						{
							yield return performChapterRootPrefab.performCell( false );
						}

						yield return null;
					}

					yield return new WaitForSeconds( 0.4f );

					PlaySeTag("GetEvent");

					if( performChapterRootPrefab != null )
					{
						yield return performChapterRootPrefab.performCell( true );
					}
					
					yield return new WaitForSeconds( 0.5f );

					PlaySeTag("SelScenario");

					isOk = null;
					ScreenFadeManager.Instance.FadeOut( 0.5f, Color.white, () => { } );
					yield return new WaitForSeconds( 0.5f );

					nowMode = Mode.StoryRoot;				// ここで1回Mode.StoryRootにしないとStoryMainに入らない

					// Clearing the StoryMain scroll and pointing both static roots at the new
					// chapter makes the following ModeChange open that chapter's list centred on
					// its first enabled plate.
					scrollPos[Mode.StoryMain] = 0;
					lastSelectStory = performChapterRoot;
					lastStory = performChapterRoot;

					yield return ModeChange( Mode.StoryMain, false, false );

					base.gameObject.transform.Find("Sheld").gameObject.SetActive(true);
					ScreenFadeManager.Instance.FadeIn( 1f, Color.white, () => { } );
					yield return new WaitForSeconds( 1f );

					while (!storyListStandby)
					{
						yield return null;
					}

					yield return new WaitForSeconds( 0.5f );

					// The new list has just been positioned by scrollPosSet, so the final dialog
					// is shown without scrolling again.
					scrollOption = false;
					performChapterRootPrefab = null;
					performChapterRoot = null;
					performChapterSub = null;

					PlayBgm( "Revert", true );
				}

				// Runs when a plate was animated or when a chapter jump just finished.
				if( firstObj != null || !scrollOption )
				{
					if( scrollOption )
					{
						isScrollEnd = false;

						PlateScroll( firstObj, cententRoot, scrollview, waku_H, scroll_H, obj_H );

						while( !isScrollEnd )
						{
							yield return null;
						}

						yield return new WaitForSeconds( 0.1f );
					}

					// The joining particle is dropped when the story is for all characters, whose
					// name is empty in fullname.
					string no = "の";
					if( firstStory.Cid == "all" )
					{
						no = string.Empty;
					}
					string msg = string.Format( 
						"<size=24>新しい{0}{1}{2}\n<color=green>【{3}】</color>が\n解放されました！\n\nこのまま実行しますか？</size>"
						, fullname[firstStory.Cid]
						, no
						, kindname[firstStory.StoryKind]
						, firstStory.SubTitle
					);

					DrawDialogMassage(msg, Dialog.Kind.OkCancel, "Dialog_Information", "DialogOpen");

					dialogWindow.SetOkEvent(() =>//OKボタン
					{
						PlaySeTag("Ok");
						// The filter string is chosen from the mode on screen when OK is pressed.
						var filterType = (nowMode == Mode.EventMain) ? "event" : "story";

						OnSelectMainStory.Invoke(firstStory, filterType, () =>
						{
							enableButton = true;
						});
					});
					dialogWindow.SetCancelEvent(() =>//NGボタン
					{
						enableButton = true;
						PlaySeTag("Cancel");
					});
					// Buttons stay disabled until the selection callback or the cancel handler
					// turns them back on.
					enableButton = false;
					base.gameObject.transform.Find("Sheld").gameObject.SetActive(false);
					BaseScene.BackbuttonLock = false;
				}

			}
			yield return null;
		}

		/// <summary>
		/// プレイスを持ってくる
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="cententRoot"></param>
		private void PlateScroll(GameObject obj, Mode cententRoot, ScrollRect scrollview, float waku_H, float scroll_H, float obj_H)
		{
			float max_Y = Mathf.Clamp(scroll_H - waku_H, 0, 100000);
			float scroll_per_now = (1f - scrollview.verticalNormalizedPosition);

			float scroll_per_after = 0;

			// When the content is no taller than the window, the target stays 0, which is the top.
			if (max_Y != 0)
			{
				scroll_per_after = Mathf.Clamp(-(obj.GetComponent<RectTransform>().localPosition.y + waku_H / 2), 0, max_Y) / max_Y;
			}

			float delta = scroll_per_after - scroll_per_now;

			setEasing(scrollview, delta);

		}

		/// <summary>
		/// スクロール用Easing設定
		/// </summary>
		/// <param name="scrollview"></param>
		/// <param name="delta"></param>
		private void setEasing(ScrollRect scrollview, float delta, System.Action onEnd = null)
		{
			float temp = 0;
			windowMoveAnimation = new Shand.Easing();
			windowMoveAnimation.Start(Shand.EasingPattern.ExponentialOut, 1f, 0, 1f);
			windowMoveAnimation.SetOnUpdate((x) =>
			{
				float diff = x - temp;
				scrollview.verticalNormalizedPosition -= delta * diff;
				temp = x;
			});
			windowMoveAnimation.SetFinishEvent(() =>
			{
				windowMoveAnimation = null;
				isScrollEnd = true;

				if (onEnd != null)
				{
					onEnd();
				}
			});
		}

		/// <summary>
		/// ボードを削除する
		/// </summary>
		private void DestroyBoard()
		{

			Transform[] children = this.gameObject.transform.GetComponentsInChildren<Transform>(true);
			foreach (Transform obj in children)
			{
				foreach (var p in prefabNameDic)
				{
					if (obj.name.Contains(p.Value))
					{
						GameObject.Destroy(obj.gameObject);
						Prefab[p.Key] = null;
					}
				}
			}
		}

		/// <summary>
		/// イベント情報ウィンドウ表示
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="story"></param>
		/// <param name="sameflag"></param>
		private void EventInfoViewOpen(Mode mode, StoryRoot story, bool sameflag, bool isButton = false)
		{
			// A non-empty Color marks a root with an info window; a null Color also takes this
			// branch.
			if (story.Color != string.Empty)
			{
				var ob = Prefab[mode].FindChild("EventButton").GetComponent<Button>().onClick;
				ob.RemoveAllListeners();
				// The button reopens the window through this method with isButton set.
				ob.AddListener(() =>
				{
					if (!enableButton) return;
					EventInfoViewOpen(mode, story, false, true);
				});
				// Parsed as (!sameflag && !isStoryRead) || isButton, so a button press always opens
				// the window.
				if (!sameflag && !strage.isStoryRead(story.TagName) || isButton)
				{
					// Records the tag as viewed. This runs before opening the window, so the
					// automatic display depends on isStoryRead on the next visit.
					strage.SaveStoryVd(story.TagName);
					var evpInfo = evpWindow.GetComponent<Belririx.EventInfoDialog>();
					evpInfoClose = () =>
					{
						PlaySeTag("Cancel");
						evpInfo.gameObject.SetActive(false);
						evpInfoClose = null;
					};
					evpInfo.gameObject.SetActive(true);
					// The completion callback fills the window's cell button with the same root
					// and no enable counts.
					evpInfo.EventInfoSetup(story, 0, () =>
					{
						StoryCellButton prefab = evpWindow.Find("Panel/ButtonBase/CellButton").GetComponent<StoryCellButton>();
						prefab.Setup(story, null, false, false);

					}, evpInfoClose, "UI/LoginBonus/RewardContentEVP");
				}
			}
			else
			{
				// Without info, the arrow is greyed and the button disabled, so it cannot open
				// anything.
				Prefab[mode].FindChild("EventButton/Yajirushi").GetComponent<UnityEngine.UI.Image>().color = new Color32(128, 128, 128, 255);
				var ob = Prefab[mode].FindChild("EventButton").GetComponent<Button>();
				ob.onClick.RemoveAllListeners();
				ob.enabled = false;
			}
		}

		/// <summary>
		/// メインストーリーボタン押下時の処理
		/// </summary>
		public void OnClickMainStoryButton()
		{
			SetupMainStory();
		}

		/// <summary>
		/// イベントクエストボタン押下時の処理
		/// </summary>
		public void OnClickEventQuestButton()
		{
			SetupEventQuest();
		}

		/// <summary>
		/// シーンビヘイビアを取得
		/// </summary>
		/// <returns></returns>
		public T GetSceneBehaviour<T>()
		{
			// Finds the object by name on every call; if no "SceneBehaviour" object exists this
			// throws NullReferenceException.
			return GameObject.Find("SceneBehaviour").GetComponent<T>();
		}

		/// <summary>
		/// SEタグ再生
		/// </summary>
		/// <param name="tagname"></param>
		public void PlaySeTag(string tagname)
		{
			GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
		}

		public void PlayBgm(string tagname, bool tf)
		{
			GetSceneBehaviour<BaseScene>().PlayBgm(tagname, tf);
		}

		/// <summary>
		/// モード切替ボタン変更
		/// </summary>
		private void buttonSetup()
		{
			if (Prefab[Mode.StoryMain] != null)
			{
				var bs = Prefab[Mode.StoryMain].FindChild("BackButton").GetComponent<Button>().onClick;
				bs.RemoveAllListeners();
				bs.AddListener(() =>
				{
					if (!enableButton) return;
					backButtonProcess(Mode.StoryMain);
				});

				var es = Prefab[Mode.StoryMain].FindChild("Tab2/Sleeps").GetComponent<Button>().onClick;
				es.RemoveAllListeners();
				es.AddListener(() =>
				{
					if (!enableButton) return;
					PlaySeTag("CateButton");
					setActiveButton(Mode.StoryMain, true);
					StartCoroutine(ModeChange(Mode.EventRoot));
				});
			}

			if (Prefab[Mode.StoryRoot] != null)
			{
				var ss = Prefab[Mode.StoryRoot].FindChild("Tab2/Sleeps").GetComponent<Button>().onClick;
				ss.RemoveAllListeners();
				ss.AddListener(() =>
				{
					if (!enableButton) return;
					PlaySeTag("CateButton");
					setActiveButton(Mode.StoryRoot, true);
					StartCoroutine(ModeChange(Mode.EventRoot));
				});
			}

			if (Prefab[Mode.EventMain] != null)
			{
				var be = Prefab[Mode.EventMain].FindChild("BackButton").GetComponent<Button>().onClick;
				be.RemoveAllListeners();
				be.AddListener(() =>
				{
					if (!enableButton) return;
					backButtonProcess(Mode.EventMain);
				});

				var es = Prefab[Mode.EventMain].FindChild("Tab1/Sleeps").GetComponent<Button>().onClick;
				es.RemoveAllListeners();
				es.AddListener(() =>
				{
					if (!enableButton) return;
					PlaySeTag("CateButton");
					setActiveButton(Mode.EventMain, true);
					StartCoroutine(ModeChange(Mode.StoryRoot));
				});
			}

			if (Prefab[Mode.EventRoot] != null)
			{
				var es = Prefab[Mode.EventRoot].FindChild("Tab1/Sleeps").GetComponent<Button>().onClick;
				es.RemoveAllListeners();
				es.AddListener(() =>
				{
					if (!enableButton) return;
					PlaySeTag("CateButton");
					setActiveButton(Mode.EventRoot, true);
					StartCoroutine(ModeChange(Mode.StoryRoot));
				});
			}

			if (Prefab[Mode.Episode] != null)
			{
				var bs = Prefab[Mode.Episode].FindChild("BackButton").GetComponent<Button>().onClick;
				bs.AddListener(() =>
				{
					if (!enableButton) return;
					backButtonProcess(Mode.Episode);
				});

				var es = Prefab[Mode.Episode].FindChild("Tab2/Sleeps").GetComponent<Button>().onClick;
				es.RemoveAllListeners();
				es.AddListener(() =>
				{
					if (!enableButton) return;
					PlaySeTag("CateButton");
					setActiveButton(Mode.Episode, true);
					StartCoroutine(ModeChange(Mode.SpecialBattle));
				});
			}

			if (Prefab[Mode.SpecialBattle] != null)
			{
				var bs = Prefab[Mode.SpecialBattle].FindChild("BackButton").GetComponent<Button>().onClick;
				bs.RemoveAllListeners();
				bs.AddListener(() =>
				{
					if (!enableButton) return;
					backButtonProcess(Mode.SpecialBattle);
				});

				var es = Prefab[Mode.SpecialBattle].FindChild("Tab1/Sleeps").GetComponent<Button>().onClick;
				es.RemoveAllListeners();
				es.AddListener(() =>
				{
					if (!enableButton) return;
					PlaySeTag("CateButton");
					setActiveButton(Mode.SpecialBattle, true);
					StartCoroutine(ModeChange(Mode.Episode));
				});
			}
		}

		/// <summary>
		/// back button
		/// </summary>
		/// <param name="mode"></param>
		private void backButtonProcess(Mode mode)
		{
			PlaySeTag("Cancel");
			// Asks the bundle manager to cancel pending loads before anything else happens.
			AssetBundleManager.forceCancelBundle = true;
			if (evpInfoClose != null)
			{
				evpInfoClose();
			}
			else if (battleInfoClose != null)
			{
				battleInfoClose();
			}
			else
			{
				switch (mode)
				{
					case Mode.EventRoot:
						GrandMenu.GetInstance().ClickButton(Belririx.Masterdata.Scenario.SceneType.Home);
						break;
					case Mode.StoryRoot:
						GrandMenu.GetInstance().ClickButton(Belririx.Masterdata.Scenario.SceneType.Home);
						break;
					case Mode.EventMain:
						StartCoroutine(ModeChange(Mode.EventRoot));
						break;
					case Mode.StoryMain:
						StartCoroutine(ModeChange(Mode.StoryRoot));
						break;
					case Mode.Episode:
						OnClose();
						break;
					case Mode.SpecialBattle:
						OnClose();
						break;
				}
			}
		}

		/// <summary>
		/// タブボタンの表示切替
		/// </summary>
		/// <param name="mode"></param>
		private void setActiveButton(Mode mode, bool tf = true)
		{
			string panel = string.Empty;
			string removeP = string.Empty;
			switch (mode)
			{
				case Mode.EventRoot:
				case Mode.EventMain:
				case Mode.SpecialBattle:
					panel = "Tab1";
					removeP = "Tab2";
					break;
				case Mode.StoryRoot:
				case Mode.StoryMain:
				case Mode.Episode:
					panel = "Tab2";
					removeP = "Tab1";
					break;
				default:
					panel = "Tab2";
					removeP = "Tab1";
					break;
			}

			Prefab[mode].FindChild(panel + "/Actives" ).gameObject.SetActive( tf );
			Prefab[mode].FindChild(panel + "/Sleeps" ).gameObject.SetActive( !tf );
			Prefab[mode].FindChild(removeP + "/Actives" ).gameObject.SetActive( !tf );
			Prefab[mode].FindChild(removeP + "/Sleeps" ).gameObject.SetActive( tf );
		}

		/// <summary>
		/// トリナリー選択時のボタン表示処理
		/// </summary>
		private void TrinaryButtonSetup(Mode Panel)
		{
			//表示情報の決定
			foreach (Trinaries trinary in Enum.GetValues(typeof(Trinaries)))
			{
				if (MyApplication.Instance.GetTrinaryCount() < 5 && trinary == Trinaries.Kagura)
				{
					continue;
				}

				Transform trarar = Prefab[Panel].FindChild("TopBar/Panel/TrinaryList/" + trinary.ToString());
				trarar.gameObject.SetActive(true);

				var toggle = trarar.GetComponent<Toggle>();
				toggle.onValueChanged.RemoveAllListeners();

				// Called inside the loop, so it runs once for each shown toggle with the same
				// value.
				OnTrinaryChanged((int)currentTrinary, Panel);

				var tnow = trinary;
				toggle.onValueChanged.AddListener((en) =>
				{
					if (en)
					{
						if (!enableButton) return;
						PlaySeTag("CateButton");
						// OnTrinaryChanged sets isOn from code; this check keeps those calls and a
						// reselect of the current character from restarting the mode.
						if (currentTrinary != tnow)
						{
							OnTrinaryChanged((int)tnow, Panel);
							if (Panel == Mode.StoryMain)
							{
								// From the story list, the root list is also reset so it
								// re-centres on the next visit.
								scrollPos[Mode.StoryRoot] = 0;
							}
							// Rebuilds the same mode for the new character, with its scroll reset
							// to be re-centred.
							StartCoroutine(ModeChange(Panel, true));
						}
					}
				});
			}
		}

		/// <summary>
		/// Trinaryの変更
		/// </summary>
		/// <param name="trinary"></param>
		private void OnTrinaryChanged(int trinary, Mode Panel)
		{
			currentTrinary = (Trinaries)(int)trinary;

			for (int i = 0; i < 5; i++)
			{
				string name = Enum.GetName(typeof(Trinaries), i);

				var obj = Prefab[Panel].FindChild("TopBar/Panel/TrinaryList/" + name);
				var toggle = obj.gameObject.GetComponent<Toggle>();
				UnityEngine.UI.Image bk = toggle.transform.FindChild("Background").GetComponent<UnityEngine.UI.Image>();
				if (name == Enum.GetName(typeof(Trinaries), (int)trinary))
				{
					bk.color = new Color(1.0f, 1.0f, 1.0f);
					toggle.isOn = true;
				}
				else
				{
					bk.color = new Color(0.655f, 0.655f, 0.655f);
				}
			}

			MyApplication.Instance.SetCurrentTrinary((int)trinary);

			if (scene.GetSceneName() != "Home")
			{
				TopBarSc.topBarChange((int)currentTrinary);
			}
			else 
			{
				HomeSceneBehaviour.TopBarSc.topBarChange( (int)currentTrinary );
			}
		}

		/// <summary>
		/// 画面内削除
		/// </summary>
		private void resetObject()
		{
			if (!resetobject)
			{
				var list = (new Mode[] { (Mode.StoryMain), (Mode.EventMain), (Mode.Episode), (Mode.SpecialBattle) });
				foreach (Mode n in list)
				{
					if (Prefab[n] != null)
					{
						Transform t = Prefab[n].FindChild("ScrollView/Viewport/ScrollContent");
						BaseScene.DestroyAllChildlen(t);
					}
				}

				resetobject = true;
			}
		}

		/// <summary>
		/// モード初期化＋プレハブ生成
		/// </summary>
		/// <param name="mode"></param>
		private void setCurrentMode(Mode targetmode, Mode? submode = null)
		{
			DestroyBoard();

			currentMode = targetmode;

			// New panels are moved this many places back from the end of the sibling list, one
			// fewer in the Home scene, so that many children stay in front of them.
			int buckCount = 8;
			if (scene.GetSceneName() == "Home") buckCount--;

			foreach (Mode m in Enum.GetValues(typeof(Mode)))
			{
				if (m == targetmode)
				{
					if (Prefab[m] == null)
					{
						Prefab[m] = Instantiate(Resources.Load<Transform>("UI/story/" + prefabNameDic[m]));
						Prefab[m].SetParent(this.gameObject.transform, false);
						Prefab[m].SetSiblingIndex(Prefab[m].GetSiblingIndex() - buckCount);
					}
					if (submode != null && Prefab[submode.Value] == null)
					{
						Prefab[submode.Value] = Instantiate(Resources.Load<Transform>("UI/story/" + prefabNameDic[submode.Value]));
						Prefab[submode.Value].SetParent(this.gameObject.transform, false);
						Prefab[submode.Value].SetSiblingIndex(Prefab[submode.Value].GetSiblingIndex() - buckCount);
					}
				}
				if (Prefab[m] != null)
				{
					Prefab[m].gameObject.SetActive(m == targetmode);
					setActiveButton(m, false);
				}
			}

			buttonSetup();
		}

		/// <summary>
		/// メインストーリートップのセットアップ
		/// </summary>
		public void SetupMainStory()
		{
			StartCoroutine(tutorial.TutorialStart(() =>
			{

			}, this.gameObject.transform.Find("Tu01"), "Tu01"));

			setCurrentMode(Mode.StoryRoot, Mode.StoryMain);
			resetObject();

			// Descending Order: roots with Order 1, 2 and 3 are listed as 3, 2, 1.
			IOrderedEnumerable<StoryRoot> rootlist = StoryRoot.All().Where(s => (s.Enable) && (s.StoryType == StoryType.StoryType)).OrderBy(s => -s.Order);
			StartCoroutine(setupRootStory(rootlist, Mode.StoryRoot, Mode.StoryMain));
		}

		/// <summary>
		/// A bound applies only when its string is exactly 19 characters long; an empty or
		/// other-length string leaves that side open. Both ends are inclusive, so a time equal to
		/// the start or end passes. DateTime.Parse uses the current culture and throws on a
		/// 19-character string it cannot read.
		/// </summary>
		private bool inSchedule(string stday, string enday)
		{
			if (Debug.isDebugBuild && AllInScadule)
			{
				return true;
			}

			DateTime now = StoryProgressCheck.Instance.TimeNow;

			if (!string.IsNullOrEmpty(stday) && stday.Length == 19)
			{
				if (now < DateTime.Parse(stday))
				{
					return false;
				}
			}

			if (!string.IsNullOrEmpty(enday) && enday.Length == 19)
			{
				if (now > DateTime.Parse(enday))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Parses the tag as a float and truncates it, so "12.0" becomes battle 12. Any exception,
		/// from parsing or the battle lookup, is logged and counts as a match, so the story stays
		/// listed.
		/// </summary>
		private bool isMatchWeekDay(string tag)
		{
			bool result;
			try
			{
				int ntag = (int)float.Parse(tag);
				var battle = Belririx.Masterdata.Battle.Battle.Get(TaggedInt32<Belririx.Masterdata.Battle.BattleTag>.Make(ntag));
				result = isMatchWeekDay(battle.Area);
			}
			catch
			{
				Debuglogger.LogError("無効なバトルタグです。" + tag);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Both always matches; any other value is shifted by five onto the area-type numbering, so
		/// a week value of 2 becomes area type 7.
		/// </summary>
		private bool isMatchWeekDay(WeekType wk)
		{
			if (wk == WeekType.Both)
			{
				return true;
			}
			else
			{
				Belririx.Masterdata.Battle.BattleAreaType check = (Belririx.Masterdata.Battle.BattleAreaType)((int)wk + 6 - 1); //デイリーの値から引っぱるため(値の都合)
				return isMatchWeekDay(check);
			}
		}

		/// <summary>
		/// Area types below 6 carry no weekday limit. Week1 to Week7 match Monday to Sunday of the
		/// server-side time, and any other value of 6 or more never matches.
		/// </summary>
		private bool isMatchWeekDay(Belririx.Masterdata.Battle.BattleAreaType btype)
		{
			if (((int)btype) < 6)
			{
				return true;
			}
			else
			{
				DateTime now = StoryProgressCheck.Instance.TimeNow;
				var dayOfWeek = now.DayOfWeek;

				if (dayOfWeek == DayOfWeek.Sunday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week7)
				{
					return true;
				}
				else if (dayOfWeek == DayOfWeek.Monday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week1)
				{
					return true;
				}
				else if (dayOfWeek == DayOfWeek.Tuesday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week2)
				{
					return true;
				}
				else if (dayOfWeek == DayOfWeek.Wednesday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week3)
				{
					return true;
				}
				else if (dayOfWeek == DayOfWeek.Thursday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week4)
				{
					return true;
				}
				else if (dayOfWeek == DayOfWeek.Friday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week5)
				{
					return true;
				}
				else if (dayOfWeek == DayOfWeek.Saturday && btype == Belririx.Masterdata.Battle.BattleAreaType.Week6)
				{
					return true;
				}

				return false;
			}
		}

		public void SetupEventQuest()
		{
			setCurrentMode(Mode.EventRoot, Mode.EventMain);

			// Event roots are every enabled non-story root that is inside its dates and allowed on
			// the current weekday.
			var rootlist = StoryRoot.All().Where(s => (s.Enable && s.StoryType != StoryType.StoryType && inSchedule(s.StartDate, s.EndDate) && isMatchWeekDay(s.WeekType))).OrderBy(s => -s.Order);
			StartCoroutine(setupRootStory(rootlist, Mode.EventRoot, Mode.EventMain));
		}

		//イベントデータ(オモイデ以外)を配置
		private void cellButtonMake(GameObject cell, Mode contentRoot, StoryRoot st, int[] enableCount, bool animeTf, bool disableOption)
		{
			StoryCellButton cellButton = cell.GetComponent<StoryCellButton>();
			cellButton.Setup(st, enableCount, animeTf, disableOption);

			if (!disableOption)
			{
				cellButton.OnClick = () =>
				{
					if (contentRoot == Mode.EventRoot)
					{
						// Clearing the target list's scroll makes it open centred on its first
						// enabled plate.
						scrollPos[Mode.EventMain] = 0;
					}
					else
					{
						scrollPos[Mode.StoryMain] = 0;
					}
					onClickRootCell(st);
				};
			}

			if (performChapterRoot != null && performChapterRoot.TagName == st.TagName)
			{
				performChapterRootPrefab = cellButton;
			}
		}

		/// <summary>
		/// Among all roots, finds the one with the highest Order that has an opened sub-story whose
		/// tag contains "anime_". Only subs for the current character or "all" count, and they must
		/// be inside their dates, with battles also on the right weekday. Example: opened anime
		/// subs under roots of Order 2 and 5 give 5. With lastSelectStory Order 7 the Order 5 root
		/// is returned; with Order 4, masterStory is returned. lastSelectStory must be set.
		/// </summary>
		private StoryRoot GetMaxEnableStory(StoryRoot masterStory)
		{
			var roots = StoryRoot.All();

			MainStory[] subA = MainStory.All();
			int heignOrder = 0;
			StoryRoot stone = masterStory;

			foreach (var story in roots)
			{
				var sbc = (from s in subA
				           where (s.RootTag == story.TagName)
				           && (s.Cid == "all" || s.Cid == System.Enum.GetName(typeof(Trinaries), currentTrinary).ToLower())
				           && inSchedule(s.StartDate, s.EndDate) && (s.StoryKind != StoryKind.Battle || isMatchWeekDay(s.TagName))
				           select s).OrderBy(s => -s.Order);

				foreach (var sb in sbc)
				{
					var sobjList = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.StoryType).Select(s => s.MainStory.Id.Get()).ToArray();
					var sobjbool = sobjList.Any(id => id == sb.Id.Get());
					if (sobjbool != false)
					{
						if (sb.TagName.Contains("anime_"))
						{
							// A strict comparison starting from 0, so a root with Order 0 or less
							// is never chosen.
							if (heignOrder < story.Order)
							{
								heignOrder = story.Order;
								stone = story;
							}
						}
					}
				}
			}

			if (lastSelectStory.Order > heignOrder)
			{
				return stone;
			}
			else
			{
				return masterStory;
			}
		}

		/// <summary>
		/// Reopens the screen the player last used: the list of lastStory when it is a story or
		/// quest root, otherwise the memory-style mode recorded in lastMode, otherwise the story
		/// root.
		/// </summary>
		public void SetupLast()
		{
			bool isSetupRoot = false;
			if (lastStory != null)
			{
				switch (lastStory.StoryType)
				{
					case StoryType.StoryType:
						// The story path passes through GetMaxEnableStory in ModeChange, so
						// lastSelectStory must point at this root.
						lastSelectStory = lastStory;
						currentMode = Mode.StoryMain;
						loadingMiniIconActive = false;
						StartCoroutine(ModeChange(Mode.StoryMain));
						break;

					case StoryType.QuestType:
						currentMode = Mode.EventMain;
						loadingMiniIconActive = false;
						// Quest lists reopen with the scroll reset and without the automatic info
						// window.
						StartCoroutine(ModeChange(Mode.EventMain, true, true));
						break;

					default:
						isSetupRoot = true;
						break;
				}
			}
			else
			{
				switch (lastMode)
				{
					case Mode.Episode:
						// nowMode is set first because changeOmoideStory ends with ModeChange on
						// nowMode.
						nowMode = Mode.Episode;
						StartCoroutine(changeOmoideStory());
						break;
					case Mode.SpecialBattle:
						nowMode = Mode.SpecialBattle;
						StartCoroutine(changeOmoideStory());
						break;
					default:
						isSetupRoot = true;
						break;
				}
			}

			if (isSetupRoot)
			{
				StartCoroutine(ModeChange(Mode.StoryRoot));
			}
		}

		/// <summary>
		/// オモイデ系トップへ
		/// </summary>
		public void SetupOmoideStory()
		{
			// Always opens on the Episode tab.
			nowMode = Mode.Episode;
			StartCoroutine(changeOmoideStory());
		}

		/// <summary>
		/// オモイデ系トップへ
		/// </summary>
		IEnumerator changeOmoideStory()
		{
			yield return new WaitForSeconds(0.1f);
			// Clearing lastStory makes a later SetupLast use lastMode and come back to this pair.
			lastStory = null;
			resetObject();

			setCurrentMode(Mode.Episode, Mode.SpecialBattle);

			int[] openSpcIds = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.SpecialType).Select(s => s.SpecialStory.Id.Get()).ToArray();
			int[] openEpiIds = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.EpisodeType).Select(s => s.EpisodeStory.Id.Get()).ToArray();

			// Both lists are built concurrently, each with the ids of its own opened story type.
			StartCoroutine(setupSubStoryList(MainStory.AllSpecialBattle(), "", Mode.SpecialBattle, openSpcIds));
			StartCoroutine(setupSubStoryList(MainStory.AllEpisodeStory(), "", Mode.Episode, openEpiIds));

			yield return ModeChange(nowMode);
		}

		/// <summary>
		/// ルート配下シナリオへ
		/// </summary>
		/// <param name="story"></param>
		private void SetupSub(StoryRoot story)
		{
			resetObject();

			var isMain = (story.StoryType == StoryType.StoryType);

			lastStory = story;
			lastChara = currentTrinary;

			// setCurrentMode overwrites this on the next line, so for event roots currentMode ends
			// as EventMain.
			currentMode = Mode.StoryMain;

			setCurrentMode(isMain ? Mode.StoryMain : Mode.EventMain);

			MainStory[] subA = null;
			Mode target;
			int[] openIds;
			if (isMain)
			{
				subA = MainStory.All();
				target = Mode.StoryMain;

				openIds = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.StoryType).Select(s => s.MainStory.Id.Get()).ToArray();

				// Only the text before the first ':' is shown; "Ch1:Title" shows "Ch1", and a name
				// without ':' is shown whole.
				string[] kara = story.StoryName.Split(':');
				Prefab[target].FindChild("Title_Main_No").GetComponent<Text>().text = kara[0];
			}
			else
			{
				subA = MainStory.AllEventQuest();
				target = Mode.EventMain;

				openIds = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.QuestType).Select(s => s.EventStory.Id.Get()).ToArray();
			}

			TrinaryButtonSetup(target);

			StartCoroutine(setupSubStoryList(subA, story.TagName, target, openIds));

		}//MEMBER FUNC.SetupSub (StoryRoot)

		/// <summary>
		/// A condition of 0 or one not found in master data always passes. Episode checks only Love
		/// conditions: CompareValue must not exceed the current character's Love2Level, so 3 passes
		/// at level 3. SpecialBattle checks only Item conditions: the player must own the item
		/// whose id equals CompareTarget. Any other mode fails.
		/// </summary>
		private bool isSpCond(int condInt, Mode mode)
		{
			if (condInt == 0)
			{
				return true;
			}

			Belririx.Masterdata.Story.Condition cond = Belririx.Masterdata.Story.Condition.Get(TaggedInt32<ConditionTag>.Make(condInt));
			if (cond == null)
			{
				return true;
			}

			switch (mode)
			{
				case Mode.Episode:
					{
						if (cond.ConditionType != Belririx.Masterdata.Story.ConditionType.Love)
						{
							return true;
						}

						var charaStatus = MyApplication.Instance.GetCharacterStatus(MyApplication.Instance.GetCurrentTrinaryName(99));
						if (float.Parse(cond.CompareValue) <= charaStatus.Love2Level)
						{
							return true;
						}

						return false;
					}
				case Mode.SpecialBattle:
					{
						if (cond.ConditionType != Belririx.Masterdata.Story.ConditionType.Item)
						{
							return true;
						}


						var userItemDataList = MyApplication.Instance.GetPlayerItemList();
						if (userItemDataList.Any(i => i.Item.Id.Get() == float.Parse(cond.CompareTarget)))
						{
							return true;
						}

						return false;
					}
				default:
					return false;
			}

		}

		/// <summary>
		/// After a 0.01 second wait, a stored position is restored as it is; an unset one is
		/// computed. With no enabled plate (-1) it goes to 0.990. Otherwise the first enabled row
		/// is centred: window 800, content 2000 and row 5 give 780 - 322 = 458, then (1200 - 458) /
		/// 1200 = 0.618. A result of exactly 0 counts as unset again next time.
		/// </summary>
		private IEnumerator scrollPosSet(Mode mode, int firstEnable, ScrollRect scrollview, System.Action onEnd = null)
		{
			yield return new WaitForSeconds(0.01f);

			if (scrollPos[mode] == 0)
			{
				if (firstEnable == -1)
				{
					scrollPos[mode] = 0.990f;
				}
				else
				{
					float obj_H = 156.0f;
					float waku_H = Prefab[mode].FindChild("ScrollView").GetComponent<RectTransform>().sizeDelta.y;

					float scroll_H = Prefab[mode].FindChild("ScrollView/Viewport/ScrollContent").GetComponent<RectTransform>().sizeDelta.y;

					float max_Y = Mathf.Clamp(scroll_H - waku_H, 0, 100000);
					float dist_Y = (obj_H * firstEnable);
					dist_Y -= (waku_H * 0.5f) - (obj_H * 0.5f);
					dist_Y = Mathf.Clamp(dist_Y, 0, max_Y);
					dist_Y = max_Y - dist_Y;

					if (max_Y != 0)
					{
						scrollPos[mode] = (dist_Y / max_Y);
					}
					else
					{
						scrollPos[mode] = 0;
					}
				}
			}

			scrollview.verticalNormalizedPosition = scrollPos[mode];

			if (onEnd != null)
			{
				onEnd();
			}
		}

		/// <summary>
		/// イラスト
		/// </summary>
		/// <param name="storyType"></param>
		/// <param name="sub"></param>
		/// <param name="obj"></param>
		/// <param name="openIds"></param>
		/// <param name="enable"></param>
		private void setPlateParameter(StoryType storyType, MainStory sub, GameObject obj, int[] openIds, Mode cententRoot, ScrollRect scrollview, bool enable)
		{
			Transform targ_BaseBase = obj.transform.FindChild("Base"); //キャラ外枠部分
			Transform targ_Detail = obj.transform.FindChild("IconPanel"); //キャラ詳細部分（主にアイコン類）
			Transform targ_Burn = obj.transform.FindChild("BurnIcon"); //フレイムアイコン
			Transform aaa_barack = obj.transform.FindChild("Panel_Under");
			Button reward_BtnObj = targ_Detail.FindChild("Reward/Battle").GetComponent<UnityEngine.UI.Button>();

			string subjectName = string.Empty;

			string[] sub_tagName = sub.TagName.Split('_');
			int sub_tagNo;
			// A Daydra tag with four '_' parts whose last part is a number below 100 uses the
			// "Sub" frame; for example "a_b_c_12" does, "a_b_c_150" does not.
			if (sub_tagName.Length == 4 && sub.StoryKind == StoryKind.Daydra && int.TryParse(sub_tagName[3], out sub_tagNo) && sub_tagNo < 100)
			{
				subjectName = "Sub";
			}

			Transform target_Messe = null;

			if (enable)
			{
				targ_BaseBase.FindChild("Gray").gameObject.SetActive(false);
				target_Messe = targ_BaseBase.FindChild(System.Enum.GetName(typeof(StoryKind), sub.StoryKind) + subjectName);
			}
			else//無効時(ロックマーク＆無機質)
			{
				target_Messe = targ_BaseBase.FindChild("Gray");
			}

			target_Messe.gameObject.SetActive(true);
			target_Messe.transform.Find("Icon").gameObject.SetActive(enable);

			target_Messe.transform.Find("IconDisable").gameObject.SetActive(!enable);
			targ_Detail.Find("Reward").gameObject.SetActive(enable);

			int progress = 0;

			//精霊　（外側装飾）  
			if (sub.StoryKind == StoryKind.Battle)
			{
				if (enable) //リリース開放時
				{
					TaggedInt32<Belririx.Masterdata.Battle.BattleTag> battleid = TaggedInt32<Belririx.Masterdata.Battle.BattleTag>.Make((int)float.Parse(sub.TagName));
					// Ascending stage number, so Property/Eelement1 shows the first stage's enemy
					// and ACT comes from the first stage's battle.
					var stages = Stage.All().Where((bs) => bs.Battle.Id == battleid).OrderBy((bs) => bs.StageNumber);

					Transform act = target_Messe.FindChild("ACT/Text_ACT");
					act.GetComponent<UnityEngine.UI.Text>().text = stages.ElementAt(0).Battle.Act.ToString();

					for (int i = 1; i <= stages.Count(); i++)
					{
						EmotionType EmotionSmt = stages.ElementAt(i - 1).Enemy.EmotionType; //精霊の属性・ポテンシャル識別

						//ポテンシャルアイコン
						string potentialName = string.Empty;

						switch (EmotionSmt)
						{
							case EmotionType.Ki://キ
								potentialName = "ki";
								break;

							case EmotionType.Do:
								potentialName = "do";
								break;

							case EmotionType.Ai:
								potentialName = "ai";
								break;

							case EmotionType.Raku:
								potentialName = "raku";
								break;

							default:
								return;
						}


						//対象装飾要素 Property/Eelement1 Property/Eelement2 Property/Eelement3
						UnityEngine.UI.Image potentialIcon = target_Messe.FindChild(string.Format("Property/Eelement{0}", i)).GetComponent<UnityEngine.UI.Image>();

						StartCoroutine(ResourcesLoadAsync(string.Format("Textures/Gacha/GachaCranGet_icon_{0}", potentialName), (t) =>
						{
							Texture2D potentialIconTexture = t as Texture2D;

							potentialIcon.sprite = Sprite.Create(potentialIconTexture, new Rect(0, 0, potentialIconTexture.width, potentialIconTexture.height), new Vector2(0, 0));

						}));
					}

					reward_BtnObj.onClick.RemoveAllListeners();
					reward_BtnObj.onClick.AddListener(() =>
					{
						if (!enableButton) return;
						PlaySeTag("DialogOpen");
						battleInfoClose = () =>
						{
							PlaySeTag("Cancel");
							battleInfoClose = null;
							StartCoroutine(closeBattleInfo());
						};

						// Resets the bundle loading counter before the acquisition panel is
						// filled.
						AssetBundleManager.AssetLoadingActiveCount = 0;
						PanelHosyu.gameObject.SetActive(true);
						progress = PanelBox.SetupAcquired(Belririx.Masterdata.Battle.Battle.Get(battleid));

						BaseScene.SetText(PanelHosyu.FindChild("Text_per"), progress.ToString());

						Button okBtn = PanelHosyu.FindChild("Button_OK").GetComponent<UnityEngine.UI.Button>();
						okBtn.onClick.RemoveAllListeners();
						okBtn.onClick.AddListener(() =>
						{
							battleInfoClose();
						});
					});
				}
			}
			else if (sub.StoryKind == StoryKind.Anime)//アニメーション外周装飾部分
			{
				JSONObject li = null;
				var TagName = sub.Ext1;
				// An empty Ext1 falls back to the "stream_010" title entry; a failed lookup is
				// logged and the labels are left unchanged.
				if (TagName == string.Empty)
				{
					TagName = "stream_010";
				}
				try
				{
					li = BranoTo.CharacterSettings.Instance.anime_titles[TagName].Obj;
				}
				catch
				{
					Debuglogger.LogError("アニメーションタグが未定義です:" + TagName);
				}

				if (li != null)
				{
					Text playTime = target_Messe.FindChild("PlayTime/Text_PlayTime").GetComponent<UnityEngine.UI.Text>();
					playTime.text = li["time"].Str;

					Text playSize = target_Messe.FindChild("Data_Capa/Text_Data").GetComponent<UnityEngine.UI.Text>();
					playSize.text = string.Format("{0}MB", li["mbmax"].Str);
				}
			} //else if (sub.StoryKind == StoryKind.Anime)

			bool newView = false;
			if (enable)
			{
				var masterStory = Belririx.GameServer.Instance.OpendStories.First(os => os.StoryType == storyType && os.Id() == sub.Id.Get());
				if (masterStory != null)
				{
					newView = masterStory.Cleared.Value == 0;
				}
			}

			bool ClearCount = false;
			// Uncleared enabled stories show the new mark, except those under a tutorial root. The
			// cleared check runs only in the else branch, so only its result marks the reward as
			// already obtained.
			if (newView == true && enable != false && !sub.RootTag.Contains("tutorial"))
			{
				targ_Detail.FindChild("NewIcon").gameObject.SetActive(true);
			}
			else if (enable)
			{
				var master = Belririx.GameServer.Instance.OpendStories.First(os => os.StoryType == storyType && os.Id() == sub.Id.Get());
				ClearCount = master.Cleared.Value > 0;
			}

			//日付表示設定
			if (sub.StoryKind == StoryKind.Daydra || sub.StoryKind == StoryKind.Himegoto)
			{
				Text dateText = targ_BaseBase.FindChild(System.Enum.GetName(typeof(StoryKind), sub.StoryKind) + "/Date").GetComponent<UnityEngine.UI.Text>();
				dateText.text = sub.Ext1;
			}

			//ボード題名系＆サブ題
			BaseScene.SetText(target_Messe.FindChild("Title"), sub.Title);

			if (enable)
			{
				BaseScene.SetText(target_Messe.FindChild("SubTitle"), sub.SubTitle);
			}
			else
			{
				BaseScene.SetText(target_Messe.FindChild("Joken/Text_Joken"), sub.Condition);
			}

			UnityEngine.UI.Image faceImage = targ_Detail.FindChild("FaceIcon/Image").GetComponent<UnityEngine.UI.Image>();

			if (sub.StoryKind == StoryKind.Battle)
			{
				TaggedInt32<Belririx.Masterdata.Battle.BattleTag> battleid = TaggedInt32<Belririx.Masterdata.Battle.BattleTag>.Make((int)float.Parse(sub.TagName));
				// Descending stage number, so the face shows the enemy of the last stage.
				var stages = Stage.All().Where((bs) => bs.Battle.Id == battleid).OrderBy((bs) => -bs.StageNumber);

				if (stages.Count() > 0)
				{
					int iconId = stages.ElementAt(0).Enemy.IconId;
					faceImage.sprite = KuranIcon.LoadClanIcon(iconId);
				}
			} //if (sub.StoryKind == StoryKind.Battle)
			else if (sub.FaceIcon != string.Empty)
			{
				StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/CharaIcon/StorySumbnail/" + sub.FaceIcon, (s2) =>
				{
					faceImage.sprite = s2;
				}, false, true, 10));
			}

			else
			{
				Debuglogger.Log(string.Format("FaceIconに入力がありません。Title：{0}", sub.Title));
			}

			if (!enable)
			{
				faceImage.color = new Color32(128, 128, 128, 255);
			}
			else
			{
				faceImage.color = new Color32(255, 255, 255, 255);
			}
			//報酬アイコン
			if (enable)
			{
				StartCoroutine(SetRewardIcon(sub, targ_Detail, ClearCount));
			}

			//ボードが押された際の処理
			Button playBtn = obj.GetComponent<Button>();
			playBtn.onClick.RemoveAllListeners();

			MainStory s = sub;
			if (enable)
			{
				playBtn.onClick.AddListener(() =>
				{
					if (!enableButton) return;

					enableButton = false;
					// The current scroll is saved so the list reopens at the same place.
					scrollPos[cententRoot] = scrollview.verticalNormalizedPosition;

					if (OnSelectMainStory != null)
					{
						string no = "の";
						if (s.Cid == "all")
						{
							no = string.Empty;
						}

						string msg = string.Format( 
							"<size=24>{0}{1}{2}\n<color=green>【{3}】</color>を\n実行します。よろしいですか？</size>"
							, fullname[s.Cid]
							, no
							, kindname[s.StoryKind]
							, s.SubTitle
						);

						// Closing the dialog turns the buttons back on; OK turns them off again
						// until OnSelectMainStory calls back.
						DrawDialogMassage(msg, Dialog.Kind.OkCancel, "Dialog_Information", "DialogOpen", null, () =>
						{
							enableButton = true;
						});
						dialogWindow.SetOkEvent(() =>//OKボタン
						{
							enableButton = false;
							var filterType = (nowMode == Mode.EventMain) ? "event" : "story";

							OnSelectMainStory(s, filterType, () =>
							{
								enableButton = true;
							});
						});
						dialogWindow.SetCancelEvent(() =>//NGボタン
						{
							PlaySeTag("Cancel");
						});

					}
				});
			}
		}

		/// <summary>
		/// 画像ロード(ダウンロード等はしない)
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		private IEnumerator ResourcesLoadAsync(string filename, System.Action<UnityEngine.Object> onEnd = null)
		{
			ResourceRequest resReq = Resources.LoadAsync(filename);
			while (!resReq.isDone)
			{
				yield return null;
			}
			if (onEnd != null)
			{
				onEnd(resReq.asset);
			}
		}

		private void onClickRootCell(StoryRoot story)
		{
			PlaySeTag("SelScenario");
			lastSelectStory = story;
			lastStory = story;

			// The list mode is chosen from the root mode the cell was clicked in; in other modes
			// nothing is opened.
			if (nowMode == Mode.StoryRoot)
			{
				StartCoroutine(ModeChange(Mode.StoryMain));
			}
			else if (nowMode == Mode.EventRoot)
			{
				StartCoroutine(ModeChange(Mode.EventMain));
			}
		}

		/// <summary>
		/// Battle plates show their reward button and make the Reward image fully transparent.
		/// Other plates get an Image_BOX: standard reward types are drawn from the id and value,
		/// the two player-flag types from a texture, and any other or missing type hides Reward.
		/// </summary>
		private IEnumerator SetRewardIcon(MainStory sub, Transform panel, bool alreadyget)
		{
			if (sub.StoryKind == StoryKind.Battle)
			{
				panel.FindChild("Reward/Battle").gameObject.SetActive(true);

				UnityEngine.UI.Image rewardImage = panel.FindChild("Reward").GetComponent<UnityEngine.UI.Image>();
				Color color = rewardImage.color;
				color.a = 0;
				rewardImage.color = color;

				yield break;
			}

			RewardType rewardType = RewardType.Clan;
			Transform content = panel.FindChild("Reward/ImageBOX");

			//Image_BOX呼び出し
			ResourceRequest resReq = Resources.LoadAsync("UI/Battle/Image_BOX_NB");
			while (!resReq.isDone)
			{
				yield return null;
			}

			GameObject imgBox = Instantiate(resReq.asset) as GameObject;
			imgBox.transform.SetParent(content, false);

			//スケール調整・位置調整
			imgBox.transform.localScale = new Vector3(1, 1, 1);
			imgBox.transform.localPosition = Vector3.zero;

			Image_BOX imageBox = imgBox.GetComponent<Image_BOX>();

			if (alreadyget)
			{
				imageBox.transform.FindChild("Already_Get").gameObject.SetActive(true);
			}

			int id = 0;
			int value = 0;

			Transform item = imgBox.transform.FindChild("Item");
			UnityEngine.UI.Image itemImage = item.FindChild("ItemImage").GetComponent<UnityEngine.UI.Image>();

			if (sub.RewardType.HasValue)
			{
				switch (sub.RewardType.Value)
				{
					case RewardType.Clan:
					case RewardType.Item:
					case RewardType.GachaTicket:
					case RewardType.Jewel:
					case RewardType.Costume:
					case RewardType.Candy:
						rewardType = sub.RewardType.Value;
						break;

					case RewardType.PlayerFlagSet:
					case RewardType.PlayerFlagAdd:
						yield return setTex(item, itemImage, sub, imageBox);
						yield break;

					default:
						panel.FindChild("Reward").gameObject.SetActive(false);
						yield break;
				}
			}
			else
			{
				panel.FindChild("Reward").gameObject.SetActive(false);
				yield break;
			}

			id = GetRewardId(sub);
			value = GetRewardValue(sub);
			// A value of 0 leaves the box as instantiated, without Clear or Setup.
			if (value != 0)
			{
				imageBox.Clear();
				imageBox.Setup(rewardType, id, value, true, true);
			}

			if (alreadyget)
			{
				imageBox.transform.FindChild("Already_Get").gameObject.SetActive(true);
			}

		}

		/// <summary>
		/// Loads the reward icon from Textures/Icon/Reward; if it is missing, the miss is logged
		/// and the box is left as it is. Otherwise the item count is hidden and "X n" is shown with
		/// the reward value.
		/// </summary>
		private IEnumerator setTex(Transform item, UnityEngine.UI.Image itemImage, MainStory sub, Image_BOX imageBox)
		{
			ResourceRequest resReq = Resources.LoadAsync("Textures/Icon/Reward/" + sub.RewardIcon);
			while (!resReq.isDone)
			{
				yield return null;
			}
			Texture2D tex = resReq.asset as Texture2D;
			if (tex == null)
			{
				Debuglogger.Log(string.Format("RewardIconが見つかりませんでした。:Textures/Icon/Reward/{0}", sub.RewardIcon));
				yield break;
			}
			itemImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2());

			item.FindChild("ItemCount").gameObject.SetActive(false);
			var countTxt = imageBox.transform.FindChild("CountText").GetComponent<UnityEngine.UI.Text>();
			countTxt.text = string.Format("X {0}", GetRewardValue(sub));
			countTxt.gameObject.SetActive(true);

			item.gameObject.SetActive(true);
		}

		/// <summary>
		/// Parses as float and truncates, so "3.0" gives 3; a null id gives 0, and text that cannot
		/// be parsed throws.
		/// </summary>
		private int GetRewardId(MainStory sub)
		{
			float result = 0.0f;

			if (sub.RewardId != null)
			{
				result = float.Parse(sub.RewardId);
			}

			return (int)result;
		}

		private int GetRewardValue(MainStory sub)
		{
			float result = 0.0f;

			// Parsed through ToString, then truncated like GetRewardId.
			if (sub.RewardValue != null)
			{
				result = float.Parse(sub.RewardValue.ToString());
			}

			return (int)result;
		}

		/// <summary>
		/// ダイアログ表示処理
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="kind"></param>
		private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, System.Action onClose = null)
		{
			dialogWindow = this.gameObject.AddComponent<Dialog>();
			dialogWindow.Make(kind, prefab, "", msg, setag, OptionParam);
			dialogWindow.OnCloseWindow = onClose;
		}

		/// <summary>
		/// バトル情報パネルを閉じる
		/// </summary>
		private IEnumerator closeBattleInfo()
		{
			// Pending loads are cancelled before the panel is hidden.
			yield return AssetBundleManager.AllLoadingCancel(LoadingSmall);

			PanelHosyu.gameObject.SetActive(false);
		}

		private int GetJewelNum()
		{
			return MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel;
		}

		/// <summary>
		/// Looks for a chapter to jump to after storyTag. It takes the root that follows the tag
		/// among enabled story roots in ascending Order; for Orders 1, 2 and 3, the tag of 2 gives
		/// 3. If the tag is not found or is the last root, it returns false. Otherwise the first
		/// sub of that root for the current character that is in its dates and has "anime_" in its
		/// tag decides the result: when it is opened, both chapter fields are set and true is
		/// returned.
		/// </summary>
		private bool getNextMainStoryStatus(string storyTag)
		{
			// Both fields are cleared first, so any false result leaves no chapter jump pending.
			performChapterSub = null;
			performChapterRoot = null;

			Debuglogger.Log( "######SET1 : " + storyTag );

			StoryRoot[] roots = StoryRoot.All();
			var rootlist = roots.Where( s => ( s.Enable && s.StoryType == StoryType.StoryType ) ).OrderBy( s => s.Order );

			bool chapterFlag = false;
			StoryRoot rootStory = null;
			foreach( StoryRoot story in rootlist )
			{
				if( chapterFlag )
				{
					rootStory = story;
					Debuglogger.Log( "######SET2 : " + rootStory.TagName );
					break;
				}

				if( story.TagName == storyTag )
				{
					chapterFlag = true;
				}
			}

			if( rootStory == null )
			{
				return false;
			}

			Debuglogger.Log( "######SET3 : " );

			MainStory[] subA = MainStory.All();

			var sbc = from s in subA where (s.RootTag == rootStory.TagName) && (s.Cid == System.Enum.GetName(typeof(Trinaries), currentTrinary).ToLower()) && inSchedule(s.StartDate, s.EndDate) && s.TagName.Contains("anime_") select s;

			foreach( MainStory sub in sbc )
			{
				var sobjList = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == StoryType.StoryType).Select(s => s.MainStory.Id.Get()).ToArray();
				bool sobjbool = sobjList.Any(id => id == sub.Id.Get());

				Debuglogger.Log( "######REW : " + rootStory.TagName + "/" + sobjbool );

				if( sobjbool )
				{
					performChapterSub = sub;
				}

				if( sobjbool )
				{
					performChapterRoot = rootStory;
				}

				return sobjbool;
			}

			return false;
		}
	}
}
