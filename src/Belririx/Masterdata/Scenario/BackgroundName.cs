/*
 * Keeps the background name table, loaded once from downloaded JSON, and maps each id to a pair of
 * strings: a file name and a display name.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Scenario
{
	class BackgroundNameJson {
		public int id;
		public string file_name;
		public string display_name;
	}

	public class BackgroundName {
		BackgroundNameJson json;
		static BackgroundName[] staticArray;
		static Dictionary<int, BackgroundName> staticDict;

		BackgroundName(BackgroundNameJson json) {
			this.json = json;
		}

		public TaggedInt32<BackgroundNameTag> Id {
			get { return TaggedInt32<BackgroundNameTag>.Make(json.id); }
		}

		public string FileName {
			// Returned as stored; nothing here checks that a file with this name exists.
			get { return json.file_name; }
		}

		public string DisplayName {
			get { return json.display_name; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/BackgroundName");
			var tmpArray = JsonMapper.ToObject<BackgroundNameJson[]>(text);
			// Wrappers are built in the data's order, so All returns rows in the order they appear
			// in the text, not sorted by id.
			staticArray = tmpArray.Select(x => new BackgroundName(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static BackgroundName Get(TaggedInt32<BackgroundNameTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static BackgroundName[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public BackgroundName Clone() {
			return new BackgroundName(JsonMapper.ToObject<BackgroundNameJson>(JsonMapper.ToJson(json)));
		}
	}
}
