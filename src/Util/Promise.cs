using System;

namespace Util
{
	/// <summary>
	/// The writing side of a Future: the body sets Result, or Exception when it fails.
	/// </summary>
	public class Promise<T>
	{
		public T Result;
		public Exception Exception;
	}
}
