/*
 * Reads the stance table from a JSON resource on first use and caches every row in a static array
 * and an id-keyed dictionary. Each row carries a name and eight integer columns, returned exactly
 * as parsed, and nothing is computed here.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace Belririx.Masterdata.Clan
{
public class StanceType
{
    private StanceTypeJson json;

    private static StanceType[] staticArray;
    private static Dictionary<int, StanceType> staticDict;

    private StanceType(StanceTypeJson json)
    {
        this.json = json;
    }

    public TaggedInt32<StanceTypeTag> Id
    {
        get { return TaggedInt32<StanceTypeTag>.Make(json.id); }
    }

    public string Name
    {
        get { return json.name; }
    }

    public int Attack
    {
        get { return json.attack; }
    }

    public int Skill
    {
        get { return json.skill; }
    }

    public int Heal
    {
        get { return json.heal; }
    }

    public int Tsubame
    {
        get { return json.tsubame; }
    }

    public int Ayami
    {
        get { return json.ayami; }
    }

    public int Gabriella
    {
        get { return json.gabriella; }
    }

    public int Miyabi
    {
        get { return json.miyabi; }
    }

    public int Kagura
    {
        get { return json.kagura; }
    }

    static void Load()
    {
        // The null check makes Load idempotent: the first Get or All pays for reading and parsing,
        // and later calls return at once.
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/StanceType");
        var loadedArray = LitJson.JsonMapper.ToObject<StanceTypeJson[]>(text);
        staticArray = loadedArray.Select(x => new StanceType(x)).ToArray();
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static StanceType Get(TaggedInt32<StanceTypeTag> id)
    {
        Load();
        // Get with an id that is not in the resource throws KeyNotFoundException.
        return staticDict[id.Get()];
    }

    public static StanceType[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public StanceType Clone()
    {
        // Round-tripping through JSON text gives the clone a separate record rather than the
        // cached one.
        return new StanceType(LitJson.JsonMapper.ToObject<StanceTypeJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
