/*
 * Provides one shared instance for use where a value carries no information.
 */
namespace Util
{
	public class Unit {
		public static Unit Value = new Unit();
	}

}
