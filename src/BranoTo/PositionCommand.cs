/*
 * Stores named pairs of position and rotation, grouped under BUC names, and uses them to place
 * character models. The table is filled from CharacterSettings, from an explicit dictionary or
 * from a JSON object. SetBuc then picks which group later lookups read, starting from "A". Every
 * character method works on the transform two parents above the CharModelInfo game object and
 * reads or writes its local position and rotation. Placing a character by position name applies
 * both halves of the pair and records the name on the CharModelInfo, which GetPositionName later
 * reports.
 */
namespace BranoTo
{
    using UnityEngine;
    using System.Collections.Generic;
    using Util.Extension;

    public class PositionCommand
    {
        // BUCごとの位置と回転のテーブル
        private Dictionary<string, Dictionary<string, KeyValuePair<Vector3, Vector3>>> bucTable = new Dictionary<string, Dictionary<string, KeyValuePair<Vector3, Vector3>>>();

        // ごく稀に、存在するロケーションを指定する、方向を変えずにロケーションが変わる、という処理を行いたい場合がありる。
        // そのときは、ここで設定したロケーションにする
        private string currentBucName = "A";

        public PositionCommand( )
        {
        }

        public bool hasPosition( string positionName )
        {
            // Only the group chosen by SetBuc is read, so the same name can give a different
            // answer after switching.
            var table = bucTable.CheckedAt( currentBucName );
            return table.ContainsKey( positionName );
        }

        public Vector3 GetPosition( string positionName )
        {
            // Any exception from the lookups is swallowed and yields Vector3.zero, so a caller
            // sees the same result as for a real origin position.
            try
            {
                var table = bucTable.CheckedAt( currentBucName );
                // A missing name is logged with both the BUC and the position name before falling
                // back to zero; GetRotate falls back to zero without logging.
                if( !table.ContainsKey( positionName ) )
                {
                    Debug.LogError( string.Format( "BUC [{0}]に、位置 [{1}]が含まれていません", currentBucName, positionName ) );
                    return Vector3.zero;
                }
                return table.CheckedAt( positionName ).Key;
            }
            catch
            {
                return Vector3.zero;
            }
        }

        public Vector3 GetRotate( string positionName )
        {
            try
            {
                var table = bucTable.CheckedAt( currentBucName );
                return table.CheckedAt( positionName ).Value;
            }
            catch
            {
                return Vector3.zero;
            }
        }

        public Quaternion GetRotateQuaternion( string positionName )
        {
            var vec = GetRotate( positionName );
            // Example: stored angles (0, 90, 0) give a quarter turn about the Y axis, and a name
            // that is not found gives the identity rotation.
            return Quaternion.Euler( vec );
        }

        public Vector3 GetCharacterRotate( string cid, Dictionary<string, CharModelInfo> castDic )
        {
            var charInfo = castDic.CheckedAt( cid );
            var charModel = charInfo.go;
            // The transform read is the grandparent of the model object, so the angles are
            // relative to that grandparent's own parent.
            var renderer = charModel.transform.parent.parent;
            var charaRotate = renderer.transform.localRotation;
            return charaRotate.eulerAngles;
        }

        public Quaternion GetCharacterRotateQuaternion( string cid, Dictionary<string, CharModelInfo> castDic )
        {
            var charInfo = castDic.CheckedAt( cid );
            var charModel = charInfo.go;
            var renderer = charModel.transform.parent.parent;
            return renderer.transform.localRotation;
        }

        public void SetCharacterPosition( string cid, Vector3 pos, Dictionary<string, CharModelInfo> castDic )
        {
            var charInfo = castDic.CheckedAt( cid );
            var charModel = charInfo.go;
            var renderer = charModel.transform.parent.parent;
            renderer.localPosition = pos;
            return;
        }

        public void SetCharacterRotation( string cid, Vector3 rotate, Dictionary<string, CharModelInfo> castDic )
        {
            var charInfo = castDic.CheckedAt( cid );
            var charModel = charInfo.go;
            var renderer = charModel.transform.parent.parent;
            renderer.transform.localRotation = Quaternion.Euler( rotate );
            return;
        }

        public Vector3 SetCharacterPosition( string cid, string positionName, Dictionary<string, CharModelInfo> castDic )
        {
            var charInfo = castDic.CheckedAt( cid );
            var charModel = charInfo.go;
            var renderer = charModel.transform.parent.parent;
            // A name missing from the current BUC moves the character to the origin with no
            // rotation instead of leaving it in place.
            renderer.localPosition = GetPosition( positionName );
            renderer.transform.localRotation = Quaternion.Euler( GetRotate( positionName ) );
            // Recording the name lets GetPositionName report where the character was last placed
            // by name; the Vector3 overloads do not update it.
            charInfo.positionName = positionName;
            return renderer.localPosition;
        }

        public Vector3 GetCharacterPosition( string cid, string positionName, Dictionary<string, CharModelInfo> castDic )
        {
            // Only the position table is consulted; cid and castDic have no effect on the result.
            return GetPosition( positionName );
        }

        public Vector3 GetCharacterPosition( string cid, Dictionary<string, CharModelInfo> castDic )
        {
            var charInfo = castDic.CheckedAt( cid );
            var charModel = charInfo.go;
            var renderer = charModel.transform.parent.parent;
            return renderer.localPosition;
        }

        public string GetPositionName( string cid, Dictionary<string, CharModelInfo> castDic )
        {
            // An unknown cid gives an empty string instead of a failed lookup.
            return castDic.ContainsKey( cid ) ? castDic.CheckedAt( cid ).positionName : string.Empty;
        }

        public void SetBucTable( Dictionary<string, List<PositionSettingParam>> buc )
        {
            // The table is added to without being cleared, so a BUC name that is already present,
            // or a duplicate position name within one list, makes Dictionary.Add throw.
            foreach( var bucCharacterSet in buc )
            {
                var character = new Dictionary<string, KeyValuePair<Vector3, Vector3>>();
                foreach( var paramSet in bucCharacterSet.Value )
                {
                    character.Add( paramSet.Name, new KeyValuePair<Vector3, Vector3>( paramSet.Position, paramSet.Rotate ) );
                }
                this.bucTable.Add( bucCharacterSet.Key, character );
            }
        }

        public void SetBucTable( )
        {
            this.SetBucTable( CharacterSettings.Instance.buc );
        }

        public void SetBucTable( Boomlagoon.JSON.JSONObject json )
        {
            // Unlike the dictionary overload, this one empties the table first, so a reload
            // replaces every group.
            bucTable.Clear();
            foreach( var bucCharacterSet in json )
            {
                var buc = bucCharacterSet.Key;
                var characters = bucCharacterSet.Value.Obj;

                var character = new Dictionary<string, KeyValuePair<Vector3, Vector3>>();
                foreach( var posData in characters )
                {
                    var cid = posData.Key;
                    var position = posData.Value.Obj;

                    // Each entry needs POS and ROTATE arrays whose first three numbers are read in
                    // x, y, z order.
                    var pos = position["POS"].Array;
                    var rotate = position["ROTATE"].Array;

                    var vec = new Vector3( (float)pos[0].Number, (float)pos[1].Number, (float)pos[2].Number );
                    var rotateVec = new Vector3( (float)rotate[0].Number, (float)rotate[1].Number, (float)rotate[2].Number );

                    character.Add( cid, new KeyValuePair<Vector3, Vector3>( vec, rotateVec ) );

                }

                this.bucTable.Add( buc, character );

            }
        }

        /// <summary>
        /// Returns true only when the group actually changes. An unknown name logs an error and
        /// returns false, and repeating the current name also returns false; in both cases
        /// currentBucName stays the same.
        /// </summary>
        public bool SetBuc( string bucName )
        {
            if( !bucTable.ContainsKey( bucName ) )
            {
                UnityEngine.Debug.LogError( string.Format( "[{0}]に対応するBUCがありません", bucName ) );
                return false;
            }
            if( this.currentBucName == bucName ){
                return false;
            }
            this.currentBucName = bucName;

            return true;
        }
    }
}
