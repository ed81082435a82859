/*
 * A loaded asset paired with how many casts use it.
 */
using UnityEngine;

namespace BranoTo
{
	public class ObjRef
	{
		public Object	prefab;
		public int	refCount;
	}
}
