/*
 * Serializable record holding a single costume masterdata id.
 */
namespace Belririx.Api.Models.Costume
{
    public class CostumeJson
    {
        public int costume;

        public CostumeJson()
        {
        }
    }

}
