/*
 * Holds one stack of evolution items, a masterdata item id and a quantity, in the serializable
 * EvolutionItemJson and its wrapper EvolutionItemObject. The wrapper resolves the item from
 * masterdata on each read and stores only its id on write. FromJson and ToJson pass the same
 * record through, and Clone makes a separate copy by serializing and parsing it back.
 */
using LitJson;
using Util;

namespace Belririx.Api.Models.Clan
{
    public class EvolutionItemJson
    {
        public int evolution_item;
        public int quantity;

        public EvolutionItemJson()
        {
        }
    }

    public class EvolutionItemObject
    {
        private EvolutionItemJson json;

        private EvolutionItemObject()
        {
            
        }
        public EvolutionItemObject(Masterdata.Clan.EvolutionItem evolution_item, int quantity)
        {
            json = new EvolutionItemJson();
            json.evolution_item = evolution_item.Id.Get();
            json.quantity = quantity;
        }
        public Masterdata.Clan.EvolutionItem EvolutionItem
        {
            get { return Masterdata.Clan.EvolutionItem.Get(TaggedInt32<Masterdata.Clan.EvolutionItemTag>.Make(json.evolution_item)); }
            set { json.evolution_item = value.Id.Get(); }
        }

        public int Quantity
        {
            // Stored as given, with no range check.
            get { return json.quantity; }
            set { json.quantity = value; }
        }

        public static EvolutionItemObject FromJson(EvolutionItemJson json)
        {
            EvolutionItemObject inst = new EvolutionItemObject();
            inst.json = json;
            return inst;
        }

        public EvolutionItemJson ToJson()
        {
            return json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public EvolutionItemObject Clone()
        {
            return FromJson(JsonMapper.ToObject<EvolutionItemJson>(JsonMapper.ToJson(json)));
        }
    }
}
