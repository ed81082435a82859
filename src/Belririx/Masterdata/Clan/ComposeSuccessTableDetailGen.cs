/*
 * Reads the compose success table detail rows from a downloaded JSON resource once and caches them
 * by id. Each row points at a parent ComposeSuccessTable by its id and carries a success type, a
 * weight and a float ratio. The parent and the enum are resolved in the getters on every access,
 * so the parent table's own lazy load runs the first time ComposeSuccessTable is read, not when
 * this table loads.
 */
using System;
using LitJson;
using Util;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belririx.Masterdata.Clan
{
    /// <summary>
    /// クランコンポーズ成功表詳細(generated from ComposeSuccessTableDetail)
    /// </summary>
    internal class ComposeSuccessTableDetailJson
    {
        public int id;
        /// <summary>
        /// Id of the parent ComposeSuccessTable row; stored raw and looked up on demand.
        /// </summary>
        public int compose_success_table;
        /// <summary>
        /// Cast unchecked to ComposeSuccessType, so a number with no enum member still yields a
        /// value.
        /// </summary>
        public int compose_success_type;
        public int weight;
        public float ratio;
    }

    public class ComposeSuccessTableDetail
    {
        ComposeSuccessTableDetailJson json;

        static ComposeSuccessTableDetail[] staticArray;
        static Dictionary<int, ComposeSuccessTableDetail> staticDict;

        ComposeSuccessTableDetail(ComposeSuccessTableDetailJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ComposeSuccessTableDetailTag> Id { get { return TaggedInt32<ComposeSuccessTableDetailTag>.Make(json.id); }}
        // 表ID(ComposeSuccessTable)
        public ComposeSuccessTable ComposeSuccessTable { get { return ComposeSuccessTable.Get(TaggedInt32<ComposeSuccessTableTag>.Make(json.compose_success_table)); }} 
        // 成功時の特殊効果種別(ComposeSuccessType)
        public ComposeSuccessType ComposeSuccessType { get { return (ComposeSuccessType)json.compose_success_type; }}
        // レベルアップさせるランダムレベル初期値(Int32)
        public int Weight { get { return json.weight; }}
        // 成功時の確率加算(Single)
        public float Ratio { get { return json.ratio; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/ComposeSuccessTableDetail");
            ComposeSuccessTableDetailJson[] array = JsonMapper.ToObject<ComposeSuccessTableDetailJson[]>(text);

            staticArray =  (from x in array select new ComposeSuccessTableDetail(x)).ToArray();
            // Parent ids are not checked here; one absent from ComposeSuccessTable throws
            // KeyNotFoundException when ComposeSuccessTable is read.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ComposeSuccessTableDetail Get(TaggedInt32<ComposeSuccessTableDetailTag> id)
        {
            Load();
            // Throws KeyNotFoundException for an unknown id.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static ComposeSuccessTableDetail[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public ComposeSuccessTableDetail Clone()
        {
            return new ComposeSuccessTableDetail(JsonMapper.ToObject<ComposeSuccessTableDetailJson>(JsonMapper.ToJson(json)));
        }
    }
}
