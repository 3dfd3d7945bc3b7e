/*
 * Construction menu categories; Residential through Road take 0–4, while None is pinned at 6.
 */
using UnityEngine;

public enum ConstructionMenuCategory
{
    Residential,
    Production,
    Decorations,
    City,
    Road,
    None = 6
}
