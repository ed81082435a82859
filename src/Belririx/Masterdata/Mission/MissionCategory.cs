/*
 * Loads the mission category table once from downloaded JSON and serves rows by id or as a whole
 * array, each MissionCategory exposing its record's fields through typed properties.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Mission
{
	class MissionCategoryJson {
		public int id;
		public int mission_category_type;
		public string name;
		public int limited_flag;
	}

	public class MissionCategory {
		MissionCategoryJson json;
		static MissionCategory[] staticArray;
		static Dictionary<int, MissionCategory> staticDict;

		MissionCategory(MissionCategoryJson json) {
			this.json = json;
		}

		public TaggedInt32<MissionCategoryTag> Id {
			get { return TaggedInt32<MissionCategoryTag>.Make(json.id); }
		}

		public MissionCategoryType MissionCategoryType {
			// Plain cast with no range check, so a number outside MissionCategoryType comes back
			// as an unnamed enum value instead of failing.
			get { return (MissionCategoryType)json.mission_category_type; }
		}

		public string Name {
			get { return json.name; }
		}

		public int LimitedFlag {
			get { return json.limited_flag; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/MissionCategory");
			var tmpArray = JsonMapper.ToObject<MissionCategoryJson[]>(text);
			// staticArray is set before the dictionary is built, so if duplicate ids make
			// ToDictionary throw, the guard above still sees a loaded array on later calls.
			staticArray = tmpArray.Select(x => new MissionCategory(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static MissionCategory Get(TaggedInt32<MissionCategoryTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static MissionCategory[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public MissionCategory Clone() {
			return new MissionCategory(JsonMapper.ToObject<MissionCategoryJson>(JsonMapper.ToJson(json)));
		}
	}
}
