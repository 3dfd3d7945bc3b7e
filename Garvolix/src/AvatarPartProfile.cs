using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Profile of head.
/// </summary>
public class TanProfile : SkinProfile
{
	public TanProfile() : base() {}

	/// <summary>
	/// Gets the type of the head.
	/// </summary>
	/// <value>The type of the head.</value>
	public int HeadType { get; protected set; }
	/// <summary>
	/// Gets the colors for headType.
	/// </summary>
	public Dictionary<string, Color32> Colors { get; protected set; }
	/// <summary>
	/// Gets the color of the thumb.
	/// </summary>
	/// <value>The color of the thumb.</value>
	public Color32 ThumbColor { get; protected set; }

	public override bool Decode(IDecoder coder)
	{
		int headType;
		// Defaults to -1 when "headType" is absent, so -1 means no head type was configured.
		coder.Get("headType", out headType, -1);
		HeadType = headType;

		Color32 thumbColor;
		coder.Get("thumbColor", out thumbColor, new Color32(0,0,0,0));
		ThumbColor = thumbColor;

		// Always created, even when "colors" is missing, so callers get an empty map rather than
		// null.
		Colors = new Dictionary<string, Color32>(3);
		IDecoder colors;
		if (coder.Get("colors", out colors))
		{
			for (int i = 0; i < colors.Count; i++)
			{
				string colorKey;
				colors.GetKey(i, out colorKey);

				Color32 colorValue;
				colors.Get(i, out colorValue);
				// Dictionary.Add throws on a duplicate key, so each color key must appear once in
				// the data.
				Colors.Add(colorKey, colorValue);
			}
		}

		// The base class decodes last, so anything it sets overrides the values read above.
		return base.Decode(coder);
	}
}


/// <summary>
/// Profile of body.
/// </summary>
public class OutfitProfile : AvatarPartProfile
{
	public OutfitProfile() : base() {}

	/// <summary>
	/// Gets the clothes.
	/// </summary>
	/// <value>The clothes.</value>
	public Dictionary<string, int> Clothes { get; protected set; }

	public override bool Decode(IDecoder coder)
	{
		// Always created, so a profile without "clothes" yields an empty map, not null.
		Clothes = new Dictionary<string, int>(4); //give it some space for adding different clothes
		IDecoder clothes;
		if (coder.Get("clothes", out clothes))
		{
			for (int i = 0; i < clothes.Count; i++)
			{
				string clothKey;
				clothes.GetKey(i, out clothKey);

				int clothValue;
				clothes.Get(i, out clothValue);

				// Add throws on a repeated cloth key.
				Clothes.Add(clothKey, clothValue);
			}
		}

		return base.Decode(coder);
	}
}

/// <summary>
/// Profile of face.
/// </summary>
public class FaceProfile : AvatarPartProfile
{
	public FaceProfile() : base() { }

	/// <summary>
	/// Character look
	/// </summary>
	private CharacterLook faceLook;

	public CharacterLook FaceLook
	{
		get { return faceLook; }
		protected set { faceLook = value; }
	}

	public override bool Decode(IDecoder coder)
	{
		// Passed by ref, so when "faceLook" is absent the field keeps its current value.
		coder.Get("faceLook", ref faceLook);
		return base.Decode(coder);
	}
}
