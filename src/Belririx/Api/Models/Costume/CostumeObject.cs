/*
 * Wraps a costume record that holds only a masterdata id, resolving the costume on each read and
 * storing its id on write. FromJson and ToJson share the record with the caller without copying,
 * while Clone builds an independent record by serializing to text and parsing it back.
 */
using Belririx.Masterdata.Costume;
using LitJson;
using Util;

namespace Belririx.Api.Models.Costume
{
    public class CostumeObject
    {
        private CostumeJson json;

        private CostumeObject()
        {
            
        }
        public CostumeObject(Masterdata.Costume.Costume costume)
        {
            json = new CostumeJson();
            json.costume = costume.Id.Get();
        }

        public Masterdata.Costume.Costume Costume
        {
            get { return Masterdata.Costume.Costume.Get(TaggedInt32<CostumeTag>.Make(json.costume)); }
            set { json.costume = value.Id.Get(); }
        }

        public static CostumeObject FromJson(CostumeJson json)
        {
            CostumeObject inst = new CostumeObject();
            inst.json = json;
            return inst;
        }

        public CostumeJson ToJson()
        {
            return json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public CostumeObject Clone()
        {
            return FromJson(JsonMapper.ToObject<CostumeJson>(JsonMapper.ToJson(json)));
        }
    }

}
