/*
 * Caches the loading screen table from downloaded JSON. Each row pairs a Reason and a Target
 * SceneType with a tag and a detail type string, and rows are served by id or as the whole table.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Scenario
{
	class LoadingScreenJson {
		public int id;
		public int reason;
		public int target;
		public string tag;
		/// <summary>
		/// Kept as a plain string; this class does no lookup by this value.
		/// </summary>
		public string detail_type;
	}

	public class LoadingScreen {
		LoadingScreenJson json;
		static LoadingScreen[] staticArray;
		static Dictionary<int, LoadingScreen> staticDict;

		LoadingScreen(LoadingScreenJson json) {
			this.json = json;
		}

		public TaggedInt32<LoadingScreenTag> Id {
			get { return TaggedInt32<LoadingScreenTag>.Make(json.id); }
		}

		public SceneType Reason {
			// Unchecked cast, so any stored number becomes a SceneType even if the enum has no
			// member for it.
			get { return (SceneType)json.reason; }
		}

		public SceneType Target {
			get { return (SceneType)json.target; }
		}

		public string Tag {
			get { return json.tag; }
		}

		public string DetailType {
			get { return json.detail_type; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/LoadingScreen");
			var tmpArray = JsonMapper.ToObject<LoadingScreenJson[]>(text);
			staticArray = tmpArray.Select(x => new LoadingScreen(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static LoadingScreen Get(TaggedInt32<LoadingScreenTag> id) {
			Load();
			// Throws KeyNotFoundException for an id the table lacks.
			return staticDict[id.Get()];
		}

		public static LoadingScreen[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public LoadingScreen Clone() {
			return new LoadingScreen(JsonMapper.ToObject<LoadingScreenJson>(JsonMapper.ToJson(json)));
		}
	}
}
