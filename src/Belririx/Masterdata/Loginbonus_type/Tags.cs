namespace Belririx.Masterdata.Loginbonus_type
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class LoginBonusTypeTag { }
}
