/*
 * Carries the player's identifying data and options as one record that turns into a string and
 * back through Storage for backup and restore.
 */
using UnityEngine;

namespace Entity
{
    public class BackupData
    {
        /// <summary>
        /// Stays "noid" until a backup string supplies a value.
        /// </summary>
        public string DeviceIdentifier = "noid";
        public string PlayerUniqId;
        public string SecretKey;
        public string Option;
        public string LoadlUser;

        public BackupData()
        {
        }

        /// <summary>
        /// バックアップデータを文字列に変換.
        /// </summary>
        /// <returns>変換した文字列.</returns>
        public string SaveToString()
        {
            return Storage.SaveToString(this);
        }

        /// <summary>
        /// 文字列からバックアップデータを読み込む.
        /// </summary>
        /// <param name="srcdata">元になる文字列.</param>
        public void LoadFromString(string srcdata)
        {
            BackupData tmpd;
            // Deserializes into a temporary object, then copies its five fields onto this
            // instance, so references to this object see the restored values.
            Storage.StringToData(srcdata, out tmpd);
            this.PlayerUniqId = tmpd.PlayerUniqId;
            this.SecretKey = tmpd.SecretKey;
            this.Option = tmpd.Option;
            this.LoadlUser = tmpd.LoadlUser;
            this.DeviceIdentifier = tmpd.DeviceIdentifier;
        }
    }
}
