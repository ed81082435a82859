/*
 * Loads the table of dated terms, each pairing a MissionCategoryType with a start time, an end
 * time and an optional MissionCompleteReward, and caches it by id after the first Get or All. The
 * reward is not stored: each read of MissionCompleteReward looks it up in that table, loading the
 * table on first use.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Mission
{
	class UnlimitedMissionTermJson {
		public int id;
		public int mission_category_type;
		/// <summary>
		/// Nullable so a term can have no reward; the property below then returns null instead of
		/// calling Get.
		/// </summary>
		public int? mission_complete_reward;
		public DateTime start_at;
		public DateTime end_at;
	}

	public class UnlimitedMissionTerm {
		UnlimitedMissionTermJson json;
		static UnlimitedMissionTerm[] staticArray;
		static Dictionary<int, UnlimitedMissionTerm> staticDict;

		UnlimitedMissionTerm(UnlimitedMissionTermJson json) {
			this.json = json;
		}

		public TaggedInt32<UnlimitedMissionTermTag> Id {
			get { return TaggedInt32<UnlimitedMissionTermTag>.Make(json.id); }
		}

		public MissionCategoryType MissionCategoryType {
			get { return (MissionCategoryType)json.mission_category_type; }
		}

		public MissionCompleteReward MissionCompleteReward {
			// E.g. mission_complete_reward 5 resolves to MissionCompleteReward.Get(5), which
			// throws KeyNotFoundException if that table has no row 5.
			get { return (json.mission_complete_reward != null) ? Belririx.Masterdata.Mission.MissionCompleteReward.Get(TaggedInt32<MissionCompleteRewardTag>.Make(json.mission_complete_reward.Value)) : null; }
		}

		public DateTime StartAt {
			// Returned exactly as parsed; no comparison with the current time is made here.
			get { return json.start_at; }
		}

		public DateTime EndAt {
			get { return json.end_at; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/UnlimitedMissionTerm");
			var tmpArray = JsonMapper.ToObject<UnlimitedMissionTermJson[]>(text);
			staticArray = tmpArray.Select(x => new UnlimitedMissionTerm(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static UnlimitedMissionTerm Get(TaggedInt32<UnlimitedMissionTermTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static UnlimitedMissionTerm[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public UnlimitedMissionTerm Clone() {
			return new UnlimitedMissionTerm(JsonMapper.ToObject<UnlimitedMissionTermJson>(JsonMapper.ToJson(json)));
		}
	}
}
