/*
 * Construction menu subcategories numbered from 0 in declaration order, House 0 through None 9.
 */
using UnityEngine;

public enum ConstructionMenuSubcategory
{
    House,
    Special,
    Business,
    Factory,
    BusinessDeco,
    Parks,
    Landmarks,
    City,
    Road,
    None
}
