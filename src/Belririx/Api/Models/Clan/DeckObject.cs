/*
 * Wraps one deck slot record: the character it belongs to, the deck number, the order inside the
 * deck and the unique id of the placed unit. Properties read and write the record directly. The
 * character is stored as its masterdata id and resolved again on each read. FromJson and ToJson
 * share the record with the caller, while Clone copies it through a serialize round trip.
 */
using Belririx.Masterdata.Character;
using LitJson;
using Util;

namespace Belririx.Api.Models.Clan
{
    public class DeckObject
    {
        private DeckJson json;

        private DeckObject()
        {
            
        }
        public DeckObject(Masterdata.Character.Character character, int deck_number, int in_deck_order, string player_clan_unique_id)
        {
            json = new DeckJson();
            json.character = character.Id.Get();
            json.deck_number = deck_number;
            json.in_deck_order = in_deck_order;
            json.player_clan_unique_id = player_clan_unique_id;
        }

        public Masterdata.Character.Character Character
        {
            // Looks up the stored id on each get; the setter keeps only value's id, so value must
            // be non-null.
            get { return Masterdata.Character.Character.Get(TaggedInt32<CharacterTag>.Make(json.character)); }
            set { json.character = value.Id.Get(); }
        }

        public int DeckNumber
        {
            get { return json.deck_number; }
            set { json.deck_number = value; }
        }

        public int InDeckOrder
        {
            get { return json.in_deck_order; }
            set { json.in_deck_order = value; }
        }

        public string PlayerClanUniqueId
        {
            get { return json.player_clan_unique_id; }
            set { json.player_clan_unique_id = value; }
        }

        public static DeckObject FromJson(DeckJson json)
        {
            DeckObject inst = new DeckObject();
            inst.json = json;
            return inst;
        }

        public DeckJson ToJson()
        {
            return json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public DeckObject Clone()
        {
            return FromJson(JsonMapper.ToObject<DeckJson>(JsonMapper.ToJson(json)));
        }

    }

}
