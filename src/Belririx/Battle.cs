/*
 * Read-only master-data tables for battles, battle area types, battle event rewards, battle
 * rewards and drop tables. Each table class wraps one JSON row object and exposes its fields as
 * typed properties. Rows are loaded once per table by a private Load, which reads the whole table
 * as text through DownloadResource, parses it with LitJson into an array of row objects and caches
 * both that array and a dictionary keyed by raw id. The static Get and All methods call Load
 * first, so the first access to a table triggers its loading and later calls reuse the cache.
 */
using UnityEngine;
using System;
using LitJson;
using System.Linq;
using System.Collections.Generic;
using Util;
using Belririx.Masterdata.Reward;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Character;

namespace Belririx
{
	namespace Masterdata
	{
		namespace Battle
		{
			/// <summary>
			/// One row of the battle table as parsed by LitJson, which fills these public fields by
			/// matching their names to the JSON keys, so renaming a field changes which key it
			/// reads.
			/// </summary>
			[System.Serializable]
			internal class BattleJson
			{
				public int id;
				public string name;
				public int character;
				public int chapter;
				public int area;
				public int transition_type;
				public int act;
				public int gokigen_point;
				public int friend_reward;
				public int not_friend_reward;
			}
			
			public class Battle
			{
				/// <summary>
				/// The parsed row behind every property; properties read it on each access instead
				/// of copying values out.
				/// </summary>
				private BattleJson json;
				
				/// <summary>
				/// Null until Load runs; Load checks this field, not staticDict, to tell whether
				/// the table is already cached.
				/// </summary>
				private static Battle[] staticArray;
				private static Dictionary<int, Battle> staticDict;
				
				private Battle(BattleJson json)
				{
					this.json = json;
				}

				/// <summary>
				/// Wraps the raw int in a TaggedInt32 with BattleTag, the same tag type that Get
				/// takes, so this value can be passed straight back to Get.
				/// </summary>
				public TaggedInt32<BattleTag> Id { get { return TaggedInt32<BattleTag>.Make (json.id); } }
				
				public string Name { get { return json.name; } }
				
				/// <summary>
				/// Resolves the character through Character.Get on every read, using the stored raw
				/// id, so the row holds no character reference of its own.
				/// </summary>
				public Belririx.Masterdata.Character.Character Character { get { return Belririx.Masterdata.Character.Character.Get(TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); } }
				
				public int Chapter { get { return json.chapter; } }
				
				/// <summary>
				/// Plain int-to-enum cast: C# does not check that the value is a defined
				/// BattleAreaType member, so an unknown number passes through unchanged.
				/// </summary>
				public BattleAreaType Area { get { return (BattleAreaType)json.area; } }
				
				public TransitionType TransitionType { get { return (TransitionType)json.transition_type; } }
				
				public int Act { get { return json.act; } }
				
				public int GokigenPoint { get { return json.gokigen_point; } }
				
				public int FriendReward { get { return json.friend_reward; } }
				
				public int NotFriendReward { get { return json.not_friend_reward; } }
				
				/// <summary>
				/// Runs at most one full load while staticArray stays set: reads the table text,
				/// parses it into row objects, wraps each one, then indexes the wrapped rows by raw
				/// id. ToDictionary throws ArgumentException if two rows share an id.
				/// </summary>
				private static void Load()
				{
					if( staticArray != null ) {
						return;
					}

					var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/Battle");
					var jsonArray = JsonMapper.ToObject<BattleJson[]>(text);
					
					staticArray = jsonArray.Select(x => new Battle(x)).ToArray();
					
					staticDict = staticArray.ToDictionary(x => x.Id.Get());
				}
				
				/// <summary>
				/// Loads the table if needed, then indexes by raw id; an id with no row throws
				/// KeyNotFoundException. For example, Make(5) looks up staticDict[5].
				/// </summary>
				public static Battle Get(TaggedInt32<BattleTag> id)
				{
					Load ();
					return staticDict[id.Get()];
				}

				/// <summary>
				/// Returns the cached array itself, not a copy, so every caller gets the same
				/// instance and element changes made through it are visible to everyone.
				/// </summary>
				public static Battle[] All()
				{
					Load ();
					return staticArray;
				}
				
				public override string ToString()
				{
					return JsonMapper.ToJson(json);
				}
				
				/// <summary>
				/// Serializes the row to JSON and parses it back, giving the new Battle its own
				/// BattleJson object separate from this one's.
				/// </summary>
				public Battle Clone()
				{
					return new Battle(JsonMapper.ToObject<BattleJson>(JsonMapper.ToJson(json)));
				}
			}
			
	[System.Serializable]
	internal class BattleAreaTypeDataJson
	{
		public int id;
		public string name;
		/// <summary>
		/// Nullable, so a null or absent value in the data stays null instead of becoming 0.
		/// </summary>
		public int? special_battle_id;
		public int week;
	}
	
	public class BattleAreaTypeData
	{
		private BattleAreaTypeDataJson json;
		
		private static BattleAreaTypeData[] staticArray;
		private static Dictionary<int, BattleAreaTypeData> staticDict;
		
		private BattleAreaTypeData(BattleAreaTypeDataJson json)
		{
			this.json = json;
		}

		public TaggedInt32<BattleAreaTypeDataTag> Id { get { return TaggedInt32<BattleAreaTypeDataTag>.Make (json.id); } }
		
		public string Name { get { return json.name; } }
		
		public int? SpecialBattleId { get { return json.special_battle_id; } }
		
		public int Week { get { return json.week; } }
		
		/// <summary>
		/// Same lazy, load-once pattern as Battle.Load, using its own cache fields and text path.
		/// </summary>
		private static void Load()
		{
			if (staticArray != null)
			{
				return;
			}

			var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/BattleAreaTypeData");
			var jsonArray = JsonMapper.ToObject<BattleAreaTypeDataJson[]>(text);
			
			staticArray = jsonArray.Select(x => new BattleAreaTypeData(x)).ToArray();
			
			// Keyed by raw int id; duplicate ids make ToDictionary throw.
			staticDict = staticArray.ToDictionary(x => x.Id.Get());
		}
		
		public static BattleAreaTypeData Get(TaggedInt32<BattleAreaTypeDataTag> id)
		{
			Load();
			// Throws KeyNotFoundException for an id that is not in the table.
			return staticDict[id.Get()];
		}

		public static BattleAreaTypeData[] All()
		{
			Load();
			return staticArray;
		}
		
		public override string ToString()
		{
			return JsonMapper.ToJson(json);
		}
		
		/// <summary>
		/// Round-trips through JSON so the copy does not share its row object with this instance.
		/// </summary>
		public BattleAreaTypeData Clone()
		{
			return new BattleAreaTypeData(JsonMapper.ToObject<BattleAreaTypeDataJson>(JsonMapper.ToJson(json)));
		}
	}
	
			[System.Serializable]
			internal class BattleEventRewardJson
			{
				public int id;
				public int special_battle;
				public int point;
				public string name;
				/// <summary>
				/// The three reward fields are nullable, so a row may carry no reward; each one is
				/// null on its own when its value is missing.
				/// </summary>
				public int? reward_type;
				public int? reward_id;
				public int? reward_value;
			}
			
			public class BattleEventReward
			{
				private BattleEventRewardJson json;
				
				private static BattleEventReward[] staticArray;
				private static Dictionary<int, BattleEventReward> staticDict;
				
				private BattleEventReward(BattleEventRewardJson json)
				{
					this.json = json;
				}
				
				public TaggedInt32<BattleEventRewardTag> Id { get { return TaggedInt32<BattleEventRewardTag>.Make (json.id); } }
				
				/// <summary>
				/// Looked up through SpecialBattle.Get on every read from the stored raw id.
				/// </summary>
				public SpecialBattle SpecialBattle { get { return SpecialBattle.Get(TaggedInt32<SpecialBattleTag>.Make(json.special_battle)); } }
				
				public int Point { get { return json.point; } }
				
				public string Name { get { return json.name; } }
				
				/// <summary>
				/// Null stays null; otherwise the int is cast to RewardType without a range check,
				/// so reward_type 2 yields (RewardType)2 whether or not that member is defined.
				/// </summary>
				public RewardType? RewardType { get { return json.reward_type.HasValue ? (RewardType?)(RewardType)json.reward_type.Value : null;  } }
				
				public int? RewardId { get { return json.reward_id; } }
				
				public int? RewardValue { get { return json.reward_value; } }
				
				private static void Load()
				{
					if( staticArray != null ) {
						return;
					}

					// Loading is separate from the other tables: reading BattleEventReward does
					// not load Battle.
					var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/BattleEventReward");
					var jsonArray = JsonMapper.ToObject<BattleEventRewardJson[]>(text);
					
					staticArray = jsonArray.Select(x => new BattleEventReward(x)).ToArray();
					
					staticDict = staticArray.ToDictionary(x => x.Id.Get());
				}
				
				public static BattleEventReward Get(TaggedInt32<BattleEventRewardTag> id)
				{
					Load ();
					return staticDict[id.Get()];
				}

				public static BattleEventReward[] All()
				{
					Load ();
					return staticArray;
				}
				
				public override string ToString()
				{
					return JsonMapper.ToJson(json);
				}

				public BattleEventReward Clone()
				{
					return new BattleEventReward(JsonMapper.ToObject<BattleEventRewardJson>(JsonMapper.ToJson(json)));
				}
			}
			
			/// <summary>
			/// Row of the battle reward table; cleared, perfect_clear and the reward fields are
			/// nullable, while reward_once, reward_param and reward_name are not.
			/// </summary>
			[System.Serializable]
			internal class BattleRewardJson
			{
				public int id;
				public int stage;
				public bool reward_once;
				public bool? cleared;
				public int? perfect_clear;
				public int? reward_type;
				public int? reward_id;
				public int? reward_value;
				public int reward_param;
				public string reward_name;
			}
			
			public class BattleReward
			{
				private BattleRewardJson json;
				
				private static BattleReward[] staticArray;
				private static Dictionary<int, BattleReward> staticDict;
				
				private BattleReward(BattleRewardJson json)
				{
					this.json = json;
				}
				
				public TaggedInt32<BattleRewardTag> Id { get { return TaggedInt32<BattleRewardTag>.Make (json.id); } }
				
				/// <summary>
				/// Resolved through Stage.Get on each read from the stored raw stage id.
				/// </summary>
				public Stage Stage { get { return Stage.Get(TaggedInt32<StageTag>.Make(json.stage)); } }
				
				public bool RewardOnce { get { return json.reward_once; } }
				
				public bool? Cleared { get { return json.cleared; } }
				
				/// <summary>
				/// Same nullable enum conversion as RewardType: null gives null, and any other int,
				/// such as 1, becomes (PerfectClearType)1 with no check.
				/// </summary>
				public PerfectClearType? PerfectClear { get { return json.perfect_clear.HasValue ? (PerfectClearType?)(PerfectClearType)json.perfect_clear.Value : null;  } }
				
				public RewardType? RewardType { get { return json.reward_type.HasValue ? (RewardType?)(RewardType)json.reward_type.Value : null;  } }
				
				public int? RewardId { get { return json.reward_id; } }
				
				public int? RewardValue { get { return json.reward_value; } }
				
				public int RewardParam { get { return json.reward_param; } }
				
				public string RewardName { get { return json.reward_name; } }
				
				private static void Load()
				{
					if( staticArray != null ) {
						return;
					}

					var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/BattleReward");
					var jsonArray = JsonMapper.ToObject<BattleRewardJson[]>(text);
					
					// Keeps the rows in the order they appear in the parsed array; All returns
					// them in that order.
					staticArray = jsonArray.Select(x => new BattleReward(x)).ToArray();
					
					staticDict = staticArray.ToDictionary(x => x.Id.Get());
				}
				
				public static BattleReward Get(TaggedInt32<BattleRewardTag> id)
				{
					Load ();
					return staticDict[id.Get()];
				}

				public static BattleReward[] All()
				{
					Load ();
					return staticArray;
				}
				
				public override string ToString()
				{
					return JsonMapper.ToJson(json);
				}
				
				public BattleReward Clone()
				{
					return new BattleReward(JsonMapper.ToObject<BattleRewardJson>(JsonMapper.ToJson(json)));
				}
			}
			
			[System.Serializable]
			internal class DroptableJson
			{
				/// <summary>
				/// The row carries only an id.
				/// </summary>
				public int id;
			}

			/// <summary>
			/// A drop table: a stage names one, and its DroptableDetail rows are what may drop.
			/// </summary>
			public class Droptable
			{
				private DroptableJson json;

				private static Droptable[] staticArray;
				private static Dictionary<int, Droptable> staticDict;

				private Droptable(DroptableJson json)
				{
					this.json = json;
				}

				public TaggedInt32<DroptableTag> Id { get { return TaggedInt32<DroptableTag>.Make (json.id); } }

				/// <summary>
				/// Same load-once pattern: the table text is parsed, wrapped and indexed by id on
				/// first use.
				/// </summary>
				private static void Load()
				{
					if( staticArray != null ) {
						return;
					}

					var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Battle/Droptable");
					var jsonArray = JsonMapper.ToObject<DroptableJson[]>(text);

					staticArray = jsonArray.Select(x => new Droptable(x)).ToArray();

					staticDict = staticArray.ToDictionary(x => x.Id.Get());
				}

				/// <summary>
				/// Loads on first use; an unknown id throws KeyNotFoundException.
				/// </summary>
				public static Droptable Get(TaggedInt32<DroptableTag> id)
				{
					Load ();
					return staticDict[id.Get()];
				}

				/// <summary>
				/// Returns the shared cached array, not a copy.
				/// </summary>
				public static Droptable[] All()
				{
					Load ();
					return staticArray;
				}
			}
		}
	}
}
