/*
 * Loads the loading detail table once from downloaded JSON and caches it. Each row gives a type
 * string, a chapter range from ChapterLow to ChapterMax, and character, picture and tips strings.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Scenario
{
	class LoadingDetailJson {
		public int id;
		/// <summary>
		/// Named Type, unlike its snake_case neighbours; LitJson fills fields by member name, so
		/// the data's key must be spelled Type too.
		/// </summary>
		public string Type;
		public int chapter_low;
		public int chapter_max;
		public string character;
		public string picture;
		public string tips;
	}

	public class LoadingDetail {
		LoadingDetailJson json;
		static LoadingDetail[] staticArray;
		static Dictionary<int, LoadingDetail> staticDict;

		LoadingDetail(LoadingDetailJson json) {
			this.json = json;
		}

		public TaggedInt32<LoadingDetailTag> Id {
			get { return TaggedInt32<LoadingDetailTag>.Make(json.id); }
		}

		public string Type {
			get { return json.Type; }
		}

		public int ChapterLow {
			get { return json.chapter_low; }
		}

		/// <summary>
		/// Both bounds are returned as stored; nothing here keeps ChapterLow at or below
		/// ChapterMax.
		/// </summary>
		public int ChapterMax {
			get { return json.chapter_max; }
		}

		public string Character {
			get { return json.character; }
		}

		public string Picture {
			get { return json.picture; }
		}

		public string Tips {
			get { return json.tips; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/LoadingDetail");
			var tmpArray = JsonMapper.ToObject<LoadingDetailJson[]>(text);
			staticArray = tmpArray.Select(x => new LoadingDetail(x)).ToArray();
			// Each id must be unique, or ToDictionary throws ArgumentException while loading.
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static LoadingDetail Get(TaggedInt32<LoadingDetailTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static LoadingDetail[] All() {
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public LoadingDetail Clone() {
			return new LoadingDetail(JsonMapper.ToObject<LoadingDetailJson>(JsonMapper.ToJson(json)));
		}
	}
}
