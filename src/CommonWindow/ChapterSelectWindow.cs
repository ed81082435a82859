/*
 * Builds a chapter list from the AnimeInfo stream entries, styles each chapter as normal, new or
 * not-yet, and lets the player set the current chapter. Make reads each character's chapter id
 * into trinaryChapter and maxChapter and wires Chapter_InOut to close the window. OnStart loads
 * the data, clones one button per active entry and calls DrawChapter, which reads those two fields
 * to decide each button's look and whether it is clickable. Choosing a chapter stores it through
 * MyApplication, refreshes the label and slides the window away.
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
using System.Linq;
using Object = UnityEngine.Texture2D;

using LitJson;

/// <summary>
/// 漫才選択ウィンドウ
/// </summary>
namespace CommonWindow
{
	class ChapterSelectWindow : Window
	{
		/// <summary>
		/// DrawChapter only ever picks Normal, New or Yet; Complete is not chosen here.
		/// </summary>
		private enum ChapterKind
		{
			Normal,
			Complete,
			New,
			Yet,
		}

		/// <summary>コールバック</summary>
		System.Action onClose = null;

		/// <summary>下から上へのアニメーション</summary>
		private EasingVector3 BottomToTopAnimation = null;

		private List<string> trinaryList = new List<string> { "tsubame", "ayami", "gabriella", "miyabi" , "kagura"};

		private int trinaryCount = 4;
		private int maxChapter = 1;
		/// <summary>
		/// Chapter ids of the first five characters; DrawChapter and the line markers compare
		/// chapter numbers against slots 0–3.
		/// </summary>
		private int[] trinaryChapter = new int[5];

		public override string GetWindowName() { return "ChapterSelectWindow"; }


		/// <summary>
		/// Fills trinaryChapter and maxChapter from the character objects and makes Chapter_InOut
		/// close the window. On failure, the callback is stored first, the exception message is
		/// shown and the window closes at once.
		/// </summary>
		public void Make(System.Action close)
		{
			maxChapter = 1;
			try
			{
				int trinaryNo = 0;
				foreach ( CharacterObject chrObj in MyApplication.Instance.GetCharacterObjects() ) {
					int chapterId = chrObj.Chapter.Id.Get();
					if ( trinaryNo < 5) {
						trinaryChapter[trinaryNo] = chapterId;
					}
					UnityEngine.Debug.Log ( string.Format ( "★chapterId:{0} ★Trinary:{1}", chapterId, chrObj.Character.Cid ) );
					if (chapterId > maxChapter) {
						maxChapter = chapterId;
					}
					trinaryNo++;
				}

				onClose = close;
				SetButtonEvent("Chapter_InOut", OnClose);
                
			}
			catch (System.Exception e)
			{
				onClose = close;
				GetSceneBehaviour<BaseScene>().ShowErrorDialog("チャプターデータ取得失敗\n" + e.Message);
				OnClose();	// 直接閉じる
			}

			PlaySeTag("ChapterWindowOpen");
		}

		protected override void OnStart()
		{
			int chapter = 1;
			// List building waits for the anime info load; on failure a communication error is
			// shown and the list stays empty.
			StartCoroutine ( Entity.AnimeInfo.Load ( delegate(bool success) {
                
				if ( !success ) {
					BaseScene.GetBaseScene().ShowErrorDialog("通信エラー");
					return;
				} 

				while (true) {
					// Uses the same key scheme as the anime list, so chapter 2 reads "stream_020";
					// the first missing or inactive entry ends the list.
					JsonData chapData = Entity.AnimeInfo.Get(string.Format("stream_{0:000}", chapter * 10));
					if ( chapData == null || (string)chapData["activate"] == "False") {
						break;
					}
					
					Transform parentContents = GetPanel("Panel").FindChild("ChapterBaseImage/Scroll View/Contents");
					object origContents;
					string origName;
					if ( trinaryCount < 5) {
						origName = "ChapterButton4";
						origContents = parentContents.FindChild(origName);
					} else {
						origName = "ChapterButton5";
						origContents = parentContents.FindChild(origName);
					}
					
					Transform chapterContents = (Transform)Instantiate((Transform)origContents);
					chapterContents.name = string.Format ( "{0}_{1:00}", origName, chapter);
					chapterContents.SetParent(parentContents);
					chapterContents.gameObject.SetActive(true);
					chapterContents.localScale = new Vector3 (1, 1, 1);

					// All four image variants get the same text and thumbnail, so whichever one
					// DrawChapterButtonImage shows is filled in.
					MakeChapterBoard("ChapterNormalImage", chapterContents, chapData);
					MakeChapterBoard("ChapterCompleteImage", chapterContents, chapData);
					MakeChapterBoard("ChapterNewImage", chapterContents, chapData);
					MakeChapterBoard("ChapterYetImage", chapterContents, chapData);

					chapter++;
				}

				ADVCmds.GetInstance().PauseScript(true);
				DrawChapter();
				updateCurrentChapterNumber();
			}));
		}

		private void MakeChapterBoard(string tabname, Transform ChapBtn, JsonData chapData) {
			                
			ChapBtn.Find (tabname + "/Text_Chapter").GetComponent<Text>().text = string.Format ("{0:00}", int.Parse((string)chapData["chapter"]));
			ChapBtn.Find (tabname + "/Text_Date").GetComponent<Text>().text = (string)chapData["date"];
			ChapBtn.Find (tabname + "/Text_Title").GetComponent<Text>().text = (string)chapData["ChapTitle"];
                
			Image kakuraImg = ChapBtn.Find ( tabname + "/Pic_Anime_Mask/Pic_Anime" ).GetComponent<Image>();
			// The thumbnail is loaded synchronously from Resources by its pic name.
			kakuraImg.GetComponent<Image>().sprite = Resources.Load<Sprite>("Textures/Chapter/ChapterSumbnail/" + chapData["pic"]);
		}

		
		/// <summary>
		/// 更新
		/// </summary>
		protected override void OnUpdate()
		{
			// アニメーション
			if (BottomToTopAnimation != null) {
				this.GetPanel("Panel").transform.localPosition = BottomToTopAnimation.UpdateValue(Time.deltaTime);
			}
		}

		/// <summary>
		/// Chapters 2–4 count as new while TutorialProgress is at most 4, 7 or 10 respectively.
		/// Chapter 5 is new until "interrupt/init_05" appears in TutorialShown; any other chapter
		/// is never new.
		/// </summary>
		private bool isNewStory(int chapter) {
			switch(chapter)
			{
			case 1 :	return false;
			case 2 :	return MyApplication.Instance.TutorialProgress <= 4;
			case 3 :	return MyApplication.Instance.TutorialProgress <= 7;
			case 4 :	return MyApplication.Instance.TutorialProgress <= 10;
			case 5 :	return MyApplication.Instance.TutorialShown.Any( s => s == "interrupt/init_05" ) == false;
			}
			return false;
		}
        
		/// <summary>
		/// With maxChapter 3, chapters 1–3 are drawn Normal or New and are clickable, chapter 4
		/// shows as Yet with no handler, and chapters 5 onward are hidden.
		/// </summary>
		public void DrawChapter ()
		{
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

				if ( chapterNo > maxChapter + 1 ) {
					//覚えてない場合は見えないように
					chapterBtn.gameObject.SetActive(false);
					chapterNo++;
					continue;
				}
				ChapterKind chapterKind = (chapterNo <= maxChapter ? ChapterKind.Normal : ChapterKind.Yet);
				//新規チャプターだったら差し替え
				if ( isNewStory(chapterNo) && chapterKind == ChapterKind.Normal ) {
					chapterKind = ChapterKind.New;
				}
				
				// For chapters 1–4, the matching character's chapter id must reach the chapter
				// number. For example, chapter 2 with slot 1 holding 1 becomes Yet, yet it stays
				// clickable if it is within maxChapter.
				if ( chapterNo < 5 ) {
					if ( chapterNo > trinaryChapter[chapterNo-1]) {
						chapterKind = ChapterKind.Yet;
					}
				}

				DrawChapterButtonImage(chapterBtn, chapterKind , chapterNo);

				Button btn = chapterBtn.GetComponent<Button>();
				btn.onClick.RemoveAllListeners();
				// Only chapters up to maxChapter get a handler; the reset above leaves the rest
				// without listeners.
				if (chapterNo < maxChapter + 1) {
					int selected = chapterNo;
					btn.onClick.AddListener(() => onClickChapterButton(selected));
				}
				chapterNo++;
			}
		}
		/// <summary>
		/// Stores the chosen chapter before refreshing the label, so the label shows the new value,
		/// then slides the window away.
		/// </summary>
		private void onClickChapterButton(int n)
		{
			MyApplication.Instance.SetCurrentChapter(n);
			updateCurrentChapterNumber();
			OnClose();
			PlaySeTag("ChapterBtn");
		}

		private void updateCurrentChapterNumber()
		{
			GetPanel("Panel").FindChild("Chapter_InOut/Text_ChapterNo")
				.GetComponent<Text>().text = MyApplication.Instance.GetCurrentChapter().ToString();
		}

		private void EraseChapterButtonImage(Transform normalImg, Transform completeImg, Transform newImg, Transform yetImg)
		{
			normalImg.gameObject.SetActive(false);
			completeImg.gameObject.SetActive(false);
			newImg.gameObject.SetActive(false);
			yetImg.gameObject.SetActive(false);
		}

		private void DrawChapterButtonImage(Transform btn, ChapterKind kind , int chapter)
		{
			Transform normalImg = btn.FindChild("ChapterNormalImage");
			Transform completeImg = btn.FindChild("ChapterCompleteImage");
			Transform newImg = btn.FindChild("ChapterNewImage");
			Transform yetImg = btn.FindChild("ChapterYetImage");
			EraseChapterButtonImage(normalImg, completeImg, newImg, yetImg);

			var drawImg = normalImg;
			switch (kind)
			{
			case ChapterKind.Normal:
				break;
			case ChapterKind.Complete:
				drawImg = completeImg;
				break;
			case ChapterKind.New:
				drawImg = newImg;
				break;
			default:
				drawImg = yetImg;
				break;
			}
			drawImg.gameObject.SetActive(true);
			
			// For chapters 1–4, NormalLine lights only on the matching character's marker, and
			// only if that character has reached the chapter. For chapter 5 and later, it lights
			// for every character whose chapter id is at least the chapter number; every other
			// marker shows YetLine.
			for (int i = 0; i < 4; i++ ) {
				if ( trinaryChapter[i] >= chapter ) {
					if ( chapter >= 5 || chapter == (i+1)) {
						btn.FindChild(string.Format("ch{0:00}", i+1)+"/NormalLine").gameObject.SetActive(true);
					} else {
						btn.FindChild(string.Format("ch{0:00}", i+1)+"/YetLine").gameObject.SetActive(true);						
					}
				} else {
					btn.FindChild(string.Format("ch{0:00}", i+1)+"/YetLine").gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Plays the cancel sound, resumes the script and slides the panel to local y 1280 over one
		/// second; Close, the stored callback and the chapter-window flag run only when the
		/// animation finishes.
		/// </summary>
		private void OnClose()
		{
			PlaySeTag("Cancel");
			ADVCmds.GetInstance().PauseScript(false);

			Vector3 begin = GetPanel("Panel").transform.localPosition;
			Vector3 end = begin;
			end.y = 1280;

			BottomToTopAnimation = new EasingVector3();
			BottomToTopAnimation.SetFinishEvent(() =>
			{
				BottomToTopAnimation = null;
				Close();
				// Called without a null check, so Make must have stored a callback.
				onClose();
				MyApplication.Instance.SetIsChapterWindow(Window.OpenAnimationType.LeftToRight);
			});

			BottomToTopAnimation.Start(EasingPattern.CircularOut, 1.0f, begin, end);
		}
	}
}
