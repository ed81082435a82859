/*
 * Wraps a plain serializable record that holds a candy id and a quantity, and exposes the id as a
 * master-data candy. FromJson adopts the record it is given and ToJson hands back that same
 * record, so a change made through either side shows in both. Clone gives an independent copy by
 * writing the record to LitJson text and parsing it back.
 */
using LitJson;
using Belririx.Masterdata.Candy;

namespace Belririx.Api.Models.Candy
{
    public class CandyJson
    {
        public int candy;
        public int quantity;
    }

    public class CandyObject
    {
        CandyJson json;
        private CandyObject() { }

        public CandyObject(Belririx.Masterdata.Candy.Candy candy, int quantity)
        {
            this.json = new CandyJson();
            this.json.candy = candy.Id.Get();
            this.json.quantity = quantity;
        }

        public Belririx.Masterdata.Candy.Candy Candy
        {
            // The stored int is re-tagged and looked up on every read rather than cached on this
            // object.
            get { return Belririx.Masterdata.Candy.Candy.Get(global::Util.TaggedInt32<CandyTag>.Make(json.candy)); }
            set { json.candy = value.Id.Get(); }
        }

        public int Quantity
        {
            get { return json.quantity; }
            set { json.quantity = value; }
        }

        public static CandyObject FromJson(CandyJson json)
        {
            var obj = new CandyObject();
            obj.json = json;
            return obj;
        }

        public CandyJson ToJson()
        {
            return this.json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(this.json);
        }

        public CandyObject Clone()
        {
            return CandyObject.FromJson(JsonMapper.ToObject<CandyJson>(JsonMapper.ToJson(this.json)));
        }
    }
}
