/*
 * Shows a scrollable list of scenario events, split into two tabs by scenario subtype. The caller
 * first supplies the scenario type and full item list with SetEvent, plus the select and close
 * callbacks. On the first display, OnStart builds the panel unless the type is Daydra. Each tab
 * switch destroys the current cells, refilters cellList into filteredList by the chosen subtype
 * and rebuilds them. Every per-cell helper reads filteredList by index, so cell names, click
 * handlers and data lookups all depend on filteredList staying unchanged while its cells exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using UnityEngine.UI;
using Util;
using Belririx.Masterdata.Scenario;

namespace CommonWindow {
	/// <summary>イベント選択画面</summary>
	public class EventSelectWindow : Window {

		#region メンバ変数

		/// <summary>
		/// Holds the most recently created notice dialog; each DrawDialogMassage call adds a new
		/// Dialog component and overwrites this reference.
		/// </summary>
		Dialog dialogWindow = null;

		/// <summary>
		/// These textures are loaded only in InitPanel, so they stay null when OnStart skips panel
		/// setup.
		/// </summary>
		private Texture2D cellMainTexture; //選択リストメイン
		private Texture2D cellSubTexture; //選択リストサブ
		private Texture2D cellSubDisableTexture; //選択不可リスト 
		private Texture2D cellDramaTexture; //ドラマリスト
		private Texture2D newIconTexture; //NEWアイコン
		private Texture2D ngIconTexture; //NGアイコン
		private Texture2D completeIconTexture; //完了アイコン

		/// <summary>
		/// Starts empty and is replaced wholesale by SetEvent; InitPanel and OnClickTab only filter
		/// it and never change it.
		/// </summary>
		private List<Belririx.Api.Models.Scenario.ListItemObject> cellList = new List<Belririx.Api.Models.Scenario.ListItemObject>();
		private UnityEngine.UI.Button cellPrefab; //セルボタンプレハブ
		private ScenarioType scenarioType; //シナリオタイプ
		/// <summary>
		/// May stay null; the click handler built in Render checks for null before invoking it.
		/// </summary>
		private Action<Belririx.Api.Models.Scenario.ListItemObject> onSelect; //選択時のイベント
		/// <summary>
		/// Invoked by the back button after Close has run.
		/// </summary>
		private Action onClose;

		/// <summary>ソート後のイベントリスト</summary>
		private List<Belririx.Api.Models.Scenario.ListItemObject> filteredList = new List<Belririx.Api.Models.Scenario.ListItemObject>();
		/// <summary>
		/// The initial tab is Misc, so the first render shows Misc items and clicking Tab1 first
		/// does nothing because of the early return in OnClickTab.
		/// </summary>
		private ScenarioSubType currentTab = ScenarioSubType.Misc;
		#endregion
		#region 関数

		/// <summary>ウィンドウ名の取得</summary>
		public override string GetWindowName()
		{
			return "EventSelectWindow";
		}

		/// <summary>OpenAnimationTypeの取得</summary>
		public override OpenAnimationType GetOpenAnimationType()
		{
			return OpenAnimationType.None;
		}

		/// <summary>スクロールのコンテンツの取得</summary>
		private Transform GetScrollContent()
		{
			// Cells are parented to and looked up under this node, and its height is resized to
			// fit them.
			return GetPanel("Panel").FindChild("ScrollView").FindChild("Viewport").FindChild("ScrollContent");
		}
				
		/// <summary>セルの間隔</summary>
		private float CellDistance()
		{
			// Fixed per-cell height; Render multiplies it by the item count to size the scroll
			// content, e.g. 5 cells give 855.
			return 171f; //セルのサイズ
		}
		
		/// <summary>イベントの設定</summary>
		public void SetEvent(ScenarioType scenarioType, List<Belririx.Api.Models.Scenario.ListItemObject> cellList)
		{
			// Both values must be set before OnStart runs, because OnStart decides whether to
			// build the panel from scenarioType and filters cellList.
			this.scenarioType = scenarioType;
			this.cellList = cellList;
		}

		/// <summary>選択時のイベントの設定</summary>
		public void SetSelectEvent(Action<Belririx.Api.Models.Scenario.ListItemObject> onSelect) 
		{
			this.onSelect = onSelect;
		}

		/// <summary>戻る時の処理</summary>
		public void SetCloseEvent(Action onClose)
		{
			this.onClose = onClose;
		}

		/// <summary>テクスチャの取得</summary>
		private Texture2D TitleTexture()
		{
			// Maps each of the three scenario types to its title texture; any other value throws
			// InvalidOperationException.
			switch (this.scenarioType)
			{
				case ScenarioType.Daydra:  //デイドラ
					return Resources.Load<Texture2D>("Textures/DaydraSelectTitle");
				case ScenarioType.Himegoto:  //ヒメゴト
					return Resources.Load<Texture2D>("Textures/SecretTimeSelectTitle");
				case ScenarioType.Vacance:  //バカンス
					return Resources.Load<Texture2D>("Textures/VacanceSelectTitle");
				default: throw new InvalidOperationException(string.Format("TitleTexture : scenario type is invalid {0}", scenarioType));
			}
		}

		/// <summary>初めて表示されるときに１回だけ呼ばれる</summary>
		protected override void OnStart()
		{
			// For Daydra, OnStart does nothing, so no tab or back listeners, textures, prefab or
			// cells are set up.
			if (scenarioType != ScenarioType.Daydra) { InitPanel(); }
		}

		/// <summary>パネルの初期化</summary>
		private void InitPanel()
		{
			// Only the Sleeps (inactive-looking) object of each tab carries the listener, and
			// OnClickTab hides the Sleeps object of the chosen tab.
			Transform tabActive1 = GetPanel("Panel").FindChild("Tab1/Sleeps");
			tabActive1.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { OnClickTab(ScenarioSubType.Misc); });
			Transform tabActive2 = GetPanel("Panel").FindChild("Tab2/Sleeps");
			tabActive2.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { OnClickTab(ScenarioSubType.Drama); });
			Transform backButton = GetPanel("Panel").FindChild("BackButton");
			// Plays the cancel sound, closes this window, then calls the close callback, in that
			// order.
			backButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { PlaySeTag("Cancel");Close();onClose(); });
			
			cellMainTexture = Resources.Load<Texture2D>("Textures/DaydraCellMain"); //選択リストメイン
			cellSubTexture = Resources.Load<Texture2D>("Textures/DaydraCellSub"); //選択リストサブ
			cellSubDisableTexture = Resources.Load<Texture2D>("Textures/DaydraCellSubDisable"); //選択不可リスト 
			cellDramaTexture = Resources.Load<Texture2D>("Textures/DaydraCellDramatics"); //ドラマリスト
			newIconTexture = Resources.Load<Texture2D>("Textures/EventIconNew"); //NEWアイコン
			ngIconTexture = Resources.Load<Texture2D>("Textures/EventIconNG"); //NGアイコン
			completeIconTexture = Resources.Load<Texture2D>("Textures/EventIconComplete"); //完了アイコン

			// The CellButton child under the scroll content is the template that AddCell clones
			// for every row.
			cellPrefab = GetScrollContent().FindChild("CellButton").GetComponent<Button>();

			//ソート
			this.filteredList = cellList.FindAll(x => x.Scenario.ScenarioSubType == currentTab);

			// Builds the cells for the Misc items selected by the filter above, since currentTab
			// still holds its initial value.
			Render();


		}

		/// <summary>表示更新する</summary>
		private void Render() 
		{
			//セルを生成して増やす
			for (int i = 0; i < ListSize(); i++)
			{
				// Copies the loop variable so each click closure keeps its own row index rather
				// than sharing i.
				var indexCopy = i;
				AddCell(i, () => {
					if (onSelect != null)
					{
						// Reads filteredList at click time; this lines up because a tab switch
						// destroys all cells before filteredList is replaced.
						onSelect(filteredList[indexCopy]);
					}
				});
			}

			//setContentSize
			RectTransform rect= GetScrollContent().GetComponent<RectTransform>();
			// Width stays 580 and height tracks the item count, so an empty list gives zero
			// height.
			rect.sizeDelta = new Vector2 (580f, CellDistance () * ListSize ());//コンテンツの高さを変える
		}

		/// <summary>
		/// Finds cells by the "Cell_i" names AddCell gives them and destroys them at once, so new
		/// cells with the same names don't collide with pending destroys; it counts using the
		/// current filteredList.
		/// </summary>
		private void RemoveAll() 
		{
			Transform parent = GetScrollContent ();
			for (int i = 0; i < ListSize (); i++) {
				Transform button = parent.FindChild (string.Format ("Cell_{0}", i));
				if (button != null) { DestroyImmediate (button.gameObject); }
			}
		}
		
		/// <summary>タブ順ボタンのイベント</summary>
		private void OnClickTab(ScenarioSubType tab)
		{
			// Clicking the tab already shown returns early with no sound and no rebuild.
			if (currentTab == tab) { return; }

			PlaySeTag("TagButton");

			// Swaps which Actives/Sleeps object of each tab is visible and recolors the background
			// (alpha 64) and title texts (alpha 255) with the tab's color.
			if (tab == ScenarioSubType.Misc)
			{
				GetPanel("Panel").transform.FindChild("Tab1/Actives").gameObject.SetActive(true);
				GetPanel("Panel").transform.FindChild("Tab1/Sleeps").gameObject.SetActive(false);
				GetPanel("Panel").transform.FindChild("Tab2/Actives").gameObject.SetActive(false);
				GetPanel("Panel").transform.FindChild("Tab2/Sleeps").gameObject.SetActive(true);
				GetPanel("Panel").transform.FindChild("BackDesign").GetComponent<Image>().color = MiscColor(64);
				GetPanel("Panel").transform.FindChild("Title_Main").GetComponent<Text>().color = MiscColor(255);
				GetPanel("Panel").transform.FindChild("Title_CharaName").GetComponent<Text>().color = MiscColor(255);
			}
			else
			{
				GetPanel("Panel").transform.FindChild("Tab1/Actives").gameObject.SetActive(false);
				GetPanel("Panel").transform.FindChild("Tab1/Sleeps").gameObject.SetActive(true);
				GetPanel("Panel").transform.FindChild("Tab2/Actives").gameObject.SetActive(true);
				GetPanel("Panel").transform.FindChild("Tab2/Sleeps").gameObject.SetActive(false);
				GetPanel("Panel").transform.FindChild("BackDesign").GetComponent<Image>().color = DramaColor(64);
				GetPanel("Panel").transform.FindChild("Title_Main").GetComponent<Text>().color = DramaColor(255);
				GetPanel("Panel").transform.FindChild("Title_CharaName").GetComponent<Text>().color = DramaColor(255);
			}

			//初期化
			RemoveAll();
			
			//ソート
			this.filteredList = cellList.FindAll(x => x.Scenario.ScenarioSubType == tab);

			// Updated after filtering, which uses the tab argument directly.
			currentTab = tab;

			//開く
			Render();

		}
		
		private Color DramaColor(short alp)
		{
			// Alpha is passed as a byte, so 64 gives a quarter-transparent pink and 255 gives an
			// opaque one.
			return new Color32((byte)255, (byte)110, (byte)171, (byte)alp);
		}

		private Color MiscColor(short alp)
		{
			// Alpha is scaled into 0–1, so 64 becomes about 0.251, matching the byte scale
			// DramaColor and DisableColor use.
			return new Color(0.3392857f, 0.43137255f, 0.85490197f, alp / 255f);
		}
		
		private Color DisableColor(short alp)
		{
			return new Color32((byte)128, (byte)128, (byte)128, (byte)alp);
		}

		/// <summary>Cellの追加</summary>
		private void AddCell(int index, Action onClick)
		{
			// Each cell is a clone of the template; it is activated explicitly and named
			// "Cell_index" so RemoveAll can find it later.
			UnityEngine.UI.Button cell = Button.Instantiate(cellPrefab);
			cell.gameObject.SetActive(true);
			cell.name = string.Format("Cell_{0}", index);
			cell.transform.SetParent(GetScrollContent()); 
			// SetParent keeps the world transform by default, so the local scale is reset to 1
			// after reparenting.
			cell.transform.localScale = new Vector3(1f, 1f, 1f); //スケール調整
			
			//MainText
			Text mainLabel = cell.transform.FindChild("Text_EventTitle").GetComponent<Text>();
			mainLabel.text = CellTitle(index);
			
			//23歳以下限定などの文字
			Text mainConditionLabel = cell.transform.FindChild("Joken/Text_Joken").GetComponent<Text>();
			mainConditionLabel.text = CellCondition(index);
			
			//Noを作る
			Text NoLabel = cell.transform.FindChild("Text_EventNo").GetComponent<Text>();
			// Row numbers are 1-based and zero-padded to three digits, e.g. index 0 shows "001"
			// and index 11 shows "012".
			NoLabel.text = string.Format("{0:000}", index + 1);
			
			//デイドラ・ヒメゴト・バカンスを作る
			Text eventMainLabel = cell.transform.FindChild("Text_EventCateMain").GetComponent<Text>();
			eventMainLabel.text = ScenarioTypeWord(index);
			
			//Main SubとLoveを作る
			
			var sub = CellSubType (index);
			
			// Drama rows get the "Love" category label, plus an optional heart icon; other rows
			// get Main, Sub or no sub label below.
			if (sub == ScenarioSubType.Drama) {
				//ドラマ
				Text eventSubLabel = cell.transform.FindChild ("Text_EventCateSub").GetComponent<Text> ();
				eventSubLabel.text = "Love";
				
				
				// CellCondition never returns null or empty, so there is always a first character
				// to compare against "x".
				if (CellCondition (index).Substring (0, 1) == "x") {
					//ハートアイコン表示
					
					RectTransform con = cell.transform.FindChild("Joken/Text_Joken").GetComponent<RectTransform>();
					// Moves the condition text 24 units right to make room for the heart icon
					// switched on next.
					con.position = new Vector3 (con.position.x + 24f, con.position.y, con.position.z);
					
					cell.transform.FindChild ("DramaHeartIcon").gameObject.SetActive (true);
				}
				
				// Active rows use the category color and the plain time icon; inactive rows use
				// grey, show the NG icon, pick the time icon with the "Disable" suffix and disable
				// the Button component so its click listener does not fire.
				if (IsCellActive (index)) {
					//有効
					mainLabel.color = DramaColor (255);
					mainConditionLabel.color = DramaColor (255);
					cell.transform.FindChild ("UpperLine").GetComponent<Image> ().color = DramaColor (255);
					cell.transform.FindChild ("CondBack").GetComponent<Image> ().color = DramaColor (64);
					cell.transform.FindChild ("Joken/LogoImage").GetComponent<Image> ().color = DramaColor (255);
					// CellTimezoneType gives the child name, e.g. Night selects "TimeIcon/Night"
					// and the disabled form "TimeIcon/NightDisable".
					cell.transform.FindChild ("TimeIcon/"+CellTimezoneType(index)).gameObject.SetActive (true);
					cell.enabled = true;
				} else {
					//選択不可
					mainLabel.color = DisableColor (255);
					mainConditionLabel.color = DisableColor (255);
					cell.transform.FindChild ("UpperLine").GetComponent<Image> ().color = DisableColor (255);
					cell.transform.FindChild ("CondBack").GetComponent<Image> ().color = DisableColor (64);
					cell.transform.FindChild ("Joken/LogoImage").GetComponent<Image> ().color = DisableColor (255);
					Image ngIcon = cell.transform.FindChild ("NgIcon").GetComponent<Image> ();
					ngIcon.gameObject.SetActive (true);
					SetImage (ngIcon, ngIconTexture);
					cell.transform.FindChild ("TimeIcon/"+CellTimezoneType(index)+"Disable").gameObject.SetActive (true);
					cell.enabled = false;
				}
			} else {
				//ドラマ以外
				if (IsCellActive (index)) {
					//有効
					mainLabel.color = MiscColor (255);
					mainConditionLabel.color = MiscColor (255);
					cell.transform.FindChild ("UpperLine").GetComponent<Image> ().color = MiscColor (255);
					cell.transform.FindChild ("CondBack").GetComponent<Image> ().color = MiscColor (64);
					cell.transform.FindChild ("Joken/LogoImage").GetComponent<Image> ().color = MiscColor (255);
					
					cell.transform.FindChild ("TimeIcon/"+CellTimezoneType(index)).gameObject.SetActive (true);

					// Himegoto rows hide the sub label; Main1 or Main2 Daydra types show "Main"
					// and everything else, including a null type, shows "Sub".
					if (CellScenarioType (index) == ScenarioType.Himegoto) {
						cell.transform.FindChild ("Text_EventCateSub").gameObject.SetActive (false);
					} else if (CellDaydraType (index) == DaydraType.Main1 || CellDaydraType (index) == DaydraType.Main2) {
						cell.transform.FindChild ("Text_EventCateSub").GetComponent<Text> ().text = "Main";
					} else {
						cell.transform.FindChild ("Text_EventCateSub").GetComponent<Text> ().text = "Sub";
					}
					cell.enabled = true;
				} else {
					//選択不可
					mainLabel.color = DisableColor (255);
					mainConditionLabel.color = DisableColor (255);
					cell.transform.FindChild ("UpperLine").GetComponent<Image> ().color = DisableColor (255);
					cell.transform.FindChild ("CondBack").GetComponent<Image> ().color = DisableColor (64);
					cell.transform.FindChild ("Joken/LogoImage").GetComponent<Image> ().color = DisableColor (255);
					Image ngIcon = cell.transform.FindChild ("NgIcon").GetComponent<Image> ();
					ngIcon.gameObject.SetActive (true);
					SetImage (ngIcon, ngIconTexture);
					cell.transform.FindChild ("TimeIcon/"+CellTimezoneType(index)+"Disable").gameObject.SetActive (true);
					
					if (CellScenarioType (index) == ScenarioType.Himegoto) {
						cell.transform.FindChild ("Text_EventCateSub").gameObject.SetActive (false);
					} else if (CellDaydraType (index) == DaydraType.Main1 || CellDaydraType (index) == DaydraType.Main2) {
						cell.transform.FindChild ("Text_EventCateSub").GetComponent<Text> ().text = "Main";
					} else {
						cell.transform.FindChild ("Text_EventCateSub").GetComponent<Text> ().text = "Sub";
					}
					cell.enabled = false;
				}
			}
			
			//進行度
			Text ratioText = cell.transform.FindChild ("CompleteRatio").GetComponent<Text> ();
			// The progress fraction is truncated to a whole percent, e.g. 0.756 shows "75%".
			ratioText.text = string.Format("{0}%", (int)(CellCompleteRatio(index) * 100));
			
			//NEWアイコン
			Image newIcon = cell.transform.FindChild("NewIcon").GetComponent<Image>();
			if (IsCellNew(index))
			{
				newIcon.gameObject.SetActive(true);
			}
			else
			{
				newIcon.gameObject.SetActive(false);
			}

			//完了アイコン
			Image compIcon = cell.transform.FindChild("CompleteIcon").GetComponent<Image>();
			if (IsCellComplete(index))
			{
				compIcon.gameObject.SetActive(true);
			}
			else
			{
				compIcon.gameObject.SetActive(false);
			}		

			// New rows open a notice dialog instead of calling onClick, so selecting them never
			// reaches onSelect.
			if (IsCellNew(index))
			{
				cell.onClick.AddListener(() =>
				{
					
					// Tells the player that new scenarios cannot be played from this list and must
					// be started from the Daydra/Himegoto buttons.
					string MESSAGE = "新着シナリオはイベントリストから\nプレイすることはできません。\n直接デイドラ/ヒメゴトボタンを\nタップしてプレイしてください。";
					
					DrawDialogMassage(MESSAGE,Dialog.Kind.Ok,"Dialog_Notice","DialogOpen");
				});
			}
			else
			{
				cell.onClick.AddListener(() =>
				{
					
					PlaySeTag("SelScenario");
					onClick();
				});
			}
			
		}
		
		/// <summary>ダイアログQuery表示</summary>
		private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null)
		{

			// A fresh Dialog component is added to this window's GameObject on every call.
			dialogWindow = base.gameObject.AddComponent<Dialog>();
			// Make is called right away and again with the same arguments in OnStartHook.
			dialogWindow.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
			dialogWindow.OnStartHook = (() =>
			{

				dialogWindow.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
			});
			dialogWindow.OnCloseWindow = onClose;
		}
		

		/// <summary>リストのサイズ</summary>
		private int ListSize()
		{
			return filteredList.Count;
		}

		/// <summary>セルのタイトル</summary>
		private string CellTitle(int index)
		{
			return filteredList[index].Scenario.ScenarioName;
		}

		/// <summary>セルの完了率</summary>
		private float CellCompleteRatio(int index)
		{
			// Per-scenario progress from the application instance, read as a fraction where 1
			// means complete.
			return MyApplication.Instance.ScenarioSelectionProgress(filteredList[index].Scenario.ScenarioTag);
		}

		/// <summary>セルの条件</summary>
		private string CellCondition(int index)
		{
			var scenario = filteredList[index];
			var title = scenario.Scenario.ConditionTitle;
	
			// A null or empty condition title shows the "secret event" placeholder text instead.
			return (string.IsNullOrEmpty(title)) ? "シークレットイベント" : title;

		}

		/// <summary>シナリオのデイドラのタイプ（セルについてる）</summary>
		private DaydraType? CellDaydraType(int index)
		{
			return filteredList[index].Scenario.DaydraType;
			
		}
		

		/// <summary>シナリオのサブタイプ</summary>
		private ScenarioSubType CellSubType(int index)
		{
			// Expects every listed scenario to have a subtype; Value throws when the nullable is
			// empty.
			return filteredList[index].Scenario.ScenarioSubType.Value;
		}
		
		/// <summary>セルが選択可能かどうか</summary>
		private bool IsCellActive(int index)
		{
			return filteredList[index].IsActive;
		}

		/// <summary>セルにNEWが表示するかどうか</summary>
		private bool IsCellNew(int index)
		{
			return filteredList[index].IsNew;
		}

		/// <summary>セルのクリアーが表示するかどうか</summary>
		private bool IsCellComplete(int index)
		{
			// A row shows as complete only when it is active and its progress is exactly 1, so an
			// inactive row at 100% shows no complete icon.
			return IsCellActive(index) && CellCompleteRatio(index) == 1;
		}

		/// <summary>シナリオのシナリオタイプ</summary>
		private ScenarioType CellScenarioType(int index)
		{
			return filteredList[index].Scenario.ScenarioType;
		}

		/// <summary>シナリオの時間帯</summary>
		private Timezone CellScenarioTimeZone(int index)
		{
			// Afternoon is returned when the master-data lookup throws, after an error naming the
			// scenario tag is logged.
			Timezone result = Timezone.Afternoon;
			try {
				//シナリオIdと見てもよさそう
				result = Belririx.Masterdata.Scenario.Scenario.Get (TaggedInt32<ScenarioTag>.Make (filteredList [index].ScenarioId)).Timezone;
			} catch {
				Debug.LogError (string.Format ("シナリオ:{0}が見つかりません", filteredList [index].Scenario.ScenarioTag));
			}
			return result;
		}

		/// <summary>シナリオの時間帯のタイプ</summary>
		private string CellTimezoneType(int index)
		{
			// Maps the timezone to a child name under TimeIcon; Evening maps to "Twilight", and
			// any unlisted value falls back to "Afternoon".
			switch (CellScenarioTimeZone(index))
			{
				case Timezone.Afternoon: //0：昼
					return "Afternoon";
				case Timezone.Night: //1：夜
					return "Night";
				case Timezone.Evening: //2：夕
					return "Twilight";
				case Timezone.Morning: //3：朝
					return "Morning";
				default:
					return "Afternoon";
			}
		}

		/// <summary>シナリオのシナリオタイプ（語）</summary>
		private string ScenarioTypeWord(int index)
		{
			// Produces the category label text; scenario types other than these three give an
			// empty string.
			switch (CellScenarioType(index))
			{
				case ScenarioType.Daydra: //0：デイドラ
					return "デイドラ";
				case ScenarioType.Himegoto: //1：ヒメゴト
					return "ヒメゴト";
				case ScenarioType.Vacance: //2：バカンス
					return "バカンス";
				default: return string.Empty;
			}

		}

		#endregion
	}
}
