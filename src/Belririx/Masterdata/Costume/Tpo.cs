/*
 * Loads a JSON table of per-character entries, each naming a costume, an event and a message,
 * parses it once and caches it in static fields. The Costume property resolves its stored id
 * through Costume.Get each time it is read. That table therefore loads lazily on first access, and
 * a row that points to an absent costume throws only then.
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
public class Tpo
{
    private TpoJson json;

    private static Tpo[] staticArray;
    private static Dictionary<int, Tpo> staticDict;

    private Tpo(TpoJson json)
    {
        this.json = json;
    }

    public TaggedInt32<TpoTag> Id
    {
        get { return TaggedInt32<TpoTag>.Make(json.id); }
    }

    public Belririx.Masterdata.Character.Character Character
    {
        get { return Belririx.Masterdata.Character.Character.Get(TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); }
    }

    public String TpoName
    {
        get { return json.tpo_name; }
    }

    public Costume Costume
    {
        get { return Belririx.Masterdata.Costume.Costume.Get(TaggedInt32<CostumeTag>.Make(json.costume)); }
    }

    public String EventName
    {
        get { return json.event_name; }
    }

    public String Message
    {
        get { return json.message; }
    }

    static void Load()
    {
        // A second call returns here and keeps the first parse for the rest of the run.
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Costume/Tpo");
        var loadedArray = LitJson.JsonMapper.ToObject<TpoJson[]>(text);
        staticArray = loadedArray.Select(x => new Tpo(x)).ToArray();
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static Tpo Get(TaggedInt32<TpoTag> id)
    {
        Load();
        return staticDict[id.Get()];
    }

    public static Tpo[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public Tpo Clone()
    {
        // The JSON round trip gives the clone its own record, copied field by field.
        return new Tpo(LitJson.JsonMapper.ToObject<TpoJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
