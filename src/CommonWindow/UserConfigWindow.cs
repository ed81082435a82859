/*
 * Builds a profile editing window over a UserConfig component, where the player changes name,
 * birthday, first-person word and a profile comment. Each editor button opens one selector panel,
 * sets isDialog and points NowAction at that panel's cancel routine, so the Escape key and the
 * cancel button both close it. A panel's OK handler copies the chosen value into the shown text
 * and calls SetUserData. SetUserData copies those texts into the player object and application
 * state, then posts the name to the server. Make must supply the close callback and the item list
 * before the window is used, because OnClose and MakeCommentList read them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Util;
using Belririx;
using Belririx.Api.Net.Player;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Item;
using System.Linq;
using LitJson;
using Belririx.Api.Models.Clan;

namespace CommonWindow
{
    internal class UserConfigWindow : UI.Window
    {
        /// <summary>
        /// View component taken from the window in OnStart; it holds every label, button and
        /// selector panel this class drives.
        /// </summary>
        UserConfig userConfig;
        /// <summary>
        /// Fired by Escape in OnUpdate; its single listener runs whatever NowAction currently
        /// holds.
        /// </summary>
        UnityEvent configBackButtonEvent = new UnityEvent();
        /// <summary>
        /// Server-form birthday built by GetBirthdayData, such as "1990-4-5"; it keeps its last
        /// value when the shown birthday is empty.
        /// </summary>
        string birthday = string.Empty;
        PlayerObject player;
        /// <summary>
        /// Toggles created by MakeCommentList, kept so EraseTogglCheck can clear every check mark.
        /// </summary>
        List<Toggle> toggleList = new List<Toggle>();
        /// <summary>
        /// Text of the comment toggle switched on most recently; the comment OK button copies it
        /// into the shown comment.
        /// </summary>
        string selectComment = string.Empty;
        System.Action onClose;
        /// <summary>
        /// True while any selector panel is open; it stops a second panel from opening and makes
        /// OnClose do nothing.
        /// </summary>
        bool isDialog = false;
        /// <summary>
        /// Set once the comment list has been built, so later openings of the comment selector
        /// reuse the existing toggles.
        /// </summary>
        bool makeComment = false;

        /// <summary>
        /// Back action for Escape: OnClose normally, or the cancel routine of the open selector;
        /// each cancel routine sets it back to OnClose.
        /// </summary>
        System.Action NowAction;
        /// <summary>
        /// Items owned by the player, read by MakeCommentList to decide which extra comment groups
        /// are offered.
        /// </summary>
        ItemObject[] playerItemList;

        public override string GetWindowName()
        {
            return "UserConfigWindow";
        }

        protected override void OnUpdate()
        {
            // Escape is ignored while a modal Dialog is up, such as the name alert, so it does not
            // reach this window's back action.
            if (Input.GetKeyDown(KeyCode.Escape) && !Dialog.isDialogWindowActive)
            {
                configBackButtonEvent.Invoke();
            }
        }

        protected override void OnStart()
        {
            // NowAction must be set before the listener below can run, so an early Escape closes
            // the window.
            NowAction = OnClose;
            configBackButtonEvent.RemoveAllListeners();
            configBackButtonEvent.AddListener(() =>
            {
                if(NowAction != null)
                    NowAction();
            });

            // The player object has to be fetched before Setup, which reads its name, favorite
            // character, birthday and comment.
            player = MyApplication.Instance.GetPlayerObject(); 
			userConfig = GetWindow().GetComponent<UserConfig>();
			Setup();
		}

        /// <summary>
        /// Stores the callback OnClose runs after closing and the owned item list that
        /// MakeCommentList filters for comment items.
        /// </summary>
        public void Make(System.Action close)
        {
            onClose = close;
            playerItemList = MyApplication.Instance.GetPlayerItemList();
        }

        /// <summary>
        /// UserConfig表示.
        /// </summary>
        private void Setup()
        {
            // Places the UserConfig view one sorting layer above this window's canvas so it draws
            // on top of it.
            userConfig.SetSortOrder(GetWindow().GetComponent<Canvas>().sortingOrder + 1);

            StartCoroutine(userConfig.setupCuran());

            // Each button's listeners are cleared before one is added, so calling Setup again
            // leaves exactly one handler per button.
            userConfig.backButton.onClick.RemoveAllListeners();
            userConfig.backButton.onClick.AddListener(OnClose);
            userConfig.commentSelectBtn.onClick.RemoveAllListeners();
            userConfig.commentSelectBtn.onClick.AddListener(OnClickComment);
            userConfig.birthdaySelectBtn.onClick.RemoveAllListeners();
            userConfig.birthdaySelectBtn.onClick.AddListener(OnClickBirthdaySelect);
            userConfig.firstPersonSelectBtn.onClick.RemoveAllListeners();
            userConfig.firstPersonSelectBtn.onClick.AddListener(OnClickFirstPersonSelect);
            userConfig.nameSelectBtn.onClick.RemoveAllListeners();
            userConfig.nameSelectBtn.onClick.AddListener(OnClickNameEditor);
            
            userConfig.SetTrinary(player.FavoriteCharacter.Id.Get());
            userConfig.trinaryName.text = player.FavoriteCharacter.Fullname;
            userConfig.playerName.text = player.Player.Name;
            userConfig.firstPerson.text = MyApplication.Instance.GetFirstPerson();

            userConfig.birthday.text = string.Empty;
            // A stored birthday such as "1990-04-05" is split on '-' and shown as 1990年4月5日;
            // int.Parse drops the leading zeros, and values with fewer than three parts leave the
            // label empty.
            if (player.Player.Birthday != null)
            {
                string[] dat = player.Player.Birthday.Split('-');
                if (dat.Count() >= 3)
                {
                    userConfig.birthday.text = string.Format("{0}年{1}月{2}日", int.Parse(dat[0]), int.Parse(dat[1]), int.Parse(dat[2]));
                }
            }
            userConfig.comment.text = player.Comment;

            userConfig.SetSupportClanDelegate(OnSetSupportClan);
        }

        private void OnSetSupportClan(ClanObject clan)
        {
        }

        private void OnClickBirthdaySelect()
        {
            // Ignored while another selector is open; EraseSelector still hides all panels first
            // as a guard.
            if (isDialog)
                return;

            userConfig.sheld.SetActive(true);
            PlaySeTag("setWindow");
            EraseSelector();
            isDialog = true;
            userConfig.birthDaySelector.gameObject.SetActive(true);
            userConfig.DrawYears();
            userConfig.DrawDays();

            userConfig.birthdayOkBtn.onClick.RemoveAllListeners();
            // Reads the year, month and day labels as integers and writes them in the same 年月日
            // form that GetBirthdayData later parses.
            userConfig.birthdayOkBtn.onClick.AddListener(() =>
            {
                PlaySeTag("SuperOk");
                var year = int.Parse(userConfig.year.text);
                var month = int.Parse(userConfig.month.text);
                var day = int.Parse(userConfig.day.text);
                userConfig.birthday.text = year + "年" + month + "月" + day + "日";
                userConfig.birthDaySelector.gameObject.SetActive(false);
                isDialog = false;
                SetUserData();
                userConfig.sheld.SetActive(false);
            });
            // Shared cancel routine: bound to the cancel button and stored in NowAction so Escape
            // runs it too; it restores NowAction to OnClose.
            System.Action backButton = () =>
            {
                NowAction = OnClose;
                PlaySeTag("Cancel");
                userConfig.birthDaySelector.gameObject.SetActive(false);
                isDialog = false;
                userConfig.sheld.SetActive(false);
            };

            userConfig.birthdayCancelBtn.onClick.RemoveAllListeners();
            userConfig.birthdayCancelBtn.onClick.AddListener(() => { backButton(); });
            NowAction = backButton;
        }

        private void GetBirthdayData()
        {
            // An empty label leaves the birthday field unchanged.
            if (userConfig.birthday.text.Length <= 0)
                return;

            // Reverses the shown format by splitting on each unit mark in turn: "1990年4月5日" gives
            // "1990", then "4", then "5", producing "1990-4-5" without leading zeros.
            var dat = userConfig.birthday.text.Split('年');
            var dat2 = dat[1].Split('月');
            var dat3 = dat2[1].Split('日');
            birthday = dat[0] + "-" + dat2[0] + "-" + dat3[0];
        }

        private void OnClickFirstPersonSelect()
        {
            if (isDialog)
                return;

            userConfig.sheld.SetActive(true);
            PlaySeTag("setWindow");
            EraseSelector();
            isDialog = true;
            userConfig.firstPersonSelector.gameObject.SetActive(true);
            
            userConfig.firstPersonOkBtn.onClick.RemoveAllListeners();
            userConfig.firstPersonOkBtn.onClick.AddListener(() =>
            {
                PlaySeTag("SuperOk");
                userConfig.firstPerson.text = userConfig.firstPersonKind.text;
                userConfig.firstPersonSelector.gameObject.SetActive(false);
                isDialog = false;
                SetUserData();
                userConfig.sheld.SetActive(false);
            });
            System.Action backButton = () =>
            {
                NowAction = OnClose;
                PlaySeTag("Cancel");
                userConfig.firstPersonSelector.gameObject.SetActive(false);
                isDialog = false;
                userConfig.sheld.SetActive(false);
            };

            userConfig.firstPersonCancelBtn.onClick.RemoveAllListeners();
            userConfig.firstPersonCancelBtn.onClick.AddListener(() => { backButton(); });
            NowAction = backButton;
        }

        private void OnClickNameEditor()
        {
            if (isDialog)
                return;

            userConfig.sheld.SetActive(true);
            // The name shown when the editor opens, captured so invalidName can restore it after a
            // rejection.
            string name = userConfig.playerName.text;
            // Builds the editor and takes the routine to run when a name is rejected, so the same
            // alert serves empty input and a server refusal.
            System.Action<System.Action> make = (invalid) => {

                PlaySeTag("setWindow");
                EraseSelector();
                isDialog = true;
                InputField input = userConfig.nameSelector.Find("InputField").GetComponent<InputField>();
                input.text = userConfig.playerName.text;
                userConfig.nameSelector.gameObject.SetActive(true);

                userConfig.nameOkBtn.onClick.RemoveAllListeners();
                userConfig.nameOkBtn.onClick.AddListener(() =>
                {
                    // A name made only of whitespace counts as empty; the panel, overlay and
                    // isDialog stay as they are and the alert is shown.
                    if(input.text.Trim().Length <= 0)
                    {
                        invalid();

                        return;
                    }
                    PlaySeTag("SuperOk");
                    // The label gets userConfig.name's text cut to at most 8 characters; a
                    // 10-character value keeps its first 8.
                    userConfig.playerName.text = userConfig.name.text.Length <= 8 ? userConfig.name.text : userConfig.name.text.Remove(8);

                    userConfig.nameSelector.gameObject.SetActive(false);
                    isDialog = false;
                    // SetUserData receives the rejection routine and calls it only when the server
                    // answers with error code REY001.
                    SetUserData(()=>{
                        invalid();
                    });
                    userConfig.sheld.SetActive(false);
                });
                System.Action backButton = () =>
                {
                    NowAction = OnClose;
                    PlaySeTag("Cancel");
                    userConfig.nameSelector.gameObject.SetActive(false);
                    isDialog = false;
                    userConfig.sheld.SetActive(false);
                };

                userConfig.nameCancelBtn.onClick.RemoveAllListeners();
                userConfig.nameCancelBtn.onClick.AddListener(() => { backButton(); });
                NowAction = backButton;
            };

            // Restores the input and the shown name to the captured value, then shows an OK alert
            // whose button closes the modal and calls OnClickNameEditor again.
            System.Action invalidName = ()=>{
                InputField input = userConfig.nameSelector.Find("InputField").GetComponent<InputField>();
                input.text = name;
                userConfig.playerName.text = name;

                var dialog = BaseScene.GetBaseScene().AddModalWindow<Dialog>();
                dialog.Make(Dialog.Kind.Ok, "Dialog_Alert", null, "この名前は使用できません。", string.Empty);
                dialog.SetSortOrder(10);
                dialog.SetOkEvent(() => {
                    BaseScene.GetBaseScene().ClosedModalWindow();
                    // After a server rejection isDialog is already false, so the editor reopens;
                    // after empty input isDialog is still true, so this call returns at its guard
                    // while the panel stays open.
                    OnClickNameEditor();
                });
            };

            make(invalidName);

        }

        private void OnClickComment()
        {
            if (isDialog)
                return;

            userConfig.sheld.SetActive(true);
            PlaySeTag("setWindow");
            EraseSelector();
            isDialog = true;
            // The list is built only on the first opening; later openings show the toggles already
            // made.
            if (!makeComment)
                MakeCommentList();
            userConfig.commentSelector.gameObject.SetActive(true);
            userConfig.commentOkBtn.onClick.RemoveAllListeners();
            userConfig.commentOkBtn.onClick.AddListener(() =>
            {
                PlaySeTag("SuperOk");
                userConfig.comment.text = selectComment;
                userConfig.commentSelector.gameObject.SetActive(false);
                isDialog = false;
                SetUserData();
                userConfig.sheld.SetActive(false);
            });
            System.Action backButton = () =>
            {
                NowAction = OnClose;
                PlaySeTag("Cancel");
                userConfig.commentSelector.gameObject.SetActive(false);
                isDialog = false;
                userConfig.sheld.SetActive(false);
            };

            userConfig.commentCancelBtn.onClick.RemoveAllListeners();
            userConfig.commentCancelBtn.onClick.AddListener(() => { backButton(); });
            NowAction = backButton;
        }

        /// <summary>
        /// Downloads the comment table and groups its entries by their item value: group 0 is
        /// always offered, and groups 1 to 7 only when the player owns a Comment category item
        /// whose Param2 names that group.
        /// </summary>
        private void MakeCommentList()
        {
            var prefab = (GameObject)Resources.Load("UI/Comment");
            var commentList = new List<string>();
            // Loading is asynchronous, so the toggles appear and makeComment is set only when this
            // callback runs.
            this.StartCoroutine(AssetLoader.DownloadOperation<TextAsset>("Characters/Common/user_comments", (t) => {
                var json = t.text;
                var list = JsonMapper.ToObject<List<Filed>>(json);
                var comments = list.Where(x => x.item == (float)0).ToArray();
                var comments1 = list.Where(x => x.item == (float)1).ToArray();
                var comments2 = list.Where(x => x.item == (float)2).ToArray();
                var comments3 = list.Where(x => x.item == (float)3).ToArray();
                var comments4 = list.Where(x => x.item == (float)4).ToArray();
                var comments5 = list.Where(x => x.item == (float)5).ToArray();
                var comments6 = list.Where(x => x.item == (float)6).ToArray();
                var comments7 = list.Where(x => x.item == (float)7).ToArray();

                foreach (var comment in comments)
                {
                    commentList.Add(comment.text);
                }

                foreach(var id in playerItemList)
                {
                    if(id.Item.Category == Belririx.Masterdata.Item.Category.Comment)
                    {
                        // Param2 is parsed as a float and truncated, so "3" or "3.0" both select
                        // group 3; owning two items of one group adds its comments twice.
                        var n = float.Parse(id.Item.Param2);
                        switch((int)n)
                        {
                            case 1:
                                foreach (var comment in comments1)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            case 2:
                                foreach (var comment in comments2)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            case 3:
                                foreach (var comment in comments3)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            case 4:
                                foreach (var comment in comments4)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            case 5:
                                foreach (var comment in comments5)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            case 6:
                                foreach (var comment in comments6)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            case 7:
                                foreach (var comment in comments7)
                                {
                                    commentList.Add(comment.text);
                                }
                                break;
                            // Values outside 1 to 7 add nothing and only log the raw Param2.
                            default :
                                Debuglogger.LogWarning(id.Item.Param2);
                                break;
                        }
                    }
                }

                foreach (var comment in commentList)
                {
                    // Each comment gets a prefab instance under the selector's scroll content,
                    // with scale reset to one after reparenting.
                    var content = GetPanel("Panel").FindChild("CommentSelector/Scroll View/Viewport/Content");
                    Transform comm = Instantiate<GameObject>(prefab).transform;
                    comm.SetParent(content);
                    comm.localScale = Vector3.one;
                    Text txt = comm.FindChild("Comment").GetComponent<Text>();
                    txt.text = comment;
                    Toggle togl = comm.GetComponent<Toggle>();
                    // Clears every toggle and check image, then shows this toggle's image when it
                    // turned on and records its label as the selected comment.
                    togl.onValueChanged.AddListener((isOn) =>
                    {
                        EraseTogglCheck();
                        togl.transform.FindChild("Comment/Image").gameObject.SetActive(isOn);
                        if (isOn)
                        {
                            selectComment = togl.transform.FindChild("Comment").GetComponent<Text>().text;
                        }
                    });
                    toggleList.Add(togl);
                }
                makeComment = true;
            }));
        }

        /// <summary>
        /// チェックを消す.
        /// </summary>
        private void EraseTogglCheck()
        {
            foreach (Toggle tog in toggleList)
            {
                // Null entries are skipped, as Unity reports destroyed objects as null.
                if (tog == null)
                    continue;
                tog.isOn = false;
                tog.transform.FindChild("Comment/Image").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// データを送信
        /// </summary>
        private void SetUserData(System.Action InvalidName = null)
        {
            GetBirthdayData();
            player.Player.Birthday = birthday;
            MyApplication.Instance.Birthday = birthday;
            player.Comment = userConfig.comment.text;
            MyApplication.Instance.SetFirstPerson(userConfig.firstPerson.text);
            MyApplication.Instance.SetPlayerObject(player);

            // Back-button lock and the Processing overlay stay on until the signup callback runs,
            // which turns both off first in every outcome.
            BaseScene.BackbuttonLock = true;
            GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
            var sendProfance = Belririx.Api.Net.Player.Signup.Post(new Belririx.Api.Net.Player.Signup.Request(userConfig.playerName.text));

            sendProfance.SetCallback((Future<Belririx.Api.Net.Player.Signup.Response> future) =>
            {
                GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                BaseScene.BackbuttonLock = false;

                // A failed request shows the sign-in error dialog and leaves the stored player
                // name unchanged.
                if (future.HasException)
                {
                    BaseScene.GetBaseScene().ShowErrorDialog("ユーザー認証に失敗しました。\n<size=20>(SignIn failed.)</size>", 
                      5, null, null);
                    Debuglogger.Log("SetUserData PlayerSignup Post Error!");
                }
                else if (future.Result.IsError)
                {
                    var result = future.Result;
                    // REY001 runs the caller's rejection routine without any error dialog; callers
                    // that pass none get no feedback for it.
                    if (result.ErrorCode == "REY001")
                    {
                        if (InvalidName != null)
                            InvalidName();
                        return;
                    }
                    BaseScene.GetBaseScene().ShowErrorDialog("ユーザー認証に失敗しました。\n<size=20>(" +
                        result.ErrorCode + ")</size>", 6, null, null);
                    return;
                }
                // The player's name is set only after a reply without exception or error.
                player.Player.Name = userConfig.playerName.text;
            });

            // The request runs as a coroutine; SendPlayerInfo below is started right away rather
            // than from the callback above, and refreshes player info when it finishes.
            StartCoroutine(sendProfance.GetEnumerator());
            Belririx.GameServer.Instance.SendPlayerInfo(() =>
            {
                Belririx.GameServer.Instance.RetrievePlayerInfo();
            });
        }

        /// <summary>
        /// SelectUI消す
        /// </summary>
        private void EraseSelector()
        {
            // Hides all four selector panels so only the one about to open is visible.
            userConfig.commentSelector.gameObject.SetActive(false);
            userConfig.birthDaySelector.gameObject.SetActive(false);
            userConfig.firstPersonSelector.gameObject.SetActive(false);
            userConfig.nameSelector.gameObject.SetActive(false);
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        private void OnClose()
        {
            // Closing is refused while a selector is open; its cancel routine must run first.
            if (isDialog)
                return;
            // Listeners are removed first so Escape cannot fire the close again after the window
            // is closed, then the Make callback runs last.
            configBackButtonEvent.RemoveAllListeners();
            PlaySeTag("Cancel");
            Close();
            onClose();
        }
    }

}
