namespace Belririx.Masterdata.Lovers
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class Love2RewardTag { }
	public class LoversTag { }
}
