/*
 * Holds one mail entry as a MailJson record and offers typed properties over its fields. The
 * record is both the storage and the form LitJson serializes. Most properties pass values straight
 * through. The reward is kept as a RewardJson and wrapped or unwrapped on each access. FromJson
 * and ToJson hand the same record in and out by reference, and only Clone makes a separate record.
 */
using Belririx.Api.Models.Mail;
using Belririx.Api.Models.Reward;
using System;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Reward;
using LitJson;

namespace Belririx.Api.Models.Mail
{

    /// <summary>
    /// Field names match the JSON keys. The nullable fields stay null when the value is absent, and
    /// only created_at must always have a value.
    /// </summary>
    public class MailJson
    {
	    public string unique_id;
	    public RewardJson reward;
	    public string title;
	    public string description;
	    public DateTime? received_at;
	    public int? loginbonus_reward;	// loginbonus関連のメールの場合にのみ付与されます
	    public DateTime? receive_limit_date;
	    public DateTime created_at;
    }

    public class MailObject
	{
		private MailJson json; // bless C#, don't have to write getter/setter for this
		private MailObject () {}

        public MailObject (
		    string unique_id, 
		    RewardObject reward, 
		    string title, 
		    string description, 
		    DateTime? received_at, 
		    int? loginbonus_reward, 
		    DateTime? receive_limit_date, 
		    DateTime created_at)
        {
			json = new MailJson();
			json.unique_id = unique_id;
			// A null reward stays null in the record instead of being dereferenced.
			json.reward = reward == null ? null : reward.ToJson();
			json.title = title;
			json.description = description;
			json.received_at = received_at;
			json.loginbonus_reward = loginbonus_reward;
			json.receive_limit_date = receive_limit_date;
			json.created_at = created_at;
		}

        public string UniqueId
        {
			get {
				return json.unique_id;
			}
			set {
				json.unique_id = value;
			}
		}

        public RewardObject Reward
        {
			get {
				// Each read builds a new RewardObject over the same RewardJson. Setters on the
				// returned object therefore change this mail's record as well.
				return json.reward == null ? null : RewardObject.FromJson(json.reward);
			}
			set {
				json.reward = value == null ? null : value.ToJson();
			}
		}

        public string Title
        {
			get {
				return json.title;
			}
			set {
				json.title = value;
			}
		}

        public string Description
        {
			get {
				return json.description;
			}
			set {
				json.description = value;
			}
		}

        public DateTime? ReceivedAt
        {
			get {
				return json.received_at;
			}
			set {
				json.received_at = value;
			}
		}

        // loginbonus関連のメールの場合にのみ付与されます
        public int? LoginbonusReward
        {
			get {
				return json.loginbonus_reward;
			}
			set {
				json.loginbonus_reward = value;
			}
		}

        public DateTime? ReceiveLimitDate
        {
			get {
				return json.receive_limit_date;
			}
			set {
				json.receive_limit_date = value;
			}
		}

        public DateTime CreatedAt
        {
			get {
				return json.created_at;
			}
			set {
				json.created_at = value;
			}
		}

		/// <summary>
		/// The given record is stored as is, not copied, so later changes through either reference
		/// are seen by both.
		/// </summary>
		public static MailObject FromJson(MailJson json){
			MailObject item = new MailObject ();
			item.json = json;
			return item;
		}

		public MailJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public MailObject Clone(){
			// Round-trips through a JSON string so the copy shares no record, reward included,
			// with this object.
			return MailObject.FromJson(JsonMapper.ToObject<MailJson>(JsonMapper.ToJson(this.json)));
		}
	}
}
