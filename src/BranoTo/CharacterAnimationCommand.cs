/*
 * Applies named poses and facial expressions to cast character models through lookup tables keyed
 * by character id and a display name. Pose entries hold a pose id together with a default face id.
 * Face entries hold a face id alone. Act resolves both ids, falling back to a default entry or to
 * the pose's face. It then drives the model's Mecanim controller and FacialEvent. The tables are
 * filled from JSON objects or strings, or one entry at a time. A flag lets callers suspend all Act
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;
using Util.Extension;

namespace BranoTo
{
    public class CharacterAnimeElement
    {

        public string Aid { get; set; }

        public string Pose { get; set; }

        public string Face { get; set; }

    }

    public class CharacterAnimationCommand
    {
        /// <summary>
        /// Maps (cid, pose name) to a two-element array: [0] pose id, [1] that pose's default face
        /// id.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>, string[]> poseTable = new Dictionary<KeyValuePair<string, string>, string[]>();
		/// <summary>
		/// Holds the last pose id set by Act when it was "motionA" or "motionB"; other poses leave
		/// it unchanged.
		/// </summary>
		public static string NightMotion = string.Empty;
		
        /// <summary>
        /// Maps (cid, face name) to a face id.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>, string> faceTable = new Dictionary<KeyValuePair<string, string>, string>();
        
        /// <summary>
        /// While false, Act ignores every call.
        /// </summary>
        private bool isAcceptingCommand = true;

        /// <summary>
        /// Returns false, rather than throwing, when the cid is missing, the model is absent, or it
        /// has no CharMecanimCtrl_c; any exception in the lookup is logged.
        /// </summary>
        public bool ExistsPose(Dictionary<string, CharModelInfo> castDic, string cid, string poseName)
        {
            try
            {
                var go = castDic.CheckedAt(cid).go;
                if (go == null)
                {
                    return false;
                }
                var myamc = go.GetComponent<CharMecanimCtrl_c>();
                if (myamc != null)
                {
                    return myamc.ExistsPose(poseName);
                }

                return false;
            }
            catch
            {
                Debug.LogError("castDic.CheckedAt(cid) に失敗");
                return false;
            }
        }

        /// <summary>
        /// An empty name yields two empty ids, so no pose is set and no default face applies. An
        /// unknown name logs an error and returns the character's default-name entry, which itself
        /// must exist.
        /// </summary>
        private string[] GetPoseId(string cid, string japanesePoseName)
        {
            if (japanesePoseName == null || japanesePoseName.Length == 0)
            {
                return new string[] { string.Empty, string.Empty };
            }
                
            var key = new KeyValuePair<string, string>(cid, japanesePoseName);
            if (poseTable.ContainsKey(key) == false)
            {
                Debug.LogError(string.Format("<color=red>[{0}:{1}]に対応する姿勢がありません。'通常'で代用します</color>", cid, japanesePoseName));
                return poseTable.CheckedAt(new KeyValuePair<string, string>(cid, "通常"));
            }
            return poseTable.CheckedAt(key);
        }

        /// <summary>
        /// Same lookup as GetPoseId, but for faces: an empty name gives an empty id, and an unknown
        /// name falls back to the character's default-name entry.
        /// </summary>
        private string GetFaceId(string cid, string japaneseFaceName)
        {
            if (japaneseFaceName == null || japaneseFaceName.Length == 0)
            {
                return string.Empty;
            }
            var key = new KeyValuePair<string, string>(cid, japaneseFaceName);
            if (faceTable.ContainsKey(key) == false)
            {
                Debug.LogError(string.Format("<color=red>[{0}:{1}]に対応する表情がありません</color>", cid, japaneseFaceName));
                return faceTable.CheckedAt(new KeyValuePair<string, string>(cid, "通常"));
            }
            return faceTable.CheckedAt(key);
        }

        /// <summary>
        /// Face resolution: when no face is given, the pose's default face is used; when one is
        /// given, its id is looked up, and if that comes back empty, the pose's face is used
        /// instead. The pose is set only when the controller reports it exists.
        /// </summary>
        public void Act(Dictionary<string, CharModelInfo> castDic,string cid, string pose, string face)
        {
            if (isAcceptingCommand == false)
            {
                return;
            }

            if(string.IsNullOrEmpty(pose) && string.IsNullOrEmpty(face))
            {
                return;
            }
            // Any KeyNotFoundException raised in this block, including from a missing fallback
            // entry, is logged and the command is dropped.
            try
            {
                var go = castDic.CheckedAt(cid).go;
                if (go == null)
                {
                    return;
                }

                var poseIds = GetPoseId(cid, pose);
                var resultPoseId = poseIds[0];
                string resultFaceId;
                // With face empty, pose is non-empty here because of the earlier check.
                if (face.IsNullOrEmpty())
                {
                    if (poseIds[1].IsNullOrEmpty())
                    {
                        Debug.LogWarning(string.Format("{0} ポーズ:'{1}':{2} に対応するフェイスが未定義です", cid, pose, poseIds[0]));
                    }
                    resultFaceId = poseIds[1]; // ポーズ番号が未定義ならフェイスも空欄になる
                }
                else
                {
                    resultFaceId = GetFaceId(cid, face);
                    if (resultFaceId.IsNullOrEmpty())
                    {
                        resultFaceId = poseIds[1];
                    }
                }

                var mc = go.GetComponent<CharMecanimCtrl_c>();
                if (mc != null && !string.IsNullOrEmpty(resultPoseId) && mc.ExistsPose(resultPoseId))
                {
                    mc.SetPose(resultPoseId);
					
					// Records the two motions in the static field so other code can read which one
					// was applied last.
					if(resultPoseId == "motionB" || resultPoseId== "motionA"){
						NightMotion = resultPoseId;
					}
                }

                // A face is applied even if the pose was skipped, as long as the model has a
                // FacialEvent.
                if (!string.IsNullOrEmpty(resultFaceId))
                {
                    var fe = go.GetComponent<FacialEvent>();
                    if (fe != null)
                    {
                        fe.FacialShape(resultFaceId);
                    }
                }
            }
            catch (KeyNotFoundException)
            {
                Debug.LogError("castDic.CheckedAt(cid).go に失敗");
            }

        }

        /// <summary>
        /// Treats a missing model or controller as already finished, so callers waiting on the pose
        /// do not block; a cid missing from castDic is not caught here.
        /// </summary>
        public bool IsEndPose(Dictionary<string, CharModelInfo> castDic, string cid, string pose)
        {
            var go = castDic.CheckedAt(cid).go;
            if (go == null)
            {
                return true;
            }

            var myamc = go.GetComponent<CharMecanimCtrl_c>();
            if (myamc == null)
            {
                return true;
            }

            return myamc.IsFinish(pose);
        }

        /// <summary>
        /// Each Set* replaces the whole table; each Add* inserts or overwrites a single entry.
        /// </summary>
        public void SetPoseTable(JSONObject table)
        {
            poseTable = ParsePoseTable(table);
        }

        public void SetFaceTable(JSONObject table)
        {
            faceTable = ParseTable(table);
        }

        public void SetPoseTable(string json)
        {
            poseTable = ParsePoseTable(JSONObject.Parse(json));
        }

        public void SetFaceTable(string json)
        {
            faceTable = ParseTable(JSONObject.Parse(json));
        }

        public void AddPoseTable(KeyValuePair<string, string> key, string[] value)
        {
            if (poseTable.ContainsKey(key))
            {
                poseTable[key] = value;
            }
            else
            {
                poseTable.Add(key, value);
            }
        }

        public void AddFaceTable(KeyValuePair<string, string> key, string value)
        {
            if (faceTable.ContainsKey(key))
            {
                faceTable[key] = value;
            }
            else
            {
                faceTable.Add(key, value);
            }
        }

        /// <summary>
        /// Expects {characterName: {faceName: faceId}}; names are converted to cids first. Any
        /// exception for a character, including a duplicate key from Add, logs a warning and skips
        /// that character's remaining entries, while those already added are kept.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>, string> ParseTable(JSONObject table)
        {
            var result = new Dictionary<KeyValuePair<string, string>, string>();
            if (table == null)
            {
                Debug.LogError("ParseTable table is null");
            }
            else
            {
                foreach (var item in table)
                {
                    try
                    {

                        var cid = Entity.NameUtil.NameToCid(item.Key);
                        var cidTable = item.Value.Obj;

                        foreach (var poseTableItem in cidTable)
                        {
                            var posename = poseTableItem.Key;
                            var poseid = poseTableItem.Value.Str;

                            result.Add(new KeyValuePair<string, string>(cid, posename), poseid);
                        }
                    }
                    catch
                    {
                        Debug.LogWarning(string.Format("{0} is not in Name table", item.Key));
                    }
                }
            }

            
            return result;
        }

        /// <summary>
        /// Expects {characterName: {poseName: [poseId, faceId]}}; failures are handled per
        /// character, as in ParseTable.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>, string[]> ParsePoseTable(JSONObject table)
        {
            var result = new Dictionary<KeyValuePair<string, string>, string[]>();
            if (table == null)
            {
                Debug.LogError("ParsePoseTable table is null");
            }
            else
            {
                foreach (var item in table)
                {
                    try
                    {
                        var cid = Entity.NameUtil.NameToCid(item.Key);
                        var cidTable = item.Value.Obj;

                        foreach (var poseTableItem in cidTable)
                        {
                            var poseIdArray = cidTable.GetArray(poseTableItem.Key);
                            var posename = poseTableItem.Key;
                            var pose = poseIdArray[0].Str;
                            var face = poseIdArray[1].Str;

                            result.Add(new KeyValuePair<string, string>(cid, posename), new string[] { pose, face });
                        }
                    }
                    catch
                    {
                        Debug.LogWarning(string.Format("{0} is not in Name table", item.Key));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Suspends Act until StartAcceptCommand is called.
        /// </summary>
        public void StopAcceptCommand()
        {
            isAcceptingCommand = false;
        }

        public void StartAcceptCommand()
        {
            isAcceptingCommand = true;
        }
    }
}
