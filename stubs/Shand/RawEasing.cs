// Stand-in for the Shand library: its easing curves as plain functions.
namespace Shand
{
	/// <summary>
	/// Easing curves as plain functions.
	/// </summary>
	public static class RawEasing
	{
		/// <summary>
		/// The cubic Bezier curve from (0,0) to (1,1) with control points (x1,y1) and (x2,y2),
		/// read as y for a given x: t is found by bisection until x(t) is within epsilon of x.
		/// </summary>
		public static float BezierFunc (float x, float x1, float y1, float x2, float y2, float epsilon)
		{
			float lo = 0f, hi = 1f, t = x;
			for (int i = 0; i < 64; ++i) {
				float bx = Bezier (t, x1, x2);
				if (System.Math.Abs (bx - x) < epsilon) {
					break;
				}
				if (bx < x) {
					lo = t;
				} else {
					hi = t;
				}
				t = (lo + hi) / 2f;
			}
			return Bezier (t, y1, y2);
		}

		private static float Bezier (float t, float p1, float p2)
		{
			float u = 1f - t;
			return 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t;
		}
	}
}
