/*
 * Loads the evolution material requirements, rows that tie a clan to a needed evolution item and a
 * count, from a downloaded JSON resource on first use. The clan and item references are kept as
 * raw ids and resolved on every property read through Clan.Get and EvolutionItem.Get, which load
 * those tables lazily in turn. The table is indexed by its own id only, so listing a clan's needs
 * means scanning All.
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
    /// クラン進化素材(generated from EvolutionNeedItem)
    /// </summary>
    internal class EvolutionNeedItemJson
    {
        public int id;
        /// <summary>
        /// Raw clan id; an id absent from the Clan table throws when Clan is read, not at load.
        /// </summary>
        public int clan;
        /// <summary>
        /// Raw EvolutionItem id, resolved the same way on each read of NeedEvolutionItem.
        /// </summary>
        public int need_evolution_item;
        public int value;
    }

    public class EvolutionNeedItem
    {
        EvolutionNeedItemJson json;

        static EvolutionNeedItem[] staticArray;
        static Dictionary<int, EvolutionNeedItem> staticDict;

        EvolutionNeedItem(EvolutionNeedItemJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<EvolutionNeedItemTag> Id { get { return TaggedInt32<EvolutionNeedItemTag>.Make(json.id); }}
        // クランID(Clan)
        public Clan Clan { get { return Clan.Get(TaggedInt32<ClanTag>.Make(json.clan)); }} 
        // 必要素材ID(EvolutionItem)
        public EvolutionItem NeedEvolutionItem { get { return EvolutionItem.Get(TaggedInt32<EvolutionItemTag>.Make(json.need_evolution_item)); }} 
        // 個数(Int32)
        public int Value { get { return json.value; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/EvolutionNeedItem");
            EvolutionNeedItemJson[] array = JsonMapper.ToObject<EvolutionNeedItemJson[]>(text);

            staticArray =  (from x in array select new EvolutionNeedItem(x)).ToArray();
            // Keyed by row id; rows for the same clan stay separate entries.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static EvolutionNeedItem Get(TaggedInt32<EvolutionNeedItemTag> id)
        {
            Load();
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static EvolutionNeedItem[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public EvolutionNeedItem Clone()
        {
            return new EvolutionNeedItem(JsonMapper.ToObject<EvolutionNeedItemJson>(JsonMapper.ToJson(json)));
        }
    }
}
