/*
 * Perfect-clear grades use bit values, so combined names are sums, e.g. PerfectAb = 1 + 2 = 3.
 */
namespace Belririx.Masterdata.Battle {
	public enum PerfectClearType {
		Battle = 0,
		PerfectA = 1,
		PerfectB = 2,
		PerfectAb = 3,
		PerfectC = 4,
		PerfectAc = 5,
		PerfectBc = 6,
		PerfectAbc = 7,
		PerfectD = 8,
		PerfectE = 16,
		PerfectF = 32,
	}
}
