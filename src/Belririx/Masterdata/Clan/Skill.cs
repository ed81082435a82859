/*
 * Holds the skill table, read from a JSON resource, parsed once and cached in static fields on the
 * first Get or All call. Kind and Target turn their stored integers into enum values on every
 * read. The other properties return the parsed fields unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace Belririx.Masterdata.Clan
{
public class Skill
{
    private SkillJson json;

    private static Skill[] staticArray;
    private static Dictionary<int, Skill> staticDict;

    private Skill(SkillJson json)
    {
        this.json = json;
    }

    public TaggedInt32<SkillTag> Id
    {
        get { return TaggedInt32<SkillTag>.Make(json.id); }
    }

    public string Name
    {
        get { return json.name; }
    }

    public string Tag
    {
        get { return json.tag; }
    }

    public SkillKind Kind
    {
        // The cast does not check the number, so a value with no matching SkillKind member comes
        // back as that bare number.
        get { return (SkillKind)json.kind; }
    }

    public int Param
    {
        get { return json.param; }
    }

    public int Cost
    {
        get { return json.cost; }
    }

    public string Description
    {
        get { return json.description; }
    }

    public SkillTarget Target
    {
        get { return (SkillTarget)json.target; }
    }

    public int Turns
    {
        get { return json.turns; }
    }

    public int Activeskill
    {
        get { return json.activeSkill; }
    }

    public int Passiveskill
    {
        get { return json.passiveSkill; }
    }

    public int Assistskill
    {
        get { return json.assistSkill; }
    }

    public int Enemyskill
    {
        get { return json.enemySkill; }
    }

    static void Load()
    {
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/Skill");
        var loadedArray = LitJson.JsonMapper.ToObject<SkillJson[]>(text);
        staticArray = loadedArray.Select(x => new Skill(x)).ToArray();
        // The keys are plain integer ids, so Get looks up by the number inside the tagged id.
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static Skill Get(TaggedInt32<SkillTag> id)
    {
        Load();
        return staticDict[id.Get()];
    }

    public static Skill[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public Skill Clone()
    {
        // Serializing and parsing again gives the clone its own record, so it shares no object
        // with the cached row.
        return new Skill(LitJson.JsonMapper.ToObject<SkillJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
