namespace Belririx.Masterdata.Costume
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class CostumeTag { }
	public class DefaultCostumeTag { }
	public class TpoTag { }
}
