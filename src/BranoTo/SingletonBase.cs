/*
 * Non-generic base supplying the Initialize hook that the singleton Instance getter calls when it
 * resolves an instance.
 */
using UnityEngine;

namespace BranoTo
{
	public class SingletonBase : MonoBehaviour
	{
		virtual protected internal void Initialize() {}
	}
}
