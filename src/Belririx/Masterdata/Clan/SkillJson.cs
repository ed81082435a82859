/*
 * Field-for-field shape of one skill row. LitJson fills these public fields by name, so renaming a
 * field stops its JSON key from loading.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Clan
{
class SkillJson {
    public int id;
    public string name;
    public string tag;
    public int kind;
    public int param;
    public int cost;
    public string description;
    public int target;
    public int turns;
    public int activeSkill;
    public int passiveSkill;
    public int assistSkill;
    public int enemySkill;
    public SkillJson() {}
}
}
