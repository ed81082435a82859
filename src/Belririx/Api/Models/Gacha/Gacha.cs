/*
 * Models gacha definitions as pairs of a plain JSON class and an Object wrapper around it. A
 * GachaObject carries its consume options, timing, text, grouping and an optional chapter. It may
 * also hold a random gacha (slots with an item type, a float frequency and a reward list) and a
 * box gacha (contents with an initial and a current quantity). Each wrapper reads and writes only
 * its JSON instance, nested arrays are wrapped anew on each get, and setters convert back with
 * ToJson. FromJson and ToJson share the instance with the caller, while Clone copies it through a
 * LitJson string round trip.
 */
using System;
using System.Linq;

namespace Belririx.Api.Models.Gacha
{
    public class BoxGachaJson
    {

        public BoxGachaContentJson[] contents;
        public BoxGachaJson() { }
    }

    public class BoxGachaObject
    {

        BoxGachaJson json;
        private BoxGachaObject(){}
	    /// <summary>
	    /// contents must be non-null. Each element's ToJson result is stored, so the array holds
	    /// the elements' own JSON instances rather than copies.
	    /// </summary>
	    public BoxGachaObject( BoxGachaContentObject[] contents )
        {
		    this.json = new BoxGachaJson();
		    json.contents = contents.Select(x => x.ToJson()).ToArray();
        }

		/// <summary>
		/// Each get returns new wrappers over the stored JSON elements. Editing a returned
		/// element's properties therefore changes this box, but replacing an array slot does not.
		/// </summary>
		public BoxGachaContentObject[] Contents
		{
			get
			{
				return json.contents.Select(x => BoxGachaContentObject.FromJson(x)).ToArray();
			}
			set
			{
				json.contents = value.Select(x => x.ToJson()).ToArray();
			}
		}
		
		public static BoxGachaObject FromJson(BoxGachaJson json)
		{
			var ret = new BoxGachaObject();
			ret.json = json;
			return ret;
		}
		public BoxGachaJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		public BoxGachaObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<BoxGachaJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
    /// <summary>
    /// Both quantities are plain integers, and nothing in this class checks one against the other.
    /// </summary>
    public class BoxGachaContentJson
    {

        public Belririx.Api.Models.Reward.RewardJson reward;
        public int initial_quantity;
        public int quantity;
        public BoxGachaContentJson() { }
    }

    public class BoxGachaContentObject
    {

        BoxGachaContentJson json;
        private BoxGachaContentObject(){}
	    /// <summary>
	    /// reward must be non-null because its ToJson is called.
	    /// </summary>
	    public BoxGachaContentObject( Belririx.Api.Models.Reward.RewardObject reward, int initial_quantity, int quantity )
        {
		    this.json = new BoxGachaContentJson();
		    json.reward = reward.ToJson();
		    json.initial_quantity = initial_quantity;
		    json.quantity = quantity;
        }

		public Belririx.Api.Models.Reward.RewardObject Reward
		{
			get
			{
				return Belririx.Api.Models.Reward.RewardObject.FromJson(json.reward);
			}
			set
			{
				json.reward = value.ToJson();
			}
		}
		public int InitialQuantity
		{
			get
			{
				return json.initial_quantity;
			}
			set
			{
				json.initial_quantity = value;
			}
		}
		public int Quantity
		{
			get
			{
				return json.quantity;
			}
			set
			{
				json.quantity = value;
			}
		}
		
		public static BoxGachaContentObject FromJson(BoxGachaContentJson json)
		{
			var ret = new BoxGachaContentObject();
			ret.json = json;
			return ret;
		}
		public BoxGachaContentJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		public BoxGachaContentObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<BoxGachaContentJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
    /// <summary>
    /// Every field except consume_type is nullable, so a consume option can omit the ticket, the
    /// drawn flag or the value.
    /// </summary>
    public class ConsumeDataJson
    {

        public int consume_type;
        public int? gacha_ticket;
        public bool? already_drawn;
        public int? value;
        public ConsumeDataJson() { }
    }

    public class ConsumeDataObject
    {

        ConsumeDataJson json;
        private ConsumeDataObject(){}
	    /// <summary>
	    /// A null gacha_ticket is stored as a null id rather than dereferenced; already_drawn and
	    /// value are copied as given, null included.
	    /// </summary>
	    public ConsumeDataObject( Belririx.Masterdata.Gacha.ConsumeType consume_type, Belririx.Masterdata.Item.GachaTicket gacha_ticket, bool? already_drawn, int? value )
        {
		    this.json = new ConsumeDataJson();
		    json.consume_type = (int)consume_type;
		    json.gacha_ticket = gacha_ticket == null ? (int?)null : gacha_ticket.Id.Get();
		    json.already_drawn = already_drawn;
		    json.value = value;
        }

		public Belririx.Masterdata.Gacha.ConsumeType ConsumeType
		{
			get
			{
				return (Belririx.Masterdata.Gacha.ConsumeType)json.consume_type;
			}
			set
			{
				json.consume_type = (int)value;
			}
		}
		/// <summary>
		/// Looks up the ticket record from the stored id on each get and returns null when none is
		/// stored. The setter likewise stores null for a null ticket.
		/// </summary>
		public Belririx.Masterdata.Item.GachaTicket GachaTicket
		{
			get
			{
				return json.gacha_ticket.HasValue ? Belririx.Masterdata.Item.GachaTicket.Get(Util.TaggedInt32<Belririx.Masterdata.Item.GachaTicketTag>.Make(json.gacha_ticket.Value)) : null;
			}
			set
			{
				json.gacha_ticket = value == null ? (int?)null : value.Id.Get();
			}
		}
		public bool? AlreadyDrawn
		{
			get
			{
				return json.already_drawn;
			}
			set
			{
				json.already_drawn = value;
			}
		}
		public int? Value
		{
			get
			{
				return json.value;
			}
			set
			{
				json.value = value;
			}
		}
		
		public static ConsumeDataObject FromJson(ConsumeDataJson json)
		{
			var ret = new ConsumeDataObject();
			ret.json = json;
			return ret;
		}
		public ConsumeDataJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		public ConsumeDataObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<ConsumeDataJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
    /// <summary>
    /// Serialized gacha definition. random_gacha, box_gacha, start_at, end_at and chapter may be
    /// null, and the enum fields are stored as integers.
    /// </summary>
    public class GachaJson
    {

        public int gacha_id;
        public int gacha_type;
        public ConsumeDataJson[] consume_data_list;
        public RandomGachaJson random_gacha;
        public BoxGachaJson box_gacha;
        public DateTime? start_at;
        public DateTime? end_at;
        public string title;
        public string description;
        public int group_type;
        public int group_number;
        public int repeat_type;
        public int? chapter;
        public GachaJson() { }
    }

    public class GachaObject
    {

        GachaJson json;
        private GachaObject(){}
	    /// <summary>
	    /// consume_data_list must be non-null, since Select throws on null. random_gacha, box_gacha
	    /// and chapter may each be null and are then stored as null. The enums are saved as their
	    /// numeric values.
	    /// </summary>
	    public GachaObject( int gacha_id, Belririx.Masterdata.Gacha.GachaType gacha_type, ConsumeDataObject[] consume_data_list, RandomGachaObject random_gacha, BoxGachaObject box_gacha, DateTime? start_at, DateTime? end_at, string title, string description, Belririx.Masterdata.Gacha.GroupType group_type, int group_number, Belririx.Masterdata.Gacha.RepeatType repeat_type, Belririx.Masterdata.Scenario.Chapter chapter )
        {
		    this.json = new GachaJson();
		    json.gacha_id = gacha_id;
		    json.gacha_type = (int)gacha_type;
		    json.consume_data_list = consume_data_list.Select(x => x.ToJson()).ToArray();
		    json.random_gacha = random_gacha == null ? (RandomGachaJson)null : random_gacha.ToJson();
		    json.box_gacha = box_gacha == null ? (BoxGachaJson)null : box_gacha.ToJson();
		    json.start_at = start_at;
		    json.end_at = end_at;
		    json.title = title;
		    json.description = description;
		    json.group_type = (int)group_type;
		    json.group_number = group_number;
		    json.repeat_type = (int)repeat_type;
		    json.chapter = chapter == null ? (int?)null : chapter.Id.Get();
        }

		public int GachaId
		{
			get
			{
				return json.gacha_id;
			}
			set
			{
				json.gacha_id = value;
			}
		}
		public Belririx.Masterdata.Gacha.GachaType GachaType
		{
			get
			{
				return (Belririx.Masterdata.Gacha.GachaType)json.gacha_type;
			}
			set
			{
				json.gacha_type = (int)value;
			}
		}
		/// <summary>
		/// New wrappers over the stored elements on each get, so element edits persist but slot
		/// replacement does not.
		/// </summary>
		public ConsumeDataObject[] ConsumeDataList
		{
			get
			{
				return json.consume_data_list.Select(x => ConsumeDataObject.FromJson(x)).ToArray();
			}
			set
			{
				json.consume_data_list = value.Select(x => x.ToJson()).ToArray();
			}
		}
		/// <summary>
		/// Null passes through both ways. RandomGacha and BoxGacha are stored independently, so a
		/// definition may carry either, both or neither.
		/// </summary>
		public RandomGachaObject RandomGacha
		{
			get
			{
				return (json.random_gacha != null ? RandomGachaObject.FromJson(json.random_gacha) : null);
			}
			set
			{
				json.random_gacha = value != null ? value.ToJson() : null;
			}
		}
		public BoxGachaObject BoxGacha
		{
			get
			{
				return (json.box_gacha != null ? BoxGachaObject.FromJson(json.box_gacha) : null);
			}
			set
			{
				json.box_gacha = value != null ? value.ToJson() : null;
			}
		}
		public DateTime? StartAt
		{
			get
			{
				return json.start_at;
			}
			set
			{
				json.start_at = value;
			}
		}
		public DateTime? EndAt
		{
			get
			{
				return json.end_at;
			}
			set
			{
				json.end_at = value;
			}
		}
		public string Title
		{
			get
			{
				return json.title;
			}
			set
			{
				json.title = value;
			}
		}
		public string Description
		{
			get
			{
				return json.description;
			}
			set
			{
				json.description = value;
			}
		}
		public Belririx.Masterdata.Gacha.GroupType GroupType
		{
			get
			{
				return (Belririx.Masterdata.Gacha.GroupType)json.group_type;
			}
			set
			{
				json.group_type = (int)value;
			}
		}
		public int GroupNumber
		{
			get
			{
				return json.group_number;
			}
			set
			{
				json.group_number = value;
			}
		}
		public Belririx.Masterdata.Gacha.RepeatType RepeatType
		{
			get
			{
				return (Belririx.Masterdata.Gacha.RepeatType)json.repeat_type;
			}
			set
			{
				json.repeat_type = (int)value;
			}
		}
		/// <summary>
		/// Resolved from the stored id on each get, or null when no id is stored.
		/// </summary>
		public Belririx.Masterdata.Scenario.Chapter Chapter
		{
			get
			{
				return json.chapter.HasValue ? Belririx.Masterdata.Scenario.Chapter.Get(Util.TaggedInt32<Belririx.Masterdata.Scenario.ChapterTag>.Make(json.chapter.Value)) : null;
			}
			set
			{
				json.chapter = value == null ? (int?)null : value.Id.Get();
			}
		}
		
		/// <summary>
		/// Adopts the given instance without copying it.
		/// </summary>
		public static GachaObject FromJson(GachaJson json)
		{
			var ret = new GachaObject();
			ret.json = json;
			return ret;
		}
		public GachaJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		/// <summary>
		/// Because this is a LitJson string round trip, the nested consume data, random gacha and
		/// box gacha parts are copied too.
		/// </summary>
		public GachaObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<GachaJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
    public class RandomGachaJson
    {

        public RandomGachaFrequencyJson[] frequencies;
        public RandomGachaJson() { }
    }

    public class RandomGachaObject
    {

        RandomGachaJson json;
        private RandomGachaObject(){}
	    /// <summary>
	    /// frequencies must be non-null; each element's own JSON instance is stored.
	    /// </summary>
	    public RandomGachaObject( RandomGachaFrequencyObject[] frequencies )
        {
		    this.json = new RandomGachaJson();
		    json.frequencies = frequencies.Select(x => x.ToJson()).ToArray();
        }

		public RandomGachaFrequencyObject[] Frequencies
		{
			get
			{
				return json.frequencies.Select(x => RandomGachaFrequencyObject.FromJson(x)).ToArray();
			}
			set
			{
				json.frequencies = value.Select(x => x.ToJson()).ToArray();
			}
		}
		
		public static RandomGachaObject FromJson(RandomGachaJson json)
		{
			var ret = new RandomGachaObject();
			ret.json = json;
			return ret;
		}
		public RandomGachaJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		public RandomGachaObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<RandomGachaJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
    public class RandomGachaFrequencyJson
    {

        public int item_type;
        public float frequency;
        public Belririx.Api.Models.Reward.RewardJson[] rewards;
        public RandomGachaFrequencyJson() { }
    }

    public class RandomGachaFrequencyObject
    {

        RandomGachaFrequencyJson json;
        private RandomGachaFrequencyObject(){}
	    public RandomGachaFrequencyObject( Belririx.Masterdata.Gacha.RandomGachaItemType item_type, float frequency )
        {
		    this.json = new RandomGachaFrequencyJson();
		    json.item_type = (int)item_type;
		    json.frequency = frequency;
        }

		public Belririx.Masterdata.Gacha.RandomGachaItemType ItemType
		{
			get
			{
				return (Belririx.Masterdata.Gacha.RandomGachaItemType)json.item_type;
			}
			set
			{
				json.item_type = (int)value;
			}
		}
		/// <summary>
		/// Stored exactly as given; nothing in this class normalizes or range-checks it.
		/// </summary>
		public float Frequency
		{
			get
			{
				return json.frequency;
			}
			set
			{
				json.frequency = value;
			}
		}
		
		/// <summary>この枠から出るもの</summary>
		public Belririx.Api.Models.Reward.RewardObject[] Rewards
		{
			get
			{
				// Wraps every stored RewardJson in a new RewardObject on each call.
				return json.rewards.Select(x => Belririx.Api.Models.Reward.RewardObject.FromJson(x)).ToArray();
			}
		}
		
		public static RandomGachaFrequencyObject FromJson(RandomGachaFrequencyJson json)
		{
			var ret = new RandomGachaFrequencyObject();
			ret.json = json;
			return ret;
		}
		public RandomGachaFrequencyJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		/// <summary>
		/// Copies through a LitJson string round trip, so the reward list is detached as well.
		/// </summary>
		public RandomGachaFrequencyObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<RandomGachaFrequencyJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
}
