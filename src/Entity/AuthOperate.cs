/*
 * Holds the device authentication data and access token and persists them through Storage under a
 * file name tied to the current server, so each server keeps its own credentials. LoadState and
 * SaveState fall back to that name when given an empty one, and Clone builds an independent
 * instance.
 */
using UnityEngine;

namespace Entity
{
    public class AuthOperate
    {
        public Auth auth = new Auth();
        /// <summary>
        /// Kept as a plain string beside auth and copied by Clone.
        /// </summary>
        public string accessToken = string.Empty; /* Api.Models.Session.Accessでシリアライズすると、ContratResolverの定義によってはシリアライズできない時がある */

        public AuthOperate()
        {
        }

        /// <summary>
        /// ファイル名取得.
        /// </summary>
        /// <returns>ファイル名（text）.</returns>
        public string GetFilename()
        {
            // The server enum is appended so credentials for different servers go to different
            // files.
            return("auth_operate_" + Api.Net.Requests.CurrentServer.ToString());
        }

        /// <summary>
        /// 認証情報ロード.
        /// </summary>
        /// <param name="fn">ファイル名（指定なくても良い）.</param>
        public void LoadState(string fn = "")
        {
            if (string.IsNullOrEmpty(fn))
            {
                fn = GetFilename();
            }
            // Loading overwrites the whole auth object with what Storage reads.
            Storage.Load(fn, out auth);
        }

        /// <summary>
        /// 認証情報セーブ.
        /// </summary>
        /// <param name="fn">ファイル名（指定なくても良い）.</param>
        public void SaveState(string fn = "")
        {
            if (string.IsNullOrEmpty(fn))
            {
                fn = GetFilename();
            }
            Storage.Save(fn, auth);
        }

        /// <summary>
        /// 深い複製.
        /// </summary>
        /// <returns>複製した新しいインスタンス.</returns>
        public AuthOperate Clone()
        {
            AuthOperate c = new AuthOperate();
            // Only DeviceId and SecretKey are carried into the fresh Auth, plus the token.
            c.auth.DeviceId = this.auth.DeviceId;
            c.auth.SecretKey = this.auth.SecretKey;
            c.accessToken = this.accessToken;
            return c;
        }
    }
}
