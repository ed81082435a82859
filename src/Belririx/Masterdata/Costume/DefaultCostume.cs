/*
 * Caches a JSON table that links a character and a timezone name to a costume, read once on the
 * first Get or All. Its Character and Costume properties hold only integer ids and look the
 * objects up in their own tables on every read. That loads those tables the first time they are
 * touched.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Util;
using String = System.String;

namespace Belririx.Masterdata.Costume
{
public class DefaultCostume
{
    private DefaultCostumeJson json;

    private static DefaultCostume[] staticArray;
    private static Dictionary<int, DefaultCostume> staticDict;

    private DefaultCostume(DefaultCostumeJson json)
    {
        this.json = json;
    }

    public TaggedInt32<DefaultCostumeTag> Id
    {
        get { return TaggedInt32<DefaultCostumeTag>.Make(json.id); }
    }

    public Belririx.Masterdata.Character.Character Character
    {
        get { return Belririx.Masterdata.Character.Character.Get(TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); }
    }

    public String TimezoneName
    {
        get { return json.timezone_name; }
    }

    public Costume Costume
    {
        // Costume.Get loads the costume table on demand and throws KeyNotFoundException if the
        // stored id is not in it, for example a row with costume 12 when no costume has id 12.
        get { return Belririx.Masterdata.Costume.Costume.Get(TaggedInt32<CostumeTag>.Make(json.costume)); }
    }

    static void Load()
    {
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Costume/DefaultCostume");
        var loadedArray = LitJson.JsonMapper.ToObject<DefaultCostumeJson[]>(text);
        staticArray = loadedArray.Select(x => new DefaultCostume(x)).ToArray();
        // Ids must be unique across rows, or ToDictionary throws during the first load.
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static DefaultCostume Get(TaggedInt32<DefaultCostumeTag> id)
    {
        Load();
        return staticDict[id.Get()];
    }

    public static DefaultCostume[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public DefaultCostume Clone()
    {
        return new DefaultCostume(LitJson.JsonMapper.ToObject<DefaultCostumeJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
