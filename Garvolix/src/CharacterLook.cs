
/// <summary>
/// Describes an avatar's appearance as three maps keyed by slot (part ids for skins and for
/// clothes, plus a color per slot), together with a sex and an optional Spine json path. Static
/// helpers build fixed default looks and substitute them when a look is null or Assets cannot load
/// it. When Sex is undefined, the sex checks infer it from the part profiles and store the result,
/// and that result chooses the coloring groups and the default Spine path. Copying, merging and
/// comparing work on the maps, and Encode and Decode persist them with the sex stored as a
/// one-letter string.
/// </summary>
public class CharacterLook : IMultiSerializable, IEncodable, IDecodable
{
    /// <summary>
    /// Used only to warn when the sex has to be inferred from parts.
    /// </summary>
    private static NanoLog logger = NanoLog.CreateLogger("CharacterLook", new UnityEngine.Color(1f, 0.85f, 0.71f), true);
    /// <summary>
    /// Maps a color slot to the attachment names it tints; GetSlotColoringGroups uses this map only
    /// when IsMale is true.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, string[]> SlotColoringGroupsMale = new System.Collections.Generic.Dictionary<string, string[]>
    {
        {"brows", new string[]{"brows"} },
        {"eyes", new string[]{"iris"} },
        {"lips", new string[]{"lips"} },
        {"hair", new string[]{"hair"} }
    };

    /// <summary>
    /// Used whenever IsMale is false, including a sex that stays undefined after inference; it adds
    /// a makeup slot and tints two hair attachments.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, string[]> SlotColoringGroupsFemale = new System.Collections.Generic.Dictionary<string, string[]>
    {
        {"brows", new string[]{"brows"} },
        {"eyes", new string[]{"iris"} },
        {"makeup", new string[]{"e-makeup"}},
        {"lips", new string[]{"lips"} },
        {"hair", new string[]{"hair", "hair-back"} }
    };

    /// <summary>
    /// Slot name to part profile id; TryGetPart checks Skins before Clothes.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, int> Clothes;
    public System.Collections.Generic.Dictionary<string, int> Skins;
    public System.Collections.Generic.Dictionary<string, UnityEngine.Color32> Colors;

    public CharacterSex Sex;

    /// <summary>
    /// Filled on first use by GetSpineJsonPath when it is null.
    /// </summary>
    string spineJsonPath;

    /// <summary>
    /// Maps start empty so Decode can keep them when their keys are missing.
    /// </summary>
    public CharacterLook()
    {
        Clothes = new System.Collections.Generic.Dictionary<string, int>();
        Skins = new System.Collections.Generic.Dictionary<string, int>();
        Colors = new System.Collections.Generic.Dictionary<string, UnityEngine.Color32>();
    }

    public CharacterLook(CharacterSex characterSex,
        System.Collections.Generic.Dictionary<string, int> skins = null, System.Collections.Generic.Dictionary<string, int> clothes = null, System.Collections.Generic.Dictionary<string, UnityEngine.Color32> colors = null, string jsonPath = null)
    {
        Sex = characterSex;
        // Passed dictionaries are kept by reference, so the caller and this look share them; Copy
        // passes fresh copies for that reason.
        Skins = skins ?? new System.Collections.Generic.Dictionary<string, int>();
        Clothes = clothes ?? new System.Collections.Generic.Dictionary<string, int>();
        Colors = colors ?? new System.Collections.Generic.Dictionary<string, UnityEngine.Color32>();
        this.spineJsonPath = jsonPath;
    }

    public static string SexToString(CharacterSex sex)
    {
        switch (sex)
        {
            case CharacterSex.Male:
                return "m";
            case CharacterSex.Female:
                return "f";
            default:
                // Any other sex is written as empty, which SexFromString reads back as Undefined.
                return string.Empty;
        }
    }

    public static CharacterSex SexFromString(string sex)
    {
        if (sex != null)
        {
            // Case-insensitive, so "M" also gives Male; null or any other text gives Undefined.
            switch (sex.ToLower())
            {
                case "m":
                    return CharacterSex.Male;
                case "f":
                    return CharacterSex.Female;
            }
        }

        return CharacterSex.Undefined;
    }

    public static CharacterLook CreateDefaultMaleLook()
    {
        // Every call builds new dictionaries, so a caller can change the result without affecting
        // later defaults.
        var skins = new System.Collections.Generic.Dictionary<string, int>
        {
            {"tan", 100002},
            {"head", 101010},
            {"brows", 102006},
            {"eyes", 103006},
            {"lips", 104011},
            {"hair", 105012}
        };

        var clothes = new System.Collections.Generic.Dictionary<string, int>
        {
            {"jacket", 106000},
            {"pants", 106100},
            {"shoes", 106300}
        };

        var colors = new System.Collections.Generic.Dictionary<string, UnityEngine.Color32>
        {
            {"brows", new UnityEngine.Color32(69, 52, 41, 255)},
            {"eyes", new UnityEngine.Color32(94, 113, 113, 255)},
            {"hair", new UnityEngine.Color32(30, 23, 20, 255)},
            {"lips", new UnityEngine.Color32(192, 108, 96, 255)}
        };

        return new CharacterLook(CharacterSex.Male, skins, clothes, colors);
    }

    public static CharacterLook CreateDefaultFemaleLook()
    {
        var skins = new System.Collections.Generic.Dictionary<string, int>
        {
            {"tan", 110002},
            {"head", 111007},
            {"brows", 112007},
            {"eyes", 113006},
            {"lips", 114005},
            {"hair", 115000}
        };

        var clothes = new System.Collections.Generic.Dictionary<string, int>
        {
            {"shirt", 116221},
            {"pants", 116111},
            {"shoes", 116327}
        };

        var colors = new System.Collections.Generic.Dictionary<string, UnityEngine.Color32>
        {
            {"brows", new UnityEngine.Color32(69, 52, 41, 255)},
            {"eyes", new UnityEngine.Color32(60, 113, 177, 255)},
            {"hair", new UnityEngine.Color32(95, 52, 27, 255)},
            {"lips", new UnityEngine.Color32(228, 34, 37, 255)}
        };

        return new CharacterLook(CharacterSex.Female, skins, clothes, colors);
    }

    public static CharacterLook GetLookOrDefault(CharacterLook look)
    {
        CharacterLook validLook;
        if (look != null)
        {
            if (Assets.IsLookLoadable(look))
            {
                validLook = look;
            }
            else
            {
                // Reads Sex directly without inference, so an undefined sex gets the male default.
                validLook = look.Sex == CharacterSex.Female ? CreateDefaultFemaleLook() : CreateDefaultMaleLook();
            }
        }
        else
        {
            validLook = CreateDefaultMaleLook();
        }

        return validLook;
    }

    public System.Collections.Generic.Dictionary<string, string[]> GetSlotColoringGroups()
    {
        return IsMale() ? SlotColoringGroupsMale : SlotColoringGroupsFemale;
    }

    public bool IsMale()
    {
        // The inferred sex is stored; if it is still Undefined, every later call repeats the
        // search and logs the warning again.
        if (Sex == CharacterSex.Undefined)
        {
            Sex = TryFindSexFromParts();
        }

        return Sex == CharacterSex.Male;
    }

    public bool IsFemale()
    {
        if (Sex == CharacterSex.Undefined)
        {
            Sex = TryFindSexFromParts();
        }

        return Sex == CharacterSex.Female;
    }

    public string GetSpineJsonPath()
    {
        // The path is chosen once and cached, so a later change of Sex keeps the old path until
        // SetSpineJsonPath(null) clears it.
        return spineJsonPath ?? (spineJsonPath = IsMale() ? "Characters/Avatar/Avatar-guy" : "Characters/Avatar/Avatar-girl");
    }

    public void SetSpineJsonPath(string path)
    {
        spineJsonPath = path;
    }

    public CharacterSex TryFindSexFromParts()
    {
        logger.W("CharacterLook - Undefined Sex, trying to find real sex...");

        var gameProfile = GameProfile.Instance;
        // Skins are searched before clothes, and the first part profile with a defined sex wins.
        foreach (var skin in Skins)
        {
            var profile = gameProfile.GetProfile<AvatarPartProfile>(skin.Value);
            if (profile != null && profile.Sex != CharacterSex.Undefined)
            {
                return profile.Sex;
            }
        }

        foreach (var clothes in Clothes)
        {
            var profile = gameProfile.GetProfile<AvatarPartProfile>(clothes.Value);
            if (profile != null && profile.Sex != CharacterSex.Undefined)
            {
                return profile.Sex;
            }
        }

        return CharacterSex.Undefined;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("clothes", Clothes);
        coder.Add("skins", Skins);

        // Colors are written as an object keyed by slot, matching the key and index reads in
        // Decode.
        var colorObj = coder.CreateEmpty();
        foreach (var col in Colors)
        {
            colorObj.Add(col.Key, col.Value);
        }

        coder.Add("colors", colorObj);

        coder.Add("sex", SexToString(Sex));
    }

    public bool Decode(IDecoder coder)
    {
        string sex;
        // A missing sex reads as null and becomes Undefined, leaving inference to IsMale or
        // IsFemale.
        coder.Get("sex", out sex, null);
        Sex = SexFromString(sex);

        System.Collections.Generic.Dictionary<string, int> clothes;
        if (coder.Get("clothes", out clothes))
        {
            Clothes = clothes;
        }

        System.Collections.Generic.Dictionary<string, int> skins;
        if (coder.Get("skins", out skins))
        {
            Skins = skins;
        }

        IDecoder colors;
        coder.Get("colors", out colors);
        // Colors is always rebuilt, so a record without colors decodes to no colors, while Clothes
        // and Skins keep their current maps when their keys are absent.
        Colors = new System.Collections.Generic.Dictionary<string, UnityEngine.Color32>();
        if (colors != null)
        {
            for (int i = 0; i < colors.Count; i++)
            {
                string key;
                colors.GetKey(i, out key);

                UnityEngine.Color32 value;
                colors.Get(i, out value);

                Colors.Add(key, value);
            }
        }

        return true;
    }

    public CharacterLook Copy()
    {
        return new CharacterLook(Sex, new System.Collections.Generic.Dictionary<string, int>(Skins),
            new System.Collections.Generic.Dictionary<string, int>(Clothes),
            new System.Collections.Generic.Dictionary<string, UnityEngine.Color32>(Colors),
            spineJsonPath);
    }

    public void CopyFromLook(CharacterLook other)
    {
        // Clears first so slots missing from other do not survive; Sex and the path are copied
        // too, unlike in AddFromLook.
        ClearAll();
        Sex = other.Sex;
        spineJsonPath = other.spineJsonPath;
        AddFromLook(other);
    }

    public void AddFromLook(CharacterLook other)
    {
        // Merges without clearing: slots from other overwrite matching ones here, and slots only
        // present here remain.
        AddClothesFromLook(other);
        AddSkinsFromLook(other);
        AddColorsFromLook(other);
    }

    public void AddClothesFromLook(CharacterLook other)
    {
        AddDictValues(Clothes, other.Clothes);
    }

    public void AddSkinsFromLook(CharacterLook other)
    {
        AddDictValues(Skins, other.Skins);
    }

    public void AddColorsFromLook(CharacterLook other)
    {
        AddDictValues(Colors, other.Colors);
    }

    public void AddClothes(System.Collections.Generic.Dictionary<string, int> other)
    {
        AddDictValues(Clothes, other);
    }

    public void AddColors(System.Collections.Generic.Dictionary<string, UnityEngine.Color32> other)
    {
        AddDictValues(Colors, other);
    }

    /// <summary>
    /// Indexer assignment overwrites an existing key instead of throwing on duplicates.
    /// </summary>
    void AddDictValues<T, K>(System.Collections.Generic.Dictionary<T, K> myDict, System.Collections.Generic.Dictionary<T, K> otherDict)
    {
        foreach (var kv in otherDict)
        {
            myDict[kv.Key] = kv.Value;
        }
    }

    public void ClearSkins()
    {
        Skins.Clear();
    }

    public void ClearClothes()
    {
        Clothes.Clear();
    }

    public void ClearColors()
    {
        Colors.Clear();
    }

    public void ClearAll()
    {
        ClearClothes();
        ClearColors();
        ClearSkins();
    }

    /// <summary>
    /// Returns 0 when the slot is found in neither map.
    /// </summary>
    public int TryGetPart(string partType)
    {
        int value;
        if (Skins.TryGetValue(partType, out value))
        {
            return value;
        }
        else if (Clothes.TryGetValue(partType, out value))
        {
            return value;
        }

        return 0;
    }

    public int TryGetClothes(string clothesType)
    {
        int value;
        if (Clothes.TryGetValue(clothesType, out value))
        {
            return value;
        }

        return 0;
    }

    public int TryGetSkin(string skinType)
    {
        int value;
        if (Skins.TryGetValue(skinType, out value))
        {
            return value;
        }

        return 0;
    }

    public int GetHeadIndex()
    {
        // Requires a "tan" entry, since the indexer throws when the key is absent; a value of 0
        // yields -1.
        var headAvId = Skins["tan"];
        if (headAvId == 0)
        {
            return -1;
        }

        // The default male tan 100002 gives 100002 - 99999 = 3, and the default female 110002
        // gives 110002 - 109999 = 3; any look that is not male takes the second offset.
        return IsMale() ? headAvId - 99999 : headAvId - 109999;
    }

    public bool HasClothesOfType(string clothesType)
    {
        return Clothes.ContainsKey(clothesType);
    }

    /// <summary>
    /// Check if this look has a clothe by the profile id.
    /// </summary>
    /// <returns><c>true</c>, if clothes was hased, <c>false</c> otherwise.</returns>
    /// <param name="clothesId">Clothes identifier.</param>
    public bool HasClothes(int clothesId)
    {
        // Looks at values only, so the id matches in any slot.
        return Clothes.ContainsValue(clothesId);
    }

    public bool HasClothes(ClothesProfile clothesProfile)
    {
        return Clothes.ContainsValue(clothesProfile.ProfileId);
    }

    public bool HasSkin(int clothesId)
    {
        return Skins.ContainsValue(clothesId);
    }

    public bool HasSkin(ClothesProfile clothesProfile)
    {
        return Skins.ContainsValue(clothesProfile.ProfileId);
    }

    public bool HasSkins(System.Collections.Generic.Dictionary<string, int> otherSkins)
    {
        foreach (var entry in otherSkins)
        {
            // Every id in otherSkins must appear in some skin slot here; slot names are ignored
            // and an empty map gives true.
            if (!HasSkin(entry.Value))
            {
                return false;
            }
        }

        return true;
    }

    public bool HasClothes(System.Collections.Generic.Dictionary<string, int> otherClothes)
    {
        foreach (var entry in otherClothes)
        {
            if (!HasClothes(entry.Value))
            {
                return false;
            }
        }

        return true;
    }

    public bool HasColors(System.Collections.Generic.Dictionary<string, UnityEngine.Color32> otherColors)
    {
        foreach (var entry in otherColors)
        {
            UnityEngine.Color32 colorToCompare;
            if (Colors.TryGetValue(entry.Key, out colorToCompare))
            {
                // Compares the four channels one by one; a slot missing here also fails.
                if (colorToCompare.r != entry.Value.r || colorToCompare.g != entry.Value.g || colorToCompare.b != entry.Value.b ||
                    colorToCompare.a != entry.Value.a)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    public bool HasPartsFromLook(CharacterLook other)
    {
        // Colors are not part of this check.
        return HasSkins(other.Skins) && HasClothes(other.Clothes);
    }

    public bool IsEqual(CharacterLook other)
    {
        // Equal counts plus containment of the ids; slot names are not compared, so the same ids
        // under swapped slots still count as equal.
        bool sameSize = other.Skins.Count == Skins.Count &&
                        other.Clothes.Count == Clothes.Count &&
                        other.Colors.Count == Colors.Count;

        return sameSize && HasSkins(other.Skins) && HasClothes(other.Clothes) && HasColors(other.Colors);
    }
}
