namespace Belririx.Masterdata.Item
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class BromideRewardTag { }
	public class GachaTicketTag { }
	public class ItemTag { }
	public class SelectionFilterTag { }
}
