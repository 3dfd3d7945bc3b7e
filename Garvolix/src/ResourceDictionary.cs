/*
 * Holds an amount for each of six scalar resources, a count per collectible id and a list of
 * building ids. The generators in this document return their rewards and costs in this form.
 * Create and Copy copy the collections they are given, and the lazy Collectibles and Buildings
 * getters create empty ones on first read. Encode reads the raw fields, so collections never read
 * are left out. Get, Set and Add route a GameResource to its field, and other methods merge,
 * subtract and compare whole dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class ResourceDictionary : IMultiSerializable {
	public int Cash;
	public int Gems;
	public int Gold;
	public int Stars;
	public int Tourists;
	public int Experience;

	/// <summary>
	/// Null until first read through Collectibles or set. Keys are collectible profile ids and
	/// values are amounts.
	/// </summary>
	Dictionary<int, int> collectibles;
	/// <summary>
	/// A building owned several times appears once per copy.
	/// </summary>
	List<int> buildings;


	public ResourceDictionary() {
	}

	/// <summary>
	/// Reading the properties creates any missing collections, and Create copies them, so the copy
	/// shares no collection with this one.
	/// </summary>
	public ResourceDictionary Copy() {
		return ResourceDictionary.Create(this.Cash, this.Gems, this.Gold, this.Stars, this.Tourists, this.Experience, this.Collectibles, this.Buildings);
	}

	/// <summary>
	/// Collections passed in are copied, so later changes to the caller's dictionary or list do not
	/// reach the result.
	/// </summary>
	public static ResourceDictionary Create(int cash = 0, int gems = 0, int gold = 0, int stars = 0, int tourists = 0, int experience = 0, Dictionary<int, int> collectibles = null, List<int> buildings = null) {
		return new ResourceDictionary() {
			Cash = cash,
			Gems = gems,
			Gold = gold,
			Stars = stars,
			Tourists = tourists,
			Experience = experience,
			Collectibles = collectibles != null ? new Dictionary<int, int>(collectibles) : null,
			Buildings = buildings != null ? new List<int>(buildings) : null
		};
	}

	/// <summary>
	/// Pairs go through Dictionary.Add, so a repeated key throws instead of being summed.
	/// </summary>
	public static ResourceDictionary CreateWithCollectibles(params Pair<int, int>[] list) {
		var result = new Dictionary<int, int>();
		foreach (var item in list) {
			result.Add(item.Key, item.Value);
		}
		return new ResourceDictionary() {
			Collectibles = result
		};
	}

	/// <summary>
	/// Matches by reference against the shared instances. Population, HR, TaxCash, collectibles and
	/// buildings all fall through to an empty dictionary.
	/// </summary>
	public static ResourceDictionary CreateWithGameResource(GameResource resource, int amount) {
		if(resource == GameResource.Cash) {
			return new ResourceDictionary() {Cash = amount};
		} else if (resource == GameResource.Gems) {
			return new ResourceDictionary() {Gems = amount};
		} else if (resource == GameResource.Tourists) {
			return new ResourceDictionary() {Tourists = amount};
		} else if (resource == GameResource.Experience) {
			return new ResourceDictionary() {Experience = amount};
		} else if (resource == GameResource.Gold) {
			return new ResourceDictionary() {Gold = amount};
		} else if (resource == GameResource.Stars) {
			return new ResourceDictionary() {Stars = amount};
		}
		return new ResourceDictionary();
	}

	/// <summary>
	/// Goes through Set, so building and collectible keys are stored as well, and a collectible
	/// with ID 0 is skipped unless that key already exists.
	/// </summary>
	public static ResourceDictionary CreateWithResourceMap(Dictionary<GameResource, int> resourceMap) {
		var result = new ResourceDictionary();
		foreach(var entry in resourceMap) {
			result.Set(entry.Key, entry.Value);
		}
		return result;
	}


	public Dictionary<int, int> Collectibles {
		get { return this.collectibles ?? (this.collectibles = new Dictionary<int, int>()); }
		set { this.collectibles = value; }
	}

	public List<int> Buildings {
		get { return this.buildings ?? (this.buildings = new List<int>()); }
		set { this.buildings = value; }
	}

	public int GetCollectibleAmount(int collectibleId) {
		int result;
		this.Collectibles.TryGetValue(collectibleId, out result);
		return result;
	}

	public void SetCollectibleAmount(int collectibleId, int amount) {
		if (this.Collectibles.ContainsKey(collectibleId)) {
			this.Collectibles[collectibleId] = amount;
		} else {
			this.Collectibles.Add(collectibleId, amount);
		}
	}

	/// <summary>
	/// Reads and then writes, so a missing id starts from 0, and a negative amount can take the
	/// stored value below zero.
	/// </summary>
	public void AddCollectibleAmount(int collectibleid, int amount) {
		SetCollectibleAmount(collectibleid, GetCollectibleAmount(collectibleid) + amount);
	}

	/// <summary>
	/// Returns the largest collectible id present, or 0 when there is none above 0.
	/// CutDownToStorageLimit trims that id first.
	/// </summary>
	public int GetFirstCollectible() {
		var result = 0;
		foreach (var kvp in Collectibles) {
			if (result < kvp.Key) {
				result = kvp.Key;
			}
		}
		return result;
	}

	/// <summary>
	/// Expands the contents into counts per resource. Each building id becomes one key counted by
	/// its copies, and since equal ids give equal keys the count rises on repeats. Collectibles
	/// with a positive amount are resolved through their profile, and scalars appear only when
	/// positive.
	/// </summary>
	public Dictionary<GameResource, int> GetResourceMap() {
		var result = new Dictionary<GameResource, int>();
		foreach (var buildingId in Buildings) {
			var resource = GameResource.Building(buildingId);
			if (result.ContainsKey(resource)) {
				result[resource]++;
			} else {
				result.Add(resource, 1);
			}
		}
		foreach (var kvp in Collectibles) {
			if (kvp.Value > 0) {
				result.Add(GameResource.Collectible(GameProfile.Instance.GetProfile<CollectibleProfile>(kvp.Key)), kvp.Value);
			}
		}
		if (Tourists > 0) {
			result.Add(GameResource.Tourists, Tourists);
		}
		if (Gold > 0) {
			result.Add(GameResource.Gold, Gold);
		}
		if (Gems > 0) {
			result.Add(GameResource.Gems, Gems);
		}
		if (Cash > 0) {
			result.Add(GameResource.Cash, Cash);
		}
		if (Experience > 0) {
			result.Add(GameResource.Experience, Experience);
		}
		if (Stars > 0) {
			result.Add(GameResource.Stars, Stars);
		}
		return result;
	}


	public int Get(GameResource res) {
		if (res == GameResource.Cash) {
			return this.Cash;
		}
		if (res == GameResource.Gems) {
			return this.Gems;
		}
		if (res == GameResource.Gold) {
			return this.Gold;
		}
		if (res == GameResource.Stars) {
			return this.Stars;
		}
		if (res == GameResource.Tourists) {
			return this.Tourists;
		}
		if (res == GameResource.Experience) {
			return this.Experience;
		}
		if (res.IsBuilding) {
			return this.Buildings.FindAll(id => id == res.ID).Count;
		}
		// Every other resource is looked up by its ID in the collectibles.
		return this.Collectibles.ContainsKey(res.ID) ? this.Collectibles[res.ID] : 0;
	}

	/// <summary>
	/// Shared instances are matched by reference, and anything else is handled as a building or a
	/// collectible by its ID.
	/// </summary>
	public void Set(GameResource res, int value) {
		if (res == GameResource.Cash) {
			this.Cash = value;
			return;
		}
		if (res == GameResource.Gems) {
			this.Gems = value;
			return;
		}
		if (res == GameResource.Gold) {
			this.Gold = value;
			return;
		}
		if (res == GameResource.Stars) {
			this.Stars = value;
			return;
		}
		if (res == GameResource.Tourists) {
			this.Tourists = value;
			return;
		}
		if (res == GameResource.Experience) {
			this.Experience = value;
			return;
		}
		if (res.IsBuilding) {
			// Replaces the whole count: every copy is removed and then value copies are added, so
			// 0 or a negative value leaves none.
			this.Buildings.RemoveAll(id => id == res.ID);
			for (var i = 0; i < value; i++) {
				this.Buildings.Add(res.ID);
			}
			return;
		}
		// An existing key is overwritten even for ID 0, but a new key is added only for a nonzero
		// ID, so EmptyCollectible cannot create an entry.
		if (this.Collectibles.ContainsKey(res.ID)) {
			this.Collectibles[res.ID] = value;
		} else if(res.ID != 0) {
			this.Collectibles.Add(res.ID, value);
		}
	}

	/// <summary>
	/// Reads through Get and writes through Set, so for a building this adds that many copies.
	/// </summary>
	public void Add(GameResource res, int value) {
		this.Set(res, Get(res) + value);
	}

	/// <summary>
	/// Writes only positive scalars and non-empty collections, and reads the raw fields so
	/// collections never created are skipped.
	/// </summary>
	public virtual void Encode(IEncoder coder) {
		if(Cash > 0) coder.Add("cash", Cash);
		if(Gems > 0) coder.Add("gems", Gems);
		if(Gold > 0) coder.Add("gold", Gold);
		if(Stars > 0) coder.Add("stars", Stars);
		if(Tourists > 0) coder.Add("tourists", Tourists);
		if(Experience > 0) coder.Add("xp", Experience);
		if(collectibles != null && collectibles.Count > 0) { coder.Add("collectibles", this.collectibles); }
		if(buildings != null && buildings.Count > 0) { coder.Add("buildings", this.buildings); }
	}

	/// <summary>
	/// Missing scalar keys decode as 0, but a missing collection key keeps whatever collection this
	/// instance already held.
	/// </summary>
	public virtual bool Decode(IDecoder coder) {
		coder.Get("cash", out this.Cash, 0);
		coder.Get("gems", out this.Gems, 0);
		coder.Get("gold", out this.Gold, 0);
		coder.Get("stars", out this.Stars, 0);
		coder.Get("tourists", out this.Tourists, 0);
		coder.Get("xp", out this.Experience, 0);

		Dictionary<int, int> c;
		if (coder.Get("collectibles", out c)) { collectibles = c; }

		List<int> b;
		if (coder.Get("buildings", out b)) { buildings = b; }

		return true;
	}

	/// <summary>
	/// True when left covers right in every scalar and in every collectible right lists, with an
	/// absent key counting as 0. Buildings are not compared. Example: left Cash 100 holding 2 of
	/// collectible 5, against right Cash 50 holding 3 of it, gives false.
	/// </summary>
	public static bool operator >= (ResourceDictionary left, ResourceDictionary right) {
		if (left.Cash < right.Cash) return false;
		if (left.Gems < right.Gems) return false;
		if (left.Gold < right.Gold) return false;
		if (left.Stars < right.Stars) return false;
		if (left.Tourists < right.Tourists) return false;
		if (left.Experience < right.Experience) return false;

		foreach(var kvp in right.Collectibles) {
			int amount;
			left.Collectibles.TryGetValue(kvp.Key, out amount);
			if(amount < kvp.Value) {
				return false;
			}
		}
		return true;
	}

	public static bool operator <= (ResourceDictionary left, ResourceDictionary right) {
		return right >= left;
	}

	/// <summary>
	/// Objects of another type fall back to the base comparison. Otherwise the scalars, the
	/// collectible total, each of right's collectible amounts and the building list in order must
	/// all match.
	/// </summary>
	public override bool Equals(object other) {
		var right = other as ResourceDictionary;
		if(right == null) return base.Equals(other);

		if(Cash != right.Cash) return false;
		if(Gems != right.Gems) return false;
		if(Gold != right.Gold) return false;
		if(Stars != right.Stars) return false;
		if(Tourists != right.Tourists) return false;
		if(Experience != right.Experience) return false;

		// Comparing totals first catches extra positive entries in this dictionary, which the loop
		// over right's keys alone would miss.
		if(NumberOfCollectibles() != right.NumberOfCollectibles()) return false;
		foreach(var kvp in right.Collectibles) {
			int amount;
			Collectibles.TryGetValue(kvp.Key, out amount);
			if(amount != kvp.Value) {
				return false;
			}
		}
		if(Buildings.Count != right.Buildings.Count) return false;
		for(var i = 0; i < Buildings.Count; i++) {
			if(Buildings[i] != right.Buildings[i]) return false;
		}
		return true;
	}

	public override int GetHashCode() {
		return base.GetHashCode() + Cash.GetHashCode() + Gems.GetHashCode() + Gold.GetHashCode() + Stars.GetHashCode() + Tourists.GetHashCode() + Experience.GetHashCode() + Collectibles.GetHashCode() + Buildings.GetHashCode();
	}

	/// <summary>
	/// Scalars in other are added only when positive, collectible amounts are summed per id
	/// whatever their sign, and other's buildings are not merged.
	/// </summary>
	public void Add(ResourceDictionary other) {
		if(other.Cash > 0)
			this.Cash += other.Cash;
		if(other.Gems > 0)
			this.Gems += other.Gems;
		if(other.Gold > 0)
			this.Gold += other.Gold;
		if(other.Stars > 0)
			this.Stars += other.Stars;
		if(other.Tourists > 0)
			this.Tourists += other.Tourists;
		if(other.Experience > 0)
			this.Experience += other.Experience;
		
		foreach(var kvp in other.Collectibles) {
			if(Collectibles.ContainsKey(kvp.Key)) {
				Collectibles[kvp.Key] += kvp.Value;
			} else {
				Collectibles.Add(kvp.Key, kvp.Value);
			}
		}
	}

	/// <summary>
	/// Each scalar shrinks but never below 0, e.g. Cash 30 minus 50 gives 0. Collectibles are
	/// removed once they reach 0, and ids this dictionary lacks are ignored.
	/// </summary>
	public void Subtract(ResourceDictionary other) {
		if(other.Cash > 0)
			this.Cash = Mathf.Max(0, this.Cash - other.Cash);
		if(other.Gems > 0)
			this.Gems = Mathf.Max(0, this.Gems - other.Gems);
		if(other.Gold > 0)
			this.Gold = Mathf.Max(0, this.Gold - other.Gold);
		if(other.Stars > 0)
			this.Stars = Mathf.Max(0, this.Stars - other.Stars);
		if(other.Tourists > 0)
			this.Tourists = Mathf.Max(0, this.Tourists - other.Tourists);
		if(other.Experience > 0)
			this.Experience = Mathf.Max(0, this.Experience - other.Experience);
		
		foreach(var kvp in other.Collectibles) {
			if(Collectibles.ContainsKey(kvp.Key)) {
				var value = Mathf.Max(0, Collectibles[kvp.Key] - kvp.Value);
				if(value > 0) {
					Collectibles[kvp.Key] = value;
				} else {
					Collectibles.Remove(kvp.Key);
				}
			}
		}
	}

	public override string ToString() {
		var sb = new StringBuilder();
		sb.Append(string.Format("[ResourceDictionary: Cash={0}, Gems={1}, Gold={2}, Stars={3}, Tourists={4}, Experience={5} \nCollectibles:", Cash, Gems, Gold, Stars, Tourists, Experience));
		foreach(var c in Collectibles) {
			sb.AppendFormat(" ({0} : {1})", c.Key, c.Value);
		}
		if(Collectibles.Count == 0) sb.Append(" None");
		if(Buildings.Count > 0) {
			sb.Append("Buildings: ");
			foreach(var b in Buildings) {
				sb.Append(b + " ");
			}
		} else {
			sb.Append("\nNo buildings.");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Any collectible entry or building counts, so an entry stored with amount 0 still makes this
	/// non-empty.
	/// </summary>
	public bool IsEmpty() {
		return Cash == 0 && Gems == 0 && Gold == 0 && Stars == 0 && Experience == 0 && Tourists == 0 && Collectibles.Count == 0 && Buildings.Count == 0;
	}

	/// <summary>
	/// Sums the amounts, not the number of distinct ids.
	/// </summary>
	public int NumberOfCollectibles() {
		var result = 0;
		foreach(var kvp in Collectibles) {
			result += kvp.Value;
		}
		return result;
	}

	/// <summary>
	/// Removes collectibles from the highest id down until the total fits the limit, and a negative
	/// limit acts as 0. Example: {3: 4, 7: 5} with limit 2 must remove 7, so id 7 goes entirely and
	/// the remaining 2 come off id 3, which ends at 2.
	/// </summary>
	public void CutDownToStorageLimit(int storageLimit) {
		if(storageLimit < 0) storageLimit = 0;
		var numberToRemove = NumberOfCollectibles() - storageLimit;
		while(numberToRemove > 0) {
			var key = GetFirstCollectible();
			var amount = Collectibles[key];
			if(amount - numberToRemove <= 0) {
				Collectibles.Remove(key);
				numberToRemove -= amount;
			} else {
				Collectibles[key] = amount - numberToRemove;
				numberToRemove = 0;
			}
		}
	}
}
