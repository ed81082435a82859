namespace Belririx.Masterdata.Candy
{
	// Id tag of the candy table.
	public class CandyTag { }
}
