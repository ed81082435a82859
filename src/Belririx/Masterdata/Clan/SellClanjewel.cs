/*
 * Turns a JSON text resource into read-only objects that pair a rarity with an integer value, and
 * loads it only once, on first use. Load fills a static array and an id-keyed dictionary, and Get
 * and All then share both for the rest of the run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace Belririx.Masterdata.Clan
{
public class SellClanjewel
{
    private SellClanjewelJson json;

    private static SellClanjewel[] staticArray;
    private static Dictionary<int, SellClanjewel> staticDict;

    private SellClanjewel(SellClanjewelJson json)
    {
        this.json = json;
    }

    public TaggedInt32<SellClanjewelTag> Id
    {
        get { return TaggedInt32<SellClanjewelTag>.Make(json.id); }
    }

    public int Rarity
    {
        get { return json.rarity; }
    }

    public int Value
    {
        get { return json.value; }
    }

    static void Load()
    {
        // Only the array is tested, so once it is set the resource is never read again.
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/SellClanjewel");
        var loadedArray = LitJson.JsonMapper.ToObject<SellClanjewelJson[]>(text);
        staticArray = loadedArray.Select(x => new SellClanjewel(x)).ToArray();
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static SellClanjewel Get(TaggedInt32<SellClanjewelTag> id)
    {
        Load();
        // A missing id throws KeyNotFoundException, for example Get of 7 when no row has id 7.
        return staticDict[id.Get()];
    }

    public static SellClanjewel[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public SellClanjewel Clone()
    {
        return new SellClanjewel(LitJson.JsonMapper.ToObject<SellClanjewelJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
