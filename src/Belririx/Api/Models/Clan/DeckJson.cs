/*
 * Serializable fields of one deck slot, wrapped and exposed by DeckObject.
 */
namespace Belririx.Api.Models.Clan
{
    public class DeckJson
    {
        public int character;
        public int deck_number;
        public int in_deck_order;
        public string player_clan_unique_id;

        public DeckJson()
        {
        }
    }

}
