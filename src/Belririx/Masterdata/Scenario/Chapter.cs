/*
 * Caches the chapter table from downloaded JSON and serves each Chapter, which carries only an id
 * and a name, by id or as one array.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Scenario
{
	class ChapterJson {
		public int id;
		public string name;
	}

	public class Chapter {
		ChapterJson json;
		static Chapter[] staticArray;
		static Dictionary<int, Chapter> staticDict;

		Chapter(ChapterJson json) {
			this.json = json;
		}

		public TaggedInt32<ChapterTag> Id {
			get { return TaggedInt32<ChapterTag>.Make(json.id); }
		}

		public string Name {
			get { return json.name; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/Chapter");
			var tmpArray = JsonMapper.ToObject<ChapterJson[]>(text);
			staticArray = tmpArray.Select(x => new Chapter(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static Chapter Get(TaggedInt32<ChapterTag> id) {
			Load();
			// id.Get() unwraps the tagged id to the plain int key that Load built the dictionary
			// with.
			return staticDict[id.Get()];
		}

		public static Chapter[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public Chapter Clone() {
			// Round-trips the record through JSON to get an independent copy.
			return new Chapter(JsonMapper.ToObject<ChapterJson>(JsonMapper.ToJson(json)));
		}
	}
}
