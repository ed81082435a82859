/*
 * Builds a scrollable list of anime chapters from the AnimeInfo data and a character picker for
 * the chapter the player taps. Make reads each character's chapter id and stores the close
 * callbacks. OnStart loads the anime info and clones one button per active stream entry.
 * DrawChapter then switches the panel to its anime layout and wires each button. Picking a
 * character writes WatchAnimeSceneBehaviour's static fields and calls OnClose, which slides the
 * panel up before running the callbacks. The hard button action is stashed in DrawChapter and
 * onClickChapterButton, and each stash is undone by a matching prevHardButton call.
 */
using System;
using System.Collections.Generic;
using BranoTo;
using Belririx.Api;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Shand;
using Belririx.Api.Models.Character;
using Object = UnityEngine.Texture2D;
using Belririx.Api.Models.Item;
using LitJson;

/// <summary>
/// アニメ選択ウィンドウ
/// </summary>
namespace CommonWindow
{
	class AnimeSelectWindow : Window
	{
		/// <summary>
		/// Only Anime and AnimeCompleted are assigned in this class; any other kind would draw the
		/// yet image in DrawChapterButtonImage.
		/// </summary>
		private enum ChapterKind
		{
			Normal,
			Complete,
			New,
			Yet,
			Anime,
			AnimeCompleted,
		}

		/// <summary>コールバック</summary>
		public System.Action OnCloseCB = null;
		/// <summary>
		/// Runs as soon as OnClose starts, before the slide-up animation; OnCloseCB runs only after
		/// the animation finishes.
		/// </summary>
		public System.Action OnCloseCBBeforeWindowAnimation = null;
		/// <summary>
		/// Must be assigned before the back button is pressed, since DrawChapter's back handler
		/// invokes it directly.
		/// </summary>
		public System.Action OnBackCB = null;

		/// <summary>下から上へのアニメーション</summary>
		private EasingVector3 BottomToTopAnimation = null;

		private List<string> trinaryList = new List<string> { "tsubame", "ayami", "gabriella", "miyabi" , "kagura"};
		/// <summary>
		/// Static so the list's scroll position carries over to the next window instance; it is
		/// saved on a chapter click and restored after OnStart builds the list.
		/// </summary>
		private static float scrollPosSave = 0f;

		private int trinaryCount = 4;
		private int maxChapter = 1;
		/// <summary>
		/// Chapter ids of the first five character objects, in the order GetCharacterObjects
		/// returns them.
		/// </summary>
		private int[] trinaryChapter = new int[5];
		/// <summary>
		/// Set together with nowChara when a character is picked.
		/// </summary>
		public int nowChapter = 1;
		private int SelectChapterNo = 0;
		private int SelectCharaNo = 0;
		public int nowChara = 0;
		/// <summary>
		/// Installed as the hard button action once a character has been picked.
		/// </summary>
		public System.Action onEnd = null;
		
		

		public override string GetWindowName() { return "ChapterSelectWindow"; }


		/// <summary>
		/// Reads each character's chapter id to fill trinaryChapter and maxChapter, which is at
		/// least 1, then stores both close callbacks. If reading fails, the callbacks are stored
		/// first so that the immediate OnClose can call them, and error 400 is shown.
		/// </summary>
		public void Make(System.Action close, System.Action closeCBBeforeWindowAnimation)
		{
			maxChapter = 1;
			try
			{
				int trinaryNo = 0;
				foreach ( CharacterObject chrObj in MyApplication.Instance.GetCharacterObjects() ) {
					int chapterId = chrObj.Chapter.Id.Get();
					// Keeps writes inside the five-slot array when there are more than five
					// characters.
					if ( trinaryNo < 5) {
						trinaryChapter[trinaryNo] = chapterId;
					}
					UnityEngine.Debug.Log ( string.Format ( "★chapterId:{0} ★Trinary:{1}", chapterId, chrObj.Character.Cid ) );
					if (chapterId > maxChapter) {
						maxChapter = chapterId;
					}
					trinaryNo++;
				}

				OnCloseCB = close;
				OnCloseCBBeforeWindowAnimation = closeCBBeforeWindowAnimation;
			}
			catch (System.Exception)
			{
				OnCloseCB = close;
				OnCloseCBBeforeWindowAnimation = closeCBBeforeWindowAnimation;
				GetSceneBehaviour<BaseScene>().ShowErrorDialog("アニメデータの取得に失敗しました。\n<size=20>(GetChapter Failed.)</size>", 400);
				OnClose();	// 直接閉じる
			}

			updateCurrentChapterNumber();
		}


		protected override void OnStart()
		{
			int chapter = 1;
			// The list is built inside the load callback, so it exists only once the anime info is
			// available; on failure error 401 is shown and nothing is built.
			StartCoroutine ( Entity.AnimeInfo.Load ( delegate(bool success) {
                
				if ( !success ) {
					BaseScene.GetBaseScene().ShowErrorDialog("アニメデータの取得に失敗しました。\n<size=20>(GetAnimeData Failed.)</size>", 401);
					return;
				} 

				// Walks the stream keys in steps of ten: chapter 3 reads "stream_030". The first
				// missing or inactive entry stops the loop, so chapters after a gap are never
				// listed.
				while (true) {
					JsonData chapData = Entity.AnimeInfo.Get(string.Format("stream_{0:000}", chapter * 10));
					// The null test runs before the "activate" field is read, so a missing entry
					// ends the loop like an inactive one.
					if ( chapData == null || (string)chapData["activate"] == "False") {
						break;
					}
					
					Transform parentContents = GetPanel("Panel").FindChild("ChapterBaseImage/Scroll View/Contents");
					object origContents;
					string origName;
					// trinaryCount is 4 here, so the ChapterButton4 template is the one cloned.
					if ( trinaryCount < 5) {
						origName = "ChapterButton4";
						origContents = parentContents.FindChild(origName);
					} else {
						origName = "ChapterButton5";
						origContents = parentContents.FindChild(origName);
					}
					
					Transform chapterContents = (Transform)Instantiate((Transform)origContents);
					// DrawChapter finds each button by this name, for example ChapterButton4_03.
					chapterContents.name = string.Format ( "{0}_{1:00}", origName, chapter);
					chapterContents.SetParent(parentContents);
					chapterContents.gameObject.SetActive(true);
					// Resets the clone to unit scale after it is reparented under the scroll
					// contents.
					chapterContents.localScale = new Vector3 (1, 1, 1);

					MakeChapterBoard("AnimeNormalImage", chapterContents, chapData);
					MakeChapterBoard("AnimeCompleteImage", chapterContents, chapData);

					chapter++;
				}
                
				// The saved position is restored only after the clones exist, so it applies to the
				// full list.
				ScrollRect scrollRect = GetPanel("Panel").Find("ChapterBaseImage/Scroll View").GetComponent<ScrollRect>();
				scrollRect.verticalNormalizedPosition = scrollPosSave;


				PlaySeTag("ChapterWindowOpen");
				ADVCmds.GetInstance().PauseScript(true);
				DrawChapter();
			}));
		}

		private void MakeChapterBoard(string tabname, Transform ChapBtn, JsonData chapData) {
			// The chapter number is parsed and zero-padded, so "7" becomes "07"; a non-numeric
			// value makes int.Parse throw.
			ChapBtn.Find (tabname + "/Text_Chapter").GetComponent<Text>().text = string.Format ("{0:00}", int.Parse((string)chapData["chapter"]));
			ChapBtn.Find (tabname + "/Text_Date").GetComponent<Text>().text = (string)chapData["date"];
			ChapBtn.Find (tabname + "/Text_Title").GetComponent<Text>().text = (string)chapData["ChapTitle"];
			ChapBtn.Find (tabname + "/Text_mvTitle").GetComponent<Text>().text = (string)chapData["mvTitle"];
			// Turns the literal backslash-n sequences in the data into real line breaks.
			ChapBtn.Find (tabname + "/Text_Caption").GetComponent<Text>().text = ((string)chapData["caption"]).Replace("\\n", "\n");
                
			Image AnimPic = ChapBtn.Find ( tabname + "/Pic_Anime_Mask/Pic_Anime" ).GetComponent<Image>();
			// The thumbnail arrives later through a coroutine, and the sprite is set only when the
			// download callback fires.
			StartCoroutine ( AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/AnimeSumbnail/" + chapData["pic"] + ".png", delegate (Sprite s) {
				AnimPic.sprite = s;
			}));
		}


		protected override void OnUpdate()
		{
			// アニメーション
			if (BottomToTopAnimation != null) {
				// Advances the close animation by the frame time while one is running; OnClose
				// creates it, and its finish event clears it.
				this.GetPanel("Panel").transform.localPosition = BottomToTopAnimation.UpdateValue(Time.deltaTime);
			}
		}

		/// <summary>
		/// Scans the player's items for id 2000 plus the chapter, so chapter 3 needs item 2003; it
		/// returns on the first match.
		/// </summary>
		bool isWithCharaPermit(int chapter) {

			ItemObject[] items = MyApplication.Instance.GetPlayerItemList();
			
			foreach( ItemObject temp in items ) {
				if ( temp.Item.Id.Get() == 2000 + chapter ) {
					return true;
				}
			}
			
			return false;
		}
        
		/// <summary>
		/// Hides the chapter-mode widgets, shows the anime header, background and back button, and
		/// installs the back and return handlers. It then walks the cloned buttons in number order
		/// until a name is not found.
		/// </summary>
		public void DrawChapter ()
		{
			Transform ch_5 = GetPanel("Panel").FindChild("CharaIcon4");
			ch_5.gameObject.SetActive(false);
			ch_5 = GetPanel("Panel").FindChild("CharaIcon5");
			ch_5.gameObject.SetActive(false);

			Transform ch_6 = GetPanel("Panel").FindChild("Chapter_InOut");
			ch_6.gameObject.SetActive(false);
			Transform ch_7 = GetPanel("Panel").FindChild("ChapterMenu");
			ch_7.gameObject.SetActive(false);
			Transform ch_8 = GetPanel("Panel").FindChild("AnimeHeader");
			ch_8.gameObject.SetActive(true);
			Transform ch_9 = GetPanel("Panel").FindChild("ChapterBaseImage/AnimeBackground");
			ch_9.gameObject.SetActive(true);
			Transform ch_10 = GetPanel("Panel").FindChild("BackButton");
			ch_10.gameObject.SetActive(true);

			// The matching restore happens in the back handler, or in onClickCharaOKButton's
			// second prevHardButton call.
			BaseScene.StashHardButton();

			System.Action backCB = new System.Action ( () =>  {
				OnBackCB.Invoke();
				BaseScene.prevHardButton();
			});
			SetButtonEvent("BackButton", backCB );
			BaseScene.HardButtonAction = backCB;

			SetButtonEvent("ReturnButton", () => {
				OnCloseCB.Invoke();
			});

			int chapterNo = 1;
			while (true) {
				Transform chapterBtn;
				if ( trinaryCount < 5) {
					chapterBtn = GetPanel("Panel").FindChild(string.Format("ChapterBaseImage/Scroll View/Contents/ChapterButton4_{0:00}", chapterNo));
				} else {
					chapterBtn = GetPanel("Panel").FindChild(string.Format("ChapterBaseImage/Scroll View/Contents/ChapterButton5_{0:00}", chapterNo));
				}
				if (chapterBtn == null) {
					// リストなくなったら終了
					break;
				}

				ChapterKind chapterKind = ChapterKind.Anime;
				if ( isWithCharaPermit( chapterNo ) ) {
					chapterKind = ChapterKind.AnimeCompleted;
				}

				DrawChapterButtonImage(chapterBtn, chapterKind , chapterNo);

				Button btn = chapterBtn.GetComponent<Button>();
				// Clearing first keeps listeners from stacking if DrawChapter runs again.
				btn.onClick.RemoveAllListeners();
				// A copy is taken each pass because chapterNo is shared by the whole loop; without
				// the copy, every click would see its final value.
				int selected = chapterNo;
				btn.onClick.AddListener(() => {
					PlayVoiceRandomChr("sys_anime_chara");
					ScrollRect scrollRect = GetPanel("Panel").Find("ChapterBaseImage/Scroll View").GetComponent<ScrollRect>();
					// Saves the scroll position before the picker opens, so the list reopens at
					// the same place.
					scrollPosSave = scrollRect.verticalNormalizedPosition;
					onClickChapterButton(selected);
				});
				chapterNo++;
			}
		}

		/// <summary>
		/// Looks up the chapter's titles, fills the character picker and shows it. With the permit
		/// item, all six buttons CH00–CH05 get handlers; without it, only CH00 gets one, and
		/// CH01–CH05 are made non-interactable and covered by their Disable overlays.
		/// </summary>
		private void onClickChapterButton(int n)
		{
			PlaySeTag ("ChapterBtn");

			SelectChapterNo = n;
			JsonData chapData = Entity.AnimeInfo.Get( string.Format("stream_{0:000}", n * 10));
			string animeTitle = (string)chapData["mvTitle"];
			string chapTitle = (string)chapData["ChapTitle"];
			Transform ch_Back = GetPanel("CharaSelectWindow/Panel/Buttons/CancelButton");
			Button ch_Back_btn = ch_Back.GetComponent<Button>();
			ch_Back_btn.onClick.RemoveAllListeners();
			ch_Back_btn.onClick.AddListener(() => onClickCharaCancelButton());
			GetPanel("CharaSelectWindow/Panel/ChapterText").GetComponent<Text>().text = string.Format ( "{0}\n【{1}】", animeTitle, chapTitle);

			// While the picker is open, the hard button cancels it, and onClickCharaCancelButton
			// restores the previous action.
			BaseScene.StashHardButton();
			BaseScene.HardButtonAction = onClickCharaCancelButton;

			if ( isWithCharaPermit( n ) ) {
				for ( int i = 0; i < 6; i++ ) {
					Transform ch_btn = GetPanel(string.Format("CharaSelectWindow/Panel/Charas/CH0{0}",i));
					Button chr_btn = ch_btn.GetComponent<Button>();
					int selected = i;
					chr_btn.onClick.RemoveAllListeners();
					chr_btn.onClick.AddListener(() => onClickCharaOKButton(selected));
					GetPanel(string.Format("CharaSelectWindow/Panel/Charas/CH0{0}",i)).GetComponent<Button>().interactable = true;
					
					// Only CH01–CH05 have their Disable overlay toggled; CH00's is left as it is.
					if ( i > 0 ) {
						GetPanel(string.Format("CharaSelectWindow/Panel/Charas/CH0{0}/Disable",i)).gameObject.SetActive(false);	
					}
				}
			} else {
				for ( int i = 0; i < 5; i++ ) {
					GetPanel(string.Format("CharaSelectWindow/Panel/Charas/CH0{0}",i+1)).GetComponent<Button>().interactable = false;
					GetPanel(string.Format("CharaSelectWindow/Panel/Charas/CH0{0}/Disable",i+1)).gameObject.SetActive(true);	
				}
				
				Transform ch_00_btn = GetPanel("CharaSelectWindow/Panel/Charas/CH00");
				Button ch_00 = ch_00_btn.GetComponent<Button>();
				ch_00.onClick.RemoveAllListeners();
				ch_00.onClick.AddListener(() => onClickCharaOKButton(0));
			}

			GetPanel ( "CharaSelectWindow" ).gameObject.SetActive (true);
		}

		private void updateCurrentChapterNumber()
		{
		}

		private void EraseChapterButtonImage(Transform normalImg, Transform animeImg , Transform yetImg)
		{
			normalImg.gameObject.SetActive(false);
			animeImg.gameObject.SetActive(false);
			yetImg.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hides all three image variants and then shows one of them: Anime uses the normal image,
		/// AnimeCompleted the complete image and any other kind the yet image. All ch01–ch04 line
		/// markers are then hidden.
		/// </summary>
		private void DrawChapterButtonImage(Transform btn, ChapterKind kind , int chapter)
		{
			Transform normalImg = btn.FindChild("AnimeNormalImage");
			Transform completeImg = btn.FindChild("AnimeCompleteImage");
			Transform yetImg = btn.FindChild("ChapterYetImage");
			EraseChapterButtonImage(normalImg, completeImg, yetImg);

			var drawImg = normalImg;
			switch (kind)
			{
			case ChapterKind.Anime:
				break;
			case ChapterKind.AnimeCompleted:
				drawImg = completeImg;
				break;
			default:
				drawImg = yetImg;
				break;
			}
			drawImg.gameObject.SetActive(true);

			for (int i = 0; i < 4; i++ ) {
				btn.FindChild(string.Format("ch{0:00}", i+1) + "/NormalLine").gameObject.SetActive(false);
				btn.FindChild(string.Format("ch{0:00}", i+1) + "/CompleteLine").gameObject.SetActive(false);
				btn.FindChild(string.Format("ch{0:00}", i+1) + "/YetLine").gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Resumes the script, records the contents' world Y for WatchAnimeSceneBehaviour and
		/// slides the panel from its current position to local y 1280 over one second. Closing,
		/// OnCloseCB and the chapter-window flag wait for the animation's finish event.
		/// </summary>
		private void OnClose()
		{
			ADVCmds.GetInstance().PauseScript(false);

			float y1 = this.GetPanel("Panel").Find("ChapterBaseImage/Scroll View/Contents").position.y;
			WatchAnimeSceneBehaviour.scrollY = y1;

			Vector3 begin = GetPanel("Panel").transform.localPosition;
			Vector3 end = begin;
			end.y = 1280;
			BottomToTopAnimation = new EasingVector3();

			if (OnCloseCBBeforeWindowAnimation != null)
			{
				OnCloseCBBeforeWindowAnimation();
			}

			BottomToTopAnimation.SetFinishEvent(() =>
			{
				BottomToTopAnimation = null;
				Close();
				if (OnCloseCB != null)
				{
					OnCloseCB();
				}

				MyApplication.Instance.SetIsChapterWindow(Window.OpenAnimationType.LeftToRight);
			});

			BottomToTopAnimation.Start(EasingPattern.CircularOut, 1.0f, begin, end);
		}

		private void onClickCharaCancelButton() {
			PlaySeTag("Cancel");

			BaseScene.prevHardButton();
			GetPanel ( "CharaSelectWindow" ).gameObject.SetActive (false);
		}

		/// <summary>
		/// Records the pick, hides the picker and closes the window. Character 0 leaves the
		/// fullscreen button enabled; any other character disables it.
		/// </summary>
		private void onClickCharaOKButton(int n) {
			PlaySeTag("CharaBtn");

			SelectCharaNo = n;

			WatchAnimeSceneBehaviour.PlayVideoCharacterId = n;
			GetPanel ( "CharaSelectWindow" ).gameObject.SetActive (false);
			BaseScene.prevHardButton();
			
			// This second restore pairs with the stash made in DrawChapter, after which onEnd
			// becomes the hard button action.
			BaseScene.prevHardButton();
			BaseScene.HardButtonAction = onEnd;

			nowChapter = SelectChapterNo;
			nowChara = n;

			if (n == 0) {
				WatchAnimeSceneBehaviour.disableFullscreenButton = false;
			} else {
				WatchAnimeSceneBehaviour.disableFullscreenButton = true;
			}
			
			OnClose();
		}
	}
}
