/*
 * Plain data holder for a shop purchase count and its reset-date string.
 */
using LitJson;
using Belririx.Api;
using Belririx;

namespace Belririx.Api.Net.Shop
{
	public class BuyData
	{
		public int buy_count;
		public string reset_date;
	}
}
