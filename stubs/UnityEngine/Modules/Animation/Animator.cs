// Stands in for Unity's Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController, AnimationClip and Animation: parameters and the current state are kept; no animation runs.
// A state machine behaviour may be bound to a bool parameter's value (AddBehaviour(b, "Opened", true), as a prefab file's
// "animator" key does): its state is entered (OnStateEnter) when the bool takes that value, and its animation ends one frame
// later (OnStateExit, from the frame driver's Update). The first bound state is the entry state: its bool starts with its
// value and the state is entered in the first frame the animator is active, as the engine plays a controller's default state.
// An animation event at the end of a state's clip is such a behaviour (AnimationEventAtEnd).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		internal AnimationClip[] m_Clips = new AnimationClip[0];

		public RuntimeAnimatorController() { }

		public AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

		/// <summary>The bool parameter and value whose change enters this behaviour's state (null: never entered).</summary>
		internal string m_Bool;
		internal bool m_Value;
	}

	/// <summary>A state's clip with an animation event at its end: the method of that name on the animator's object is called
	/// as the state ends (none when the name is empty).</summary>
	internal sealed class AnimationEventAtEnd : StateMachineBehaviour
	{
		readonly string m_Function;

		internal AnimationEventAtEnd(string function) { m_Function = function; }

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (m_Function.Length > 0) animator.SendMessage(m_Function);
		}
	}

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal float m_NormalizedTime;

		public bool IsName(string name) { return m_Name == name || (m_Name != null && m_Name.EndsWith("." + name)); }
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name { get; set; }
		public AnimatorControllerParameterType type { get; set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly HashSet<string> m_Triggers = new HashSet<string>();
		// Not readonly, so a copy (Instantiate) keeps its controller's behaviours; what plays is the copy's own.
		List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();
		readonly List<StateMachineBehaviour> m_Playing = new List<StateMachineBehaviour>();
		static readonly List<Animator> s_New = new List<Animator>();
		static readonly List<Animator> s_Playing = new List<Animator>();
		readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
		RuntimeAnimatorController m_Controller;

		public Animator() { s_New.Add(this); }

		/// <summary>The controller, a blank one (no clips) until one is set.</summary>
		public RuntimeAnimatorController runtimeAnimatorController {
			get {
				if (m_Controller == null) m_Controller = new RuntimeAnimatorController();
				return m_Controller;
			}
			set { m_Controller = value; }
		}

		public bool isInitialized { get { return true; } }

		/// <summary>There is no controller asset here: the parameters are the ones that have been set.</summary>
		public AnimatorControllerParameter[] parameters {
			get {
				List<AnimatorControllerParameter> result = new List<AnimatorControllerParameter>();
				foreach (string n in m_Floats.Keys) result.Add(new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Float });
				foreach (string n in m_Ints.Keys) result.Add(new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Int });
				foreach (string n in m_Bools.Keys) result.Add(new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Bool });
				foreach (string n in m_Triggers) result.Add(new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Trigger });
				return result.ToArray();
			}
		}
		public float speed { get; set; } = 1f;

		public void SetBool(string name, bool value) {
			bool old = GetBool(name);
			m_Bools[name] = value;
			if (old == value) return;
			foreach (StateMachineBehaviour b in m_Behaviours) if (b.m_Bool == name && b.m_Value == value) Enter(b);
		}

		/// <summary>An unset bool is false, or the entry state's value for the entry state's bool.</summary>
		public bool GetBool(string name) {
			bool b;
			if (m_Bools.TryGetValue(name, out b)) return b;
			StateMachineBehaviour entry = Entry();
			return entry != null && entry.m_Bool == name && entry.m_Value;
		}

		public void SetInteger(string name, int value) { m_Ints[name] = value; }

		/// <summary>A trigger stays set until reset (no state machine consumes it here).</summary>
		public void SetTrigger(string name) { m_Triggers.Add(name); }

		/// <summary>Makes the named state the layer's current state.</summary>
		public void Play(string stateName, int layer, float normalizedTime) {
			int l = layer < 0 ? 0 : layer;
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_Name = stateName;
			info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			m_States[l] = info;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			AnimatorStateInfo info;
			return m_States.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo();
		}

		/// <summary>Back to the default state: parameters and states cleared.</summary>
		public void Rebind() {
			m_Bools.Clear();
			m_Ints.Clear();
			m_Floats.Clear();
			m_Triggers.Clear();
			m_States.Clear();
		}

		/// <summary>The first state machine behaviour of type T on the controller; none unless added.</summary>
		public T GetBehaviour<T>() where T : StateMachineBehaviour {
			foreach (StateMachineBehaviour b in m_Behaviours) if (b is T) return (T)b;
			return null;
		}

		/// <summary>A behaviour on the state entered when the bool parameter takes the value.</summary>
		public void AddBehaviour(StateMachineBehaviour behaviour, string boolName, bool value) {
			behaviour.m_Bool = boolName;
			behaviour.m_Value = value;
			m_Behaviours.Add(behaviour);
			if (!s_New.Contains(this)) s_New.Add(this);
		}

		StateMachineBehaviour Entry() {
			foreach (StateMachineBehaviour b in m_Behaviours) if (b.m_Bool != null) return b;
			return null;
		}

		void Enter(StateMachineBehaviour b) {
			b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
			m_Playing.Add(b);
			if (!s_Playing.Contains(this)) s_Playing.Add(this);
		}

		/// <summary>Once a frame (FrameDriver, after Update): the states entered a frame ago end, then new animators enter their entry state.</summary>
		internal static void Tick() {
			foreach (Animator a in s_Playing.ToArray()) {
				if (a.m_Destroyed) { s_Playing.Remove(a); continue; }
				if (!a.isActiveAndEnabled) continue;
				StateMachineBehaviour[] ending = a.m_Playing.ToArray();
				a.m_Playing.RemoveRange(0, ending.Length);
				if (a.m_Playing.Count == 0) s_Playing.Remove(a);
				foreach (StateMachineBehaviour b in ending) {
					// As in the engine, a behaviour's exception is logged and the frame goes on.
					try { b.OnStateExit(a, a.GetCurrentAnimatorStateInfo(0), 0); } catch (System.Exception e) { Debug.LogException(e); }
				}
			}
			Animator[] fresh = s_New.ToArray();
			s_New.Clear();
			foreach (Animator a in fresh) {
				StateMachineBehaviour entry = a.Entry();
				if (a.m_Destroyed || a.m_GameObject == null || entry == null || a.m_GameObject.IsAssetObject) continue;
				if (!a.isActiveAndEnabled) { if (!s_New.Contains(a)) s_New.Add(a); continue; }
				if (a.GetBool(entry.m_Bool) == entry.m_Value) a.Enter(entry);
			}
		}
	}

	/// <summary>The legacy Animation component (nothing is played here).</summary>
	public sealed class Animation : Behaviour
	{
	}
}
