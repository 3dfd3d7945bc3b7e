// Stands in for Unity's UnityEngine.UI Shadow and Outline (settings kept, nothing drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Shadow : UIBehaviour
	{
	}

	public class Outline : Shadow { }
}
