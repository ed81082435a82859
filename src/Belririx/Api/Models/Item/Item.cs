/*
 * Defines two things. GachaTicketObject wraps a GachaTicketJson that stores a ticket as its
 * master-data id together with a quantity. ItemJson is a bare serialized item id and quantity with
 * no wrapper. FromJson and ToJson share the backing instance, and Clone copies it through LitJson.
 */
namespace Belririx.Api.Models.Item
{
    public class GachaTicketJson
    {

        public int gacha_ticket;
        public int quantity;
        public GachaTicketJson() { }
    }

    public class GachaTicketObject
    {

        GachaTicketJson json;
        private GachaTicketObject(){}
	    /// <summary>
	    /// gacha_ticket must be non-null because its id is read.
	    /// </summary>
	    public GachaTicketObject( Belririx.Masterdata.Item.GachaTicket gacha_ticket, int quantity )
        {
		    this.json = new GachaTicketJson();
		    json.gacha_ticket = gacha_ticket.Id.Get();
		    json.quantity = quantity;
        }

		public Belririx.Masterdata.Item.GachaTicket GachaTicket
		{
			get
			{
				// Resolves the master record from the stored id on every get.
				return Belririx.Masterdata.Item.GachaTicket.Get(Util.TaggedInt32<Belririx.Masterdata.Item.GachaTicketTag>.Make(json.gacha_ticket));
			}
			set
			{
				json.gacha_ticket = value.Id.Get();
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
		
		public static GachaTicketObject FromJson(GachaTicketJson json)
		{
			var ret = new GachaTicketObject();
			ret.json = json;
			return ret;
		}
		public GachaTicketJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		public GachaTicketObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<GachaTicketJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}
	
	/// <summary>
	/// Only the raw integer id and count are kept.
	/// </summary>
	public class ItemJson
    {
		public int item;
		public int quantity;
		public ItemJson(){}
	}
}
