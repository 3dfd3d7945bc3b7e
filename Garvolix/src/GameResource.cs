/*
 * Describes one kind of resource by a category number (resourceId), an ID that tells collectibles
 * and buildings apart, and the icon, trail, colour and sound used to show it. Static fields hold
 * shared instances for fixed kinds such as Cash and Gems, while Collectible and Building make a
 * new instance per profile. Equality goes by category number plus ID, so two instances for one
 * profile match as dictionary keys. There is no == operator, so == still compares references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;


public class GameResource: IEquatable<GameResource> {
	/// <summary>
	/// Category number: 5 marks collectibles and 8 buildings, which IsCollectible and IsBuilding
	/// test.
	/// </summary>
	private readonly int resourceId;

	public readonly string IconPath;
	public readonly string TrailPath;

	/// <summary>
	/// Profile id for collectibles and buildings, 0 for their empty variants, and -1 for the other
	/// shared instances.
	/// </summary>
	public readonly int ID;

	public readonly Color Color;
	public readonly Sprite Sprite;
	public readonly TrailedIcon Trail;

	public readonly string SFX;

	public GameResource(int rId, string iconPath, Color color, string sound, string trailPath, int id = -1) {
		this.resourceId = rId;
		this.IconPath = iconPath;
		this.Color = color;
		this.ID = id;
		this.SFX = sound;
		this.TrailPath = trailPath;
		
		this.Trail = Assets.Load<TrailedIcon>(trailPath);

		// The trail asset is always loaded, the sprite only when an icon path is given, so
		// EmptyBuilding keeps a null Sprite.
		if(iconPath != null) {
			this.Sprite = Assets.Load<Sprite>(IconPath);
		}
	}

	/// <summary>
	/// Finds a public field by exact name through reflection, so "Gems" yields GameResource.Gems.
	/// Null, empty and unknown names give null.
	/// </summary>
	public static GameResource FromString(string gameResource) {
		if(string.IsNullOrEmpty(gameResource)) return null;
		var field = typeof(GameResource).GetField(gameResource);
		if(field == null) return null;
		
		return (GameResource) field.GetValue(null);
	}

	public static readonly GameResource Cash = new GameResource(0, "Icons/GameResourceIcons/Cash-icon", new Color32( 120,  210, 0, 255), "mycity_collect_cash", TrailedIcon.Path, -1);
	/// <summary>
	/// Shares category number and ID with Cash, so Equals and GetHashCode treat it as Cash although
	/// it is a different object with its own icon.
	/// </summary>
	public static readonly GameResource TaxCash = new GameResource(0, "Icons/GameResourceIcons/Cash-icon-sp", new Color32( 120,  210, 0, 255), "mycity_collect_cash", TrailedIcon.Path, -1);
	public static readonly GameResource Gems = new GameResource(1, "Icons/GameResourceIcons/Gems-icon", 	new Color32(50, 145, 225, 255), "mycity_collect_diamond", TrailedIcon.Path, -1);
	public static readonly GameResource Population = new GameResource(2, "Icons/GameResourceIcons/Population-icon", new Color32(70, 185, 255, 255), "mycity_collect_population", SplitTrailedIcon.Path, -1);
	public static readonly GameResource Tourists = new GameResource(3, "Icons/GameResourceIcons/Tourists-icon", new Color32(255, 144, 226, 255), "mycity_collect_tourist", SplitTrailedIcon.Path, -1);
	public static readonly GameResource Experience = new GameResource(4, "Icons/GameResourceIcons/Experience-icon", new Color32(160, 080, 180, 255), "mycity_collect_xp", TrailedIcon.Path, -1);
	public static readonly GameResource EmptyCollectible = new GameResource(5, IconUtility.CollectiblePath(0), Color.white, "mycity_collect_special_collectible", TrailedIcon.Path, 0);
	public static readonly GameResource Gold = new GameResource(6, "Icons/GameResourceIcons/Gold-icon", Color.yellow, "mycity_collect_gold_2", TrailedIcon.Path, -1);
	public static readonly GameResource Stars = new GameResource(7, "Icons/GameResourceIcons/Stars-icon", new Color32(075, 060, 115, 255), "mycity_collect_stars", TrailedIcon.Path, -1);
	public static readonly GameResource EmptyBuilding = new GameResource(8, null, Color.gray, string.Empty, BuildingTrailedIcon.Path, 0);
	/// <summary>
	/// Staff (human resources) that contracts cost; shown in floating texts only, so it is not
	/// listed in Values.
	/// </summary>
	public static readonly GameResource HR = new GameResource(9, "Icons/GameResourceIcons/HR-icon", new Color32(070, 185, 255, 255), string.Empty, TrailedIcon.Path, -1);

	/// <summary>
	/// Yields seven shared instances in a fixed order. TaxCash, HR and the empty collectible and
	/// building are left out.
	/// </summary>
	public static IEnumerable Values {
		get {
			yield return GameResource.Cash;
			yield return GameResource.Gems;
			yield return GameResource.Population;
			yield return GameResource.Tourists;
			yield return GameResource.Experience;
			yield return GameResource.Gold;
			yield return GameResource.Stars;
		}
	}

	/// <summary>
	/// A null profile gives the shared EmptyCollectible. Otherwise a new instance carries the
	/// profile id and uses the special sound when the profile is special.
	/// </summary>
	public static GameResource Collectible (CollectibleProfile profile) {
		return profile == null ? EmptyCollectible : new GameResource(5, IconUtility.CollectiblePath(profile.ProfileId), Color.white, profile.IsSpecial ? "mycity_collect_special_collectible": "mycity_collect_collectible", TrailedIcon.Path, profile.ProfileId);
	}

	/// <summary>
	/// Profile id 0 gives the shared EmptyBuilding, and any other id gets a new instance with that
	/// id.
	/// </summary>
	public static GameResource Building(int profileId) {
		return profileId == 0 ? EmptyBuilding : new GameResource(8, IconUtility.BuildingPath(profileId), Color.gray, string.Empty, BuildingTrailedIcon.Path, profileId);
	}

	public bool IsCollectible {
		get { return resourceId == 5; }
	}

	public bool IsBuilding {
		get { return resourceId == 8; }
	}

	public bool Equals(GameResource other) {
		if(other == null) return false;

		if(this.resourceId != other.resourceId) {
			return false;
		}
		if(this.ID != other.ID) {
			return false;
		}
		return true;
	}

	public override bool Equals(object obj) {
		return this.Equals(obj as GameResource);
	}

	/// <summary>
	/// Example: category 5 and ID 12 give (377 + 5) × 13 + 12 = 4978. Both fields that Equals
	/// compares feed the hash, so equal instances hash alike.
	/// </summary>
	public override int GetHashCode() {
		var result = 377;
		result = result + this.resourceId;
		result = result * 13 + this.ID;
		return result;
	}
}
