/*
 * Wraps two master tables, Character and LevelStatus, as read-only objects. Each class parses its
 * JSON text from DownloadResource with LitJson the first time any static accessor runs, then keeps
 * both an array and an id dictionary in static fields for the rest of the run. LevelStatus refers
 * to characters only by int and resolves them through Character.Get, so reading
 * LevelStatus.Character can load the Character table on demand. Nothing ever clears the caches.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Util;

namespace Belririx.Masterdata.Character
{
	/// <summary>
	/// LitJson fills these fields by matching JSON keys to field names, so each field name must
	/// equal its key. Age, birthday and the other profile values stay strings and are shown as
	/// text.
	/// </summary>
	internal class CharacterJson
	{
		public int id;
		public string cid;
		public string name;
		public string fullname;
		public string alphabet_fullname;
		public string chat_name;
		public string age;
		public string birthday;
		public string height_weight;
		public string bwh;
		public string hobby;
		public string skill;
		public string other;
	}

	/// <summary>
	/// One row of the Character master table, loaded once from Belririx/Masterdata/Character/Character and cached.
	/// </summary>
	public class Character
	{
		CharacterJson json;
		/// <summary>
		/// A null staticArray means the table is not loaded yet. Every accessor checks it through
		/// Load before touching staticDict.
		/// </summary>
		static Character[] staticArray;
		static Dictionary<int, Character> staticDict;

		Character(CharacterJson json) { this.json = json; }

		public TaggedInt32<CharacterTag> Id { get { return TaggedInt32<CharacterTag>.Make(json.id); } }
		public string Cid { get { return json.cid; } }
		public string Name { get { return json.name; } }
		public string Fullname { get { return json.fullname; } }
		public string AlphabetFullname { get { return json.alphabet_fullname; } }
		public string ChatName { get { return json.chat_name; } }
		public string Age { get { return json.age; } }
		public string Birthday { get { return json.birthday; } }
		public string HeightWeight { get { return json.height_weight; } }
		public string Bwh { get { return json.bwh; } }
		public string Hobby { get { return json.hobby; } }
		public string Skill { get { return json.skill; } }
		public string Other { get { return json.other; } }

		static void Load()
		{
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Character/Character");
			// Each JSON row is wrapped once here, so all callers share the same Character objects.
			staticArray = JsonMapper.ToObject<CharacterJson[]>(text).Select(x => new Character(x)).ToArray();
			// Two rows with the same id make ToDictionary throw ArgumentException.
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>Throws KeyNotFoundException for an id that is not in the table.</summary>
		public static Character Get(TaggedInt32<CharacterTag> id) { Load(); return staticDict[id.Get()]; }
		/// <summary>
		/// Returns the cached array itself rather than a copy, so a caller that writes into it
		/// changes what every later All and GetByCid call sees.
		/// </summary>
		public static Character[] All() { Load(); return staticArray; }

		/// <summary>
		/// Scans rows in table order. First throws InvalidOperationException when no row matches,
		/// and when several rows share the cid the earliest one wins. GetbyName works the same way
		/// on Name.
		/// </summary>
		public static Character GetByCid(string cid) { return All().First(x => x.Cid == cid); }
		public static Character GetbyName(string name) { return All().First(x => x.Name == name); }
	}

	internal class LevelStatusJson
	{
		public int id;
		public int character;
		public int level;
	}

	/// <summary>
	/// One row of the LevelStatus master table, loaded once from Belririx/Masterdata/Character/LevelStatus and cached.
	/// </summary>
	public class LevelStatus
	{
		LevelStatusJson json;
		static LevelStatus[] staticArray;
		static Dictionary<int, LevelStatus> staticDict;

		LevelStatus(LevelStatusJson json) { this.json = json; }

		public TaggedInt32<LevelStatusTag> Id { get { return TaggedInt32<LevelStatusTag>.Make(json.id); } }
		/// <summary>
		/// The character is looked up on every read, not when the table loads. An id that is
		/// missing from Character therefore throws KeyNotFoundException only when this property is
		/// read.
		/// </summary>
		public Character Character { get { return Character.Get(TaggedInt32<CharacterTag>.Make(json.character)); } }
		public int Level { get { return json.level; } }

		static void Load()
		{
			// Uses the same lazy, load-once pattern as Character.Load, with its own static cache.
			if (staticArray != null) return;
			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Character/LevelStatus");
			staticArray = JsonMapper.ToObject<LevelStatusJson[]>(text).Select(x => new LevelStatus(x)).ToArray();
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}

		/// <summary>Throws KeyNotFoundException for an id that is not in the table.</summary>
		public static LevelStatus Get(TaggedInt32<LevelStatusTag> id) { Load(); return staticDict[id.Get()]; }
		public static LevelStatus[] All() { Load(); return staticArray; }
	}
}
