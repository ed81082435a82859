/*
 * Loads a JSON table of float ratios keyed by rarity once, on the first call to Get or All, and
 * keeps it in static fields for the rest of the run. Each row is wrapped so that callers can only
 * read it through properties.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace Belririx.Masterdata.Clan
{
public class SellMoneyRatio
{
    private SellMoneyRatioJson json;

    private static SellMoneyRatio[] staticArray;
    private static Dictionary<int, SellMoneyRatio> staticDict;

    private SellMoneyRatio(SellMoneyRatioJson json)
    {
        this.json = json;
    }

    public TaggedInt32<SellMoneyRatioTag> Id
    {
        get { return TaggedInt32<SellMoneyRatioTag>.Make(json.id); }
    }

    public int Rarity
    {
        get { return json.rarity; }
    }

    public float Ratio
    {
        get { return json.ratio; }
    }

    static void Load()
    {
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/SellMoneyRatio");
        var loadedArray = LitJson.JsonMapper.ToObject<SellMoneyRatioJson[]>(text);
        staticArray = loadedArray.Select(x => new SellMoneyRatio(x)).ToArray();
        // Building the dictionary throws if two rows share an id, so ids in the resource must be
        // unique.
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static SellMoneyRatio Get(TaggedInt32<SellMoneyRatioTag> id)
    {
        Load();
        return staticDict[id.Get()];
    }

    public static SellMoneyRatio[] All()
    {
        Load();
        // This returns the cached array itself, so changing its slots changes what every later
        // caller sees.
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public SellMoneyRatio Clone()
    {
        return new SellMoneyRatio(LitJson.JsonMapper.ToObject<SellMoneyRatioJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
