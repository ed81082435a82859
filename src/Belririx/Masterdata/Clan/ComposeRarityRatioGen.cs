/*
 * Serves the compose rarity ratio master table, where each row maps an id to a rarity and a float
 * ratio. The JSON resource is parsed once, on the first Get or All, into a cached array and an id
 * dictionary shared by all callers. Rows are keyed by id, not by rarity, so finding the row for a
 * rarity means scanning All.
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
    /// クランコンポーズクランレア確率(generated from ComposeRarityRatio)
    /// </summary>
    internal class ComposeRarityRatioJson
    {
        public int id;
        public int rarity;
        public float ratio;
    }

    public class ComposeRarityRatio
    {
        ComposeRarityRatioJson json;

        static ComposeRarityRatio[] staticArray;
        static Dictionary<int, ComposeRarityRatio> staticDict;

        ComposeRarityRatio(ComposeRarityRatioJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<ComposeRarityRatioTag> Id { get { return TaggedInt32<ComposeRarityRatioTag>.Make(json.id); }}
        // レアリティ(Int32)
        public int Rarity { get { return json.rarity; }}
        // 確率(Single)
        public float Ratio { get { return json.ratio; }}

        // データをロード
        static void Load()
        {
            // Once the array exists the resource is not read again for the life of the process.
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/ComposeRarityRatio");
            ComposeRarityRatioJson[] array = JsonMapper.ToObject<ComposeRarityRatioJson[]>(text);

            staticArray =  (from x in array select new ComposeRarityRatio(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ComposeRarityRatio Get(TaggedInt32<ComposeRarityRatioTag> id)
        {
            Load();
            // Missing ids throw KeyNotFoundException rather than returning null.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static ComposeRarityRatio[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public ComposeRarityRatio Clone()
        {
            // The clone wraps a fresh record parsed from this one's JSON.
            return new ComposeRarityRatio(JsonMapper.ToObject<ComposeRarityRatioJson>(JsonMapper.ToJson(json)));
        }
    }
}
