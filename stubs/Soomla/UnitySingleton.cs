// Stand-in for the Soomla SDK's UnitySingleton (Soomla.Traceback.Singletons): the base of
// CodeGeneratedSingleton and SceneSingleton (a MonoBehaviour here, as the game's BaseBehaviour
// lies beyond the stubs' reach). The first instance of each type registers itself
// on Awake; a later one destroys its own GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Traceback.Singletons
{
	public abstract class UnitySingleton : MonoBehaviour
	{
		static readonly Dictionary<Type, UnitySingleton> instances = new Dictionary<Type, UnitySingleton>();

		/// <summary>True keeps the singleton's GameObject across scene loads.</summary>
		protected virtual bool DontDestroySingleton {
			get { return false; }
		}

		/// <summary>Runs once this object has become the single instance of its type.</summary>
		protected virtual void InitAfterRegisteringAsSingleInstance()
		{
		}

		/// <summary>The single instance of <typeparamref name="T"/>, created on a new GameObject the first time.</summary>
		public static T GetSynchronousCodeGeneratedInstance<T>() where T : UnitySingleton
		{
			UnitySingleton instance;
			if (instances.TryGetValue(typeof(T), out instance) && instance != null) return (T)instance;
			GameObject go = new GameObject(typeof(T).Name);
			return go.AddComponent<T>();
		}

		protected virtual void Awake()
		{
			UnitySingleton instance;
			if (instances.TryGetValue(GetType(), out instance) && instance != null && instance != this) {
				Destroy(gameObject);
				return;
			}
			instances[GetType()] = this;
			if (DontDestroySingleton) DontDestroyOnLoad(gameObject);
			InitAfterRegisteringAsSingleInstance();
		}

		protected virtual void OnDestroy()
		{
			UnitySingleton instance;
			if (instances.TryGetValue(GetType(), out instance) && ReferenceEquals(instance, this)) instances.Remove(GetType());
		}
	}
}
