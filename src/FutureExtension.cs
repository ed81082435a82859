/*
 * Combines futures into one whose result is their results in input order, running each to
 * completion in turn and re-yielding its steps.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Util;

public static class FutureExtension
{
	private static IEnumerator WhenAllE<T> (IEnumerable<Future<T>> futures, Promise<T[]> promise)
	{
		var futureArray = futures.ToArray ();
		Exception exception = null;
		foreach (var future in futureArray) {
			foreach (var v in future) {
				yield return v;
			}
			// Later failures overwrite earlier ones, so the last failing future's exception is
			// reported.
			if (future.HasException) {
				exception = future.Exception;
			}
		}
		if (exception != null) {
			promise.Exception = exception;
		} else {
			promise.Result = futureArray.Select (x => x.Result).ToArray ();
		}
	}

	public static Future<T[]> WhenAll<T> (this IEnumerable<Future<T>> futures)
	{
		return new Future<T[]> ((promise) => WhenAllE (futures, promise));
	}
}
