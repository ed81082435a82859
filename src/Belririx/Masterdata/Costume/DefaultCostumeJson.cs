/*
 * Raw row for the default-costume resource. The character and costume fields are ids that the
 * wrapper resolves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Costume
{
class DefaultCostumeJson {
    public int id;
    public int character;
    public string timezone_name;
    public int costume;
    public DefaultCostumeJson() {}
}
}
