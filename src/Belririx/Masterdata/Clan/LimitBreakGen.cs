/*
 * Provides the limit break master table, where each row lists HP, attack, defence, dex, heal and
 * energy values for a rarity and level. The rows are parsed once from a downloaded JSON resource
 * on the first Get or All and cached in a static array and an id dictionary. Only id is indexed,
 * so finding the row for a given rarity and level means scanning All, e.g. checking Rarity == 3 &&
 * Level == 10 on each element.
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
    /// クランリミットブレイク(generated from LimitBreak)
    /// </summary>
    internal class LimitBreakJson
    {
        public int id;
        /// <summary>
        /// Rarity and level are plain values; nothing here makes their pair unique.
        /// </summary>
        public int rarity;
        public int level;
        public int hp;
        public int attack;
        public int defence;
        public int dex;
        public int heal;
        public int energy;
    }

    public class LimitBreak
    {
        LimitBreakJson json;

        static LimitBreak[] staticArray;
        static Dictionary<int, LimitBreak> staticDict;

        LimitBreak(LimitBreakJson json)
        {
            this.json = json;
        }

        // ID(Int32)
        public TaggedInt32<LimitBreakTag> Id { get { return TaggedInt32<LimitBreakTag>.Make(json.id); }}
        // レアリティ(Int32)
        public int Rarity { get { return json.rarity; }}
        // レベル(Int32)
        public int Level { get { return json.level; }}
        // HP(Int32)
        public int Hp { get { return json.hp; }}
        // 攻撃(Int32)
        public int Attack { get { return json.attack; }}
        // 防御(Int32)
        public int Defence { get { return json.defence; }}
        // 技量(Int32)
        public int Dex { get { return json.dex; }}
        // 回復(Int32)
        public int Heal { get { return json.heal; }}
        // 気力(Int32)
        public int Energy { get { return json.energy; }}

        // データをロード
        static void Load()
        {
            if (staticArray != null)
            {
                return;
            }

            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/LimitBreak");
            LimitBreakJson[] array = JsonMapper.ToObject<LimitBreakJson[]>(text);

            staticArray =  (from x in array select new LimitBreak(x)).ToArray();
            // Built after staticArray, so a duplicate id throws with the array already cached.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static LimitBreak Get(TaggedInt32<LimitBreakTag> id)
        {
            Load();
            return staticDict[id.Get()];
        }

        // 配列で全件を取得
        public static LimitBreak[] All()
        {
            Load();
            // Shared array; sorting or writing into it changes what later callers see.
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public LimitBreak Clone()
        {
            return new LimitBreak(JsonMapper.ToObject<LimitBreakJson>(JsonMapper.ToJson(json)));
        }
    }
}
