namespace Belririx.Masterdata.Equipment
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class ComposeRarityRatioTag { }
	public class EquipmentTag { }
	public class SellClanjewelTag { }
	public class SellMoneyRatioTag { }
}
