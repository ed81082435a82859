/*
 * Mutable record that LitJson fills by matching each public field name to a JSON key. The
 * parameterless constructor lets the mapper create it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Clan
{
class StanceTypeJson {
    public int id;
    public string name;
    public int attack;
    public int skill;
    public int heal;
    public int tsubame;
    public int ayami;
    public int gabriella;
    public int miyabi;
    public int kagura;
    public StanceTypeJson() {}
}
}
