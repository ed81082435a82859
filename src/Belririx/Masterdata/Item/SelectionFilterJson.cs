/*
 * Raw filter row in which character and item are plain ids that SelectionFilter resolves.
 */
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Item {
    class SelectionFilterJson
    {
        public int id;
        public int character;
        public string filter_name;
        public int item;
        public int quantity;
    }
}
