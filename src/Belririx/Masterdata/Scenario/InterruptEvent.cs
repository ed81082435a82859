/*
 * Provides the interrupt event table, loaded from downloaded JSON on first access and cached by
 * id. Each row carries a tutorial number, a chapter number, a string Cid, a tag, and two numbers
 * exposed as SceneType values.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Masterdata.Scenario
{
	class InterruptEventJson {
		public int id;
		public int tutorial_num;
		public int chapter;
		public string cid;
		public int reason;
		public int target;
		public string tag;
	}

	public class InterruptEvent {
		InterruptEventJson json;
		static InterruptEvent[] staticArray;
		static Dictionary<int, InterruptEvent> staticDict;

		InterruptEvent(InterruptEventJson json) {
			this.json = json;
		}

		public TaggedInt32<InterruptEventTag> Id {
			get { return TaggedInt32<InterruptEventTag>.Make(json.id); }
		}

		public int TutorialNum {
			get { return json.tutorial_num; }
		}

		public int Chapter {
			// Raw int, not resolved through the Chapter table, so no lookup happens and an unknown
			// chapter does not throw here.
			get { return json.chapter; }
		}

		public string Cid {
			get { return json.cid; }
		}

		public SceneType Reason {
			// Unchecked cast; Reason and Target share the SceneType enum, so the same number means
			// the same enum value in both.
			get { return (SceneType)json.reason; }
		}

		public SceneType Target {
			get { return (SceneType)json.target; }
		}

		public string Tag {
			get { return json.tag; }
		}

		static void Load() {
			if (staticArray != null) {
				return;
			}
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/InterruptEvent");
			var tmpArray = JsonMapper.ToObject<InterruptEventJson[]>(text);
			staticArray = tmpArray.Select(x => new InterruptEvent(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		public static InterruptEvent Get(TaggedInt32<InterruptEventTag> id) {
			Load();
			return staticDict[id.Get()];
		}

		public static InterruptEvent[] All() {
			// All returns the same array instance on every call.
			Load();
			return staticArray;
		}

		public override string ToString() {
			return JsonMapper.ToJson(json);
		}

		public InterruptEvent Clone() {
			return new InterruptEvent(JsonMapper.ToObject<InterruptEventJson>(JsonMapper.ToJson(json)));
		}
	}
}
