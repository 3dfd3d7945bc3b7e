/*
 * Copies the configured sorting layer name and order onto this object's Renderer at Start and
 * whenever inspector values change, skipping objects without a Renderer.
 */
using UnityEngine;

/// <summary>
/// This script sets the required sorting layer
/// </summary>
public class LayerSorter : MonoBehaviour
{
  public int sortingOrder;
  public SortingLayer sortingLayer;
  public string sortingLayerName;

  void Start()
  {
    SetSorting();
  }

  void SetSorting()
  {
    var r = GetComponent<Renderer>();
    if (r != null)
    {
      r.sortingLayerName = sortingLayerName;
      r.sortingOrder = sortingOrder;
    }
  }

  void OnValidate()
  {
    SetSorting();
  }
}
