/*
 * Row shape for the costume resource. LitJson matches the snake_case field names to JSON keys, and
 * character and costume_ticket hold ids that the wrapper resolves into objects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Costume
{
class CostumeJson {
    public int id;
    public int character;
    public string name;
    public string model_name;
    public string icon_name;
    public int rarelity;
    public int gacha_group1_weight;
    public int gacha_group2_weight;
    public int gacha_group3_weight;
    public int gacha_group4_weight;
    public int gacha_group5_weight;
    public int costume_ticket;
    public int costume_ticket_spend_value;
    public int is_list_up;
    public int is_new;
    public CostumeJson() {}
}
}
