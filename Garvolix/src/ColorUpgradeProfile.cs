using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Profile of color upgrade.
/// </summary>
public class ColorUpgradeProfile : UpgradeProfile
{
	public ColorUpgradeProfile() : base() {}

	/// <summary>
	/// Gets the colors of COU.
	/// </summary>
	/// <value>The colors.</value>
	public Dictionary<int, List<ColorUpgradeProfile.BuildingColor>> Colors { get; protected set; }

	/// <summary>
	/// Color values for building parts
	/// </summary>
	public struct BuildingColor
	{
		public Color MenuColor;
		public Vector3 ObjectColor;

		public bool DecodeStruct(IDecoder coder)
		{
			var color32 = new Color32();
			// A missing value defaults to an all-zero color or vector.
			coder.Get("menuValue", out color32, new Color32());
			MenuColor = color32;
			coder.Get("objectValue", out ObjectColor, new Vector3());
			return true;
		}
	}

	/// <summary>
	/// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		bool success = base.Decode(coder);
		Colors = new Dictionary<int, List<BuildingColor>>();

		IDecoder colorsDecoder;
		if (coder.Get("colors", out colorsDecoder))
		{
			for (int i = 0; i < colorsDecoder.Count; i++)
			{
				var list = new List<BuildingColor>();

				IDecoder colorInfo;
				if (colorsDecoder.Get(i, out colorInfo))
				{
					for (int j = 0; j < colorInfo.Count; j++)
					{
						BuildingColor bc = new BuildingColor();
						IDecoder colorDecoder;
						colorInfo.Get(j, out colorDecoder);
						// This works on the local copy bc, which is added to the list only after
						// it has been filled.
						bc.DecodeStruct(colorDecoder);
						list.Add(bc);
					}
				}
				else
				{
					logger.W("ColorUpgradeProfile " + ProfileId + " is missing a color shift.");
				}
				
				int key;
				string val;
				// Entries whose key does not parse as an int are dropped without a log; a
				// duplicate key makes Add throw.
				if (colorsDecoder.GetKey(i, out val) && int.TryParse(val, out key))
				{
					Colors.Add(key, list);
				}
			}
		}
		
		return success;
	}
}
