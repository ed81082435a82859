/*
 * Drives a boost screen UI made of five boost panels, a mission header with previous and next
 * buttons, an info window and a result cut-in. Whoever owns the screen registers callbacks through
 * the Set methods, and button handlers wired to the On…Click methods forward to them. The other
 * public methods fill labels and images found by fixed child paths, and pick panel colors from a
 * ColorType or from progress counts. Item and costume ids are looked up in master data to get
 * names and icon names, which feed AssetLoader downloads. ShowResultCutin fills the Result panel
 * and then starts a coroutine that slides it in, holds it and slides it out.
 */
using UnityEngine;
using Shand;
using UnityEngine.UI;
using Belririx.Masterdata.Item;
using Belririx.Masterdata.Costume;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// カクトラブースト画面のメインコントロール
/// </summary>
public class CB_Main_Canvas : MonoBehaviour {
	//==================
	// 外部転送用変数
	//==================
	public Transform Panel1;					/// パネル
	public Transform Panel2;					/// パネル
	public Transform Panel3;					/// パネル
	public Transform Panel4;					/// パネル
	public Transform Panel5;					/// パネル
	public Transform RightButton;				/// 右へ進む
	public Transform LeftButton;				/// 左へ戻る
	public Text Title;							/// 現mapタイトル表示用
	public Text MissionNum;                     /// 現mapIndex表示用

    public Text Progress;						/// boost進捗(%表示)

    /// <summary>
    /// These three colors are chosen by SetBaseColor from ColorType and by SetInformationParam from
    /// the progress counts.
    /// </summary>
    public Color RedColor;						/// けいかく閾値情報の色指定
    public Color GreenColor;					/// けいかく閾値情報の色指定
    public Color BlueColor;						/// けいかく閾値情報の色指定

	public Transform Result;					/// 結果表示パネル用
	public Transform InfoWindow;				/// boostInformationから呼び出し

	// デバッグ用
	public Belririx.Masterdata.Item.Item itemData;		// デバッグテスト用
	public Belririx.Masterdata.Costume.Costume CosData;	// デバッグテスト用
	/// <summary>
	/// Each callback holds only the latest delegate passed to its setter and stays null until one
	/// is set.
	/// </summary>
	private Action OnRightButton;				// 右へ進む
	private Action OnLeftButton;
	private Action OnClose;                     // 閉じるボタン押下で呼ばれる関数
	private Action<int> OnBoostPanel;           // パネルのいづれかが押下されると呼ばれる関数
	private Action OnClanTalk;	                // けいかく画面に移動

	private bool cutin_busy;					/// 結果演出スキップした時に次のが演出走らないため

	public enum ColorType {
		Red			= 0,
		Green		= 1,
		Blue		= 2,
	}

	//===========
	// 呼び出し
	//===========
	public void OnRightButtonClick() {
		if (OnRightButton != null) { OnRightButton(); }
	}
	public void OnLeftButtonClick() {
		if (OnLeftButton != null) { OnLeftButton(); }
	}
	public void OnCloseButtonClick() {
		if (OnClose != null) { OnClose(); }
	}

	public void OnClickBoostPanel(int panelIndex) {
		if (OnBoostPanel != null) { OnBoostPanel(panelIndex); }
	}

	public void OnClickCuranTalk() {
		if (OnClanTalk != null) { OnClanTalk(); }
	}


	/// <summary>
	/// 初期処理
	/// </summary>
	void Start () {
	}
	
	/// <summary>
	/// 毎フレーム更新
	/// </summary>
	void Update () {
	}

	/// <summary>
	/// 関数設定
	/// OnClose		//ホーム画面に戻る
	/// </summary>
	public void SetOnRightButton(Action cb) 		{ OnRightButton = cb; }
	public void SetOnLeftButton(Action cb) 		{ OnLeftButton = cb; }
	public void SetOnCloseButton(Action cb) 		{ OnClose = cb; }
	public void SetOnClickBoostPanel(Action<int> cb)	{ OnBoostPanel = cb; }
	public void SetOnClanTalk(Action cb)			{ OnClanTalk = cb; }

	/// <summary>
	/// 指定のブーストパネルを返します
	/// </summary>
	public Transform GetBoostPanel(int index) {
		// index must be 0 to 4, matching Panel1 to Panel5; any other value makes the array access
		// throw.
		var panels = new Transform[] { Panel1, Panel2, Panel3, Panel4, Panel5 };
		return panels[index];
	}

	/// <summary>
	/// すべてのブーストパネルを非表示にする
	/// </summary>
	public void ClearBoostPanel() {
		// Every panel field must be assigned, because each is dereferenced without a null check.
		var panels = new Transform[] { Panel1, Panel2, Panel3, Panel4, Panel5 };
		foreach (var panel in panels) {
			panel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 指定ブーストパネルのキャラアイコンのTransformを返します
	/// </summary>
	public Transform GetBoostPanelCuran(int panelIndex, int curanIndex) {
		var panel = GetBoostPanel(panelIndex);
		// curanIndex is zero-based while the child names are one-based, so curanIndex 0 finds
		// "Curan1".
		return panel.FindChild(string.Format("C_Panel/CuranPanel/Curan{0}", curanIndex + 1));
	}

	/*----------------------------------------------------
		 * ミッション情報設定を行う
	----------------------------------------------------*/
	public void SetMission(int index, string title, int prevChapter, int nextChapter, int progress) {
		// The header number and both button labels all go through missionNoConv, so index 7 shows
		// "04" here.
		int cNum						= missionNoConv(index);
		MissionNum.text					= string.Format("{0:D2}", cNum);
        Title.text						= title;
        Progress.text                   = progress.ToString();

        //ボタンを表示/非表示にする
        LeftButton.gameObject.SetActive(prevChapter > 0);
		RightButton.gameObject.SetActive(nextChapter > 0);

		// 前チャプ数 と先チャプ数 表示
		LeftButton.FindChild("Text_prevChapter").GetComponent<Text>().text = string.Format("Mi-{0:00}",missionNoConv(prevChapter).ToString());
		RightButton.FindChild("Text_nextChapter").GetComponent<Text>().text = string.Format("Mi-{0:00}",missionNoConv(nextChapter).ToString());

    }

	/// <summary>
	/// Indexes above 4 shift down by 3 and every index up to 4 maps to mission 1. For example 5
	/// gives 2, 9 gives 6, and 0 or a negative value gives 1.
	/// </summary>
	public int missionNoConv(int index) {
		if(index > 4){
			index	=	index-3;
		} else {
			index	=	1;			// チャプターが1～5の時は、ミッションは1になる
		}
		return index;
	}

	/// <summary>
	/// ブーストパネルにデータを設定します
	/// </summary>
	public void SetBoostParam(int panelIndex, string title, string kind, string effect, string prog, bool comp, bool arrive, string clanName) {
		// The panel is activated here, so panels hidden by ClearBoostPanel come back once they get
		// data.
		var panel = GetBoostPanel(panelIndex);
		panel.gameObject.SetActive(true);

        panel.FindChild("C_Panel/Text_boostName").GetComponent<Text>().text = title;    // ブースト名ステータス名
		panel.FindChild("C_Panel/BoostInfo/InZone/C_Text_category").GetComponent<Text>().text = kind;	// ブーストの種類
		panel.FindChild("C_Panel/BoostInfo/InZone/C_Text_param").GetComponent<Text>().text = effect;	// ブーストステータス増加量
		panel.FindChild("C_Panel/BoostInfo/OutZone/Text_num").GetComponent<Text>().text = prog;		// ブーストステータス進捗

		// arrive switches the BoostActivate marker on or off. comp is accepted but not read in
		// this method.
		panel.FindChild("C_Panel/BoostInfo/InZone/BoostActivate").gameObject.SetActive(arrive);		// すでにクランナルがブーストしているかのフラグか?
		panel.FindChild("C_Panel/Text_CuranName").GetComponent<Text>().text = clanName;					// ブーストするクランナル名
	}

	/// <summary>
	/// パネルのカラーを設定する
	/// </summary>
	void setColor(Color color, Transform panel, string t) {
		try {
			// The Image component is tried first and the Text component second, so one path can
			// tint either kind of element.
			Image img = panel.FindChild(t).GetComponent<Image>();
			if (img != null) {
				img.color = color;
			} else {
				panel.FindChild(t).GetComponent<Text>().color = color;
			}
		} catch {
			Debuglogger.LogError(t + " not in panel");
		}

	}

	/// <summary>
	/// ブーストパネルのカラーを設定する
	/// </summary>
	public void SetBaseColor(int panelIndex, ColorType col) {
		// Red is the default, so any ColorType value other than Green or Blue tints the panel red.
		Color newColor = RedColor;
		if (col == ColorType.Green) {
			newColor = GreenColor;
		} else if (col == ColorType.Blue) {
			newColor = BlueColor;
		}


		var transform = GetBoostPanel(panelIndex);
        setColor(newColor, transform, "C_line");
        setColor(newColor, transform, "C_Panel");
        setColor(newColor, transform, "C_Panel/Title/C_Text");	

        setColor(newColor, transform, "C_Panel/BoostInfo/InZone/C_Text_param");
        setColor(newColor, transform, "C_Panel/BoostInfo/InZone/C_Text_category");
		setColor(newColor, transform, "C_Panel/BoostInfo/InZone/kouka");

		setColor(newColor, transform, "C_Panel/CuranTitle/C_Text");	
	}


    /// <summary>
    /// Panelのtextにテキストを設定する
    /// </summary>
    private void SetText(Transform t, string text)
    {
        // Null transforms and transforms without a Text component are logged with the text that
        // would have been set, then skipped.
        if (t == null)
        {
            Debuglogger.LogError(text + ":transformがnullです");
            return;
        }
        var comp = t.GetComponent<Text>();
        if (comp == null)
        {
            Debuglogger.LogError(text + ":Textコンポーネントがありません");
            return;
        }
        comp.text = text;
    }




    /// <summary>
    /// CostumeIDから名前を取得
    /// </summary>
    private string SchCosName(int id, string cases)
    {
        string str = string.Empty;

        // If several rows share the id, the last match wins. With no match, or a cases value other
        // than "Name" or "Image", the result stays an empty string.
        foreach (Belririx.Masterdata.Costume.Costume cm in Belririx.Masterdata.Costume.Costume.All().Where(cm => cm.Id.Get() == id))
        {
            switch (cases)
            {
                case "Name":
                    str = cm.Name;
                    break;

                case "Image":
                    str = cm.IconName;
                    break;

                default:
                    break;
            }
        }
        return str;
    }

    /// <summary>
    /// ItemIDから名前を取得
    /// </summary>
    private string SchItemName(int id, string cases)
    {
        string str = string.Empty;

        // This follows the same rules as SchCosName but reads Item master data, where "Image"
        // returns ImageName.
        foreach (Belririx.Masterdata.Item.Item im in Belririx.Masterdata.Item.Item.All().Where(im => im.Id.Get() == id))
        {
            switch (cases)
            {
                case "Name":
                    str = im.Name;
                    break;

                case "Image":
                    str = im.ImageName;
                    break;

                default:
                    break;
            }
        }
        return str;
    }



    /// <summary>
    /// パネルに情報を設定
    /// </summary>
    public void SetInformationParam(int total, int require, int exist,
		List<Sprite> icons, int clanid, string title, string desc, string kind, string kinddesc, int param)
	{
        SetText(InfoWindow.FindChild("BoostName"), title);
        SetText(InfoWindow.FindChild("BoostInfo"), desc);

        // Only the first icon slot, Curan1, is filled. It gets icons[0] in white when the list has
        // an entry and is made fully transparent when the list is empty.
        const int iconNum = 1;
        for (int i = 0; i < iconNum; i++){
			Transform iconTransform = InfoWindow.FindChild(string.Format("CuranFlow/CuranPanel/Curan{0}", i + 1));
			if (iconTransform == null) {
                Debuglogger.LogError(string.Format("InfoWindow/CuranFlow/CuranPanel/Curan{0} が見つかりません", i + 1));
				continue;
			}

            var image = iconTransform.GetComponent<Image>();

            //存在してるならセット、存在してないなら透明化
            if (i < icons.Count) {
                image.color = Color.white;
                image.overrideSprite = icons[i];
            } else {
                image.overrideSprite = null;
                image.color = new Color(0,0,0,0);
            }
        }

        // ブーストしたときの加算値（パラメータが上がる値）
        var pnum = 0;
        if (kind == "ITEM" || kind == "COSTUME"){
            pnum = param;
        }
        param = 1;

        SetText(InfoWindow.FindChild("CuranFlow/InfoText1/Text_num"), total.ToString());			// ブースト発生に必要な数
		SetText(InfoWindow.FindChild("BoostIncentive/Text_num"), require.ToString());				// 獲得人数
		SetText(InfoWindow.FindChild("BoostIncentive/Text _boostinfo"), string.Format("{0}", kinddesc));			// ブーストで加算されるキーの名前

		SetText(InfoWindow.FindChild("BoostIncentive/InZone/C_Text_param"), string.Format("+{0}", param));		// ブーストで加算される数字
		SetText(InfoWindow.FindChild("BoostIncentive/InZone/C_Text_category"), kind);						// ブーストの種類

        // This sets the short name of the clan whose id matches. If no clan matches, the label
        // keeps its previous text.
        foreach (Belririx.Masterdata.Clan.Clan cm in Belririx.Masterdata.Clan.Clan.All().Where(cm => cm.Id.Get() == clanid))
        {
            SetText(
                InfoWindow.FindChild("CuranFlow/CuranPanel/Curan1/Text_curanName"),
                cm.ShortName
            );
        }

		{// アイテム情報設定まわり
			var setRect = InfoWindow.gameObject.GetComponent<RectTransform>();
			// Each kind shows at most one of EventInfo and ItemInfo and sets the window height to
			// fit. CURANTALK uses 876, COSTUME and ITEM use 900, and every other kind hides both
			// and uses 750.
			if (kind == "CURANTALK") {
				InfoWindow.FindChild("EventInfo").gameObject.SetActive(true);
				InfoWindow.FindChild("ItemInfo").gameObject.SetActive(false);
				setRect.sizeDelta = new Vector3(setRect.sizeDelta.x, 876, 0);			// すごろく UI大きく（Boostが発生するとき）
			} else if (kind == "COSTUME" || kind == "ITEM") {
                if (kind == "COSTUME")
                {
                    SetText(InfoWindow.FindChild("ItemInfo/Text_ItemName"), SchCosName(pnum, "Name"));		// アイテムネーム
                    var image = InfoWindow.FindChild("ItemInfo/Image_Item").GetComponent<Image>();																// アイテムアイコン
                    // The icon name is joined into a bundle path, and the callback runs when the
                    // download ends. It hides the "kuru2" child, then either applies the sprite or
                    // shows "noImage" when the result is null.
                    StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Costume/" + SchCosName(pnum, "Image") + ".png", s =>
                    {
                        image.transform.Find("kuru2").gameObject.SetActive(false);
                        if (s != null)
                        {
                            image.sprite = s;
                        }
                        else
                        {
                            image.transform.Find("noImage").gameObject.SetActive(true);
						}
					}));
                }
                else if (kind == "ITEM")
                {
                    SetText(InfoWindow.FindChild("ItemInfo/Text_ItemName"), SchItemName(pnum, "Name"));		// アイテムネーム
                    var image = InfoWindow.FindChild("ItemInfo/Image_Item").GetComponent<Image>();	// アイテムアイコン
                    // The Item texture folder is used here with the same completion handling as
                    // the costume branch.
                    StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Item/" + SchItemName(pnum, "Image") + ".png", s =>
                    {
                        image.transform.Find("kuru2").gameObject.SetActive(false);
                        if (s != null)
                        {
                            image.sprite = s;
                        }
                        else
                        {
							image.transform.Find("noImage").gameObject.SetActive(true);
						}
					}));
                }
                InfoWindow.FindChild("EventInfo").gameObject.SetActive(false);
				InfoWindow.FindChild("ItemInfo").gameObject.SetActive(true);
				setRect.sizeDelta = new Vector3(setRect.sizeDelta.x, 900, 0);			// すごろく UI大きく（Boostが発生するとき）
			} else {
				InfoWindow.FindChild("EventInfo").gameObject.SetActive(false);
				InfoWindow.FindChild("ItemInfo").gameObject.SetActive(false);
				setRect.sizeDelta = new Vector3(setRect.sizeDelta.x, 750, 0);			// すごろく UI大きく（Boostが発生するとき）
			}
		}


		{// 出来高分けて設定
			var panel = InfoWindow;
            var col		=	RedColor;
			var col2	=	RedColor;
            bool dispFlag = true;
            // exist == total is tested before exist >= require, so a finished boost is blue even
            // when require equals total. Example: total 10, require 6, exist 7 gives green for
            // col, red for col2, and dispFlag stays true.
            if (exist == total)
            {		//進捗率が100%
                col		=	BlueColor;
				col2	=	BlueColor;
                dispFlag = false;
            }
            else if (exist >= require)
            {	//ブースト発生
                // Only col turns green here. col2 keeps its initial red, so the later flow lines,
                // Text2, EventInfo and the ItemInfo arrow stay red until progress is complete.
                col		=	GreenColor;
            }
            else
            {							//進捗率が0%～99%
                col						=	RedColor;
				col2					=	RedColor;
			}

			setColor(col, panel, "CuranFlow");
			setColor(col, panel, "CuranFlow/BackGround/C_BackGround");

			setColor(col, panel, "CuranFlow/FlowGraphic/Line1");
			setColor(col, panel, "CuranFlow/FlowGraphic/Line2");
			setColor(col, panel, "CuranFlow/FlowGraphic/Line3");
			setColor(col, panel, "CuranFlow/FlowGraphic/Line4");
			setColor(col, panel, "CuranFlow/FlowGraphic/Line5");

			setColor(col2, panel, "CuranFlow/FlowGraphic/Line6");
			setColor(col2, panel, "CuranFlow/FlowGraphic/Line7");
			setColor(col2, panel, "CuranFlow/FlowGraphic/Line8");
			setColor(col2, panel, "CuranFlow/FlowGraphic/Line9");

			setColor(col, panel, "CuranFlow/FlowGraphic/IF");
			setColor(col, panel, "CuranFlow/FlowGraphic/Text0");
			setColor(col, panel, "CuranFlow/FlowGraphic/Text1");
			setColor(col, panel, "CuranFlow/FlowGraphic/Text1_num");
			setColor(col2, panel, "CuranFlow/FlowGraphic/Text2");


			setColor(col, panel, "BoostIncentive");
			setColor(col, panel, "BoostIncentive/BackGround/C_BackGround");
			setColor(col, panel, "BoostIncentive/InZone/C_Text_param");
			setColor(col, panel, "BoostIncentive/InZone/C_Text_category");

			setColor(col2, panel, "EventInfo");
			setColor(col2, panel, "EventInfo/BackGround/C_BackGround");
			setColor(col2, panel, "EventInfo/C_Text_Info");
			setColor(col2, panel, "EventInfo/Yajirushi/sikaku");
			setColor(col2, panel, "EventInfo/Yajirushi/sikaku/Text");

			setColor(col2, panel, "ItemInfo/Yajirushi/sikaku");
			setColor(col2, panel, "ItemInfo/Yajirushi/sikaku/Text");


			// While dispFlag is true the "disabled" overlay shows and the CuranTalk button is
			// hidden. The two swap only when exist equals total.
			panel.FindChild("EventInfo/disabled").gameObject.SetActive(dispFlag);				// 表示

			panel.FindChild("EventInfo/Button_CuranTalk").gameObject.SetActive(!dispFlag);				// ボタン非表示
		}
	}




	// ブースト演出用
	public void ShowResultCutin(int trinary, string kind, string kinddesc, int buff, int before) {
		// キャラ非表示処理から
		for (int i=1; i<=5; i++) {
			// trinary 0 to 4 shows exactly one of ch01 to ch05. Any other value hides all five.
			Result.FindChild("BackGround/Chara/ch0"+i.ToString()).gameObject.SetActive(trinary == i-1);
		}

		// アイテムなど表示処理
		foreach (Transform tran in Result.FindChild("BackGround/Cards")) {
			// Every card is hidden first, so only the card picked by the switch below ends up
			// visible.
			Result.FindChild("BackGround/Cards/"+tran.name).gameObject.SetActive(false);
		}

		switch (kind) {
			case "ATK":
			case "DEF":
			case "HEAL":
			case "AGILITY":
			// Stat kinds show the before and after bar. For example before 120 and buff 15 show
			// 120 and 135, and the param line reads kinddesc+15.
			case "HP": {		// ベース値加算
				SetText(Result.FindChild("BackGround/Text_toppaInfo"), "限界突破！");
				SetText(Result.FindChild("BackGround/Bar/Texts/Text_category"), kind);
				SetText(Result.FindChild("BackGround/Bar/Texts/Text_num_before"), before.ToString());
				SetText(Result.FindChild("BackGround/Bar/Texts/Text_num_after"), (before+buff).ToString());

				SetText(Result.FindChild("BackGround/Text_toppaParam"), string.Format("{0}+{1}", kinddesc, buff));

				Result.FindChild("BackGround/Bar").gameObject.SetActive(true);
				break; }
			case "GOKIGEN":
			case "JEWEL":
			case "C_POINT":
			case "COIN":
			case "CURANTALK": {		// ステータス加算
				SetText(Result.FindChild("BackGround/Text_toppaParam"), string.Format("{0}+{1}", kinddesc, buff));
				SetText(Result.FindChild("BackGround/Cards/" + kind + "/Text_Num"), string.Format("+{0}", buff));
				// Counter kinds set their amount on the card named after kind, then jump to the
				// shared card handling.
				goto case "card_common";
			}
			case "COSTUME": {	// 衣装取得
                Image imageCos = Result.FindChild("BackGround/Cards/COSTUME/Image_ICON_BASE/Image_FaceIcon").GetComponent<Image>();
				// For COSTUME, buff carries the costume id, which is used for both the icon
				// download and the name shown.
				StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Costume/" + SchCosName(buff, "Image") + ".png", s =>
				{
					imageCos.transform.Find("kuru2").gameObject.SetActive(false);
					if (s != null)
					{
						imageCos.sprite = s;
					}
					else
					{
						imageCos.transform.Find("noImage").gameObject.SetActive(true);
					}
				}));
                string SchName = SchCosName(buff, "Name");
				SetText(Result.FindChild("BackGround/Text_toppaParam"), SchName);
				SetText(Result.FindChild("BackGround/Cards/" + kind + "/Text_Num"), SchName);
				goto case "card_common";
			}
			case "ITEM": {		// アイテム取得
                // item_idをImageに変更
                Image imageItem = Result.FindChild("BackGround/Cards/ITEM/Image_ICON_BASE/Image_FaceIcon").GetComponent<Image>();
				// For ITEM, buff carries the item id and is handled like the costume case, with
				// the Item texture folder.
				StartCoroutine(AssetLoader.DownloadOperation<Sprite>("BundleResources/Individual/Textures/Item/" + SchItemName(buff, "Image") + ".png", s =>
				{
					imageItem.transform.Find("kuru2").gameObject.SetActive(false);
					if (s != null)
					{
						imageItem.sprite = s;
					}
					else
					{
						imageItem.transform.Find("noImage").gameObject.SetActive(true);
					}
				}));
                var SchName = SchItemName(buff, "Name");
				SetText(Result.FindChild("BackGround/Text_toppaParam"), SchName);
				SetText(Result.FindChild("BackGround/Cards/" + kind + "/Text_Num"), SchName);
				goto case "card_common";
			}
			case "card_common": {	// カード取得
				// The shared tail shows the "GET!" line, activates the card child whose name
				// equals kind, and hides the stat bar. A kind matching no case skips all of this
				// and only the slide runs.
				SetText(Result.FindChild("BackGround/Text_toppaInfo"), "　" + kinddesc + "GET!");
				Result.FindChild("BackGround/Cards/" + kind).gameObject.SetActive(true);
				Result.FindChild("BackGround/Bar").gameObject.SetActive(false);
				break; }
		}

		// The slide starts after the switch, so every kind gets the animation, including one that
		// set no text.
		StartCoroutine(ResultEffect());
	}
	
	private IEnumerator ResultEffect() {
        Vector3 pos;
        pos = Vector3.zero;
        // The panel starts 800 units to the right in local space, so the ease-in below moves it
        // from 800 to 0.
        pos.x = 800.0f;
        Result.localPosition = pos;
        Result.gameObject.SetActive(true);

        Easing easing;
        easing = new Easing();

        // The panel eases in over 0.5 seconds, moving x from 800 to 0 one frame at a time until
        // Easing reports Ended.
        easing.Start(EasingPattern.ElasticOut, 0.5f, 800.0f, 0.0f);
        while (easing.Ended == false)
        {
            pos.x = easing.UpdateValue(Time.deltaTime);
            Result.localPosition = pos;
            yield return (null);
        }
        // The panel holds in place for two seconds, then eases back from 0 to 800 with ElasticIn.
        yield return (new WaitForSeconds(2.0f));

        easing.Start(EasingPattern.ElasticIn, 0.5f, 0.0f, 800.0f);
        while (easing.Ended == false)
        {
            pos.x = easing.UpdateValue(Time.deltaTime);
            Result.localPosition = pos;
            yield return (null);
        }

        // The panel is hidden first and then moved back to the origin, so the next run starts from
        // a known state once it sets x to 800 again.
        Result.gameObject.SetActive(false);
        Result.localPosition = Vector3.zero;
	}
}
