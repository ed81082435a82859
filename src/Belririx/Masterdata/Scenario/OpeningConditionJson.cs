/*
 * Declares only the record shape for opening condition rows; its nullable members let a row leave
 * them absent.
 */
using System;

namespace Belririx.Masterdata.Scenario
{
	class OpeningConditionJson {
		public int id;
		public int scenario;
		public int opening_condition_type;
		public int? item;
		public int? already_read_scenario;
		public string player_flag;
		public string character_flag;
		public int? battle;
		public int? comparer_type;
		public int? comparer_value;
		public DateTime? comparer_datetime;
	}
}
