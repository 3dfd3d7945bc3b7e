using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

/// <summary>
/// Profile of extension.
/// </summary>
public class ExtensionProfile : LevelObjectProfile
{
	public ExtensionProfile() : base() {}

	/// <summary>
	/// Gets the area of extension.
	/// </summary>
	/// <value>The area.</value>
	public Rect Area; 
	/// <summary>
	/// Gets the ids of the unlocking extensions.
	/// </summary>
	/// <value>The unlocking extensions.</value>
	public List<int> UnlockingExtensions;
	/// <summary>
	/// Gets the cost.
	/// </summary>
	/// <value>The cost.</value>
	public DirectCostGenerator Cost;

	public enum ExtensionStyle
	{
		Standard,
		Automatic
	}

	public ExtensionStyle Style;

	public override string GetPrefabPath()
	{
		return string.Empty;
	}

	public override string GetMaterialPath()
	{
		return string.Empty;
	}

	/// <summary>
	/// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		bool success = base.Decode(coder);

		// Only "area" counts toward success; the other keys are optional.
		success &= coder.Get("area", out Area, new Rect());

		ResourceInfo cost = null;
		coder.Get<ResourceInfo>("cost", ref cost);
		Cost = new DirectCostGenerator(cost);

		if (!coder.Get("unlockingExtensions", out UnlockingExtensions))
		{
			UnlockingExtensions = new List<int>();
		}

		string style;
		coder.Get("style", out style, "Standard");
		Style = style.EnumFromString(ExtensionStyle.Standard);

		// Set after the base decode so that it overrides whatever the base read for these fields.
		TypePrefabName = "Prefabs/Extension";
		Type = ObjectType.Extension;

		return success;
	}
}
