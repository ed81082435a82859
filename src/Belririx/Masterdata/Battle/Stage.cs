using System.Collections.Generic;
using System.Linq;
using LitJson;
using Util;
using Belririx.Masterdata.Reward;

namespace Belririx.Masterdata.Battle
{
	internal class StageJson
	{
		public int id;
		public string name;
	}

	/// <summary>
	/// One row of the Stage master table, loaded once from Belririx/Masterdata/Battle/Stage and cached.
	/// </summary>
	public class Stage
	{
		StageJson json;
		static Stage[] staticArray;
		static Dictionary<int, Stage> staticDict;

		Stage(StageJson json) { this.json = json; }

		public TaggedInt32<StageTag> Id { get { return TaggedInt32<StageTag>.Make(json.id); } }
		public string Name { get { return json.name; } }

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/Stage");
			staticArray = JsonMapper.ToObject<StageJson[]>(text).Select(x => new Stage(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>Throws KeyNotFoundException for an id that is not in the table.</summary>
		public static Stage Get(TaggedInt32<StageTag> id) { Load(); return staticDict[id.Get()]; }
		public static Stage[] All() { Load(); return staticArray; }
	}

	internal class SpecialBattleJson
	{
		public int id;
		public string name;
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

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/SpecialBattle");
			staticArray = JsonMapper.ToObject<SpecialBattleJson[]>(text).Select(x => new SpecialBattle(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>Throws KeyNotFoundException for an id that is not in the table.</summary>
		public static SpecialBattle Get(TaggedInt32<SpecialBattleTag> id) { Load(); return staticDict[id.Get()]; }
		public static SpecialBattle[] All() { Load(); return staticArray; }
	}

	internal class DroptableDetailJson
	{
		public int id;
		public int weight;
		public int reward_type;
		public string reward_id;
		public int reward_value;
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
		public int Weight { get { return json.weight; } }
		public RewardType RewardType { get { return (RewardType)json.reward_type; } }
		public string RewardId { get { return json.reward_id; } }
		public int RewardValue { get { return json.reward_value; } }

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/DroptableDetail");
			staticArray = JsonMapper.ToObject<DroptableDetailJson[]>(text).Select(x => new DroptableDetail(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>Throws KeyNotFoundException for an id that is not in the table.</summary>
		public static DroptableDetail Get(TaggedInt32<DroptableDetailTag> id) { Load(); return staticDict[id.Get()]; }
		public static DroptableDetail[] All() { Load(); return staticArray; }
	}
}
