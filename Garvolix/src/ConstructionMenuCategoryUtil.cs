/*
 * Maps building object types and building profiles to construction-menu categories and
 * subcategories, and back from a subcategory to the category that holds it. The two switch methods
 * on ObjectType give a fixed one-to-one answer from the type alone. GetMenuSubcategory also looks
 * at profile flags, so it can pick Factory or Special where the type alone would not. The shared
 * Categories table drives the reverse lookups, so any subcategory missing from it resolves to
 * None.
 */
using System.Collections.Generic;

public static class ConstructionMenuCategoryUtil {
    /// <summary>
    /// Returns a category of a profile type.
    /// </summary>
    /// <param name="type">specific object type</param>
    /// <returns> category matching object type</returns>
	public static ConstructionMenuCategory ToMenuCategory( this LevelObjectProfile.ObjectType type ) {
		// Two object types share each of the first three categories: Residential and Celebrity
		// both go to Residential, Business and BusinessDeco to Production, Landmark and Decoration
		// to Decorations.
		switch ( type ) {
			case LevelObjectProfile.ObjectType.Residential:
			case LevelObjectProfile.ObjectType.Celebrity:
				return ConstructionMenuCategory.Residential;
			case LevelObjectProfile.ObjectType.Business:
			case LevelObjectProfile.ObjectType.BusinessDeco:
				return ConstructionMenuCategory.Production;
			case LevelObjectProfile.ObjectType.Landmark:
			case LevelObjectProfile.ObjectType.Decoration:
				return ConstructionMenuCategory.Decorations;
			case LevelObjectProfile.ObjectType.City:
				return ConstructionMenuCategory.City;
			case LevelObjectProfile.ObjectType.Road:
				return ConstructionMenuCategory.Road;
			default:
				return ConstructionMenuCategory.None;
		}
	}
    /// <summary>
    /// Returns a subcategory of a profile type.
    /// </summary>
    /// <param name="type">specific object type</param>
    /// <returns> subcategory matching object type </returns>
	public static ConstructionMenuSubcategory ToMenuSubCategory( this LevelObjectProfile.ObjectType type ) {
		// This type-only mapping never yields Factory; only GetMenuSubcategory can, because it
		// needs the profile's flags.
		switch ( type ) {
			case LevelObjectProfile.ObjectType.Residential:
				return ConstructionMenuSubcategory.House;
			case LevelObjectProfile.ObjectType.Celebrity:
				return ConstructionMenuSubcategory.Special;
			case LevelObjectProfile.ObjectType.Business:
				return ConstructionMenuSubcategory.Business;
			case LevelObjectProfile.ObjectType.BusinessDeco:
				return ConstructionMenuSubcategory.BusinessDeco;
			case LevelObjectProfile.ObjectType.Landmark:
				return ConstructionMenuSubcategory.Landmarks;
			case LevelObjectProfile.ObjectType.Decoration:
				return ConstructionMenuSubcategory.Parks;
			case LevelObjectProfile.ObjectType.City:
				return ConstructionMenuSubcategory.City;
			case LevelObjectProfile.ObjectType.Road:
				return ConstructionMenuSubcategory.Road;
			default:
				return ConstructionMenuSubcategory.None;
		}
    }
    /// <summary>
    /// Returns the category that holds a subcategory.
    /// </summary>
    /// <param name="type">Construction Menu Subcategory</param>
    /// <returns> Construction Menu Category</returns>
	public static ConstructionMenuCategory ToMenuCategory( this ConstructionMenuSubcategory type ) {
		// Linear scan in dictionary order that returns the first list containing the subcategory;
		// in the table below each subcategory sits in exactly one list, so Factory resolves to
		// Production and None to None.
		foreach ( KeyValuePair<ConstructionMenuCategory,List<ConstructionMenuSubcategory>> pair in Categories ) {
			if ( pair.Value.Contains( type ) ) {
				return pair.Key;
			}
		}

		// Reached only for a subcategory absent from every list of Categories.
		return ConstructionMenuCategory.None;
	}
    /// <summary>
    /// Returns a list of subcategories under a category.
    /// </summary>
    /// <param name="type">desired construction menu category  </param>
    /// <returns> list of subcategories</returns>
    public static List<ConstructionMenuSubcategory> ToMenuSubCategories(this ConstructionMenuCategory type) {
		// A known category returns the table's own list rather than a copy, so a caller that adds
		// or removes items changes Categories for every later lookup.
		if ( Categories.ContainsKey( type ) ) {
			return Categories[ type ];
		}

		// An unknown category gets a fresh empty list on each call.
		return new List<ConstructionMenuSubcategory>();
	}
    /// <summary>
    /// Returns a subcategory of given profile.
    /// </summary>
    /// <param name="profile"> BuildingProfile </param>
    /// <returns> Construction Menu SubCategory</returns>
	public static ConstructionMenuSubcategory GetMenuSubcategory( BuildingProfile profile ) {
		// Unlike ToMenuSubCategory, this result depends on the profile and not only on its type.
		switch ( profile.Type ) {
			case LevelObjectProfile.ObjectType.Residential:
				// A Residential profile without an opening cost is filed under Special, next to
				// Celebrity buildings.
				if ( profile.HasOpeningCost ) {
					return ConstructionMenuSubcategory.House;
				}
				else {
					return ConstructionMenuSubcategory.Special;
				}
			case LevelObjectProfile.ObjectType.Celebrity:
				return ConstructionMenuSubcategory.Special;
			case LevelObjectProfile.ObjectType.Business:
				// A Business that is a factory or a material shop moves to Factory, which still
				// belongs to Production in Categories.
				if ( profile.IsFactory || profile.IsMaterialShop ) {
					return ConstructionMenuSubcategory.Factory;
				}
				else {
					return ConstructionMenuSubcategory.Business;
				}
			case LevelObjectProfile.ObjectType.Landmark:
				return ConstructionMenuSubcategory.Landmarks;
			case LevelObjectProfile.ObjectType.Decoration:
				return ConstructionMenuSubcategory.Parks;
			case LevelObjectProfile.ObjectType.City:
				return ConstructionMenuSubcategory.City;
			case LevelObjectProfile.ObjectType.BusinessDeco:
				return ConstructionMenuSubcategory.BusinessDeco;
			case LevelObjectProfile.ObjectType.Road:
				return ConstructionMenuSubcategory.Road;
			default:
				return ConstructionMenuSubcategory.None;
		}
	}

	/// <summary>
	/// The source for both reverse lookups; each subcategory should appear in only one list, or
	/// ToMenuCategory returns whichever category the dictionary enumerates first.
	/// </summary>
	public static Dictionary<ConstructionMenuCategory, List<ConstructionMenuSubcategory>> Categories = new Dictionary<ConstructionMenuCategory, List<ConstructionMenuSubcategory>>{
		{ConstructionMenuCategory.Residential,new List<ConstructionMenuSubcategory>{ConstructionMenuSubcategory.House,ConstructionMenuSubcategory.Special}},
		{ConstructionMenuCategory.Production,new List<ConstructionMenuSubcategory>{ConstructionMenuSubcategory.Business,ConstructionMenuSubcategory.Factory,ConstructionMenuSubcategory.BusinessDeco}},
		{ConstructionMenuCategory.Decorations,new List<ConstructionMenuSubcategory>{ConstructionMenuSubcategory.Parks,ConstructionMenuSubcategory.Landmarks}},
		{ConstructionMenuCategory.City,new List<ConstructionMenuSubcategory>{ConstructionMenuSubcategory.City}},
		{ConstructionMenuCategory.Road,new List<ConstructionMenuSubcategory>{ConstructionMenuSubcategory.Road}},
		{ConstructionMenuCategory.None,new List<ConstructionMenuSubcategory>{ConstructionMenuSubcategory.None}},
	};
}
