/*
 * Provides per-clan flavor text records, parsed once from the JSON in
 * CharacterSettings.Instance.Curanflavor into a dictionary keyed by the clan id's decimal string.
 * The first access to Instance builds the single object, and its constructor runs Load, so the
 * JSON is parsed lazily on the first Get. Get looks the clan up. When the id is absent it logs and
 * returns a placeholder from NullData, so callers always receive filled arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using Util;
using LitJson;
using BranoTo;
using Belririx.Masterdata.Clan;

namespace Belririx
{
    public class FlavorText
    {
        // シングルトン.
        private static FlavorText instance;

        // 会話データJSON.
        public class FlavorTextJson
        {
            /// <summary>
            /// Field names must match the JSON keys exactly, because JsonMapper maps members by
            /// name.
            /// </summary>
            public string[] name;
            public string[] newget;
            public string[] powerup1;
            public string[] powerup2;
            public string[] powerup3;
            public string[] lankup1;
            public string[] lankup2;
            public string[] skilluse1;
            public string[] skilluse2;
            public string[] advice1;
            public string[] advice2;
            public string[] enemy_serif1;
            public string[] enemy_serif2;
            public string[] enemy_info;
            public string[] curan_info;
            /// <summary>
            /// NullData fills this with a single "tsubame" key holding two three-element string
            /// arrays.
            /// </summary>
            public Dictionary<string, string[][]> ssr_atk;

            /// <summary>
            /// データがない時のnullデータを設定します.
            /// </summary>
            /// <returns>nullデータ.</returns>
            public static FlavorTextJson NullData()
            {
                FlavorTextJson data = new FlavorTextJson();
                string[] empty2 = new string[] { string.Empty, string.Empty };
                string[] empty3 = new string[] { string.Empty, string.Empty, string.Empty };
                // Every field in this chain points at the same two-element array, so writing into
                // one field's array changes all of them. Readers can still index 0 and 1 without a
                // bounds error.
                data.name = data.newget = data.powerup1 = data.powerup2 = data.powerup3 = data.lankup1 = data.lankup2 = data.skilluse1 = data.skilluse2 = data.advice1 = data.advice2 = data.enemy_serif1 = data.enemy_serif2 = data.enemy_info = empty2;
                data.curan_info = empty2;
                data.ssr_atk = new Dictionary<string, string[][]>();
                data.ssr_atk.Add("tsubame", new string[][] { empty3, empty3 });
                return data;
            }
        }

        // 会話Dicドキュメント.
        private Dictionary<string, FlavorTextJson> dic;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        private FlavorText()
        {
            // データをロードしておきます.
            Load();
        }

        /// <summary>
        /// インスタンスアクセス用プロパティ.
        /// </summary>
        public static FlavorText Instance
        {
            get
            {
                if (null == FlavorText.instance)
                {
                    FlavorText.instance = new FlavorText();
                }
                return FlavorText.instance;
            }
        }

        /// <summary>
        /// メッセージを取得します.
        /// </summary>
        /// <param name="id">クランID.</param>
        /// <returns>取得したテキスト.</returns>
        public static FlavorTextJson Get(TaggedInt32<ClanTag> id)
        {
            // 一致するものを表示.
            if (FlavorText.Instance.dic.ContainsKey(id.Get().ToString()))
            {
                // The key is the integer clan id turned into a string, e.g. id 12 looks up "12".
                return FlavorText.Instance.dic[id.Get().ToString()];

            }
            // 一致するものがなかった.
            Debug.Log(string.Format("クラン:{0} のFlavorテキストがありません", id.Get()));

            // A new placeholder is built on each miss, so one caller's changes never reach another
            // lookup.
            return FlavorTextJson.NullData();

        }


        // データをロードします.
        private void Load()
        {

          
            // Replaces the whole dictionary. A malformed string makes JsonMapper throw out of the
            // constructor, which leaves instance null, so the next Instance access tries again.
            dic = JsonMapper.ToObject<Dictionary<string, FlavorTextJson>>(CharacterSettings.Instance.Curanflavor);
           
        }
    }
}
