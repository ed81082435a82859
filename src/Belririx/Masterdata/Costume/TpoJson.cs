/*
 * Row shape that LitJson fills by field name. The character and costume fields stay raw ids until
 * the wrapper resolves them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Costume
{
class TpoJson {
    public int id;
    public int character;
    public string tpo_name;
    public int costume;
    public string event_name;
    public string message;
    public TpoJson() {}
}
}
