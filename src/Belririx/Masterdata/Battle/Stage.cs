/*
 * Holds three master tables, stages, special battles and drop-table entries, each built the same
 * way. On the first Get or All, Load reads the table's text through DownloadResource, LitJson maps
 * it to an array of raw rows, and each row is wrapped and kept in a static array in file order and
 * in a dictionary keyed by id. Later calls reuse that cache for the life of the process.
 * Properties read the raw row. The ones that name another table (Battle, Enemy, Droptable) look
 * that row up through the other table's Get on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Util;
using Belririx.Masterdata.Reward;

namespace Belririx.Masterdata.Battle
{
	/// <summary>
	/// The raw row as LitJson fills it, matched by name, so each field name must equal its JSON
	/// key.
	/// </summary>
	internal class StageJson
	{
		public int id;
		public string name;
		public int battle;
		public int stage_number;
		public int enemy;
		public int droptable;
		public string bgm_name;
		public string scenario_tag;
	}

	/// <summary>
	/// One row of the Stage master table, loaded once from Belririx/Masterdata/Battle/Stage and cached.
	/// </summary>
	public class Stage
	{
		/// <summary>
		/// The row this object wraps; every property reads from it, so nothing is converted up
		/// front.
		/// </summary>
		StageJson json;
		/// <summary>
		/// Load fills this and the dictionary together, and a non-null array is the sign that the
		/// table is already loaded.
		/// </summary>
		static Stage[] staticArray;
		static Dictionary<int, Stage> staticDict;

		Stage(StageJson json) { this.json = json; }

		/// <summary>
		/// Rebuilt from the raw int on each read; Get looks rows up by that same int.
		/// </summary>
		public TaggedInt32<StageTag> Id { get { return TaggedInt32<StageTag>.Make(json.id); } }
		public string Name { get { return json.name; } }
		/// <summary>The battle this stage belongs to; its stages are fought in StageNumber order from 1.</summary>
		public Battle Battle { get { return Battle.Get(TaggedInt32<BattleTag>.Make(json.battle)); } }
		public int StageNumber { get { return json.stage_number; } }
		public Enemy Enemy { get { return Enemy.Get(TaggedInt32<EnemyTag>.Make(json.enemy)); } }
		public Droptable Droptable { get { return Droptable.Get(TaggedInt32<DroptableTag>.Make(json.droptable)); } }
		public string BgmName { get { return json.bgm_name; } }
		/// <summary>Tag of the scenario played after this stage is cleared; null for none.</summary>
		public string ScenarioTag { get { return json.scenario_tag; } }

		static void Load()
		{
			// Keeps the read to once, since both Get and All call Load first.
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/Stage");
			staticArray = JsonMapper.ToObject<StageJson[]>(text).Select(x => new Stage(x)).ToArray();
			// ToDictionary throws ArgumentException when two rows share an id, so ids must be
			// unique within the table.
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>
		/// An id missing from the table throws KeyNotFoundException from the dictionary indexer.
		/// </summary>
		public static Stage Get(TaggedInt32<StageTag> id) { Load(); return staticDict[id.Get()]; }
		/// <summary>
		/// Hands out the cached array itself, in table order, so writing into it changes what later
		/// calls see.
		/// </summary>
		public static Stage[] All() { Load(); return staticArray; }
	}

	internal class SpecialBattleJson
	{
		public int id;
		public string name;
		/// <summary>
		/// Nullable, so a row may carry no start or end date.
		/// </summary>
		public DateTime? start_date;
		public DateTime? end_date;
	}

	/// <summary>
	/// One row of the SpecialBattle master table, loaded once from Belririx/Masterdata/Battle/SpecialBattle and cached.
	/// </summary>
	public class SpecialBattle
	{
		SpecialBattleJson json;
		static SpecialBattle[] staticArray;
		static Dictionary<int, SpecialBattle> staticDict;

		SpecialBattle(SpecialBattleJson json) { this.json = json; }

		public TaggedInt32<SpecialBattleTag> Id { get { return TaggedInt32<SpecialBattleTag>.Make(json.id); } }
		public string Name { get { return json.name; } }
		public DateTime? StartDate { get { return json.start_date; } }
		public DateTime? EndDate { get { return json.end_date; } }

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/SpecialBattle");
			staticArray = JsonMapper.ToObject<SpecialBattleJson[]>(text).Select(x => new SpecialBattle(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static SpecialBattle Get(TaggedInt32<SpecialBattleTag> id) { Load(); return staticDict[id.Get()]; }
		public static SpecialBattle[] All() { Load(); return staticArray; }
	}

	internal class DroptableDetailJson
	{
		public int id;
		public int droptable;
		public int weight;
		public int? reward_type;
		public int? reward_id;
		public int? reward_value;
	}

	/// <summary>
	/// One row of the DroptableDetail master table, loaded once from Belririx/Masterdata/Battle/DroptableDetail and cached.
	/// </summary>
	public class DroptableDetail
	{
		DroptableDetailJson json;
		static DroptableDetail[] staticArray;
		static Dictionary<int, DroptableDetail> staticDict;

		DroptableDetail(DroptableDetailJson json) { this.json = json; }

		public TaggedInt32<DroptableDetailTag> Id { get { return TaggedInt32<DroptableDetailTag>.Make(json.id); } }
		/// <summary>The drop table this row is one entry of.</summary>
		public Droptable Droptable { get { return Droptable.Get(TaggedInt32<DroptableTag>.Make(json.droptable)); } }
		public int Weight { get { return json.weight; } }
		/// <summary>
		/// A null reward_type stays null; any other int is cast as it stands, e.g. 2 gives
		/// (RewardType)2 whether or not that value is named.
		/// </summary>
		public RewardType? RewardType { get { return json.reward_type.HasValue ? (RewardType?)(RewardType)json.reward_type.Value : null; } }
		public int? RewardId { get { return json.reward_id; } }
		public int? RewardValue { get { return json.reward_value; } }

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/DroptableDetail");
			staticArray = JsonMapper.ToObject<DroptableDetailJson[]>(text).Select(x => new DroptableDetail(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static DroptableDetail Get(TaggedInt32<DroptableDetailTag> id) { Load(); return staticDict[id.Get()]; }
		public static DroptableDetail[] All() { Load(); return staticArray; }
	}
}
