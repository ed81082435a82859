/*
 * Holds reward rows, each a set number plus an optional reward type and id and a reward value,
 * read lazily from downloaded JSON and cached by id. UnlimitedMissionTerm looks rows up here
 * through Get.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Mission
{
	class MissionCompleteRewardJson {
		public int id;
		public int set_id;
		public int? reward_type;
		public int? reward_id;
		public int reward_value;
	}

	public class MissionCompleteReward {
		MissionCompleteRewardJson json;
		static MissionCompleteReward[] staticArray;
		static Dictionary<int, MissionCompleteReward> staticDict;

		MissionCompleteReward(MissionCompleteRewardJson json) {
			this.json = json;
		}

		public TaggedInt32<MissionCompleteRewardTag> Id {
			get { return TaggedInt32<MissionCompleteRewardTag>.Make(json.id); }
		}

		public int SetId {
			get { return json.set_id; }
		}

		public Belririx.Masterdata.Reward.RewardType? RewardType {
			// A null reward_type stays null; any other number, e.g. 2, becomes (RewardType)2
			// whether or not the enum names it.
			get { return (json.reward_type != null) ? (Belririx.Masterdata.Reward.RewardType?)(int?)json.reward_type : null; }
		}

		public int? RewardId {
			get { return json.reward_id; }
		}

		public int RewardValue {
			get { return json.reward_value; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/MissionCompleteReward");
			var tmpArray = JsonMapper.ToObject<MissionCompleteRewardJson[]>(text);
			staticArray = tmpArray.Select(x => new MissionCompleteReward(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static MissionCompleteReward Get(TaggedInt32<MissionCompleteRewardTag> id) {
			Load();
			// The Dictionary indexer throws KeyNotFoundException for an unknown id instead of
			// returning null.
			return staticDict[id.Get()];
		}

		public static MissionCompleteReward[] All() {
			Load();
			// Returns the cached array itself, so writing into it changes what every later All
			// call sees.
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public MissionCompleteReward Clone() {
			return new MissionCompleteReward(JsonMapper.ToObject<MissionCompleteRewardJson>(JsonMapper.ToJson(json)));
		}
	}
}
