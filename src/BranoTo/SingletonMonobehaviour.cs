/*
 * Lazy per-type singleton: Instance finds an existing component of that type or creates an object
 * for it, initializes it and keeps it across scene loads. Awake destroys any extra component that
 * is not the resolved instance.
 */
using UnityEngine;

namespace BranoTo
{
	public class SingletonMonobehaviour<Type> : SingletonBase where Type : SingletonBase
    {
		static private Type instance;
		static private bool dontDestroy;

		static public Type Instance
		{
			get
			{
				if( instance == null )
				{
					instance = (Type)(object)FindObjectOfType( typeof(Type) );

					if( instance == null )
					{

						var go = new GameObject(typeof(Type).ToString());
						instance = go.AddComponent<Type>();
					}

					instance.Initialize();

					if( !dontDestroy )
					{
						DontDestroyOnLoad( instance.gameObject );
						dontDestroy = true;
					}
				}

				return instance;
			}
		}

		protected virtual void Awake()
		{
			CheckInstance();
		}

		protected void CheckInstance()
		{
			if( this == Instance ) return;

			Destroy(this);
		}

		protected virtual void OnDestroy()
		{
			// Clears the cache only when this component is the instance, so the next Instance
			// lookup resolves again.
			if( object.ReferenceEquals( instance, this ) )
				instance = null;
		}
	}
}
