/*
 * Caches the mission condition table, parsed from downloaded JSON on first use, and answers
 * lookups by id. Mission.MissionCondition resolves its condition id through Get here, so reading
 * that property triggers this load.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Mission
{
	class MissionConditionJson {
		public int id;
		public int mission_condition_type;
		public string name;
		public string description;
	}

	public class MissionCondition {
		MissionConditionJson json;
		static MissionCondition[] staticArray;
		static Dictionary<int, MissionCondition> staticDict;

		MissionCondition(MissionConditionJson json) {
			this.json = json;
		}

		public TaggedInt32<MissionConditionTag> Id {
			get { return TaggedInt32<MissionConditionTag>.Make(json.id); }
		}

		public MissionConditionType MissionConditionType {
			// Cast without validation; unknown numbers pass through as unnamed
			// MissionConditionType values.
			get { return (MissionConditionType)json.mission_condition_type; }
		}

		public string Name {
			get { return json.name; }
		}

		public string Description {
			get { return json.description; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/MissionCondition");
			var tmpArray = JsonMapper.ToObject<MissionConditionJson[]>(text);
			staticArray = tmpArray.Select(x => new MissionCondition(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static MissionCondition Get(TaggedInt32<MissionConditionTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static MissionCondition[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public MissionCondition Clone() {
			// Deep copy made by serializing the record and parsing it back; the copy is a new
			// object outside the cache, so Get never returns it.
			return new MissionCondition(JsonMapper.ToObject<MissionConditionJson>(JsonMapper.ToJson(json)));
		}
	}
}
