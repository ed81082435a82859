/*
 * Wraps each row of the mission master table in a read-only Mission. Rows are parsed from
 * downloaded JSON text on the first call to Get or All, then kept in a static array and an
 * id-keyed dictionary. Related rows are looked up on each access rather than stored:
 * MissionCondition goes through that table's own Get, and NextMission goes back through this
 * class's Get.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Mission
{
	public class Mission {
		MissionJson json;
		static Mission[] staticArray;
		static Dictionary<int, Mission> staticDict;

		Mission(MissionJson json) {
			this.json = json;
		}

		public TaggedInt32<MissionTag> Id {
			get { return TaggedInt32<MissionTag>.Make(json.id); }
		}

		public MissionCondition MissionCondition {
			get { return Belririx.Masterdata.Mission.MissionCondition.Get(TaggedInt32<MissionConditionTag>.Make(json.mission_condition)); }
		}

		public int? TargetId {
			get { return json.target_id; }
		}

		public int NeedValue {
			get { return json.need_value; }
		}

		public Mission NextMission {
			// Null when next_mission is absent; otherwise an id with no matching mission throws
			// KeyNotFoundException from the dictionary lookup.
			get { return json.next_mission.HasValue ? Get(TaggedInt32<MissionTag>.Make(json.next_mission.Value)) : null; }
		}

		public Belririx.Masterdata.Reward.RewardType? RewardType {
			get { return (json.reward_type != null) ? (Belririx.Masterdata.Reward.RewardType?)(int?)json.reward_type : null; }
		}

		public int? RewardId {
			get { return json.reward_id; }
		}

		public int RewardValue {
			get { return json.reward_value; }
		}

		public string Description {
			get { return json.description; }
		}

		static void Load() {
			// Cache guard: once the array is set, the file is never read again.
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/Mission");
			var tmpArray = JsonMapper.ToObject<MissionJson[]>(text);
			staticArray = tmpArray.Select(x => new Mission(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static Mission Get(TaggedInt32<MissionTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static Mission[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public Mission Clone() {
			return new Mission(JsonMapper.ToObject<MissionJson>(JsonMapper.ToJson(json)));
		}
	}
}
