/*
 * Exposes the costume table, parsed once from a JSON resource and cached in static fields, and
 * lets callers find a costume by id or by name. Character and CostumeTicket store only ids and
 * resolve them through the other tables' Get on every read. Those tables therefore load lazily,
 * the first time such a property is used.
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
public class Costume
{
    private CostumeJson json;

    private static Costume[] staticArray;
    private static Dictionary<int, Costume> staticDict;

    private Costume(CostumeJson json)
    {
        this.json = json;
    }

    /// <summary>
    /// Scans All() in order and returns the first costume whose Name equals the argument exactly.
    /// First throws InvalidOperationException when no name matches, and when names repeat only the
    /// earliest row is found.
    /// </summary>
    public static Costume GetByName(String costumeName)
    {
        // Logs each name before searching, so a failed lookup leaves the requested name in the
        // Unity log.
        Debug.Log("cos:" + costumeName);
        return All().First(x => x.Name == costumeName);
    }

    public TaggedInt32<CostumeTag> Id
    {
        get { return TaggedInt32<CostumeTag>.Make(json.id); }
    }

    public Belririx.Masterdata.Character.Character Character
    {
        // No reference is kept: each read builds a tagged id from the stored integer and calls
        // Character.Get again.
        get { return Belririx.Masterdata.Character.Character.Get(TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); }
    }

    public String Name
    {
        get { return json.name; }
    }

    public String ModelName
    {
        get { return json.model_name; }
    }

    public String IconName
    {
        get { return json.icon_name; }
    }

    public int Rarelity
    {
        get { return json.rarelity; }
    }

    public int GachaGroup1Weight
    {
        get { return json.gacha_group1_weight; }
    }

    public int GachaGroup2Weight
    {
        get { return json.gacha_group2_weight; }
    }

    public int GachaGroup3Weight
    {
        get { return json.gacha_group3_weight; }
    }

    public int GachaGroup4Weight
    {
        get { return json.gacha_group4_weight; }
    }

    public int GachaGroup5Weight
    {
        get { return json.gacha_group5_weight; }
    }

    public Belririx.Masterdata.Item.Item CostumeTicket
    {
        get { return Belririx.Masterdata.Item.Item.Get(TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(json.costume_ticket)); }
    }

    public int CostumeTicketSpendValue
    {
        get { return json.costume_ticket_spend_value; }
    }

    /// <summary>
    /// Kept as the raw integer from the JSON, not converted to bool.
    /// </summary>
    public int IsListUp
    {
        get { return json.is_list_up; }
    }

    public int IsNew
    {
        get { return json.is_new; }
    }

    static void Load()
    {
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Costume/Costume");
        var loadedArray = LitJson.JsonMapper.ToObject<CostumeJson[]>(text);
        staticArray = loadedArray.Select(x => new Costume(x)).ToArray();
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static Costume Get(TaggedInt32<CostumeTag> id)
    {
        Load();
        return staticDict[id.Get()];
    }

    public static Costume[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public Costume Clone()
    {
        return new Costume(LitJson.JsonMapper.ToObject<CostumeJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
