/*
 * Runs the chat-style message window for scenario playback. Text sent before the window exists is
 * buffered and replayed when ActOpen creates it. Each message is also copied to the log window and
 * wrapped to a fixed line length. Closing can be animated, holding the executor in a ByFader wait
 * until the closing text finishes, or forced at once. The rest of the class forwards item and
 * costume selection calls to the window, shifts the window while a selection is shown, and routes
 * clicks and flicks to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using String = Util.String;
using CommonWindow;

namespace BranoTo
{
    public class ChatCommand
    {
        ChatWindow window;
        /// <summary>
        /// Set by ActInitialize or ActOpen and cleared only by Close.
        /// </summary>
        bool isChatMode = false;
        /// <summary>
        /// True from ActClose until the chat-end text's callback runs; OnClick only acts during
        /// this span.
        /// </summary>
        bool isCloseWaiting = false;
        /// <summary>
        /// Offsets computed by moveCalc: x and y are the window shift, z is the height change; the
        /// End* methods replay them negated.
        /// </summary>
        Vector3 moveDiffXY = new Vector3();

        /// <summary>
        /// チャットモードに変わるとき、ChatWindow.openするとwindowがframeが変わった時にのみ生成されるため
        /// </summary>
        List<ChatTextParameter> initialTextList = new List<ChatTextParameter>();

        /// <summary>
        /// Last speaker other than "system" and "voicemail", passed to the chat-end text on close.
        /// </summary>
        string lastCid = string.Empty;
        /// <summary>
        /// Destroys the window but leaves isChatMode and the buffered texts unchanged.
        /// </summary>
        public void Reset()
        {
            if (window != null)
            {
                window.Close();
                GameObject.Destroy(window);
                window = null;
            }
        }
        public void ActInitialize()
        {
            isChatMode = true;
        }

        /// <summary>
        /// Returns whether a window existed to toggle.
        /// </summary>
        public bool Show(bool show)
        {
            if (window != null)
            {
                window.GetPanel("Panel").gameObject.SetActive(show);
                window.GetPanel("PanelVoice").Find("Back").gameObject.SetActive(show);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the window and replays every buffered message in order, then clears the buffer
        /// so nothing is shown twice.
        /// </summary>
        public void ActOpen(string cid)
        {
            isChatMode = true;

            BaseScene currentSceneBehaviour = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
            window = currentSceneBehaviour.AddModalWindow<ChatWindow>();
            window.SetChatOwner(cid);


            foreach (var text in initialTextList)
            {
                if (text.IsMyText)
                {
                    window.AddMyText(BreakLine(text.Text), text.Stamp);
                }
                else
                {
                    window.AddText(text.Cid, BreakLine(text.Text), text.BalloonParam, text.Stamp);
                }
            }

            initialTextList.Clear();
            currentSceneBehaviour.ClosedModalWindow();


        }

        public bool IsCloseWaiting()
        {
            return isCloseWaiting;
        }

        /// <summary>
        /// Blocks the executor ByFader until the window finishes its end text; the callback then
        /// ends the wait, closes the window and calls onClose. Without a window, onClose is not
        /// called.
        /// </summary>
        public void ActClose(ScenarioExecutor executor, Action onClose)
        {
            if (window == null)
            {
                Debug.LogWarning("存在しないWindowがActCloseで呼ばれた");
                return;
            }

            isCloseWaiting = true;
            executor.StartWait(ScenarioExecutor.WaitKind.ByFader);

            window.AddChatEndText(lastCid, () =>
            {
                isCloseWaiting = false;
                executor.EndWait(ScenarioExecutor.WaitKind.ByFader);
                this.Close();

                onClose();
            });
        }

        /// <summary>
        /// Closes without the end text or a wait; like ActClose, it does nothing, including
        /// onClose, when no window exists.
        /// </summary>
        public void ActForceClose(Action onClose)
        {
            if (window == null)
            {
                Debug.LogWarning("存在しないWindowがActCloseで呼ばれた");
                return;
            }

            this.Close();

            onClose();
        }


        public void Close()
        {
            isChatMode = false;
            if (window != null)
            {
                window.Close();
                window = null;
                BaseScene currentSceneBehaviour = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
                currentSceneBehaviour.ClosedModalWindow();
            }
        }

        public void Update()
        {

        }

        /// <summary>
        /// Logs the player's message, then either buffers it until the window opens or shows it
        /// wrapped.
        /// </summary>
        public void AddMyText(string text, LogWindow logWindow, string stampName = null)
        {
            if (logWindow != null)
            {
                logWindow.AddMyText(text);
            }

            if (IsOpen() == false)
            {
                initialTextList.Add(new ChatTextParameter() { IsMyText = true, Text = text, Stamp = stampName });
            }
            else
            {
                window.AddMyText(BreakLine(text), stampName);
            }
        }

        /// <summary>
        /// Splits each line longer than the configured length into chunks of that length; with a
        /// length of 10, a 25-character line becomes 10, 10 and 5. Shorter lines pass through
        /// unchanged.
        /// </summary>
        public static string BreakLine(string s)
        {
            var lineList = String.Lines(s);
            var lineList2 = new List<string>();
            int breakLength = Constants.Instance.chatAutoBreakLineLength;

            foreach (var line in lineList)
            {
                if (line.Length > breakLength)
                {
                    var spinnedLine = line;
                    while (true)
                    {
                        var sublen = breakLength < spinnedLine.Length ? breakLength : spinnedLine.Length;
                        var item = spinnedLine.Substring(0, sublen);
                        spinnedLine = spinnedLine.Substring(sublen);
                        lineList2.Add(item);
                        if (item.Length < breakLength)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    lineList2.Add(line);
                }
            }

            return string.Join("\n", lineList2.ToArray());
        }

        /// <summary>
        /// Same buffer-or-show path as AddMyText, but also records the speaker for the closing
        /// text.
        /// </summary>
        public void ActChatText(string cid, string text, BalloonParameter balloonParam, LogWindow logWindow, string stampName)
        {
            //｢システム｣｢ボイスメール｣はできればチャットのクローズはしてほしくないので除外リストに入れておく
            if (cid != "system" && cid != "voicemail")
            {
                lastCid = cid;
            }

            if (logWindow != null)
            {
                logWindow.AddText(cid, text);
            }

            if (IsOpen() == false)
            {
                initialTextList.Add(new ChatTextParameter() { IsMyText = false, Cid = cid, Text = text, BalloonParam = balloonParam, Stamp = stampName });
            }
            else
            {
                window.AddText(cid, BreakLine(text), balloonParam, stampName);
            }

        }
        public void setVoiceMailWindow(Action onEnd)
        {
            window.SetupVoiceMail(onEnd);
        }

        public GameObject PleaseItemSelect(string itemOrCostume)
        {
            return window.AddPleaseSelectBalloon(itemOrCostume);
        }

        public GameObject ReservePresentItemSelect(string itemName, string iconFilename, int count, int consumeCount, string description, string filter)
        {
            return window.ReservePresentItem(itemName, iconFilename, count, consumeCount, description, filter);
        }

        public void ChangeReservePresentItem(GameObject itemObject, string itemName, string iconFilename, int count, int consumeCount, string description, string filter)
        {
            window.SetPresentItem(itemObject, itemName, iconFilename, count, consumeCount, description, filter);
        }

        public void AddPretentedItemBalloon(string itemName, string iconFilename)
        {
            window.AddPresentedItemBalloon(itemName, iconFilename);
        }

        public GameObject ReservePresentCostumeSelect(string itemName, string iconFilename, string description)
        {
            return window.ReservePresentCostume(itemName, iconFilename, description);
        }
        
        public void ChangeReservePresentCostume(GameObject itemObject, string itemName, string iconFilename, string description)
        {
            window.SetPresentCostume(itemObject, itemName, iconFilename, description);
        }

        public void AddPretentedCostumeBalloon(string itemName, string iconFilename)
        {
            window.AddPresentedCostumeBalloon(itemName, iconFilename);
        }

        public void RemoveItem(GameObject itemObject)
        {
            window.RemoveItem(itemObject);
        }

        public bool IsChatMode()
        {
            return isChatMode;
        }

        public bool IsOpen()
        {
            return window != null;
        }

        /// <summary>
        /// Shrinks the window by up to its height minus selectHeight, capped by its max height.
        /// Example: height 600 with select 770 gives clamped 0 and remained -170; a saved y of -20
        /// clamps to -55, so the y shift is 35 and the x shift cancels the saved x.
        /// </summary>
        private void moveCalc(float selectHeight)
        {
            var clamped = Mathf.Clamp(window.GetHeight() - selectHeight, 0, window.GetMaxHeight());
            var remained = window.GetHeight() - clamped - selectHeight;

            moveDiffXY = new Vector3(-window.saveXY.x, window.saveXY.y - Mathf.Clamp(window.saveXY.y, remained, -55), -clamped);


        }

        public void StartSelect()
        {

            // 770 and 500 are the space reserved for the item and costume selection UIs.
            moveCalc(770);
            window.AnimationWindowHeight(moveDiffXY.z, moveDiffXY.x, moveDiffXY.y);

        }

        public void EndSelect()
        {
            // Reverses the stored shift; the y term also subtracts the shrink amount limited to
            // 0..55.
            window.AnimationWindowHeight(-moveDiffXY.z, -moveDiffXY.x, -moveDiffXY.y - Mathf.Clamp(-moveDiffXY.z, 0 , 55));
        }

        public void StartSelectCostume()
        {
            moveCalc(500);
            window.AnimationWindowHeight(moveDiffXY.z, moveDiffXY.x, moveDiffXY.y);
        }

        public void EndSelectCostume()
        {

            window.AnimationWindowHeight(-moveDiffXY.z, -moveDiffXY.x, -moveDiffXY.y - Mathf.Clamp(-moveDiffXY.z, 0, 55));

        }

        /// <summary>
        /// Only while close-waiting, and only for a click that hit no object: a click outside the
        /// window closes the chat.
        /// </summary>
        public void OnClick(GameObject selectedObject, Vector3 pos)
        {
             
            if (IsCloseWaiting() == false)
            {
                return;
            }

            if (selectedObject != null)
                return;

            if (!window.Intersects(pos))
                window.CloseChat();
        }

        /// <summary>
        /// A height change is tried before a position change; returns true when the window consumed
        /// the flick.
        /// </summary>
        public bool OnFlick(Vector2 deltaPos, Vector2 pos)
        {
            if (IsOpen() == false)
            {
                return false;
            }

            if (window.isChatWindowCanMove() == false)
            {
                return false;
            }

            if (window.ChangeHeightDiff(deltaPos.y) == true)
            {
                return true;
            }
            else if (window.ChangeXYDiff(deltaPos) == true)
            {
                return true;
            }
            return false;

        }
    }
}
