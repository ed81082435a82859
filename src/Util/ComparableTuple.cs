/*
 * Generic pairs and triples that order themselves lexicographically, so they can sort or act as
 * ordered keys. Each later item breaks ties left by the earlier ones. The static Create overloads
 * infer the item types.
 */
using System;

namespace Util
{
	public class ComparableTuple<T1, T2> : IComparable where T1 : IComparable where T2 : IComparable
	{
		public T1 Item1 { get; set; }
		public T2 Item2 { get; set; }

		/// <summary>
		/// Compares Item1 first and uses Item2 only on a tie: (1, "b") against (1, "a") ties on 1
		/// and then returns "b".CompareTo("a"), a positive value. A different tuple type fails the
		/// cast.
		/// </summary>
		public int CompareTo(object other) {
			var o = (ComparableTuple<T1, T2>)other;
			var rt = Item1.CompareTo(o.Item1);
			if (rt != 0) {
				return rt;
			}
			
			return Item2.CompareTo(o.Item2);
		}
	}


	public class ComparableTuple<T1, T2, T3> : IComparable where T1 : IComparable where T2 : IComparable where T3 : IComparable
	{
		public T1 Item1 { get; set; }
		public T2 Item2 { get; set; }
		public T3 Item3 { get; set; }
		
		/// <summary>
		/// Same tie-break chain extended to Item3.
		/// </summary>
		public int CompareTo(object other) {
			var o = (ComparableTuple<T1, T2, T3>)other;
			var rt = Item1.CompareTo(o.Item1);
			if (rt != 0) {
				return rt;
			}
			
			rt = Item2.CompareTo(o.Item2);
			if (rt != 0) {
				return rt;
			}
			
			return Item3.CompareTo(o.Item3);
		}
	}



	/// <summary>
	/// Non-generic holder so callers write ComparableTuple.Create(a, b) and let the compiler infer
	/// the item types.
	/// </summary>
	public class ComparableTuple {
		public static ComparableTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
			where T1 : IComparable where T2 : IComparable
		{
			var rt = new ComparableTuple<T1, T2>();
			rt.Item1 = item1;
			rt.Item2 = item2;
			return rt;
		}

		public static ComparableTuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
			where T1 : IComparable where T2 : IComparable where T3 : IComparable
		{
			var rt = new ComparableTuple<T1, T2, T3>();
			rt.Item1 = item1;
			rt.Item2 = item2;
			rt.Item3 = item3;
			return rt;
		}
	}
}
