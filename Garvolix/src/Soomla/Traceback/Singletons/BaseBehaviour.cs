/*
 * MonoBehaviour base that caches its Transform on first access and offers Awake, Start and
 * OnDestroy as empty virtual hooks for subclasses to override.
 */
using UnityEngine;

namespace Soomla.Traceback.Singletons {
	using UnityEngine.Soomla.Traceback;

	public abstract class BaseBehaviour : MonoBehaviour {

		private Transform cashedTransform;
		
		public Transform CachedTransform {
			get {
				// The `??` assigns transform only while the cache is null, so later reads skip the
				// transform property.
				return this.cashedTransform ?? (this.cashedTransform = this.transform);
			}
		}
		
		//
		// MonoBehaviour Methods
		//
		protected virtual void Awake() {
		}
		
		// Use this for initialization
		protected virtual void Start() {
		}
		
		protected virtual void OnDestroy() {
		}
	}
}
