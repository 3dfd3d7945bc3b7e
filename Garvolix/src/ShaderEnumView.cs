/*
 * Exposes the integer values of Unity's depth-compare and stencil-operation enums as serialized
 * fields visible in the inspector.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ShaderEnumView : MonoBehaviour {
  [System.Serializable]
  public class ZTestEnums {
    /// <summary>
    /// Each field is initialised from the enum cast to int, the numeric form that shader properties
    /// for these render states take.
    /// </summary>
    public int Disabled = (int)CompareFunction.Disabled;
    public int Always = (int)CompareFunction.Always;
    public int Equal = (int)CompareFunction.Equal;
    public int Greater = (int)CompareFunction.Greater;
    public int GreaterEqual = (int)CompareFunction.GreaterEqual;
    public int Less = (int)CompareFunction.Less;
    public int LessEqual = (int)CompareFunction.LessEqual;
    public int Never = (int)CompareFunction.Never;
    public int NotEqual = (int)CompareFunction.NotEqual;
  }

  [System.Serializable]
  public class StencilOpEnums {
    /// <summary>
    /// Fully qualified because the outer class's StencilOp field has the same name as the enum and
    /// would otherwise be found first.
    /// </summary>
    public int Keep = (int)UnityEngine.Rendering.StencilOp.Keep;
    public int DecrementSaturate = (int)UnityEngine.Rendering.StencilOp.DecrementSaturate;
    public int DecrementWrap = (int)UnityEngine.Rendering.StencilOp.DecrementWrap;
    public int IncrementSaturate = (int)UnityEngine.Rendering.StencilOp.IncrementSaturate;
    public int IncrementWrap = (int)UnityEngine.Rendering.StencilOp.IncrementWrap;
    public int Invert = (int)UnityEngine.Rendering.StencilOp.Invert;
    public int Replace = (int)UnityEngine.Rendering.StencilOp.Replace;
    public int Zero = (int)UnityEngine.Rendering.StencilOp.Zero;
  }

  public ZTestEnums ZTest = new ZTestEnums();
  public StencilOpEnums StencilOp = new StencilOpEnums();
}
