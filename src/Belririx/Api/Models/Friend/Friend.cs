/*
 * Holds a player's profile data: name, level, sign-in time, status, favorite character, clans,
 * support clan, damage record and comment. Every property reads and writes a single
 * FriendPlayerJson. The status is kept as its numeric value and the favorite character as its
 * master-data id, and both are rebuilt on each get. Clans are stored as ClanJson and rewrapped
 * with ClanObject.FromJson on each get. FromJson and ToJson share the backing instance with the
 * caller, while Clone detaches it through a LitJson round trip.
 */
using System;
using System.Linq;

namespace Belririx.Api.Models.Friend
{
    public class FriendPlayerJson
    {
        public string player_id;
        public string name;
        public string short_number;
        public int level;
        public DateTime last_signed_in_at;
        public int status;
        public int favorite_character;
        public Belririx.Api.Models.Clan.ClanJson[] clans;
        public Belririx.Api.Models.Clan.ClanJson support_clan;
        public int max_kizunatack_damage;
        public string comment;
        public bool reached_max_friends;
        public FriendPlayerJson() { }
    }
	
    public class FriendPlayerObject
    {

        FriendPlayerJson json;
        private FriendPlayerObject(){}
	    /// <summary>
	    /// clans and favorite_character must be non-null: Select throws ArgumentNullException on a
	    /// null array, and favorite_character.Id is dereferenced. Only support_clan may be null,
	    /// and it is stored as null.
	    /// </summary>
	    public FriendPlayerObject( string player_id, string name, string short_number, int level, DateTime last_signed_in_at, Belririx.Masterdata.Friend.Status status, Belririx.Masterdata.Character.Character favorite_character, Belririx.Api.Models.Clan.ClanObject[] clans, Belririx.Api.Models.Clan.ClanObject support_clan, int max_kizunatack_damage, string comment, bool reached_max_friends )
        {
		    this.json = new FriendPlayerJson();
		    json.player_id = player_id;
		    json.name = name;
		    json.short_number = short_number;
		    json.level = level;
		    json.last_signed_in_at = last_signed_in_at;
		    json.status = (int)status;
		    json.favorite_character = favorite_character.Id.Get();
		    json.clans = clans.Select(x => x.ToJson()).ToArray();
		    json.support_clan = support_clan != null ? support_clan.ToJson() : null;
		    json.max_kizunatack_damage = max_kizunatack_damage;
		    json.comment = comment;
		    json.reached_max_friends = reached_max_friends;
        }

		public string PlayerId
		{
			get
			{
				return json.player_id;
			}
			set
			{
				json.player_id = value;
			}
		}
		public string Name
		{
			get
			{
				return json.name;
			}
			set
			{
				json.name = value;
			}
		}
		public string ShortNumber
		{
			get
			{
				return json.short_number;
			}
			set
			{
				json.short_number = value;
			}
		}
		public int Level
		{
			get
			{
				return json.level;
			}
			set
			{
				json.level = value;
			}
		}
		public DateTime LastSignedInAt
		{
			get
			{
				return json.last_signed_in_at;
			}
			set
			{
				json.last_signed_in_at = value;
			}
		}
		/// <summary>
		/// The cast from int accepts any stored number, including one with no named Status member.
		/// </summary>
		public Belririx.Masterdata.Friend.Status Status
		{
			get
			{
				return (Belririx.Masterdata.Friend.Status)json.status;
			}
			set
			{
				json.status = (int)value;
			}
		}
		public Belririx.Masterdata.Character.Character FavoriteCharacter
		{
			get
			{
				return Belririx.Masterdata.Character.Character.Get(Util.TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.favorite_character));
			}
			set
			{
				json.favorite_character = value.Id.Get();
			}
		}
		/// <summary>
		/// Builds a new array on every get, so replacing a slot of the returned array leaves the
		/// stored list unchanged. Assign a whole array through the setter instead.
		/// </summary>
		public Belririx.Api.Models.Clan.ClanObject[] Clans
		{
			get
			{
				return json.clans.Select(x => Belririx.Api.Models.Clan.ClanObject.FromJson(x)).ToArray();
			}
			set
			{
				json.clans = value.Select(x => x.ToJson()).ToArray();
			}
		}
		/// <summary>
		/// Null passes through in both directions.
		/// </summary>
		public Belririx.Api.Models.Clan.ClanObject SupportClan
		{
			get
			{
				return (json.support_clan != null ? Belririx.Api.Models.Clan.ClanObject.FromJson(json.support_clan) : null);
			}
			set
			{
				json.support_clan = value != null ? value.ToJson() : null;
			}
		}
		public int MaxKizunatackDamage
		{
			get
			{
				return json.max_kizunatack_damage;
			}
			set
			{
				json.max_kizunatack_damage = value;
			}
		}
		public string Comment
		{
			get
			{
				return json.comment;
			}
			set
			{
				json.comment = value;
			}
		}
		public bool ReachedMaxFriends
		{
			get
			{
				return json.reached_max_friends;
			}
			set
			{
				json.reached_max_friends = value;
			}
		}
		
		/// <summary>
		/// Adopts the given instance without copying it.
		/// </summary>
		public static FriendPlayerObject FromJson(FriendPlayerJson json)
		{
			var ret = new FriendPlayerObject();
			ret.json = json;
			return ret;
		}
		public FriendPlayerJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		/// <summary>
		/// Serializes to a JSON string and parses it back, giving a copy that shares no objects
		/// with this one.
		/// </summary>
		public FriendPlayerObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<FriendPlayerJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
    
}
