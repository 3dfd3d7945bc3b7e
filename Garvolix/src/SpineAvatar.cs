/*
 * Builds a Spine character on this GameObject from a CharacterLook, which holds clothes and skins
 * as part type to profile id maps plus colours keyed by part name. A full load creates a runtime
 * SkeletonDataAsset from the look's spine json and each part's atlas, then applies the head
 * attachment and slot colours. Later edits reuse the loaded skeleton when the look's json is
 * unchanged, swapping slot attachments one part at a time; otherwise the skeleton is rebuilt.
 * usedAtlasCache records which profile's atlas backs each part type, and the in-place path
 * compares against it. Animation calls are forwarded to animationData, which a load call or the
 * inspector must set first.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Spine.Unity.SkeletonAnimation))]
public class SpineAvatar : MonoBehaviour {
    /// <summary>
    /// Written by LoadManager with the manager's profile id; ReloadManager reads it back to reload
    /// that manager.
    /// </summary>
    public int CharacterID;

    /// <summary>
    /// Taken from the required component in Awake; ReloadSkeleton does nothing while it is null.
    /// </summary>
    protected SkeletonAnimation skeletonAnim;
    /// <summary>
    /// SetSex parks the outgoing look here by reference and restores it when switching back, so
    /// edits made to one sex survive toggling.
    /// </summary>
    protected CharacterLook lastMaleLook;
    protected CharacterLook lastFemaleLook;
    /// <summary>
    /// The look being shown; most methods dereference it without a null check, so a load or SetLook
    /// call has to come first.
    /// </summary>
    protected CharacterLook currentLook;

    /// <summary>
    /// Chosen by sex in LoadLook and ReloadAnimationData, or taken from a manager profile; every
    /// Animation method calls through it.
    /// </summary>
    [SerializeField]
    private SpineAnimationData animationData;
    [SerializeField]
    private AudioSource audioSource;

    /// <summary>
    /// Static, so shared by every avatar and keyed by load path; only successful loads are stored,
    /// so a failing path is retried on each request.
    /// </summary>
    protected static Dictionary<String, TextAsset> spineJsonCache = new Dictionary<string, TextAsset>();
    /// <summary>
    /// Static as well; CacheSkeletonData overwrites any earlier entry for the same path.
    /// </summary>
    protected static Dictionary<String, SkeletonData> skeletonDataCache = new Dictionary<string, SkeletonData>();

    /// <summary>
    /// Pairs a profile id with its atlas so a part type can be checked for "already showing this
    /// profile" without loading anything.
    /// </summary>
    protected class AtlasIdPair
    {
        public int ProfileId;
        public AtlasAsset AtlasAsset;

        public AtlasIdPair(int profileId, AtlasAsset atlasAsset)
        {
            ProfileId = profileId;
            AtlasAsset = atlasAsset;
        }
    }

    /// <summary>
    /// Keyed by clothes or skin type; ReloadAtlasAssets replaces it whole, while AddPartAtlas and
    /// the Remove methods edit single entries.
    /// </summary>
    protected Dictionary<String, AtlasIdPair> usedAtlasCache = new Dictionary<string, AtlasIdPair>();
    /// <summary>
    /// Region names start with the slot name followed by '+', so the text before the first '+'
    /// picks the slot.
    /// </summary>
    protected static char[] regionNameDelimiters = new char[] { '+' };

    protected void Awake() {
        skeletonAnim = GetComponent<SkeletonAnimation>();

        // The voice source is registered only when a game controller exists; OnDestroy applies the
        // same test so registration and unregistration stay paired.
        if (audioSource != null && GameController.Instance != null) {
            SoundManager.Instance.RegisterVoiceSource(audioSource);
        }
    }

    void OnDestroy() {
        if (audioSource != null && GameController.Instance != null) {
            SoundManager.Instance.UnregisterSource(audioSource);
        }
    }

    /// <summary>
    /// Load default empty avatar
    /// </summary>
    public void LoadDefaultLook() {
        // Both defaults are seeded so SetSex finds a stored look for either sex; the female one is
        // shown first.
        lastMaleLook = CharacterLook.CreateDefaultMaleLook();
        lastFemaleLook = CharacterLook.CreateDefaultFemaleLook();
        LoadLook(lastFemaleLook);
    }

    /// <summary>
    /// Load current players avatar
    /// </summary>
    public void LoadSavedAvatarLook() {
        LoadLook(GameState.Instance.PlayerState.AvatarLook);
    }

    /// <summary>
    /// Load character from the look
    /// </summary>
    public void LoadLook(CharacterLook look) {
        // Animation data is reloaded only when none is set, no look is loaded yet, or the sex
        // changes; otherwise the existing data is kept, even if it came from a manager profile.
        if (animationData == null || currentLook == null || currentLook.Sex != look.Sex) {
            if (look.Sex == CharacterSex.Male) {
                animationData = Assets.Load<SpineAnimationData>("Characters/Animation Data/player-male-animation");
            } else {
                animationData = Assets.Load<SpineAnimationData>("Characters/Animation Data/player-female-animation");
            }
        }

        // The passed object itself becomes currentLook, so later edits through this avatar change
        // that object.
        currentLook = look;
        ReloadSkeleton();
    }

    public void ReloadAnimationData() {
        // Picks the data set for the current sex unconditionally, unlike LoadLook which reloads
        // only on a change.
        if (currentLook.Sex == CharacterSex.Male) {
            animationData = Assets.Load<SpineAnimationData>("Characters/Animation Data/player-male-animation");
        } else {
            animationData = Assets.Load<SpineAnimationData>("Characters/Animation Data/player-female-animation");
        }
    }

    public void LoadManager(int managerId) {
        // A failed lookup reaches the warning branch of the overload below.
        var manager = GameProfile.Instance.GetProfile<ManagerProfile>(managerId);
        LoadManager(manager);
    }

    public void LoadManager(ManagerProfile managerProfile) {
        if (managerProfile != null) {
            // The avatar works on Look.Copy() rather than the profile's own Look object.
            currentLook = managerProfile.Look.Copy();
            animationData = managerProfile.AnimationData;
            CharacterID = managerProfile.ProfileId;

            ReloadSkeleton();
        } else {
            Debug.LogWarning("SpineAvatar.LoadManager - missing manager profile.");
        }
    }

    /// <summary>
    /// ContextMenu exposes this in the Unity inspector so a manager can be reloaded from
    /// CharacterID by hand.
    /// </summary>
    [ContextMenu("ReloadManager")]
    protected void ReloadManager() {
        LoadManager(CharacterID);
    }

    public void SaveAvatarLook() {
        StateManager.Instance.SavePlayerLook(currentLook);
    }

    /// <summary>
    /// Hits only when the type is cached with the same profile id; a different profile for the same
    /// type counts as a miss and returns null.
    /// </summary>
    protected AtlasAsset GetCachedAtlasAsset(string type, int profileId) {
        AtlasIdPair pair;
        if (usedAtlasCache.TryGetValue(type, out pair) && pair.ProfileId == profileId) {
            return pair.AtlasAsset;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns whatever atlas is cached for the type, regardless of profile.
    /// </summary>
    protected AtlasAsset GetCachedAtlasAsset(string type) {
        AtlasIdPair pair;
        return usedAtlasCache.TryGetValue(type, out pair) ? pair.AtlasAsset : null;
    }

    protected AtlasIdPair GetCachedAtlasAssetPair(string type) {
        AtlasIdPair atlasAssetPair;
        return usedAtlasCache.TryGetValue(type, out atlasAssetPair) ? atlasAssetPair : null;
    }

    /// <summary>
    /// Tries the cache, then the atlas-part profile; it never writes the cache, so the caller
    /// decides whether to record the result, and a null result is logged.
    /// </summary>
    protected AtlasAsset GetAtlasAsset(string type, int profileId) {
        AtlasAsset atlasAsset = GetCachedAtlasAsset(type, profileId);
        if (atlasAsset == null) {
            atlasAsset = AvatarAtlasPartProfile.GetAtlasAsset(profileId);
        }

        if (atlasAsset == null) {
            Debug.LogWarningFormat("SpineAvatar.GetAtlasAsset - atlas not found for clothes {0}", profileId);
        }

        return atlasAsset;
    }

    /// <summary>
    /// Compared by reference in ApplyCurrentLook against the look's json to choose between in-place
    /// edits and a rebuild.
    /// </summary>
    protected TextAsset GetCurrentSpineJson() {
        return skeletonAnim.skeletonDataAsset.skeletonJSON;
    }

    /// <summary>
    /// The first successful load of a path is stored, so later calls return the same TextAsset
    /// instance, which the reference comparison relies on.
    /// </summary>
    protected TextAsset GetCachedSpineJson(string spinePath) {
        TextAsset json;
        if (spineJsonCache.TryGetValue(spinePath, out json)) {
            return json;
        }

        json = Assets.Load<TextAsset>(spinePath);
        if (json != null) {
            spineJsonCache.Add(spinePath, json);
        } else {
            Debug.LogWarning("Unable to load spine json: " + spinePath);
        }

        return json;
    }

    protected TextAsset GetLookSpineJson() {
        return GetCachedSpineJson(currentLook.GetSpineJsonPath());
    }

    protected SkeletonData GetCachedSkeletonData(string spinePath) {
        SkeletonData data;
        return skeletonDataCache.TryGetValue(spinePath, out data) ? data : null;
    }

    protected SkeletonData GetLookSkeletonData() {
        return GetCachedSkeletonData(currentLook.GetSpineJsonPath());
    }

    protected void CacheSkeletonData(string spinePath, SkeletonData data) {
        skeletonDataCache[spinePath] = data;
    }

    /// <summary>
    /// Stores the live skeleton's data under the current look's json path.
    /// </summary>
    protected void CacheLookSkeletonData() {
        CacheSkeletonData(currentLook.GetSpineJsonPath(), skeletonAnim.skeleton.Data);
    }

    /// <summary>
    /// Builds a fresh cache covering every clothes part, then every skin part; parts with no atlas
    /// are left out of both the array and the cache. A type key present in both Clothes and Skins
    /// makes the second Add throw.
    /// </summary>
    protected AtlasAsset[] ReloadAtlasAssets() {
        Dictionary<String, AtlasIdPair> newAtlasCache = new Dictionary<String, AtlasIdPair>();
        // Capacity is the most atlases there can be, one per clothes or skin entry.
        List<AtlasAsset> atlasAssets = new List<AtlasAsset>(currentLook.Clothes.Count + currentLook.Skins.Count);

        foreach (KeyValuePair<String, int> item in currentLook.Clothes) {
            AtlasAsset asset = GetAtlasAsset(item.Key, item.Value);
            if (asset != null) {
                atlasAssets.Add(asset);
                newAtlasCache.Add(item.Key, new AtlasIdPair(item.Value, asset));
            }
        }

        foreach (KeyValuePair<String, int> item in currentLook.Skins) {
            AtlasAsset asset = GetAtlasAsset(item.Key, item.Value);
            if (asset != null) {
                atlasAssets.Add(asset);
                newAtlasCache.Add(item.Key, new AtlasIdPair(item.Value, asset));
            }
        }

        // Swapped whole, so types no longer in the look drop out of the cache.
        usedAtlasCache = newAtlasCache;

        return atlasAssets.ToArray();
    }

    protected void ReloadSkeletonDataAsset(AtlasAsset[] atlasAssets) {
        // A new asset is made on each reload; all its fields must be set before Initialize reads
        // them.
        SkeletonDataAsset dataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        dataAsset.atlasAssets = atlasAssets;
        dataAsset.skeletonJSON = GetLookSpineJson();
        // Empty mix tables leave defaultMix, 0.2 seconds, as the crossfade between any two
        // animations.
        dataAsset.fromAnimation = new string[0];
        dataAsset.toAnimation = new string[0];
        dataAsset.duration = new float[0];
        dataAsset.defaultMix = 0.2f;
        // Converts json units to Unity units: 200 json units become 2 world units. AttachRegion
        // reads this scale back.
        dataAsset.scale = 0.01f;
        skeletonAnim.skeletonDataAsset = dataAsset;

        skeletonAnim.initialSkinName = "default";

        // Initialize(true) discards the old skeleton state and rebuilds it from the new asset.
        skeletonAnim.Initialize(true);
    }

    public void ReloadSkeleton() {
        if (skeletonAnim == null || currentLook == null) {
            return;
        }

        // Atlases are gathered first because the data asset needs them before the skeleton is
        // built.
        AtlasAsset[] atlasAssets = ReloadAtlasAssets();
        ReloadSkeletonDataAsset(atlasAssets);

        // The skeleton can still be null after Initialize, for example when the json failed to
        // load; skins, head and colours need it, so stop here.
        if (skeletonAnim.skeleton == null) {
            return;
        }

        // The default skin must be active before ApplyCurrentHead, which reads and writes
        // skeleton.Skin.
        skeletonAnim.skeleton.SetSkin("default");
        ApplyCurrentHead();
        ApplyColors();
    }

    protected void ApplyCurrentLook() {
        TextAsset curJson = GetCurrentSpineJson();
        TextAsset lookJson = GetLookSpineJson();
        // Same TextAsset means the same skeleton, so only the parts change; a different json, such
        // as after a sex change, needs a full rebuild.
        if (curJson == lookJson) {
            ApplyCurrentClothes();
            ApplyCurrentSkins();
        } else {
            ReloadSkeleton();
        }
    }

    protected void ApplyCurrentClothes() {
        // Keys are collected first because removing from usedAtlasCache while enumerating it would
        // throw.
        List<String> remove = new List<String>();

        foreach (KeyValuePair<String, AtlasIdPair> item in usedAtlasCache) {
            // A cached type stays if it is still a skin or clothes type in the look; only types
            // gone from both are stripped.
            if (!currentLook.Skins.ContainsKey(item.Key) && !currentLook.Clothes.ContainsKey(item.Key)) {
                remove.Add(item.Key);
            }
        }

        foreach (var item in remove) {
            RemoveClothesTypeAtlas(item);
        }

        // AddPartAtlas returns at once for a type already showing the same profile, so only
        // changed clothes are reattached.
        foreach (KeyValuePair<String, int> item in currentLook.Clothes) {
            AddPartAtlas(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Skins are attached without clearing old attachments and are matched by name into the active
    /// skin; the head and colours are reapplied afterwards.
    /// </summary>
    protected void ApplyCurrentSkins() {
        foreach (KeyValuePair<String, int> item in currentLook.Skins) {
            AddSkinAtlas(item.Key, item.Value);
        }

        ApplyCurrentHead();
        ApplyColors();
    }

    protected void ApplyCurrentHead() {
        // Finds the region named head at the look's head index in the atlas of the look's head
        // part, then replaces the head attachment in the head slot and in the active skin.
        SetNewAttachmentByName(FindAtlasRegion("head", "head", currentLook.GetHeadIndex()), "head", "head", skeletonAnim.skeleton.Skin);
    }

    protected void ApplyColors() {
        foreach (var colorItem in currentLook.Colors) {
            SetLookPartColor(colorItem.Key, colorItem.Value);
        }

        // Update(0f) poses the skeleton without advancing time and LateUpdate rebuilds the mesh,
        // so new colours show at once instead of on the next frame.
        skeletonAnim.Update(0f);
        skeletonAnim.LateUpdate();
    }

    public void SetColors(Dictionary<String, Color32> colors) {
        // Merges the given colours into the look before all look colours are reapplied.
        currentLook.AddColors(colors);
        ApplyColors();
    }

    public void AddClothes(int profileId) {
        ClothesProfile clothes = GameProfile.Instance.GetProfile<ClothesProfile>(profileId);
        if (clothes != null) {
            AddClothes(clothes);
        } else {
            Debug.LogWarningFormat("SpineAvatar.AddClothes - clothesProfile not found for clothes {0}", profileId);
        }
    }

    public void AddClothes(ClothesProfile clothesProfile) {
        if (clothesProfile != null) {
            AddClothes(clothesProfile.Type, clothesProfile.ProfileId);
        }
    }

    public void AddClothes(String type, int profileId) {
        // The look records the clothes only when the atlas was attached, so look and cache stay in
        // step.
        if (AddPartAtlas(type, profileId)) {
            currentLook.Clothes[type] = profileId;
        }
    }

    /// <summary>
    /// A type already showing this profile returns true with no work. Otherwise the old atlas's
    /// regions are cleared (when removeOld) before the new atlas's are attached. skin, matchName
    /// and defaultRegionIndex pass through to region attachment; false means no atlas was found.
    /// </summary>
    protected bool AddPartAtlas(String type, int profileId, bool removeOld = true, Skin skin = null, bool matchName = false, int defaultRegionIndex = -1) {
        AtlasIdPair oldPair = GetCachedAtlasAssetPair(type);
        if (oldPair != null) {
            if (oldPair.ProfileId == profileId) {
                return true;
            }

            if (oldPair.AtlasAsset != null && removeOld) {
                RemoveAtlasRegions(oldPair.AtlasAsset.GetAtlas(), skin, matchName); // remove old skin attachments
            }
        }

        AtlasAsset newAsset = AvatarAtlasPartProfile.GetAtlasAsset(profileId);
        if (newAsset != null) {
            AttachAtlasRegions(newAsset.GetAtlas(), skin, matchName, defaultRegionIndex);
            // The cache is updated only after the new regions are attached.
            usedAtlasCache[type] = new AtlasIdPair(profileId, newAsset);
            return true;
        } else {
            Debug.LogWarningFormat("SpineAvatar.AddClothes - atlas not found for clothes {0}", profileId);
        }

        return false;
    }

    protected bool AddSkinAtlas(String type, int profileId) {
        // removeOld is false because skin attachments are replaced by name, and the active skin is
        // passed so the new attachments are also stored in it.
        return AddPartAtlas(type, profileId, false, skeletonAnim.skeleton.Skin, true);
    }

    public void RemoveClothes(int profileId) {
        ClothesProfile clothes = GameProfile.Instance.GetProfile<ClothesProfile>(profileId);
        if (clothes != null) {
            RemoveClothes(clothes);
        } else {
            Debug.LogWarningFormat("SpineAvatar.RemoveClothes - clothesProfile not found for clothes {0}", profileId);
        }
    }

    public void RemoveClothes(ClothesProfile clothesProfile) {
        if (clothesProfile != null) {
            RemoveClothes(clothesProfile.Type, clothesProfile.ProfileId);
        }
    }

    public void RemoveClothes(String type, int profileId) {
        // The look changes only when the cached entry for the type is this exact profile;
        // otherwise nothing is removed.
        if (RemoveClothesAtlas(type, profileId)) {
            currentLook.Clothes.Remove(type);
        }
    }

    public void RemoveClothesType(String type) {
        // Clears whatever atlas backs the type and drops the type from the look even if nothing
        // was cached.
        RemoveClothesTypeAtlas(type);
        currentLook.Clothes.Remove(type);
    }

    protected bool RemoveClothesAtlas(String type, int profileId) {
        AtlasAsset asset = GetCachedAtlasAsset(type, profileId);
        if (asset != null) {
            // Called without skin or name matching, so every slot named by the atlas regions is
            // emptied whatever it currently shows.
            RemoveAtlasRegions(asset.GetAtlas());
            usedAtlasCache.Remove(type);
            return true;
        }

        return false;
    }

    protected bool RemoveClothesTypeAtlas(String type) {
        AtlasAsset asset = GetCachedAtlasAsset(type);
        if (asset != null) {
            RemoveAtlasRegions(asset.GetAtlas());
            usedAtlasCache.Remove(type);
            return true;
        }

        return false;
    }

    public void SetSkin(int profileId) {
        SkinProfile skin = GameProfile.Instance.GetProfile<SkinProfile>(profileId);
        // A failed lookup passes null on, which the overload below ignores without a warning.
        SetSkin(skin);
    }

    public void SetSkin(SkinProfile skinProfile) {
        if (skinProfile != null) {
            // Unlike AddClothes, the look records the skin before the atlas is attached, even if
            // the attach then fails.
            currentLook.Skins[skinProfile.Type] = skinProfile.ProfileId;
            AddSkinAtlas(skinProfile.Type, skinProfile.ProfileId);
            // Only a head skin needs ApplyCurrentHead, since it reads the region from the look's
            // head part.
            if (skinProfile.Type == "head") {
                ApplyCurrentHead();
            }

            ApplyColors();
        }
    }

    public void SetTan(TanProfile tanProfile) {
        if (tanProfile != null) {
            currentLook.Skins[tanProfile.Type] = tanProfile.ProfileId;
            // Tan colours are merged before ApplyColors so they take effect in the same pass; the
            // head is always reapplied.
            currentLook.AddColors(tanProfile.Colors);
            AddSkinAtlas(tanProfile.Type, tanProfile.ProfileId);
            ApplyCurrentHead();
            ApplyColors();
        }
    }

    public void RemoveOutfit(OutfitProfile outfitProfile) {
        if (outfitProfile != null) {
            // Clothes are removed by type key, so any item in those types goes, whether or not it
            // came from this outfit.
            foreach (var item in outfitProfile.Clothes) {
                currentLook.Clothes.Remove(item.Key);
            }

            // ApplyCurrentLook then strips the atlases of the removed types through
            // ApplyCurrentClothes, unless a type is still a skin type.
            ApplyCurrentLook();
        }
    }

    public void SetOutfit(OutfitProfile outfitProfile) {
        if (outfitProfile != null) {
            currentLook.AddClothes(outfitProfile.Clothes);
            ApplyCurrentLook();
        }
    }

    public CharacterLook GetLook() {
        return currentLook.Copy();
    }

    public void SetLook(CharacterLook newLook) {
        if (currentLook == null) {
            currentLook = new CharacterLook(newLook.Sex);
        }

        // Copies into the existing object, so anything else referencing currentLook, such as a
        // stored per-sex look, sees the change.
        currentLook.CopyFromLook(newLook);

        ApplyCurrentLook();
    }

    public void SetSkinsFromLook(CharacterLook newLook) {
        if (currentLook == null) {
            currentLook = new CharacterLook(newLook.Sex);
        }

        // Skins and colours are replaced while clothes stay; ApplyCurrentSkins edits in place
        // without checking whether the json changed.
        currentLook.ClearColors();
        currentLook.ClearSkins();

        currentLook.AddSkinsFromLook(newLook);
        currentLook.AddColorsFromLook(newLook);

        ApplyCurrentSkins();
    }

    public void SetClothesFromLook(CharacterLook newLook) {
        if (currentLook == null) {
            currentLook = new CharacterLook(newLook.Sex);
        }

        // Only clothes are replaced, again in place without a json check.
        currentLook.ClearClothes();
        currentLook.AddClothesFromLook(newLook);

        ApplyCurrentClothes();
    }

    public void SetLookFromSpine(SpineAvatar otherSpine) {
        // GetLook returns a copy, so later edits on either avatar do not affect the other.
        currentLook = otherSpine.GetLook();
        ApplyCurrentLook();
    }

    public void SetPartsFromLook(CharacterLook newLook) {
        // Merges the new look's parts into the current one instead of clearing first.
        currentLook.AddFromLook(newLook);
        ApplyCurrentLook();
    }

    public bool HasOutfit(OutfitProfile outfitProfile) {
        // An outfit with no clothes counts as fully worn.
        foreach (var item in outfitProfile.Clothes) {
            if (!HasClothes(item.Value)) {
                return false;
            }
        }

        return true;
    }

    public bool HasClothes(ClothesProfile clothesProfile) {
        // Compares the id stored for the clothes type with the profile's id.
        int clothesId = currentLook.TryGetClothes(clothesProfile.Type);
        return clothesId == clothesProfile.ProfileId;
    }

    public bool HasClothes(int profileId) {
        return currentLook.HasClothes(profileId);
    }

    public bool HasSkin(SkinProfile skinProfile) {
        int skinId = currentLook.TryGetSkin(skinProfile.Type);
        return skinId == skinProfile.ProfileId;
    }

    public bool HasSkin(int profileId) {
        return currentLook.HasSkin(profileId);
    }

    public bool HasPartsFromLook(CharacterLook look) {
        return currentLook.HasPartsFromLook(look);
    }

    public bool AreAllClothesBought() {
        PlayerState player = GameState.Instance.PlayerState;
        // True for an empty clothes map.
        foreach (var item in currentLook.Clothes) {
            if (!player.IsClothesBought(item.Value)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true if any worn clothes are unbought, even when a missing profile means its cost is
    /// not added; the total starts zeroed.
    /// </summary>
    private bool GetUnboughtClothesCost(out ResourceDictionary totalCost) {
        bool hasUnboughtClothes = false;
        totalCost = ResourceDictionary.Create(0, 0, 0, 0, 0, 0, null, null);
        PlayerState player = GameState.Instance.PlayerState;
        GameProfile game = GameProfile.Instance;
        foreach (var item in currentLook.Clothes) {
            if (!player.IsClothesBought(item.Value)) {
                hasUnboughtClothes = true;
                ClothesProfile clothes = game.GetProfile<ClothesProfile>(item.Value);
                if (clothes != null) {
                    totalCost.Add(clothes.Cost);
                }
            }
        }

        return hasUnboughtClothes;
    }

    /// <summary>
    /// Unbought clothes whose profile cannot be found are left out of the list.
    /// </summary>
    private List<ClothesProfile> GetUnboughtClothes() {
        List<ClothesProfile> unbought = new List<ClothesProfile>();
        PlayerState player = GameState.Instance.PlayerState;
        GameProfile game = GameProfile.Instance;
        foreach (var item in currentLook.Clothes) {
            if (!player.IsClothesBought(item.Value)) {
                ClothesProfile clothes = game.GetProfile<ClothesProfile>(item.Value);
                if (clothes != null) {
                    unbought.Add(clothes);
                }
            }
        }

        return unbought;
    }

    public void SetSex(CharacterSex avatarSex) {
        // Nothing happens when the sex is unchanged. The outgoing look is stored by reference and
        // the stored or default look for the new sex takes its place.
        if (currentLook.Sex != avatarSex) {
            if (avatarSex == CharacterSex.Male) {
                lastFemaleLook = currentLook;
                currentLook = lastMaleLook != null ? lastMaleLook : CharacterLook.CreateDefaultMaleLook();
            } else {
                lastMaleLook = currentLook;
                currentLook = lastFemaleLook != null ? lastFemaleLook : CharacterLook.CreateDefaultFemaleLook();
            }

            // The other sex normally uses a different json, which sends ApplyCurrentLook down the
            // rebuild path.
            ApplyCurrentLook();
        }
    }

    public CharacterSex GetSex() {
        return currentLook.Sex;
    }

    public bool IsMale() {
        return currentLook.IsMale();
    }

    public bool IsFemale() {
        return currentLook.IsFemale();
    }

    private void RunAnimation(String triggerName, bool loop = false) {
        // Plays a named animation through animationData with this avatar's voice source.
        animationData.PlayByName(triggerName, skeletonAnim, audioSource, loop);
    }

    public void AnimationIdle(bool loop = false) {
        animationData.PlayIdle(skeletonAnim, audioSource, loop);
    }

    public void AnimationTalk(bool loop = false) {
        animationData.PlayTalk(skeletonAnim, audioSource, loop);
    }

    public void AnimationQuestCompleted(bool loop = false) {
        animationData.PlayQuestCompleted(skeletonAnim, audioSource, loop);
    }

    public void AnimationHello(bool loop = false) {
        animationData.PlayHello(skeletonAnim, audioSource, loop);
    }

    public void AnimationDressUp(bool loop = false) {
        animationData.PlayDressUp(skeletonAnim, audioSource, loop);
    }

    public void SetPartColor(String partName, Color partColor) {
        // Stored as Color32, so each channel is rounded to a multiple of 1/255 and 0.5 reads back
        // as a nearby value rather than exactly 0.5.
        currentLook.Colors[partName] = (Color32)partColor;
        ApplyColors();
    }

    public Color GetPartColor(String partName) {
        // Parts with no stored colour report white.
        return currentLook.Colors.ContainsKey(partName) ? (Color)currentLook.Colors[partName] : Color.white;
    }

    protected void SetLookPartColor(String partName, Color partColor) {
        String[] slotNames;
        // A part name maps through the look's colouring groups to one or more slots; names with no
        // group are skipped silently.
        if (currentLook.GetSlotColoringGroups().TryGetValue(partName, out slotNames)) {
            foreach (var slotName in slotNames) {
                SetSlotColor(slotName, partColor);
            }
        }
    }

    protected void SetSlotColor(String slotName, Color slotColor) {
        Slot slot = skeletonAnim.skeleton.FindSlot(slotName);
        if (slot != null) {
            slot.SetColor(slotColor);
        } else {
            Debug.LogWarningFormat("SpineAvatar.SetSlotColor - slot not found: {0}", slotName);
        }
    }

    protected String AttachmentNameFromRegion(AtlasRegion region) {
        return region.name;
    }

    protected String SlotNameFromRegion(AtlasRegion region) {
        // Splits at most once: "arm+sleeve+long" gives "arm", and a name without '+' is its own
        // slot name.
        return region.name.Split(regionNameDelimiters, 2)[0];
    }

    /// <summary>
    /// With matchName, a slot is emptied only if it currently shows the region's attachment name,
    /// and that skin entry loses its renderer object; without it, each slot named by a region is
    /// emptied unconditionally.
    /// </summary>
    protected void RemoveAtlasRegions(Atlas atlas, Skin skin = null, bool matchName = false) {
        var regions = atlas.regions;
        for (int i = 0, n = regions.Count; i < n; i++) {
            var region = regions[i];
            RemoveAttachment(SlotNameFromRegion(region), matchName ? AttachmentNameFromRegion(region) : null, skin);
        }
    }

    protected void AttachAtlasRegions(Atlas atlas, Skin skin = null, bool matchName = false, int defaultRegionIndex = -1) {
        if (atlas == null) {
            Debug.LogWarningFormat("SpineAvatar.AttachAtlasRegions - missing atlas");
            return;
        }

        var regions = atlas.regions;
        for (int i = 0, n = regions.Count; i < n; i++) {
            var region = regions[i];
            // With defaultRegionIndex -1 every region is attached; otherwise only regions with
            // that index or no index (-1). For index 2, regions 2 and -1 are attached and 0 and 1
            // skipped.
            if (region.index == defaultRegionIndex || region.index == -1 || defaultRegionIndex == -1) {
                SetNewAttachmentByName(region, SlotNameFromRegion(region), AttachmentNameFromRegion(region), skin, matchName);
            }
        }
    }

    protected AtlasRegion FindAtlasRegion(String partType, String regionName, int regionIndex) {
        // Uses the profile id recorded in the look for the part type, not usedAtlasCache.
        AtlasAsset asset = AvatarAtlasPartProfile.GetAtlasAsset(currentLook.TryGetPart(partType));
        if (asset != null) {
            return asset.GetAtlas().FindRegion(regionName, regionIndex);
        } else {
            Debug.LogWarningFormat("SpineAvatar.FindAtlasRegion - atlas not found for part type {0}", partType);
        }

        return null;
    }

    protected void AttachRegion(String slotName, String regionName, Atlas atlas, int regionIndex) {
        // Builds the attachment with Spine's loader over this single atlas and sizes it from the
        // region's original size times the data scale: 256 pixels become 2.56 units.
        AtlasAttachmentLoader attachmentLoader = new AtlasAttachmentLoader(new Atlas[] { atlas });
        float scale = skeletonAnim.skeletonDataAsset.scale;
        var attachment = attachmentLoader.NewRegionAttachment(null, regionName, regionName, regionIndex);
        attachment.Width = attachment.RegionOriginalWidth * scale;
        attachment.Height = attachment.RegionOriginalHeight * scale;
        attachment.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        attachment.UpdateOffset();
        Slot slot = skeletonAnim.skeleton.FindSlot(slotName);
        // Assigned to the slot only; the skin is not updated.
        slot.Attachment = attachment;
    }

    /// <summary>
    /// Copies UVs and region metrics from the region; with a null region only the name is set.
    /// </summary>
    protected RegionAttachment NewRegionAttachment(AtlasRegion region, String attachmentName) {
        var attachment = new RegionAttachment(attachmentName);
        if (region != null) {
            attachment.RendererObject = region;
            attachment.SetUVs(region.u, region.v, region.u2, region.v2, region.rotate);
            attachment.RegionOffsetX = region.offsetX;
            attachment.RegionOffsetY = region.offsetY;
            attachment.RegionWidth = (float)region.width;
            attachment.RegionHeight = (float)region.height;
            attachment.RegionOriginalWidth = (float)region.originalWidth;
            attachment.RegionOriginalHeight = (float)region.originalHeight;
        }

        return attachment;
    }

    /// <summary>
    /// Keeps the old attachment's position, rotation and size so the new texture fills the same
    /// box; UpdateOffset recomputes the vertex offsets from those and the new region metrics.
    /// </summary>
    protected RegionAttachment CopyAttachment(AtlasRegion region, RegionAttachment oldAtt, String newAttachmentName) {
        RegionAttachment newAtt = NewRegionAttachment(region, newAttachmentName);
        if (oldAtt != null) {
            newAtt.X = oldAtt.X;
            newAtt.Y = oldAtt.Y;
            newAtt.Rotation = oldAtt.Rotation;
            newAtt.Width = oldAtt.Width;
            newAtt.Height = oldAtt.Height;
            newAtt.UpdateOffset();
        } else {
            Debug.LogWarningFormat("SpineAvatar.CopyAttachment - old attachment not found ({0})", newAtt.Name);
        }

        return newAtt;
    }

    protected void SetNewAttachment(Attachment attachment, String slotName, bool matchName = false) {
        Slot slot = skeletonAnim.skeleton.FindSlot(slotName);
        if (slot != null) {
            // && binds tighter than ||: without matchName the slot is always replaced, with it
            // only when its current attachment has the same name.
            if (!matchName || slot.Attachment != null && slot.Attachment.Name == attachment.Name) {
                slot.Attachment = attachment;
            }
        } else {
            Debug.LogWarningFormat("SpineAvatar.SetNewAttachment - missing slot '{0}'", slotName);
        }
    }

    protected void SetNewAttachment(AtlasRegion region, String oldSlotName, String oldAttachmentName, String newSlotName, String newAttachmentName, Skin skin, bool matchName = false) {
        int slotIndex = skeletonAnim.skeleton.FindSlotIndex(oldSlotName);
        // Only region attachments can be replaced; a missing or non-region attachment logs a
        // warning and changes nothing.
        RegionAttachment oldAttachment = skeletonAnim.skeleton.GetAttachment(slotIndex, oldAttachmentName) as RegionAttachment;
        if (oldAttachment != null) {
            var newAttachment = CopyAttachment(region, oldAttachment, newAttachmentName);
            SetNewAttachment(newAttachment, newSlotName, matchName);
            if (skin != null) {
                // Stored under the old attachment name and slot index, so later skin lookups of
                // that name return the new attachment.
                skin.AddAttachment(slotIndex, oldAttachmentName, newAttachment);
            }
        } else {
            Debug.LogWarningFormat("SpineAvatar.SetNewAttachment - missing attachemnt: {0} , slot: {1}", oldAttachmentName, oldSlotName);
        }
    }

    protected void SetNewAttachmentByName(AtlasRegion region, String slotName, String attachmentName, Skin skin, bool matchName = false) {
        SetNewAttachment(region, slotName, attachmentName, slotName, attachmentName, skin, matchName);
    }

    protected void RemoveAttachment(String slotName, String attachmentName = null, Skin skin = null) {
        int slotIndex = skeletonAnim.skeleton.FindSlotIndex(slotName);
        // FindSlotIndex yields -1 for an unknown slot, which leaves slot null and skips the slot
        // step.
        Slot slot = slotIndex >= 0 ? skeletonAnim.skeleton.Slots.Items[slotIndex] : null;
        if (slot != null) {
            // A null attachment name empties the slot whatever it shows; otherwise only a matching
            // attachment is removed.
            if (attachmentName == null || slot.Attachment != null && slot.Attachment.Name == attachmentName) {
                slot.Attachment = null;
            }
        }

        // The skin entry stays but loses its renderer object; this step needs both a skin and an
        // attachment name.
        if (skin != null && attachmentName != null) {
            RegionAttachment attachment = skin.GetAttachment(slotIndex, attachmentName) as RegionAttachment;
            if (attachment != null) {
                attachment.RendererObject = null;
            }
        }
    }
}
