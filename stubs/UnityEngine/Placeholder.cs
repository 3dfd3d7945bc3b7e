// Stands in for the Unity engine (UnityEngine namespace); filled by the engine stand-in work.
namespace UnityEngine
{
}
