/*
 * Puts one shared material on every child renderer and later restores each renderer's own
 * material.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialSwapper : MonoBehaviour {
	
	/// <summary>
	/// Holds each renderer's material from before its first swap; existing entries are not
	/// overwritten, so repeated swaps still restore the first material.
	/// </summary>
	Dictionary<Component, Material> matMap = new Dictionary<Component, Material>();
	
	public void swapMaterials(Material mat)
    {
        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            if (!matMap.ContainsKey(rend))
            {
                matMap.Add(rend, rend.sharedMaterial);
            }
            rend.sharedMaterial = mat;
        }
    }
	
	public void resetMaterials()
    {
        if (matMap.Count == 0)
        {
            return;
        }

        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            if (matMap.ContainsKey(rend))
            {
                rend.sharedMaterial = matMap[rend];
            }
        }
        
        // Clearing lets the next swap record fresh originals.
        matMap.Clear();
    }
}
