/*
 * Converts frame counts to seconds at 60 frames per second: 90 frames gives 1.5.
 */
namespace Util
{
	public class TimeUtility
	{
		public static float ConvertFrameToSec (int frame)
		{
			return frame / 60f;
		}

		public static float ConvertFrameToSec (double frame)
		{
			return (float)frame / 60f;
		}
	}
}
