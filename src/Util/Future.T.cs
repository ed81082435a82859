using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
	/// <summary>
	/// A result computed by an IEnumerator over a Promise, run as a coroutine: enumerate it (or
	/// StartCoroutine its GetEnumerator) to run it. It runs once; nested IEnumerators are stepped
	/// inside it so that their exceptions land in Exception.
	/// </summary>
	public class Future<T> : IEnumerable
	{
		private readonly Func<Promise<T>, IEnumerator> body;
		private readonly Promise<T> promise = new Promise<T> ();
		private bool started;
		private bool done;
		private Action<Future<T>> callback;

		public Future (Func<Promise<T>, IEnumerator> body)
		{
			this.body = body;
		}

		public bool IsDone { get { return done; } }

		public bool HasException { get { return promise.Exception != null; } }

		public Exception Exception { get { return promise.Exception; } }

		public T Result {
			get {
				if (promise.Exception != null) {
					throw new InvalidOperationException ("the future failed", promise.Exception);
				}
				return promise.Result;
			}
		}

		/// <summary>
		/// The callback runs once the future is done; at once when it already is.
		/// </summary>
		public Future<T> SetCallback (Action<Future<T>> onDone)
		{
			callback = onDone;
			if (done && onDone != null) {
				onDone (this);
			}
			return this;
		}

		public Future<U> Then<U> (Func<T, U> map)
		{
			return new Future<U> (p => ThenE (map, p));
		}

		private IEnumerator ThenE<U> (Func<T, U> map, Promise<U> p)
		{
			foreach (var v in this) {
				yield return v;
			}
			if (HasException) {
				p.Exception = Exception;
			} else {
				p.Result = map (Result);
			}
		}

		public IEnumerator GetEnumerator ()
		{
			if (started) {
				while (!done) {
					yield return null;
				}
				yield break;
			}
			started = true;
			var stack = new Stack<IEnumerator> ();
			stack.Push (body (promise));
			while (stack.Count > 0) {
				object current = null;
				bool moved;
				try {
					moved = stack.Peek ().MoveNext ();
					if (moved) {
						current = stack.Peek ().Current;
					}
				} catch (Exception e) {
					promise.Exception = e;
					break;
				}
				if (!moved) {
					stack.Pop ();
				} else if (current is IEnumerator nested) {
					stack.Push (nested);
				} else {
					yield return current;
				}
			}
			done = true;
			if (callback != null) {
				callback (this);
			}
		}
	}
}
