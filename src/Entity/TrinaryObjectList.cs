/*
 * Holds TrinaryObject records in memory, looked up by unique id or by equipped clan, and saves or
 * loads the whole list through Storage under one fixed name.
 */
using System;
using System.Collections.Generic;
using Belririx.Api.Models;
using Belririx.Api.Models.Trinary;
using Belririx.Api.Models.Clan;
using System.Linq;

namespace Entity {
	public class TrinaryObjectList {
		private List<TrinaryObject> list = new List<TrinaryObject>();

		public TrinaryObjectList() {

		}

		public int Count {
			get { return list.Count; }
		}
		public void Add(TrinaryObject data) {
			list.Add(data);
		}

		public TrinaryObject this[int index] {
			get {
				return list[index];
			}
		}	

		/// <summary>
		/// First throws when no record has this id, unlike AtClanObject, which returns null when
		/// nothing matches.
		/// </summary>
		public TrinaryObject At(string uniqueId) {
			return list.First(x => x.UniqueId == uniqueId);
		}
		public TrinaryObject AtClanObject(ClanObject clanObject) {
			return list.FirstOrDefault(x => x.EquippedClanUniqueId == clanObject.UniqueId);
		}

		public void ForEach(Action<TrinaryObject> f) {
			list.ForEach(f);
		}


		private string GetFilename() {
			return "trinary_object_list";
		}

		public void LoadState() {
			// Load replaces the list field itself through the out parameter.
			Storage.Load(GetFilename(), out list);
		}
		public void SaveState() {
			Storage.Save(GetFilename(), list);
		}
	}
}
