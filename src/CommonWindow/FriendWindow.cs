using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Belririx;
using Belririx.Api.Models.Friend;
using Belririx.Api.Net.Friend;
using Belririx.Masterdata.Friend;
using Util;
using CommonWindow;
using UI;
using String = System.String;

namespace CommonWindow  {
  public class FriendWindow : Window {                                              // フレンドボタンを押して出てくるウインドウ
    public FriendWindow() {                                                         // constructor
    }

    public override String GetWindowName() {                                        // プレハブの名前 <これ編集しないと動かない>
      return "FriendWindow";
    }

    protected override void OnStart() {                                             // 最初に呼ばれる関数
      // Registers OnClose as the back-key handler; OnClose later passes false with the same method
      // to undo this registration.
      BaseScene
        .GetBaseScene()
        .SetBackButtonCallback(new UnityEngine.Events.UnityAction(OnClose), true);  // 戻るキー
    }

    protected override void OnUpdate() {
      // Runs every frame: looks up the lower search panel's input text and enables its search
      // button only when the text is exactly nine characters long.
      Transform panel = GetPanel("Panel").FindChild("FriendSearch/SearchPanel/Panel_bottom");
      Text inputText = panel.FindChild("InputField/Text").GetComponent<Text>();

      if(inputText.text != null) {
        input = true;
      }

      if(input == true) {
        bool check = false;

        // Count() is the LINQ count of characters, so an eight-character ID leaves the button
        // disabled and a nine-character one enables it, whatever the characters are.
        if(inputText.text.Count() == 9) {
          check = true;
        }

        panel.FindChild("Button").GetComponent<Button>().interactable = check;
      }
    } // OnUpdate()

    ///<summary>
    /// ここからフレンドマネージャの処理
    /// </summary>
    bool input;                                                                     // 検索ID入力用
    /// <summary>
    /// Every page switch points this at that page's own count label, so later updates after a
    /// remove or accept write to whichever page is showing.
    /// </summary>
    Text friendNum;                                                                 // 現在のフレンド数
    /// <summary>
    /// Re-pointed together with friendNum and refilled from MyApplication.Instance.FriendMax on
    /// each page switch.
    /// </summary>
    Text friendMax;                                                                 // フレンド数最大値
    /// <summary>
    /// Set true when a row toggle starts a flow and cleared when its dialog is answered; while
    /// true, further row toggles and OnClose return at once.
    /// </summary>
    bool isButtonActive;                                                            // ボタンの状態(表示 or 非表示)
    /// <summary>
    /// Besides choosing a page, the member name is used as a GameObject tag by
    /// EraseCloneFriendPanel, which finds row clones by a tag equal to Friend, Applying or Applied.
    /// </summary>
    enum DisplayKind { Friend, Search, Applying, Applied };                         // ウィンドウ表示用
    /// <summary>
    /// Only page switches change it; opening the search page leaves it at the last list page, so
    /// erasing and drawing keep using that list.
    /// </summary>
    DisplayKind display = DisplayKind.Friend;                                       // 現在の表示する情報
    /// <summary>
    /// Count of Applying entries in the last list given to UpdateFriend, and zero until a list
    /// arrives; CheckFriendMaxCount adds it to your own friend count.
    /// </summary>
    int applyingNum;                                                                // 申請中のフレンド数
    /// <summary>
    /// Newest dialog made by DrawDialogMassage; handlers are attached to it right after creation.
    /// Apply and CancelApply go ahead only while it is null, and finished flows set it back to
    /// null.
    /// </summary>
    Dialog dialogWindow;                                                            // ダイアログウィンドウ
    /// <summary>
    /// The member name is passed as text to Dialog.Make as the dialog kind.
    /// </summary>
    enum DialogKind { Dialog_Information, Dialog_Notice, Dialog_Alert };
    /// <summary>
    /// Set by Make and invoked by OnClose just before Close, with no null check there.
    /// </summary>
    Action onClose;

    /// <summary>
    /// ウィンドウを生成する
    /// </summary>
    public void Make(Action close) {
      onClose = close;              // 選択を閉じる
      SetEvent();                                                                   // そのオブジェクトのイベントを生成
      // Shows the friend list page and starts the async list fetch; rows appear only when the
      // response arrives.
      OnClickFriendCatalogButton();                                                 // 表示するのはフレンドカタログ
      // Re-reads the labels that OnClickFriendCatalogButton has just bound, then writes the
      // maximum again.
      friendNum = GetPanel("Panel").FindChild("FriendList/Panel_Middle/FriendNum/FriendNum").GetComponent<Text>();     // 現在のフレンド数を取ってくる
      friendMax = GetPanel("Panel").FindChild("FriendList/Panel_Middle/FriendNum/FriendMaxNum").GetComponent<Text>();  // 現在のフレンドマックスを取ってくる
      friendMax.text = MyApplication.Instance.FriendMax.ToString();                 // フレンドマックスを代入
    } // Make()

    /// <summary>
    /// フレンドボタンの生成
    /// </summary>
    private void SetEvent() {
      // Each page carries its own copy of the top bar and middle buttons, so the same handler is
      // bound once per page path.
      SetButtonEvent("FriendList/TopBar/Panel/FriendSearchButton", OnClickFriendSearchButton);  // 表示ボタン
      SetButtonEvent("FriendList/TopBar/Panel/BackButton", OnClose);                            //戻るボタン
      SetButtonEvent("FriendApplied/TopBar/Panel/FriendCatalogButton", OnClickFriendCatalogButton);
      SetButtonEvent("FriendApplied/TopBar/Panel/FriendSearchButton", OnClickFriendSearchButton);
      SetButtonEvent("FriendApplied/TopBar/Panel/BackButton", OnClose);
      SetButtonEvent("FriendApplied/Panel_Middle/ApplyingButton", OnClickApplyingButton);
      SetButtonEvent("FriendApplied/Panel_Middle/SearchButton", OnClickSearchButton);
      SetButtonEvent("FriendApplying/TopBar/Panel/FriendCatalogButton", OnClickFriendCatalogButton);
      SetButtonEvent("FriendApplying/TopBar/Panel/FriendSearchButton", OnClickFriendSearchButton);
      SetButtonEvent("FriendApplying/TopBar/Panel/BackButton", OnClose);
      SetButtonEvent("FriendApplying/Panel_Middle/ConsentWaitButton", OnClickConsentButton);
      SetButtonEvent("FriendApplying/Panel_Middle/SearchButton", OnClickSearchButton);
      SetButtonEvent("FriendSearch/TopBar/Panel/FriendCatalogButton", OnClickFriendCatalogButton);
      SetButtonEvent("FriendSearch/TopBar/Panel/FriendSearchButton", OnClickFriendSearchButton);
      SetButtonEvent("FriendSearch/TopBar/Panel/BackButton", OnClose);
      SetButtonEvent("FriendSearch/Panel_Middle/ApplyingButton", OnClickApplyingButton);        // フレンド申請・一覧・検索の画面
      SetButtonEvent("FriendSearch/Panel_Middle/ConsentWaitButton", OnClickConsentButton);
      // The upper search panel holds your own ID and copies it; the lower panel holds the ID to
      // search for.
      SetButtonEvent("FriendSearch/SearchPanel/Panel_upper/Button", CopyPlayerId);
      SetButtonEvent("FriendSearch/SearchPanel/Panel_bottom/Button", Search);
    } // SetEvent()

    /// <summary>
    /// Scrollの削除
    /// </summary>
    private void ErasePage() {                                          // 指定したオブジェクトを削除
      // Hides all four pages; every caller then activates one, so a single list page is visible
      // after a switch.
      GetPanel("Panel").FindChild("FriendList").gameObject.SetActive(false);      // フレンドリスト画面を削除
      GetPanel("Panel").FindChild("FriendApplied").gameObject.SetActive(false);   // フレンド申請始める前の画面を削除
      GetPanel("Panel").FindChild("FriendApplying").gameObject.SetActive(false);  // フレンド申請された画面を削除
      GetPanel("Panel").FindChild("FriendSearch").gameObject.SetActive(false);    // フレンド申請・検索画面を削除
    } // ErasePage()

    /// <summary>
    /// フレンド情報の更新
    /// </summary>
    /// <param name="friends"></param>
    private void UpdateFriend(FriendPlayerObject[] friends, Status sts) {           // フレンド一覧を更新
      // Receives the whole list with every status, draws only entries whose Status equals sts, and
      // puts them into the page that display names.
      int count = 0;                                                                // 数える用
      // Counted over the full list whatever sts is, so the friend total stays right even while
      // another page is drawn.
      int friendCount = friends.Where(x => x.Status == Status.Friend).Count();      // 表示する
      // Example: three Friend, one Applying and two Applied entries with sts Applied and display
      // Applied gives two rows, applyingNum 1, and no change to the friend count because sts is
      // not Friend.
      applyingNum = friends.Where(x => x.Status == Status.Applying).Count();        // 生成するのは申請中のみ

      foreach (FriendPlayerObject friend in friends) {
        if (friend.Status == sts) {                                                 // ステータスが対応しているか
          // DisplayKind.Search has no case, so matching entries are counted but no rows are made.
          switch (display) {                                                        // 該当の情報のみ生成
            case DisplayKind.Friend:
              DrawFriendList(friend);
              break;

            case DisplayKind.Applying:
              DrawApplyingList(friend);
              break;

            case DisplayKind.Applied:
              DrawAppliedList(friend);
              break;
          }

          count++;
        }
      }

      //何人いないかなあ
      switch (display) {
        // The NoList placeholder is shown when no entry matched, for example when there are no
        // pending requests.
        case DisplayKind.Friend:
          GetPanel("Panel").FindChild("FriendList/NoList").gameObject.SetActive(count == 0);
          break;

        case DisplayKind.Applying:
          GetPanel("Panel").FindChild("FriendApplying/NoList").gameObject.SetActive(count == 0);
          break;

        case DisplayKind.Applied:
          GetPanel("Panel").FindChild("FriendApplied/NoList").gameObject.SetActive(count == 0);
          break;
      }

      // Only a Friend redraw writes the count back to MyApplication; this replaces any local +1 or
      // -1 the caller made with the number of Friend entries in the list.
      if (sts == Status.Friend) {                                                 // 自分のフレンド数が変動する
        MyApplication.Instance.SetFriendNum(friendCount);
        friendNum.text = friendCount.ToString();                                  // フレンド数が変わったときは表示を変える
      }
    } // UpdateFriend()

    ///<summary>
    /// FriendBar 生成ボタン
    ///</summary>

    /// <summary>
    /// フレンドカタログ
    /// </summary>
    private void OnClickFriendCatalogButton() {
      // Order matters: EraseCloneFriendPanel runs while display still names the previous page, so
      // it destroys that page's rows before display is changed.
      PlaySeTag("CateButton");
      friendNum = GetPanel("Panel").FindChild("FriendList/Panel_Middle/FriendNum/FriendNum").GetComponent<Text>();     // 現在のフレンド数を取ってくる
      friendMax = GetPanel("Panel").FindChild("FriendList/Panel_Middle/FriendNum/FriendMaxNum").GetComponent<Text>();  // 現在のフレンドマックスを取ってくる
      friendNum.text = MyApplication.Instance.FriendNum.ToString();                 // フレンド数が変わったときは表示を変える
      friendMax.text = MyApplication.Instance.FriendMax.ToString();                 // フレンド数が変わったときは表示を変える
      EraseCloneFriendPanel();                                                            //FriendBarをデストロイ
      display = DisplayKind.Friend;                                                 // 表示をFriendカタログに変更
      ErasePage();                                                                  // 別のページを消す
      GetPanel("Panel").FindChild("FriendList").gameObject.SetActive(true);       // フレンドのリストを表示する
      // Starts the server fetch; rows arrive later through UpdateFriend.
      DrawFriendList(Status.Friend);
    } // OnClickFriendCatalogButton()

    /// <summary>
    /// フレンド一覧の更新
    /// </summary>
    /// <param name="friendData">表示情報</param>
    private void DrawFriendList(FriendPlayerObject friendData) {

      // The FriendPanel template sits inside the content it is cloned into; SetFriendPanelData
      // parents and activates the clone.
      Transform content = GetContent("FriendList");                                     // フレンドのリスト(FriendBarの生成場所)                          
      // The clone keeps the template's tag, and EraseCloneFriendPanel finds rows by tag when the
      // page is left.
      Transform friendPanel = UnityEngine.GameObject.Instantiate(content.FindChild("FriendPanel"));       // Friendバーのプレファブを複製する
      String btnName = "DissolveButton";
      FriendPlayerObject friend = friendData;                                             // FriendPlayerObject型
      SetFriendPanelData(friend, content, friendPanel);

      // The toggle acts as a press: the handler acts only on true, and the close callback given to
      // FriendDissolve turns it back off.
      Toggle dissolve = friendPanel.FindChild(btnName).GetComponent<Toggle>();          // 押されている間のみ残り続けるトグル
      dissolve.onValueChanged.AddListener(
       delegate (bool isOn) {
         if (isOn) {
           //フレンド一覧からフレンド解除
           if (isButtonActive) return;      // ボタンを一回反応させる
           isButtonActive = true;                                                       // ボタンを一回反応させる
           friendData = friend;                                                               // フレンド情報
               // SetToggleEvent runs before FriendDissolve builds its dialog, so its No handler
               // goes onto whatever dialog dialogWindow already holds and is skipped when that is
               // null.
               SetToggleEvent(friendPanel.FindChild(btnName).GetComponent<Toggle>());     // 解除の際のトグル処理
           // Turning the toggle off from the close action fires this listener again with false,
           // which does nothing.
           FriendDissolve(
             friend,
             delegate () {
               dissolve.isOn = false;
             }
           );                                                                           // 解除確認ダイアログの表示
         }  // if (isOn)
       }
     ); // onValueChanged.AddListener()
    }// DrawFriendList()

    /// <summary>
    /// ダイアログウインドウが出た際のボタンイベント
    /// </summary>
    /// <param name="toggle">Toggle型</param>
    private void SetToggleEvent(Toggle toggle) {             // ダイアログウィンドウのイベント
      // Attaches a No handler that turns the toggle off to the current dialogWindow; with no
      // dialog held it only plays the sound.
      PlaySeTag("FriendToggle");                                                        // 効果音
      if (dialogWindow == null) return;
      dialogWindow
        .SetNoEvent(
          delegate () {
            toggle.isOn = false;
          }
        );
    }// SetToggleEvent()

    /// <summary>
    /// フレンド申請画面
    /// </summary>
    private void OnClickApplyingButton() {
      PlaySeTag("CateButton");
      // Same switch sequence as the catalog page, bound to the FriendApplying labels and listing
      // Applying entries, the requests you have sent.
      friendNum = GetPanel("Panel").FindChild("FriendApplying/Panel_Middle/FriendNum/FriendNum").GetComponent<Text>();     // 現在のフレンド数を取ってくる
      friendMax = GetPanel("Panel").FindChild("FriendApplying/Panel_Middle/FriendNum/FriendMaxNum").GetComponent<Text>();  // 現在のフレンドマックスを取ってくる
      friendNum.text = MyApplication.Instance.FriendNum.ToString();                 // フレンド数が変わったときは表示を変える
      friendMax.text = MyApplication.Instance.FriendMax.ToString();                 // フレンド数が変わったときは表示を変える
      EraseCloneFriendPanel();                                                            //FriendBarをデストロイ
      display = DisplayKind.Applying;                                               // 表示をFriendApplyingに変更
      ErasePage();                                                                  // 別のページを消す
      GetPanel("Panel").FindChild("FriendApplying").gameObject.SetActive(true);   // フレンド申請のリストを表示する
      DrawFriendList(Status.Applying);                                                    // フレンド申請のリストに表示されている人を生成する
    }// OnClickApplyingButton()

    /// <summary>
    /// フレンド申請一覧の更新
    /// </summary>
    /// <param name="friendData">表示情報</param>
    private void DrawApplyingList(FriendPlayerObject friendData) {

      // Each row here is a request you sent; its cancel toggle starts the withdrawal flow.
      Transform content = GetContent("FriendApplying");                                 // フレンド申請中のリスト(FriendBarの生成場所)
      Transform friendPanel = UnityEngine.GameObject.Instantiate(content.FindChild("FriendPanel"));       // Friendバーを複製する
      FriendPlayerObject friend = friendData;
      SetFriendPanelData(friend, content, friendPanel);

      Toggle cancel = friendPanel.FindChild("CancelButton").GetComponent<Toggle>();     // 押されている間のみ残り続けるトグル
      cancel.onValueChanged.AddListener(
        delegate (bool isOn) {
          if (isOn) {
            //申請一覧から申請取消
            if (isButtonActive) return;                                                 // ボタンを一回反応させる
            isButtonActive = true;                                                      // ボタンを一回反応させる
            // isButtonActive stays true until the dialog is answered; Yes in CancelApply or the
            // cancel handler added by SetCancelEvent clears it.
            SetCancelEvent(friend, friendPanel);                                        // フレンド申請情報
          }  // if (isOn)
        }
      ); // onValueChanged.AddListener()
    }// DrawApplyingList()

    /// <summary>
    /// 申請取消を押したときにウィンドウが出る
    /// </summary>
    private void SetCancelEvent(FriendPlayerObject friendData, Transform friendPanel) {
      // Order matters: CancelApply builds its confirm dialog first and the cancel handler below is
      // attached to it; if CancelApply returned because a dialog was already held, the handler
      // goes onto that older dialog.
      FriendPlayerObject friend = friendData;
      //フレンドの申請情報
      CancelApply(friend);
      //申請取り消しダイアログの「いいえを押したとき」の処理
      dialogWindow.SetCancelEvent(delegate () {
        PlaySeTag("Cancel");
        // The row's toggle is found again through the panel captured for this row.
        Toggle cancel = friendPanel.FindChild("CancelButton").GetComponent<Toggle>();
        cancel.isOn = false;
        isButtonActive = false;
      });
    }// SetCancelEvent()

    /// <summary>
    /// 申請承認待ち(フレンド申請された画面)
    /// </summary>
    private void OnClickConsentButton() {
      PlaySeTag("CateButton");
      // Binds the count labels to the FriendApplied page, where requests other players sent to you
      // are listed.
      friendNum = GetPanel("Panel").FindChild("FriendApplied/Panel_Middle/FriendNum/FriendNum").GetComponent<Text>();     // 現在のフレンド数を取ってくる
      friendMax = GetPanel("Panel").FindChild("FriendApplied/Panel_Middle/FriendNum/FriendMaxNum").GetComponent<Text>(); // 現在のフレンドマックスを取ってくる
      friendNum.text = MyApplication.Instance.FriendNum.ToString();                 // フレンド数が変わったときは表示を変える
      friendMax.text = MyApplication.Instance.FriendMax.ToString();                 // フレンド数が変わったときは表示を変える
      EraseCloneFriendPanel();                                                            //FriendBarをデストロイ
      display = DisplayKind.Applied;                                                // 表示方法をFriendAppliedに変更
      ErasePage();                                                                  // 別のページを消す
      GetPanel("Panel").FindChild("FriendApplied").gameObject.SetActive(true);    // フレンド申請されたリストを表示する
      DrawFriendList(Status.Applied);
    }// OnClickConsentButton()

    /// <summary>
    /// フレンド申請された場合のリスト
    /// </summary>
    /// <param name="friendData">表示情報</param>
    private void DrawAppliedList(FriendPlayerObject friendData) {

      Transform content = GetContent("FriendApplied");                                  // フレンド申請されたリスト(FriendBarの生成場所)
      Transform friendPanel = UnityEngine.GameObject.Instantiate(content.FindChild("FriendPanel"));       // Friendバーを複製する
      FriendPlayerObject friend = friendData;
      SetFriendPanelData(friend, content, friendPanel);

      // The accept and reject toggles of each row sit under one ConsentSelectButton object.
      Transform selectPanel = friendPanel.FindChild("ConsentSelectButton");            // このボタンに触れると承認orキャンセル画面が出る
      Toggle consent = selectPanel.FindChild("ConsentButton").GetComponent<Toggle>();   // 押されている間のみ残り続けるトグル
      Toggle denial = selectPanel.FindChild("DenialButton").GetComponent<Toggle>();     // 押されている間のみ残り続けるトグル
      
      // Listeners are cleared before adding so each toggle keeps a single handler.
      consent.onValueChanged.RemoveAllListeners();
      consent.onValueChanged.AddListener(
        delegate (bool isOn) {
          if (isOn) {
            if (isButtonActive) return;                                                 // ボタンを一回反応させる
            isButtonActive = true;
            PlaySeTag("FriendToggle");
            // Turning the other toggle off fires its listener with false, which is ignored, so the
            // pair behaves as a choice of one.
            denial.isOn = false;
            SetApplyiedEvent(friend, friendPanel, true);                                  // 申請された画面の承諾情報
          }
        }
      ); // onValueChanged.AddListener()

      denial.onValueChanged.RemoveAllListeners();
      denial.onValueChanged.AddListener(
        delegate (bool isOn) {
          if (isOn) {
            if (isButtonActive) return;                                                 // ボタンを一回反応させる
            isButtonActive = true;
            PlaySeTag("FriendToggle");
            consent.isOn = false;
            SetApplyiedEvent(friend, friendPanel, false);                                 // 申請された画面の拒否情報
          }  // if (isOn)
        }
      ); // onValueChanged.AddListener()
    }// DrawAppliedList()

    /// <summary>
    /// フレンドの承認・拒否の選択
    /// </summary>
    /// <param name="friendData">フレンド情報</param>
    /// <param name="friendPanel">フレンドパネル</param>
    /// <param name="isConsent">承認か拒否か判定</param>
    private void SetApplyiedEvent(FriendPlayerObject friendData, Transform friendPanel, bool isConsent) {
      // friendPanel can be a list row or the FriendData panel; both have a ConsentSelectButton
      // child holding the two toggles.
      FriendPlayerObject friend = friendData;                                           // フレンドの情報
      Transform selectPanel = friendPanel.FindChild("ConsentSelectButton");
      Toggle consentTgl = selectPanel.FindChild("ConsentButton").GetComponent<Toggle>();
      Toggle denialTgl = selectPanel.FindChild("DenialButton").GetComponent<Toggle>();
      // Passes no noConsent action; close clears both toggles once the accept or reject succeeds,
      // is cancelled, or the friend-limit notice is dismissed.
      Applyied(
        friend, isConsent, null,
        delegate () {
          PlaySeTag("FriendToggle");
          consentTgl.isOn = false;
          denialTgl.isOn = false;
        }
      );
      // Attached after Applyied so it targets the dialog that call opened, either the confirm
      // dialog or the friend-limit notice; answering No also drops the dialog reference.
      dialogWindow.SetNoEvent(delegate () {
        PlaySeTag("FriendToggle");
        consentTgl.isOn = false;
        denialTgl.isOn = false;
        dialogWindow = null;
      });
    }// SetApplyiedEvent()

    /// <summary>
    /// フレンド検索画面
    /// </summary>
    private void OnClickFriendSearchButton() {
      // Erases the rows named by display, then hands over to OnClickSearchButton, which plays the
      // sound and erases again with the same display value.
      PlaySeTag("CateButton");
      EraseCloneFriendPanel();                                                            //FriendBarをデストロイ
      OnClickSearchButton();
    }// OnClickFriendSearchButton()

    /// <summary>
    /// フレンド申請＆検索画面
    /// </summary>
    private void OnClickSearchButton() {
      PlaySeTag("CateButton");
      // Binds the count labels to the search page's own copies.
      friendNum = GetPanel("Panel").FindChild("FriendSearch/Panel_Middle/FriendNum/FriendNum").GetComponent<Text>();     // 現在のフレンド数を取ってくる
      friendMax = GetPanel("Panel").FindChild("FriendSearch/Panel_Middle/FriendNum/FriendMaxNum").GetComponent<Text>();  // 現在のフレンドマックスを取ってくる
      friendNum.text = MyApplication.Instance.FriendNum.ToString();                 // フレンド数が変わったときは表示を変える
      friendMax.text = MyApplication.Instance.FriendMax.ToString();                 // フレンド数が変わったときは表示を変える
      // display is not changed, so this erases rows tagged with the last list page's name.
      EraseCloneFriendPanel();                                                            //FriendBarをデストロイ
      ErasePage();                                                                  // 別のページを消す
      GetPanel("Panel").FindChild("FriendSearch").gameObject.SetActive(true);     // フレンド申請を表示する

      // 自分のIDをデフォルトで入力しておく
      InputField inputField = GetPanel("Panel").FindChild("FriendSearch/SearchPanel/Panel_upper/InputField").GetComponent<InputField>();
      // Refills the upper field with your own short number each time the page opens.
      inputField.text = MyApplication.Instance.GetPlayerObject().Player.ShortNumber;
    }// OnClickSearchButton()

    /// <summary>
    /// フレンド検索
    /// </summary>
    private void Search() {                       // 検索ボタンのイベント
      string msg = string.Empty;                                                                                        // メッセージ
      // Reads the displayed Text of the lower input field, the same component OnUpdate checks for
      // nine characters.
      Text idText = GetPanel("Panel").FindChild("FriendSearch/SearchPanel/Panel_bottom/InputField/Text").GetComponent<Text>();  // 入力ID

      string selfID = MyApplication.Instance.GetPlayerObject().Player.ShortNumber;                                      // 自分のID
      if (idText.text == selfID) {                                                                                      // 自分のIDを入れないようにする
        msg = "自分以外のユーザーIDを\n入力してください。";
        DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
        return;
      }

      // The back key stays locked and the Processing overlay shown until the callback runs, on
      // success and on failure alike.
      BaseScene.BackbuttonLock = true;
      GetPanel("Panel").Find("Processing").gameObject.SetActive(true);                                                // 接続中であることを示す

      // The request carries the typed ID; the Future does its work only once its enumerator is
      // started as a coroutine below.
      Future<Belririx.Api.Net.Friend.Search.Response> future = Belririx.Api.Net.Friend.Search.Post(new Belririx.Api.Net.Friend.Search.Request(idText.text));   // 入力したIDをもとに検索する
      future.SetCallback(
        delegate (Future<Belririx.Api.Net.Friend.Search.Response> future2) {                                         // callback(日本語で返してという表記が丁度良さそう)
          GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
          BaseScene.BackbuttonLock = false;
          // A not-found result is read from Result.IsError; a found player goes to DrawFriendData,
          // which opens the detail panel with the buttons for that player's status.
          if (future2.Result.IsError) {                                                                               // 見つからなかったらエラー
            msg = "条件に一致するユーザーが\n見つかりませんでした。";
            DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Alert, "DialogOpen");
            return;
          }
          //見つかった場合
          Belririx.Api.Net.Friend.Search.Response response = future2.Result;
          DrawFriendData(response.Friend);                                                                            // フレンド情報を表示させる
        }
      );
      // The callback is registered first, then the coroutine runs the request.
      StartCoroutine(future.GetEnumerator());
    } // Search()

    /// <summary>
    /// プレイヤーIDのコピー
    /// </summary>
    private void CopyPlayerId() {
      // Reads the ID from MyApplication rather than from the upper input field.
      NativeSystem.UniClipbord.Copy(MyApplication.Instance.GetPlayerObject().Player.ShortNumber);
    }// CopyPlayerId()

    /// <summary>
    /// フレンド数が一杯の場合
    /// </summary>
    /// <param name="friendData">フレンド情報</param>
    /// <param name="close">フレンド数が一杯の情報</param>
    private bool CheckFriendCount(FriendPlayerObject friendData, Action close = null) {
      string msg = string.Empty;
      FriendPlayerObject friend = friendData;
      // The other player's limit comes from the ReachedMaxFriends flag; returning true tells the
      // caller to stop, and the notice's OK runs close.
      if (friend.ReachedMaxFriends) {                                                                               // 相手のフレンド数が一杯
        msg = string.Format("{0}さんの\nフレンド数がいっぱいのため、\n申請することができません。", friend.Name);
        DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");             // 相手のフレンド数が一杯の情報を表示
        dialogWindow.SetOkEvent(delegate () {
          if (close != null) {
            close();
          }
        });
        return true;
      }
      return false;
    }// CheckFriendCount()

    /// <summary>
    /// 自分のフレンド数が一杯の場合
    /// </summary>
    /// <param name="kind">フレンド数を減らす種類( 申請 or 承認 or 削除 )</param>
    /// <param name="close">フレンド数が一杯の情報</param>
    private bool CheckFriendMaxCount(string kind, Action close = null) {
      string msg = string.Empty;                                                                  // 表示する文
      // Requests you have sent count against your own limit. Example: FriendNum 48, applyingNum 2
      // and FriendMax 50 give 50 >= 50, so the action is refused; with applyingNum 1 it is
      // allowed.
      if (MyApplication.Instance.FriendNum + applyingNum >= MyApplication.Instance.FriendMax) {   // フレンドが一杯だった場合の処理
        // kind fills the {0} slot with the word for the action being refused.
        msg = string.Format("あなたのフレンド数がいっぱいのため、{0}することができません。\n\n<color=blue>尚、フレンド数には、現在あなたが申請中のフレンドも含まれます。ご注意ください。</color>", kind);
        DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
        dialogWindow.SetOkEvent(delegate () {
          if (close != null) close();
        });
        return true;
      }
      return false;
    }// CheckFriendMaxCount()

    /// <summary>
    /// フレンド解除の処理
    /// </summary>
    private void FriendDissolve(FriendPlayerObject friendData, Action close = null) {
      // Flow: confirm dialog, then on Yes a fresh list check that the player is still a Friend,
      // then the remove request, then a redraw from the list in the response.
      FriendPlayerObject friend = friendData;
      string msg = string.Format("{0}さんを\nフレンド解除しますか？", friend.Name);   // フレンド解除に対応する文
      DrawDialogMassage(msg, Dialog.Kind.OkCancel, DialogKind.Dialog_Notice, "DialogOpen");
      // Yes clears isButtonActive at once, so rows answer again while the request runs; the back
      // key stays locked until the request callback or the refresh check releases it.
      dialogWindow.SetYesEvent(delegate () {
        isButtonActive = false;
        BaseScene.BackbuttonLock = true;
        // If the player is no longer a Friend, refreshFriendList shows a notice and redraws
        // instead, and this onEnd never runs.
        refreshFriendList(
          friendData,
          Status.Friend,
          delegate () {
            GetPanel("Panel").Find("Processing").gameObject.SetActive(true);

            Future<Remove.Response> future = Remove.Post(new Remove.Request(friend.PlayerId));  // APIによるフレンド情報送信
            future.SetCallback(
              delegate (Future<Remove.Response> future2) {                              // 処理が終了した後の行動
                GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                BaseScene.BackbuttonLock = false;
                // A failed request shows a retry notice and leaves the count and rows unchanged.
                if (future.HasException) {                                              // 例外
                  Debuglogger.Log("FriendRemove HasException");
                  string msg1 = "フレンドを解除できませんでした。\nもう一度お試しください。";               // 失敗した場合のメッセージ
                  DrawDialogMassage(msg1, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
                  return;
                }

                // 古いフレンドパネル削除
                MyApplication.Instance.SetFriendNum(MyApplication.Instance.FriendNum - 1);

                // The count is first lowered by one locally; UpdateFriend below then replaces it
                // with the Friend entries in the response, so 10 friends with a returned list of 9
                // gives 9 either way.
                friendNum.text = MyApplication.Instance.FriendNum.ToString();
                // Rows are erased before the redraw so the removed player's row is not left next
                // to the new ones.
                EraseCloneFriendPanel();

                Remove.Response response = future.Result;                               // リザルト結果を取ってくる
                // Rows are drawn into the page display names, which may be a hidden list page when
                // the flow started from the detail panel.
                UpdateFriend(response.Friends, Status.Friend);
                string msg2 = string.Format("{0}さんを\nフレンド解除しました。", friend.Name);
                DrawDialogMassage(msg2, Dialog.Kind.Ok, DialogKind.Dialog_Information, "UrtlaOk");     // 成功したときの表示文
                if (close != null) close();
                // Dropping the success dialog reference lets Apply and CancelApply, which stop
                // while a dialog is held, run again.
                dialogWindow = null;
              }
            ); // SetCallback()
            StartCoroutine(future.GetEnumerator());
          }
        ); // refreshFriendList()
      }); // SetYesEvent()
      // Cancel also clears isButtonActive and runs close, which for a list row turns its toggle
      // off.
      dialogWindow.SetCancelEvent(delegate () {
        isButtonActive = false;
        PlaySeTag("Cancel");
        if (close != null) {
          close();
        }
      });
    }// FriendDissolve()

    /// <summary>
    /// フレンド申請承認の処理
    /// </summary>
    private void Applyied(FriendPlayerObject friendData, bool isConsent, Action noConsent = null, Action close = null) {
      string kind = null;                                                               // 申請の情報
      FriendPlayerObject friend = friendData;
      if (isConsent) {                                                                  // 同意のとき
        kind = "承認";
        // Only accepting checks your own limit, because rejecting never adds a friend. Its notice
        // ends the row's flow, so the row buttons and the close button answer again.
        if (CheckFriendMaxCount(kind, delegate () {
          isButtonActive = false;
          if (close != null) close();
        })) return;
      } else {                                                                          // 拒否のとき
        kind = "拒否";
      }

      // The message names the player and the action word chosen above.
      string msg = string.Format("{0}さんからの\nフレンド申請を{1}しますか？", friend.Name, kind);  // 表示文
      DrawDialogMassage(msg, Dialog.Kind.OkCancel, DialogKind.Dialog_Notice, "DialogOpen");
      dialogWindow.SetYesEvent(delegate () {
        // Overwrites a static field on HomeSceneBehaviour with a fixed date before either request
        // is sent.
        HomeSceneBehaviour.lastFriendRequestTime = new DateTime(2000, 1, 1);
        isButtonActive = false;
        if (isConsent) {                                                                // 同意のとき
          // Accepting goes through Accept, which runs its own list check; rejecting is handled
          // inline below.
          Accept(friend, close);
        } else {                                                                        // 拒否のとき
          // The back key stays locked from here until the reject callback or a failed refresh
          // releases it.
          BaseScene.BackbuttonLock = true;
          refreshFriendList(
            friendData,
            Status.Applied,
            delegate () {
              GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
              Future<Reject.Response> future = Reject.Post(new Reject.Request(friend.PlayerId));     // 拒否のAPI送信
              future.SetCallback(delegate (Future<Reject.Response> future2) {             // 処理終了後に実行
                GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                BaseScene.BackbuttonLock = false;
                if (future.HasException) {
                  Debuglogger.Log("Reject Post HasException");
                  string msg1 = "拒否できませんでした。\nもう一度お試しください。";
                  DrawDialogMassage(msg1, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
                  // noConsent is the only caller hook on a failed reject; SetApplyiedEvent passes
                  // null, so nothing else runs there.
                  if (noConsent != null) {
                    noConsent();
                  }
                  return;
                }

                EraseCloneFriendPanel();

                Reject.Response response = future2.Result;
                // Applied is redrawn because the rejected request leaves that page.
                UpdateFriend(response.Friends, Status.Applied);
                string msg2 = string.Format("{0}さんからの\nフレンド申請を拒否しました。", friend.Name, "UrtlaOk");
                DrawDialogMassage(msg2, Dialog.Kind.Ok, DialogKind.Dialog_Information, "DialogOpen");
                if (close != null) {
                  close();
                }
                dialogWindow = null;
                // Hides the detail panel and keeps the currently active page visible.
                ChangeDrawFriendKind();
              }
              ); // SetCallback()

              StartCoroutine(future.GetEnumerator());
            }
          ); // refreshFriendList()
        }  // if (isConsent)
      }); // SetYesEvent()

      // Cancelling clears isButtonActive and lets close reset the caller's toggles.
      dialogWindow.SetCancelEvent(delegate () {
        isButtonActive = false;
        PlaySeTag("Cancel");
        if (close != null) {
          close();
        }
      }); // SetCancelEvent()
    }// Applyied()

    /// <summary>
    /// フレンド承認
    /// </summary>
    private void Accept(FriendPlayerObject friendata, Action close = null) {
      // Called only from the Yes handler in Applyied, after the own-limit check has passed.
      FriendPlayerObject friend = friendata;
      // Confirms the request is still Applied before accepting, so a request withdrawn in the
      // meantime ends in the not-found notice.
      refreshFriendList(
        friendata,
        Status.Applied,
        delegate () {
          GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
          Future<Belririx.Api.Net.Friend.Accept.Response> future = Belririx.Api.Net.Friend.Accept.Post(new Belririx.Api.Net.Friend.Accept.Request(friend.PlayerId));  // 承諾のAPI送信
          future.SetCallback(delegate (Future<Belririx.Api.Net.Friend.Accept.Response> future2) {             // 処理終了後に実行
            GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
            // A failed accept shows a retry notice and leaves rows and count as they were.
            if (future.HasException) {
              Debuglogger.Log("Accept Post HasException");
              string msg1 = "承認できませんでした。\nもう一度お試しください。";
              DrawDialogMassage(msg1, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
              return;
            }
            // Raised locally by one; UpdateFriend below redraws Applied rather than Friend, so
            // this +1 is the count that stays, for example 10 becomes 11.
            MyApplication.Instance.SetFriendNum(MyApplication.Instance.FriendNum + 1);

            friendNum.text = MyApplication.Instance.FriendNum.ToString();
            // 古いフレンドパネル削除
            EraseCloneFriendPanel();

            Belririx.Api.Net.Friend.Accept.Response response = future2.Result;
            UpdateFriend(response.Friends, Status.Applied);
            string msg2 = string.Format("{0}さんと\nフレンドになりました。", friend.Name);
            DrawDialogMassage(msg2, Dialog.Kind.Ok, DialogKind.Dialog_Information, "UrtlaOk");
            if (close != null) {
              close();
            }
            dialogWindow = null;
            ChangeDrawFriendKind();
          }
          ); // SetCallback()
          StartCoroutine(future.GetEnumerator());
        }
      ); // refreshFriendList()
    }// Accept()

    /// <summary>
    /// フレンド申請
    /// </summary>
    /// <param name="friendData">プレイヤーIDが入った情報</param>
    /// <param name="close">ウィンドウを閉じる処理</param>
    private void Apply(FriendPlayerObject friendData, Action close = null) {
      // Checks run in order: the other player's limit, your own limit including pending requests,
      // then a held dialog; each one returns before any request is sent.
      FriendPlayerObject friend = friendData;
      if (CheckFriendCount(friend, delegate () {            // フレンド数が一杯になった場合の処理
        if (close != null) close();
      })
      ) return;                                             // メインの処理を抜けて終了

      if (CheckFriendMaxCount("申請", delegate () {
        if (close != null) {
          close();
        }
      })
      ) return;

      if (dialogWindow != null)     // ダイアログウィンドウが開くときは処理を行わない
        return;

      BaseScene.BackbuttonLock = true;
      // refreshApplyList lets the request go ahead only when the player appears nowhere in your
      // list.
      refreshApplyList(
        friendData,
        delegate () {
          GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
          Future<Belririx.Api.Net.Friend.Apply.Response> future = Belririx.Api.Net.Friend.Apply.Post(new Belririx.Api.Net.Friend.Apply.Request(friend.PlayerId));               // APIによる処理
          future.SetCallback(
            delegate (Future<Belririx.Api.Net.Friend.Apply.Response> future2) {                                                   // 処理が終了した後の実行される行動
              GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
              BaseScene.BackbuttonLock = false;
              // Any failure of the apply request is reported with the other player's friend-limit
              // message.
              if (future.HasException) {
                string msg1 = string.Format("{0}さんの\nフレンド数がいっぱいのため\n申請することができません。", friendData.Name);
                DrawDialogMassage(msg1, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
                return;
              }
              string msg2 = string.Format("{0}さんに\nフレンド申請を送りました。", friend.Name);
              DrawDialogMassage(msg2, Dialog.Kind.Ok, DialogKind.Dialog_Information, "SuperOk");        // フレンド申請を送った時の表示文
              if (close != null) {
                close();
              }
            }
          ); // SetCallback()
          StartCoroutine(future.GetEnumerator());
        }
      ); // refreshApplyList()
    } // Apply()

    /// <summary>
    /// 申請キャンセル
    /// </summary>
    private void CancelApply(FriendPlayerObject friendData, Action close = null) {  // プレイヤーIDが入った情報を持ってくる
      if (dialogWindow != null)     // ダイアログウィンドウが開くときは処理を行わない
        return;
      FriendPlayerObject friend = friendData;                                                       // フレンド情報格納用型
      string msg = string.Format("{0}さんへの\nフレンド申請を取消しますか？", friend.Name);          // 表示文
      DrawDialogMassage(msg, Dialog.Kind.OkCancel, DialogKind.Dialog_Notice, "DialogOpen");
      // Yes clears isButtonActive, locks the back key and checks that the request is still
      // Applying before cancelling it.
      dialogWindow.SetYesEvent(delegate () {
        isButtonActive = false;
        BaseScene.BackbuttonLock = true;
        refreshFriendList(
          friendData,
          Status.Applying,
          delegate () {
            GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
            Future<Cancel.Response> future = Cancel.Post(new Cancel.Request(friend.PlayerId));  // キャンセル処理を行うAPI送信
            future.SetCallback(
              delegate (Future<Cancel.Response> future2) {                              // 処理終了後の行動
                GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                BaseScene.BackbuttonLock = false;
                if (future.HasException) {                                              // 申請取り消しに失敗したら
                  Debuglogger.Log("Cancel HasException");
                  string msg1 = "フレンド申請を\n取り消せませんでした。\nもう一度お試しください。";
                  DrawDialogMassage(msg1, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
                  return;
                }

                EraseCloneFriendPanel();

                Cancel.Response response = future2.Result;
                // Redrawing Applying from the response also refreshes applyingNum, which the limit
                // check uses.
                UpdateFriend(response.Friends, Status.Applying);
                string msg2 = string.Format("{0}さんへの\nフレンド申請を取消しました。", friend.Name, "UrtlaOk");
                DrawDialogMassage(msg2, Dialog.Kind.Ok, DialogKind.Dialog_Information, "DialogOpen");      // 申請取り消しのときの表示文
                if (close != null) {
                  close();
                }
                dialogWindow = null;
              }
            ); // SetCallback()

            StartCoroutine(future.GetEnumerator());
          }
        ); // refreshFriendList()
      }); // SetYesEvent()
      // This cancel handler does not run close; for list rows, SetCancelEvent attaches a further
      // cancel handler that resets the toggle.
      dialogWindow.SetCancelEvent(delegate () {
        isButtonActive = false;
        PlaySeTag("Cancel");
      }); // SetCancelEvent()
    } // CancelApply()

    /// <summary>
    /// フレンド検索の内容を表示
    /// </summary>
    private void DrawFriendData(FriendPlayerObject friendData) { // ユーザー情報を入れる型持ってくる
      // Opens the detail panel for one player, from a search result or a tapped row.
      PlaySeTag("FriendInfo");
      FriendPlayerObject friend = friendData;
      Transform friendDat = GetPanel("Panel").FindChild("FriendData");          // FriendDataUIを取ってくる
      friendDat.gameObject.SetActive(true);                                           // localActiveをfalseからtrueにして表示

      // Active objects tagged ClanDeck are destroyed before a new clan icon is cloned; if the
      // lookup gives null, the rest of the panel is not filled.
      GameObject[] decks = GameObject.FindGameObjectsWithTag("ClanDeck");
      if (decks == null) return;

      foreach (var deck in decks) {
        if (deck.gameObject.activeSelf) {
          Destroy(deck);
        }
      }

      // The back button hides the panel and clears its fields through ResetFriendData.
      SetButtonEvent("FriendData/TopBar/Panel/BackButton", () => {                    // 戻るキーのイベント
        PlaySeTag("Cancel");
        friendDat.gameObject.SetActive(false);                                        // FriendDataUIを非アクティブにして非表示
        ResetFriendData();                                                            // メモリ解放 データ削除
      });

      string panelPath = "FriendData/PANEL_Friend/";                                  // パネルの情報
      // Activates the child of Panel_TRINARY whose name equals the favorite character's Cid;
      // ResetFriendData later switches four named children off.
      GetPanel("Panel").FindChild(string.Format("FriendData/Panel_TRINARY/{0}", friend.FavoriteCharacter.Cid)).gameObject.SetActive(true);  // 好きなキャラを表示

      GetText(panelPath + "UserName/Text").text = friend.Name;                        // ユーザー名の情報
      GetText(panelPath + "Level/Text").text = friend.Level.ToString();               // ユーザーレベルの情報
      GetText(panelPath + "UserId/Text").text = friend.ShortNumber;                   // ユーザーIDの情報
      // Shown relative to the current time by GetLastLogin.
      GetText(panelPath + "LastLogin/Text").text = GetLastLogin(friend.LastSignedInAt);
      GetText(panelPath + "Comment/Text").text = friend.Comment;                      // ユーザーコメント の情報
      GetText(panelPath + "MaxScore/Text").text = friend.MaxKizunatackDamage.ToString();

      Transform iconParent = friendDat.FindChild("PANEL_Friend/Clan");                                    // KuranIcon生成場所 

      // The KuranIconFrame template is cloned into its own parent, and scale is reset to 1 after
      // reparenting.
      Transform clan = Transform.Instantiate(iconParent.FindChild("KuranIconFrame"));
      clan.SetParent(iconParent);
      clan.gameObject.SetActive(true);
      clan.localScale = new Vector3(1f, 1f, 1f);
      //クランが選択されていた場合
      if (friend.SupportClan != null) {
        // The support clan is shown when set; otherwise the first entry of Clans is used, so Clans
        // must then hold at least one element.
        clan.GetComponent<Belririx.KuranIcon>().UpdateClan(friend.SupportClan.Clan, true);
      } else {
        clan.GetComponent<Belririx.KuranIcon>().UpdateClan(friend.Clans[0], true);
      }

      // Shows only the action button that fits the player's status.
      DrawFriendStatusButton(friend);
    } // DrawFriendData()

    /// <summary>
    /// データ削除
    /// </summary>
    private void ResetFriendData() {
      // Clears the detail panel so the next player is not shown with old values; if there is no
      // FriendData object there is nothing to reset.
      Transform friendDat = GetPanel("Panel").FindChild("FriendData");
      if (friendDat == null) {
        return;
      }
      string panelPath = "FriendData/PANEL_Friend/";                        // フレンドデータのパネル情報
      GetText(panelPath + "UserName/Text").text = string.Empty;             // ユーザー名データ削除
      GetText(panelPath + "Level/Text").text = string.Empty;                // ユーザーレベル情報削除
      GetText(panelPath + "UserId/Text").text = string.Empty;               // ユーザーID情報削除
      GetText(panelPath + "LastLogin/Text").text = string.Empty;
      GetText(panelPath + "Comment/Text").text = string.Empty;              // ユーザーコメント情報削除
      GetText(panelPath + "MaxScore/Text").text = string.Empty;

      // Hides the four favorite-character children by name, then the panel itself.
      Transform favoriteObj = friendDat.FindChild("Panel_TRINARY");         // 好きなキャラのオブジェクト情報
      favoriteObj.FindChild("tsubame").gameObject.SetActive(false);         // ツバメを非アクティブに
      favoriteObj.FindChild("ayami").gameObject.SetActive(false);           // 彩美を非アクティブに
      favoriteObj.FindChild("gabriella").gameObject.SetActive(false);       // ガブリエラを非アクティブに
      favoriteObj.FindChild("miyabi").gameObject.SetActive(false);          // 雅を非アクティブに
      friendDat.gameObject.SetActive(false);
    } // ResetFriendData()

    /// <summary>
    /// フレンド一覧の情報
    /// </summary>
    private void DrawFriendList(Status sts) {
      // Fetch used by the page switches: locks the back key, shows Processing, and on success
      // hands the whole list to UpdateFriend with the page's status.
      BaseScene.BackbuttonLock = true;
      GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
      Future<List.Response> future = List.Post(new List.Request());
      future.SetCallback(
        delegate (Future<List.Response> future2) {
          GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
          BaseScene.BackbuttonLock = false;
          // On failure the page stays empty apart from the alert; the lock is released either way.
          if (future.HasException) {
            Debuglogger.Log("FriendList Post HasException");
            string msg = "フレンドが取得できません。\nもう一度お試しください。";
            DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Alert, "DialogOpen");
            return;
          }

          List.Response response = future2.Result;
          UpdateFriend(response.Friends, sts);
        }
      );
      StartCoroutine(future.GetEnumerator());
    } // DrawFriendList()

    /// <summary>
    /// ステータスの更新
    /// </summary>
    /// <param name="friendData"></param>
    /// <param name="onEnd"></param>
    private void refreshFriendList(FriendPlayerObject friendData, Status sts, Action onEnd) {
      // Confirms before an action that the player still has status sts in a fresh list. The caller
      // sets the back-key lock; this releases it on fetch failure and after the not-found notice,
      // otherwise onEnd must release it.
      GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
      Future<List.Response> future = List.Post(new List.Request());
      future.SetCallback(
        delegate (Future<List.Response> future2) {
          GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
          if (future.HasException) {
            Debuglogger.Log("FriendList Post HasException");
            string msg = "フレンドが取得できません。\nもう一度お試しください。";
            DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Alert, "DialogOpen");
            // Releases the back-key lock that the caller set before this check.
            BaseScene.BackbuttonLock = false;
            return;
          }

          List.Response response = future2.Result;
          bool exist = false;
          foreach (FriendPlayerObject friend in response.Friends) {
            // Both PlayerId and Status must match: a request cancelled by its sender no longer
            // shows as Applied, so accepting it stops here.
            if (friend.PlayerId == friendData.PlayerId && friend.Status == sts) {
              exist = true;
              break;
            }
          }

          if (exist) {
            onEnd();
          } else {
            //ここで表示文
            string msg = string.Format("<color=red>{0}さんは存在しません。</color>\n相手側が更新されている\n可能性があります。", friendData.Name);
            DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
            // OK on the notice erases the old rows and redraws from this fresh list, so the
            // vanished entry disappears.
            dialogWindow.SetYesEvent(delegate () {
              EraseCloneFriendPanel();
              UpdateFriend(response.Friends, sts);
              BaseScene.BackbuttonLock = false;
            });
          }
        }
      );
      StartCoroutine(future.GetEnumerator());
    } // refreshFriendList()

    /// <summary>
    /// 申請者側が申請前に状態の更新
    /// </summary>
    /// <param name="friendData">フレンド情報</param>
    /// <param name="onEnd">ダイアログ表示方法</param>
    private void refreshApplyList(FriendPlayerObject friendData, Action onEnd) {
      // Counterpart for applying: the request goes ahead only when the player is absent from your
      // list.
      GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
      Future<List.Response> future = List.Post(new List.Request());
      future.SetCallback(
        delegate (Future<List.Response> future2) {
          GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
          if (future.HasException) {
            Debuglogger.Log("FriendList Post HasException");
            string msg = "フレンドが取得できません。\nもう一度お試しください。";
            DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Alert, "DialogOpen");
            BaseScene.BackbuttonLock = false;
            return;
          }

          List.Response response = future2.Result;
          bool notExistsFriendData = true;
          foreach (FriendPlayerObject friend in response.Friends) {
            // Any status counts, so any entry for that player blocks the apply.
            if (friend.PlayerId == friendData.PlayerId) {
              notExistsFriendData = false;
              break;
            }
          }

          if (notExistsFriendData) {
            onEnd();
          } else {
            //ここで表示文
            string msg = string.Format("<color=red>{0}さんは\n既にフレンド申請されています。</color>\nあなた、もしくは相手が\n申請している可能性があります。", friendData.Name);
            DrawDialogMassage(msg, Dialog.Kind.Ok, DialogKind.Dialog_Notice, "DialogOpen");
            // Only unlocks the back key; the detail panel stays as it was.
            dialogWindow.SetYesEvent(delegate () {
              BaseScene.BackbuttonLock = false;
            });
          }
        }
      );
      StartCoroutine(future.GetEnumerator());
    }// refreshApplyList()

    /// <summary>
    /// 検索時にプレイヤーが存在するか検索する
    /// </summary>
    /// <param name="friendData"></param>
    private void checkPlayer(FriendPlayerObject friendData, Action onEnd) {
      // Runs the search again for the player's short number; a not-found result hides NowSch,
      // shows the alert and unlocks the back key, otherwise onEnd runs.
      GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
      Future<Belririx.Api.Net.Friend.Search.Response> future = Belririx.Api.Net.Friend.Search.Post(new Belririx.Api.Net.Friend.Search.Request(friendData.ShortNumber));
      future.SetCallback(
        delegate (Future<Belririx.Api.Net.Friend.Search.Response> future2) {
          GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
          if (future.Result.IsError) {
            GetPanel("Panel").FindChild("FriendSearch/NowSch").gameObject.SetActive(false);
            string msg1 = "条件に一致するユーザーが\n見つかりませんでした。";
            DrawDialogMassage(msg1, Dialog.Kind.Ok, DialogKind.Dialog_Alert, "DialogOpen");
            BaseScene.BackbuttonLock = false;
            return;
          }
          onEnd();
        }
      );
      StartCoroutine(future.GetEnumerator());
    }// checkPlayer()

    /// <summary>
    /// フレンド情報一覧に表示されるパネルの情報
    /// </summary>
    /// <param name="friendData">フレンドの情報</param>
    private void DrawFriendStatusButton(FriendPlayerObject friendData) {
      // Builds the detail panel's action buttons: all four groups are hidden first, then the one
      // matching the status is shown.
      FriendPlayerObject friend = friendData;
      Transform searchFriend = GetPanel("Panel").FindChild("FriendData");

      // 申請
      Transform apply = searchFriend.FindChild("ApplyButton");                          // 申請ボタン　
      Toggle applyToggle = apply.GetComponent<Toggle>();

      // 申請取り消し
      Transform friendCancel = searchFriend.FindChild("FriendCancelButton");            // 申請取り消しボタン(フレンド一覧)
      Toggle friendCancelToggle = friendCancel.GetComponent<Toggle>();
      Transform applyingCancel = searchFriend.FindChild("ApplyingCancelButton");        // 申請取り消しボタン(申請を出した方)
      Toggle applyingCancelToggle = applyingCancel.GetComponent<Toggle>();

      // 申請された方の承認・拒否ボタン
      Transform selectPanel = searchFriend.FindChild("ConsentSelectButton");            // 承諾ボタンがあるパネル
      Toggle consent = selectPanel.FindChild("ConsentButton").GetComponent<Toggle>();   // 承諾ボタン
      Toggle denial = selectPanel.FindChild("DenialButton").GetComponent<Toggle>();     // 拒否ボタン
      
      // Each detail toggle turns itself off at once and starts its flow; the close callback hides
      // the button and refreshes the visible page.
      friendCancelToggle.onValueChanged.RemoveAllListeners();
      friendCancelToggle.onValueChanged.AddListener(                                    // 解除ボタンのイベント
        delegate (bool isOn) {
          if (isOn) {
            friendCancelToggle.isOn = false;
            PlaySeTag("FriendToggle");
            FriendDissolve(                                                             // フレンド一覧の情報
              friend,
              delegate () {
                friendCancel.gameObject.SetActive(false);
                ChangeDrawFriendKind();
              }
            );
            // Here SetToggleEvent runs after FriendDissolve, so its No handler is attached to the
            // confirm dialog just created.
            SetToggleEvent(friendCancelToggle);                                         // FriendData画面オリジナル 非アクティブになってたほうが動いていたな
          }
        }
      );

      applyingCancelToggle.onValueChanged.RemoveAllListeners();
      applyingCancelToggle.onValueChanged.AddListener(
        delegate (bool isOn) {
          if (isOn) {
            applyingCancelToggle.isOn = false;
            PlaySeTag("FriendToggle");
            CancelApply(                                                                // フレンド情報の情報
              friend,
              delegate () {
                applyingCancel.gameObject.SetActive(false);
                ChangeDrawFriendKind();
              }
            );
            SetToggleEvent(applyingCancelToggle);                                       // FriendData画面オリジナル 非アクティブになってたほうが動いていたな
          }
        }
      );

      // Hiding every action button first keeps none visible from the previously shown player.
      apply.gameObject.SetActive(false);
      friendCancel.gameObject.SetActive(false);
      applyingCancel.gameObject.SetActive(false);
      selectPanel.gameObject.SetActive(false);

      switch (friend.Status) {                                                          // ユーザーの情報よって分岐
        case Status.Friend:                                                             // フレンドにいる場合
          friendCancel.gameObject.SetActive(true);
          break;

        case Status.Applying:                                                           // フレンド申請中
          applyingCancel.gameObject.SetActive(true);
          break;

        case Status.Applied:                                                            // 申請が来たとき
          selectPanel.gameObject.SetActive(true);
          
          consent.onValueChanged.RemoveAllListeners();
          consent.onValueChanged.AddListener(
            delegate (bool isOn) {
              if (isOn) {
                PlaySeTag("FriendToggle");
                denial.isOn = false;
                // searchFriend is passed as the panel, so SetApplyiedEvent finds the toggles under
                // FriendData.
                SetApplyiedEvent(friend, searchFriend, true);                           // FriendData画面オリジナル 非アクティブになってたほうが動いていたな
              }
            }
          );
          denial.onValueChanged.RemoveAllListeners();
          denial.onValueChanged.AddListener(
            delegate (bool isOn) {
              if (isOn) {
                PlaySeTag("FriendToggle");
                consent.isOn = false;
                SetApplyiedEvent(friend, searchFriend, false);
              }
            }
          );
          break;

        case Status.Cancelled:                                                          // フレンド申請取り消し
        case Status.Rejected:                                                           // フレンド申請拒否画面
        case Status.Removed:                                                            // フレンド申請削除画面
          // Cancelled, rejected and removed relations all offer a new request.
          apply.gameObject.SetActive(true);
          applyToggle.onValueChanged.RemoveAllListeners();
          applyToggle.onValueChanged.AddListener(                                       // 申請ボタンのイベント
            delegate (bool isOn) {
              if (isOn) {
                // Apply runs its close after a request is sent and also on OK of either limit
                // notice, hiding this button and refreshing the page.
                applyToggle.isOn = false;
                Apply(                                                                  // フレンド情報の情報
                  friend,
                  delegate () {
                    apply.gameObject.SetActive(false);
                    ChangeDrawFriendKind();
                  }
                );
                SetToggleEvent(applyToggle);                                            // FriendData画面オリジナル 非アクティブになってたほうが動いていたな
              }
            }
          );
          break;

        default:
          // Any status not listed above throws.
          throw new Exception("FriendStatus Error");
      }
    }// DrawFriendStatusButton()

    /// <summary>
    /// 検索と友達一覧の区分け
    /// </summary>
    private void ChangeDrawFriendKind() {
      // Hides the detail panel and leaves one list page visible: the first active one in the order
      // search, list, applied, applying, with the others hidden; if none is active nothing is
      // shown again.
      Transform search = GetPanel("Panel").FindChild("FriendSearch");
      Transform list = GetPanel("Panel").FindChild("FriendList");
      Transform applying = GetPanel("Panel").FindChild("FriendApplying");
      Transform applied = GetPanel("Panel").FindChild("FriendApplied");

      ResetFriendData();
      Action closeList = delegate () {
        search.gameObject.SetActive(false);
        list.gameObject.SetActive(false);
        applied.gameObject.SetActive(false);
        applying.gameObject.SetActive(false);
      };
      if (search.gameObject.activeSelf) {
        closeList();
        search.gameObject.SetActive(true);
      } else if (list.gameObject.activeSelf) {
        closeList();
        list.gameObject.SetActive(true);
      } else if (applied.gameObject.activeSelf) {
        closeList();
        applied.gameObject.SetActive(true);
      } else if (applying.gameObject.activeSelf) {
        closeList();
        applying.gameObject.SetActive(true);
      }
    }// ChangeDrawFriendKind()

    /// <summary>
    /// 自分のフレンドデータにプレイヤーIDを
    /// </summary>
    /// <param name="friendData">フレンド情報</param>
    /// <param name="content">リストのオブジェクト情報</param>
    /// <param name="friendPanel">フレンドBarのオブジェクト情報</param>
    private void SetFriendPanelData(FriendPlayerObject friendData, Transform content, Transform friendPanel) {
      // SetParent keeps world scale by default, so the local scale is reset to 1 after parenting.
      friendPanel.SetParent(content);                                                     // FriendBarにFriendPanelを親子の関係に
      friendPanel.gameObject.SetActive(true);                                             // FriendPanelを生成する
      friendPanel.localScale = new Vector3(1f, 1f, 1f);
      FriendPlayerObject friend = friendData;
      Transform friendDatas = friendPanel.transform.FindChild("FriendData");

      Text friendName = friendDatas.FindChild("NameText").GetComponent<Text>();           // 名前のオブジェクト情報
      Text friendLevel = friendDatas.FindChild("Level").GetComponent<Text>();             // レベルのオブジェクト情報
      Text friendLogin = friendDatas.FindChild("Login").GetComponent<Text>();             // 最終ログインのオブジェクト情報

      Image icon = friendDatas.FindChild("IconImage").GetComponent<Image>();              // アイコンの種類
      // The icon is loaded from Resources by the favorite character's Cid, for example Cid abc
      // gives Textures/Common/CharaIcon/icon_abc_L; the texture must exist, since its width and
      // height are read below.
      Texture2D texture = Resources.Load(string.Format("Textures/Common/CharaIcon/icon_{0}_L", friend.FavoriteCharacter.Cid)) as Texture2D; // アイコンの表示情報
      // The sprite covers the whole texture, with its pivot at the bottom-left corner.
      icon.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));

      Button panelButton = friendDatas.GetComponent<Button>();                            // ボタンの判定をパネルに取る
      // Clearing listeners first leaves a single click handler per row.
      panelButton.onClick.RemoveAllListeners();
      panelButton.onClick.AddListener(() => {                                             // フレンドボタンの処理
        DrawFriendData(friend);                                                           // フレンドボタンにデータを挿入する
      });

      friendName.text = friend.Name;                                                      // ユーザー名の表示
      friendLevel.text = string.Format("Lv : {0}", friend.Level);                         // レベルの表示
      friendLogin.text = string.Format("最終ログイン：{0}", GetLastLogin(friend.LastSignedInAt)); // 最終ログインの表示
    }// SetFriendPanelData()

    /// <summary>
    /// 切磋琢磨の中のリストに表示される前のログイン情報一覧
    /// </summary>
    /// <param name="dat1">計算させる数値</param>
    private string GetLastLogin(DateTime dat1) {
      // Logs the raw timestamp before converting it.
      Debuglogger.Log("##LOGIN : " + dat1);

      DateTime dateTime = DateTime.Now;                    // 表示させている時間
      // The difference is negative for past logins; the (int) cast truncates toward zero, so 30.9
      // hours ago gives -30.
      TimeSpan timeSpan = dat1 - dateTime;                 // 計算させる数値との差分
      var hour = (int)timeSpan.TotalHours;                 // int型に変換している
      string result = null;                                // 格納用

      // Example: 800 hours ago gives -800, which is below -720, so the month text is shown.
      if (hour < -720) {                                   // ログインから720時間(1ヶ月)以上切磋琢磨に参加していない日数は１ヶ月以上前に表示を変えたい
        result = "１ヶ月以上前";
      } else if (hour < -24) {                             // ログインから24時間以上切磋琢磨に参加したか表示させる
        // Whole days by integer division: 50 hours ago gives -50 and 50 / 24 = 2. Exactly -24
        // falls through to the hours branch.
        result = String.Format("{0}日前", -hour / 24);
      } else if (hour < 0) {                               // ログインから1時間以上24時間以下切磋琢磨に参加したか表示させる
        // Covers -1 to -24; for example 5.4 hours ago truncates to -5 and shows 5.
        var plusHour = -hour;
        var plusAfterHour = plusHour.ToString().Split('.');
        result = String.Format("{0}時間前", plusAfterHour[0]);
      } else {
        // Reached for hour 0 or above, meaning under an hour ago after truncation or a timestamp
        // in the future.
        result = "1時間以内";                               // ログインから現在まで切磋琢磨に参加しているかどうか
      }
      return result;
    }// GetLastLogin()

    ///<summary>
    /// default function group
    ///</summary>

    // content(viewport)の持ってくる
    private Transform GetContent(string friendKind) {
      // Each list page scrolls its own content object found by this path.
      return GetPanel("Panel").FindChild(string.Format("{0}/ScrollView/Viewport/Content", friendKind));
    }// GetContent()

    /// <summary>
    /// 削除するFrendBar
    /// </summary>
    private void EraseCloneFriendPanel() {
      // The tag comes from display, so this must run before display changes to remove the old
      // page's rows; FindGameObjectsWithTag returns only active objects, so an inactive template
      // with the same tag stays.
      GameObject[] Object = GameObject.FindGameObjectsWithTag(Enum.GetName(typeof(DisplayKind), display));
      if (Object == null) return;                                                       // nullだったら処理を抜ける

      foreach (var deck in Object) {                                                    // クローンのみ削除
        Destroy(deck);                                                                  // 複製したPanelはその画面から離れると消去
      }
    }// EraseCloneFriendPanel()

    /// <summary>
    /// ダイアログウィンドウの生成
    /// </summary>
    /// <param name="msg">表示メッセージ</param>
    /// <param name="kind">ボタンの種類</param>
    /// <param name="dialogKind">トビラに出すダイアログの種類</param>
    /// <param name="setag">Se</param>
    private void DrawDialogMassage(string msg, Dialog.Kind kind, DialogKind dialogKind, string setag = "DialogOpen") {
      // Each call adds a new Dialog component to this GameObject; dialogWindow keeps only the
      // newest, and callers attach their Yes, No, OK or cancel handlers to it.
      dialogWindow = gameObject.AddComponent<Dialog>();                                           // ダイアログウィンドウを生成
      dialogWindow
        .Make(
          kind, Enum.GetName(typeof(DialogKind), dialogKind),
          null, msg, setag, null
        );
      dialogWindow.SetSortOrder(10);                                                        // レイヤーを他全てのパネルの上に生成
    } // DrawDialogMassage()

    /// <summary>
    /// ウィンドウ消去
    /// </summary>
    private void OnClose() {                                                        // 戻るキーのイベント
      // While a row flow waits for its dialog, both the close button and the back key are ignored.
      if (isButtonActive) return;                                                   // フレンド承認・申請に関するイベントの二重処理を防ぐ
      PlaySeTag("Cancel");
      // Passing false with the same method undoes the registration made in OnStart.
      BaseScene.GetBaseScene()                                                      // SetBackButtonCallback()を使用する
        .SetBackButtonCallback(
          new UnityEngine.Events.UnityAction(OnClose),
          false
        );
      // onClose comes from Make and runs before Close.
      onClose();                                                                    // 閉じたときの処理を呼ぶ
      Close();
    } // OnClose()

  } // class FriendWindow
} // namespace CommonWindow
