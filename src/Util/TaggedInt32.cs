/*
 * Wraps an int with an unused type parameter so values with different tags are separate types that
 * can't be mixed; equality, hashing, ordering and printing all go through the wrapped int.
 */
namespace Util
{
	public struct TaggedInt32<Tag> : System.IComparable
	{
		private int value;

		public static TaggedInt32<Tag> Make (int _value) {
			return new TaggedInt32<Tag>(){value = _value};
		}

		public int Get ()
		{
			return value;
		}

		public override string ToString ()
		{
			return value.ToString ();
		}


		/// <summary>
		/// Unboxes its argument, so a different type throws InvalidCastException and null throws
		/// NullReferenceException.
		/// </summary>
		public int CompareTo (object other)
		{
			var o = (TaggedInt32<Tag>)other;
			return value.CompareTo (o.Get ());
		}

		public override bool Equals (object obj)
		{
			if (obj == null) {
				return false;
			}
			if (obj is TaggedInt32<Tag>) {
				return ((TaggedInt32<Tag>)obj).Get ().Equals (Get ());
			}
			return false;
		}

		public override int GetHashCode ()
		{
			return Get ().GetHashCode ();
		}

		public static bool operator == (TaggedInt32<Tag> a, TaggedInt32<Tag> b)
		{
			return a.Get () == b.Get ();
		}

		public static bool operator != (TaggedInt32<Tag> a, TaggedInt32<Tag> b)
		{
			return !(a == b);
		}
	}
}
