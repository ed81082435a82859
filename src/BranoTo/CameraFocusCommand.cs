/*
 * Moves the scene camera to focus on a character's head, or leaves the focus alone for position
 * names it does not handle. Act reads the head bone from the cast model and asks CameraSettings to
 * build an easing animation toward it. It also puts the ScenarioExecutor into a ByCamera wait.
 * Update advances that easing each frame, and EndWait releases the wait and fires the optional
 * one-shot callback when it finishes. The static TranslateCamera pans the background panel and the
 * 3D camera together, and clamps the panel so it stays within the view.
 */
using UnityEngine;
using Util.Extension;
using System;
using System.Collections.Generic;
using String = Util.String;

namespace BranoTo
{
    public class CameraFocusCommand
    {
        /// <summary>
        /// Easing returned by CameraSettings.SetFocus; it is non-null only while a focus move is
        /// running, and EndWait clears it, so it also serves as the "busy" flag.
        /// </summary>
        Shand.Easing cameraFocusAnimation = null;
        /// <summary>
        /// One-shot callback: every path that invokes it nulls it first, so it fires at most once
        /// per Act.
        /// </summary>
        Action onComplete = null;
        ScenarioExecutor scenarioExecutor;
        /// <summary>
        /// When true, EndWait skips releasing the executor's ByCamera wait but still fires
        /// onComplete.
        /// </summary>
        bool cancelEndWait = false;
        /// <summary>
        /// Filled only by ParseParam from a JSON command object.
        /// </summary>
        public class Param
        {
            public string cid;
            public Vector3 pos;
            public string posKind;
            public double durationFrame;
            public string animationKind;
        }

        /// <summary>
        /// Drops the running animation without calling EndWait, so neither the executor wait nor
        /// onComplete is released by this call.
        /// </summary>
        public void Reset()
        {
            cameraFocusAnimation =  null;
        }

        /// <summary>
        /// Advances the focus easing by the frame's delta time; its finish event calls EndWait.
        /// </summary>
        public void Update()
        {
            if (cameraFocusAnimation == null)
            {
                return;
            }
            cameraFocusAnimation.Update(Time.deltaTime);

        }
        /// <summary>
        /// Returns a fixed offset whose z is 0 in a scenario scene and 0.1 otherwise; cid does not
        /// affect the result.
        /// </summary>
        private Vector3 GetFrontCameraPos(string cid, Func<bool> isScenarioScene)
        {
            if (isScenarioScene())
            {
                return new Vector3(4.5f, 1.2f, 0);
            }
            else
            {
                return new Vector3(4.5f, 1.2f, 0.1f);
            }
        }
        private Vector3 GetSkyCameraPos(string stage)
        {
            return new Vector3(0, 2.5f, 0);
        }
        private KeyValuePair<string, Vector3> AbsolutePos(Vector3 pos)
        {
            return new KeyValuePair<string, Vector3>("absolute", pos);
        }
        private KeyValuePair<string, Vector3> RelatePos(Vector3 pos)
        {
            return new KeyValuePair<string, Vector3>("relate", pos);
        }
        /// <summary>
        /// Tags the offset as "relate" for "front" and "absolute" for "sky"; any other name throws
        /// InvalidOperationException.
        /// </summary>
        private KeyValuePair<string, Vector3> GetCameraPos(string cid, string stage, string cameraPosName, Func<bool> isScenarioScene)
        {
            switch (cameraPosName)
            {
                case "front":
                    return RelatePos(GetFrontCameraPos(cid, isScenarioScene));
                case "sky":
                    return AbsolutePos(GetSkyCameraPos(stage));
            }
            throw new InvalidOperationException(string.Format("invalid argument : {0}", cameraPosName));
        }

        /// <summary>
        /// Only "DEF" (any case) or names starting with "F" start a focus; for anything else,
        /// including null or empty, the pending onComplete fires and no wait is started.
        /// </summary>
        public void Act(string cid, string cameraPosName, int durationFrame, string animationKind,
            string stage, ScenarioExecutor executor, Dictionary<string, CharModelInfo> castDic, Camera currentCamera, CameraSettings camSettings, 
            Func<bool> isSkippingPred, Func<bool> isScenarioScene)
        {
            cancelEndWait = false;
            scenarioExecutor = executor;
            if (string.IsNullOrEmpty(cameraPosName) || (cameraPosName.ToUpper() != "DEF" && cameraPosName.StartsWith("F") == false))
            {
                if (onComplete != null)
                {
                    Action tmp = onComplete;
                    onComplete = null;
                    tmp();
                }
                return;
            }
            
            // Dictionary indexer, so a cid missing from castDic throws KeyNotFoundException here.
            Transform focus = castDic[cid].go.transform.FindChild("skeleton/Hip/Spine00/Spine01/Spine02/Neck00/Neck01/Head");
            string positionKind = castDic[cid].positionName;
            float shiftUp = 0f;

            // "DEF" passes a null position kind with no shift; a bare "F" keeps the character's
            // position with shift 0; "F1.5" parses 1.5 and gives shiftUp -1.5. A non-numeric
            // suffix makes float.Parse throw.
            if (cameraPosName.ToUpper() == "DEF")
            {
                positionKind = null; // 標準の位置を取る
            }
            else if (cameraPosName.Length != 1)
            {

                float cameraPosNameFloat = float.Parse(cameraPosName.Substring(1));
                shiftUp = cameraPosNameFloat * -1f;
            }

            var sec = Util.TimeUtility.ConvertFrameToSec(durationFrame);
            Transform BackgroundImage = GameObject.Find("BackgroundCanvas/BackgroundQuake").GetComponent<Transform>();
            
            // Target is the head position plus the global focus offset, and the easing's
            // completion is routed to EndWait.
            cameraFocusAnimation = camSettings.SetFocus(positionKind, shiftUp, focus.position + Constants.Instance.focusOffset, CommandUtility.stringToAnimationPattern(animationKind), sec, currentCamera.transform,  BackgroundImage, () => EndWait());


            // The executor stays blocked ByCamera until EndWait runs; when skipping, ForceEnd
            // finishes the move at once instead of waiting for Update.
            executor.StartWait(ScenarioExecutor.WaitKind.ByCamera);

            if (isSkippingPred())
            {
                cameraFocusAnimation.ForceEnd();
            }
        }

        /// <summary>
        /// onComplete is stored before the main Act because its early-return path fires it, and
        /// cancelEndWait is set afterward because the main Act resets it to false.
        /// </summary>
        public void Act(string cid, string cameraPosName, int durationFrame, string animationKind,
            string stage, ScenarioExecutor executor, Dictionary<string, CharModelInfo> castDic, Camera currentCamera, CameraSettings camSettings, 
            Func<bool> isSkippingPred, Func<bool> isScenarioScene, Action _onComplete, bool _cancelEndWait)
        {
            onComplete = _onComplete;
            Act(cid, cameraPosName, durationFrame, animationKind, stage, executor, castDic, currentCamera, camSettings,
                isSkippingPred, isScenarioScene);
            cancelEndWait = _cancelEndWait;
            
        }

        /// <summary>
        /// The non-null check makes this run once per focus move; the animation is cleared before
        /// the callbacks, and onComplete is copied and nulled so a callback that starts a new focus
        /// can set its own.
        /// </summary>
        private void EndWait()
        {
            if (cameraFocusAnimation != null)
            {
                cameraFocusAnimation = null;
                if (!cancelEndWait)
                {

                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByCamera);
                }
                if (onComplete != null)
                {
                    Action tmp = onComplete;
                    onComplete = null;
                    tmp();
                }
            }
        }

        /// <summary>
        /// Expects "cameraPos" as a four-element array: x, y, z numbers followed by a position-kind
        /// string.
        /// </summary>
        private Param ParseParam(Boomlagoon.JSON.JSONObject param)
        {
            var p = new Param();
            p.cid = param.GetString("cid");
            var posArray = param.GetArray("cameraPos");
            p.pos = new Vector3((float)posArray[0].Number, (float)posArray[1].Number, (float)posArray[2].Number);
            p.posKind = posArray[3].Str;
            p.durationFrame = param.GetNumber("durationFrame");
            p.animationKind = param.GetString("animationKind");
            return p;
        }

        /// <summary>
        /// The background panel shifts opposite to the move, with relatePos.z on screen x and
        /// relatePos.y on screen y, scaled by 1000. The panel is clamped into the viewport, and
        /// then the camera moves by relatePos with any axis the panel could not follow set to zero.
        /// </summary>
        public static void TranslateCamera(Vector3 relatePos, Camera currentCamera)
        {
            Vector3 moveValue =  new Vector3(relatePos.z, relatePos.y, 0);

            RectTransform CameraQuake = GameObject.Find("BackgroundCanvas/BackgroundQuake").GetComponent<RectTransform>();
            RectTransform BackgroundPic = GameObject.Find("BackgroundCanvas/BackgroundQuake/Background").GetComponent<RectTransform>();
            
            Vector3 preMovePos = CameraQuake.transform.position;
            Vector2 bgSize = BackgroundPic.sizeDelta;
            
            

            CameraQuake.transform.localPosition -= moveValue*1000f;

            Camera cam = GameObject.Find("Camera(DispClear)").GetComponent<Camera>();
            //画面内に収める計算
            Vector3 pos = cam.WorldToViewportPoint(CameraQuake.transform.position); //QuakeのUIをワールド座標からビュー内位置に変換

            // Ratios compare the background size to a 720x1280 screen; for a 2160-wide background,
            // r = 3, so x is clamped to [-0.5, 1.5], and for 1440-wide, r = 2, the range is [0,
            // 1].
            float moveRateX = bgSize.x / 720;
            float moveRateY = bgSize.y / 1280;
            pos.x = Mathf.Clamp(pos.x, 0f + (1f - moveRateX/2f), 1f - (1f - moveRateX / 2f)); 
            pos.y = Mathf.Clamp(pos.y, 0f + (1f - moveRateY / 2f), 1f - (1f - moveRateY / 2f));
            CameraQuake.transform.position = cam.ViewportToWorldPoint(pos); //変更したビュー内位置をワールド座標に戻してQuakeのUIに適応

            //カメラが行き着くところまで行ったら、次の移動はカメラ移動をしない
            if (Mathf.Abs(preMovePos.x - CameraQuake.transform.position.x) < 0.001f)
                relatePos.z = 0f;
            // The x check compares against relatePos.z because that axis was mapped to screen x
            // above.
            if (Mathf.Abs(preMovePos.y - CameraQuake.transform.position.y) < 0.001f)
                relatePos.y = 0f;

            // relatePos is a value copy, so the zeroed axes affect only this move.
            currentCamera.transform.position += relatePos;

            
        }
    }
}
