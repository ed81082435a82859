/*
 * Builds futures that are already settled: the body sets the result and finishes without yielding
 * a step.
 */
using System.Collections;

namespace Util
{
	public class Future
	{
		private static IEnumerator GetReadyValue<T> (Promise<T> promise, T value)
		{
			promise.Result = value;
			yield break;
		}

		public static Future<T> MakeReady<T> (T value)
		{
			return new Future<T> ((promise) => GetReadyValue (promise, value));
		}
	}
	
}
