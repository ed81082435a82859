/*
 * Two gacha kinds, random draw and box, numbered from one.
 */
using System;

namespace Belririx.Masterdata.Gacha {
	public enum GachaType {
		Random = 1,
		Box = 2,
	}
}
