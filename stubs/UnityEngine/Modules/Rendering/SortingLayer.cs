// Stands in for Unity's UnityEngine.SortingLayer: the renderer sorting layers (only "Default" here).
namespace UnityEngine
{
	public struct SortingLayer
	{
	}
}
