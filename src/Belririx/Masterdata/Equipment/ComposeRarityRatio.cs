/*
 * Loads the equipment compose-ratio table once from a JSON resource and caches it in static
 * fields. Each row pairs a rarity with a float ratio. Equipment.ComposeRarityRatio reads All() and
 * takes the first row whose Rarity matches, so row order alone decides between rows that share a
 * rarity.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace Belririx.Masterdata.Equipment
{
public class ComposeRarityRatio
{
    private ComposeRarityRatioJson json;

    private static ComposeRarityRatio[] staticArray;
    private static Dictionary<int, ComposeRarityRatio> staticDict;

    private ComposeRarityRatio(ComposeRarityRatioJson json)
    {
        this.json = json;
    }

    public TaggedInt32<ComposeRarityRatioTag> Id
    {
        get { return TaggedInt32<ComposeRarityRatioTag>.Make(json.id); }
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
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Equipment/ComposeRarityRatio");
        var loadedArray = LitJson.JsonMapper.ToObject<ComposeRarityRatioJson[]>(text);
        staticArray = loadedArray.Select(x => new ComposeRarityRatio(x)).ToArray();
        // Id uniqueness is enforced here: a repeated id makes ToDictionary throw ArgumentException
        // on the first load.
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static ComposeRarityRatio Get(TaggedInt32<ComposeRarityRatioTag> id)
    {
        Load();
        return staticDict[id.Get()];
    }

    public static ComposeRarityRatio[] All()
    {
        Load();
        // Callers get the shared cached array, not a copy.
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public ComposeRarityRatio Clone()
    {
        return new ComposeRarityRatio(LitJson.JsonMapper.ToObject<ComposeRarityRatioJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
