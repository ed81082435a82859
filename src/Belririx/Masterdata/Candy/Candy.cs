/*
 * Holds the Candy master table. On the first Get or All, Load reads its text through
 * DownloadResource, LitJson maps it to raw rows, and each wrapped row is cached in a static array
 * and in a dictionary keyed by id for later calls.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Util;

namespace Belririx.Masterdata.Candy
{
	internal class CandyJson
	{
		public int id;
		public string name;
	}

	/// <summary>
	/// One row of the Candy master table, loaded once from Belririx/Masterdata/Candy/Candy and cached.
	/// </summary>
	public class Candy
	{
		CandyJson json;
		static Candy[] staticArray;
		static Dictionary<int, Candy> staticDict;

		Candy(CandyJson json) { this.json = json; }

		public TaggedInt32<CandyTag> Id { get { return TaggedInt32<CandyTag>.Make(json.id); } }
		public string Name { get { return json.name; } }

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Candy/Candy");
			staticArray = JsonMapper.ToObject<CandyJson[]>(text).Select(x => new Candy(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>
		/// An id that is not in the table throws KeyNotFoundException.
		/// </summary>
		public static Candy Get(TaggedInt32<CandyTag> id) { Load(); return staticDict[id.Get()]; }
		public static Candy[] All() { Load(); return staticArray; }
	}
}
