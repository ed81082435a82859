/*
 * Loads the compose success table master rows once from a downloaded JSON resource and serves them
 * by id or as a whole array. Each row has a name and an optional start and end time. Detail rows
 * in ComposeSuccessTableDetail refer to these ids and resolve them through Get. Nothing here
 * compares the times with the current clock.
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
    /// クランコンポーズ成功表(generated from ComposeSuccessTable)
    /// </summary>
    internal class ComposeSuccessTableJson
    {
        public int id;
        public string name;
        /// <summary>
        /// Nullable, so these stay null when the JSON omits the key or gives null.
        /// </summary>
        public DateTime? start_at;
        public DateTime? end_at;
    }

    public class ComposeSuccessTable
    {
        ComposeSuccessTableJson json;

        static ComposeSuccessTable[] staticArray;
        static Dictionary<int, ComposeSuccessTable> staticDict;

        ComposeSuccessTable(ComposeSuccessTableJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ComposeSuccessTableTag> Id { get { return TaggedInt32<ComposeSuccessTableTag>.Make(json.id); }}
        // 表名(String)
        public string Name { get { return json.name; }}
        // 有効期間START(DateTime)
        public DateTime? StartAt { get { return json.start_at; }}
        // 有効期間END(DateTime)
        public DateTime? EndAt { get { return json.end_at; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/ComposeSuccessTable");
            ComposeSuccessTableJson[] array = JsonMapper.ToObject<ComposeSuccessTableJson[]>(text);

            staticArray =  (from x in array select new ComposeSuccessTable(x)).ToArray();
            // Duplicate ids in the resource make ToDictionary throw ArgumentException.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ComposeSuccessTable Get(TaggedInt32<ComposeSuccessTableTag> id)
        {
            Load();
            // Called by ComposeSuccessTableDetail's getter; an id missing here throws
            // KeyNotFoundException.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static ComposeSuccessTable[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public ComposeSuccessTable Clone()
        {
            // Returns a new wrapper outside the cache; Get still returns the cached instance for
            // the same id.
            return new ComposeSuccessTable(JsonMapper.ToObject<ComposeSuccessTableJson>(JsonMapper.ToJson(json)));
        }
    }
}
