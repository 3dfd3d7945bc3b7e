/*
 * Abstract subclass of UnitySingleton with no members of its own, relying wholly on the base.
 */
using UnityEngine;


namespace Soomla.Traceback.Singletons {
	public abstract class SceneSingleton : UnitySingleton {
	}
}
