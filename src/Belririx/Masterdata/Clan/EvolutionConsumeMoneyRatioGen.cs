/*
 * Provides the evolution money ratio master table, one row per id with a rarity and a float ratio.
 * On the first Get or All, Load reads the JSON resource, wraps each row and stores them in a
 * static array and an id dictionary; later calls reuse them. Lookup is by id only, so a caller
 * needing the ratio for a rarity has to search All for the matching Rarity.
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
    /// クラン進化コスト倍率(generated from EvolutionConsumeMoneyRatio)
    /// </summary>
    internal class EvolutionConsumeMoneyRatioJson
    {
        public int id;
        public int rarity;
        public float ratio;
    }

    public class EvolutionConsumeMoneyRatio
    {
        EvolutionConsumeMoneyRatioJson json;

        static EvolutionConsumeMoneyRatio[] staticArray;
        static Dictionary<int, EvolutionConsumeMoneyRatio> staticDict;

        EvolutionConsumeMoneyRatio(EvolutionConsumeMoneyRatioJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<EvolutionConsumeMoneyRatioTag> Id { get { return TaggedInt32<EvolutionConsumeMoneyRatioTag>.Make(json.id); }}
        // レアリティ(Int32)
        public int Rarity { get { return json.rarity; }}
        // 倍率(Single)
        public float Ratio { get { return json.ratio; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/EvolutionConsumeMoneyRatio");
            // An empty JSON array leaves both caches empty, so All returns an empty array and Get
            // throws.
            EvolutionConsumeMoneyRatioJson[] array = JsonMapper.ToObject<EvolutionConsumeMoneyRatioJson[]>(text);

            staticArray =  (from x in array select new EvolutionConsumeMoneyRatio(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static EvolutionConsumeMoneyRatio Get(TaggedInt32<EvolutionConsumeMoneyRatioTag> id)
        {
            Load();
            // Indexer access, so an unknown id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static EvolutionConsumeMoneyRatio[] All()
        {
            Load();
            // Same array instance on every call.
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public EvolutionConsumeMoneyRatio Clone()
        {
            return new EvolutionConsumeMoneyRatio(JsonMapper.ToObject<EvolutionConsumeMoneyRatioJson>(JsonMapper.ToJson(json)));
        }
    }
}
