/*
 * Lazily loads the mission type table from downloaded JSON into a static array and an id-keyed
 * dictionary, returning shared MissionType wrappers for each row.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Mission
{
	class MissionTypeJson {
		public int id;
		public string name;
		public int limited_flag;
	}

	public class MissionType {
		MissionTypeJson json;
		static MissionType[] staticArray;
		static Dictionary<int, MissionType> staticDict;

		MissionType(MissionTypeJson json) {
			this.json = json;
		}

		public TaggedInt32<MissionTypeTag> Id {
			get { return TaggedInt32<MissionTypeTag>.Make(json.id); }
		}

		public string Name {
			get { return json.name; }
		}

		public int LimitedFlag {
			// Returned as stored; no meaning is attached to the number here.
			get { return json.limited_flag; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/MissionType");
			var tmpArray = JsonMapper.ToObject<MissionTypeJson[]>(text);
			staticArray = tmpArray.Select(x => new MissionType(x)).ToArray();
			// Duplicate ids make ToDictionary throw ArgumentException, so each id must occur once
			// in the data.
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static MissionType Get(TaggedInt32<MissionTypeTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static MissionType[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			// Serializes the backing record, so the text uses the data's snake_case keys rather
			// than the property names.
			return JsonMapper.ToJson(json);
		}

		public MissionType Clone() {
			return new MissionType(JsonMapper.ToObject<MissionTypeJson>(JsonMapper.ToJson(json)));
		}
	}
}
