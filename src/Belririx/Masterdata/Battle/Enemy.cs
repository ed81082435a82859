/*
 * Wraps each row of a JSON enemy table in a read-only object and serves lookups from a static
 * cache that is built on first use. Get and All both call Load first. Load reads the text once,
 * deserializes it with LitJson into EnemyJson records, wraps each record, and indexes the results
 * by id.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Util;
using Belririx.Masterdata.Clan;

namespace Belririx.Masterdata.Battle
{
	/// <summary>
	/// The field names must match the JSON keys exactly, because JsonMapper fills public fields by
	/// name.
	/// </summary>
	internal class EnemyJson
	{
		public int id;
		public string name;
		public int icon_id;
		public int emotion_type;
		public int hp;
		public int attack;
		public int defense;
		public int dex;
		public int fullbokko1;
		public int fullbokko2;
		public int fullbokko3;
		public int timing1;
		public int timing2;
		public int timing3;
		public int timing4;
		public int skill1;
		public int skill2;
		public int skill3;
		public int skill4;
		public string hiteffect;
	}

	/// <summary>
	/// One row of the battle Enemy master table, loaded once from Belririx/Masterdata/Battle/Enemy
	/// and cached. IconId is the clan whose picture shows the enemy; Skill1-4 fire on turns given by
	/// Timing1-4, and skill id 0 is no skill.
	/// </summary>
	public class Enemy
	{
		EnemyJson json;
		static Enemy[] staticArray;
		static Dictionary<int, Enemy> staticDict;

		Enemy(EnemyJson json) { this.json = json; }

		public TaggedInt32<EnemyTag> Id { get { return TaggedInt32<EnemyTag>.Make(json.id); } }
		public string Name { get { return json.name; } }
		public int IconId { get { return json.icon_id; } }
		/// <summary>
		/// The cast does not check its input, so a number with no named EmotionType member still
		/// passes through as that raw value.
		/// </summary>
		public EmotionType EmotionType { get { return (EmotionType)json.emotion_type; } }
		public int Hp { get { return json.hp; } }
		public int Attack { get { return json.attack; } }
		public int Defense { get { return json.defense; } }
		public int Dex { get { return json.dex; } }
		public int Fullbokko1 { get { return json.fullbokko1; } }
		public int Fullbokko2 { get { return json.fullbokko2; } }
		public int Fullbokko3 { get { return json.fullbokko3; } }
		public int Timing1 { get { return json.timing1; } }
		public int Timing2 { get { return json.timing2; } }
		public int Timing3 { get { return json.timing3; } }
		public int Timing4 { get { return json.timing4; } }
		/// <summary>
		/// Each read calls Skill.Get again rather than keeping the result.
		/// </summary>
		public Skill Skill1 { get { return Skill.Get(TaggedInt32<SkillTag>.Make(json.skill1)); } }
		public Skill Skill2 { get { return Skill.Get(TaggedInt32<SkillTag>.Make(json.skill2)); } }
		public Skill Skill3 { get { return Skill.Get(TaggedInt32<SkillTag>.Make(json.skill3)); } }
		public Skill Skill4 { get { return Skill.Get(TaggedInt32<SkillTag>.Make(json.skill4)); } }
		public string Hiteffect { get { return json.hiteffect; } }

		static void Load()
		{
			// Once the array is set, the table counts as cached, so later calls skip reading the
			// resource.
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/Enemy");
			staticArray = JsonMapper.ToObject<EnemyJson[]>(text).Select(x => new Enemy(x)).ToArray();
			// ToDictionary throws ArgumentException if two rows share an id.
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>Throws KeyNotFoundException for an id that is not in the table.</summary>
		public static Enemy Get(TaggedInt32<EnemyTag> id) { Load(); return staticDict[id.Get()]; }
		/// <summary>
		/// This returns the cached array itself, so any change to its slots is seen by every later
		/// caller.
		/// </summary>
		public static Enemy[] All() { Load(); return staticArray; }
	}
}
