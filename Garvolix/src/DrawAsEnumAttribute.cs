/*
 * Inspector attribute that shows a field as a choice among an enum's names; parsing ignores case,
 * unknown names return the fallback, and the names are cached.
 */
using UnityEngine;
using System;

public class DrawAsEnumAttribute : PropertyAttribute
{
	public Type enumType;
	string[] enumNames = null;
	
	public DrawAsEnumAttribute (Type enumType)
	{
		this.enumType = enumType;
	}
	
	public int IntFromEnumString (string value, int fallback)
	{
		try {
			return (int)System.Enum.Parse (enumType, value, true);
		} catch (System.ArgumentException) {}
		return fallback;
	}
	
	public string[] GetEnumNames ()
	{
		if (enumNames == null) {
			enumNames = System.Enum.GetNames (enumType);
		}
		return enumNames;
	}
}
