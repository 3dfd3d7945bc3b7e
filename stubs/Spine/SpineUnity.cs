// Stand-in for spine-unity (namespace Spine.Unity): the data assets (SkeletonDataAsset,
// AtlasAsset), the components that hold a skeleton and run its AnimationState each frame
// (SkeletonRenderer, SkeletonAnimation, SkeletonGraphic) and SkeletonExtensions.SetColor.
// Nothing is drawn. Where the art is not shipped (no data asset, or an empty JSON or atlas text)
// the skeleton is empty but present, as described on SkeletonDataAsset.GetSkeletonData.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class AtlasAsset : ScriptableObject
	{
		public TextAsset atlasFile;

		Atlas atlas;

		/// <summary>The atlas read from <see cref="atlasFile"/>; with no atlas text, an atlas with no regions.</summary>
		public virtual Atlas GetAtlas()
		{
			if (atlas != null) return atlas;
			string text = atlasFile != null ? atlasFile.text : null;
			atlas = string.IsNullOrEmpty(text) ? new Atlas() : new Atlas(new StringReader(text));
			return atlas;
		}
	}

	public class SkeletonDataAsset : ScriptableObject
	{
		public AtlasAsset[] atlasAssets = new AtlasAsset[0];
		public float scale = 0.01f;
		public TextAsset skeletonJSON;
		public string[] fromAnimation = new string[0];
		public string[] toAnimation = new string[0];
		public float[] duration = new float[0];
		public float defaultMix;

		SkeletonData skeletonData;

		/// <summary>
		/// The skeleton data read from <see cref="skeletonJSON"/> with the atlases: null (logged) when
		/// the JSON is missing or unreadable. An empty JSON text (art not shipped) gives empty data
		/// (no slots, an empty default skin) on which every animation name plays for 1 s.
		/// </summary>
		public virtual SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonJSON == null) {
				if (!quiet) Debug.LogError("Skeleton JSON file not set for SkeletonData asset: " + name);
				return null;
			}
			if (skeletonData != null) return skeletonData;
			string text = skeletonJSON.text;
			if (string.IsNullOrEmpty(text)) {
				skeletonData = SkeletonData.Placeholder();
				return skeletonData;
			}
			Atlas[] atlases = new Atlas[atlasAssets == null ? 0 : atlasAssets.Length];
			for (int i = 0; i < atlases.Length; i++) atlases[i] = atlasAssets[i] != null ? atlasAssets[i].GetAtlas() : null;
			try {
				SkeletonJson json = new SkeletonJson(atlases);
				json.Scale = scale;
				skeletonData = json.ReadSkeletonData(text);
			} catch (Exception e) {
				if (!quiet) Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + e.Message);
				return null;
			}
			return skeletonData;
		}
	}

	/// <summary>Holds the skeleton built from <see cref="skeletonDataAsset"/>.</summary>
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		[NonSerialized] public bool valid;
		[NonSerialized] public Skeleton skeleton;

		public Skeleton Skeleton {
			get {
				Initialize(false);
				return skeleton;
			}
		}

		public virtual void Awake()
		{
			Initialize(false);
		}

		/// <summary>
		/// Builds the skeleton (again with <paramref name="overwrite"/>). It stays null when the data
		/// asset cannot give skeleton data; with no data asset at all it is an empty skeleton.
		/// </summary>
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			valid = false;
			skeleton = null;
			SkeletonData data = skeletonDataAsset == null ? SkeletonData.Placeholder() : skeletonDataAsset.GetSkeletonData(false);
			if (data == null) return;
			skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
			valid = true;
		}

		/// <summary>Where spine-unity builds the mesh; nothing is drawn here.</summary>
		public virtual void LateUpdate()
		{
		}
	}

	/// <summary>A skeleton in the world whose AnimationState advances every frame.</summary>
	public class SkeletonAnimation : SkeletonRenderer
	{
		public float timeScale = 1;
		[NonSerialized] public Spine.AnimationState state;

		public Spine.AnimationState AnimationState {
			get {
				Initialize(false);
				return state;
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			base.Initialize(overwrite);
			state = valid ? new Spine.AnimationState(skeleton.Data) : null;
		}

		public virtual void Update()
		{
			Update(Time.deltaTime);
		}

		public virtual void Update(float deltaTime)
		{
			if (valid) SkeletonExtensions.Advance(state, skeleton, deltaTime * timeScale);
		}
	}

	/// <summary>A skeleton drawn on a UI canvas whose AnimationState advances every frame.</summary>
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName = "default";
		public float timeScale = 1f;

		Skeleton skeleton;
		Spine.AnimationState state;
		bool valid;

		public Skeleton Skeleton {
			get {
				Initialize(false);
				return skeleton;
			}
		}

		public Spine.AnimationState AnimationState {
			get {
				Initialize(false);
				return state;
			}
		}

		public void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			valid = false;
			skeleton = null;
			state = null;
			SkeletonData data = skeletonDataAsset == null ? SkeletonData.Placeholder() : skeletonDataAsset.GetSkeletonData(false);
			if (data == null) return;
			skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
			state = new Spine.AnimationState(data);
			valid = true;
		}

		public virtual void Update()
		{
			Update(Time.deltaTime);
		}

		public virtual void Update(float deltaTime)
		{
			if (valid) SkeletonExtensions.Advance(state, skeleton, deltaTime * timeScale);
		}
	}

	public static class SkeletonExtensions
	{
		/// <summary>Advances the animation state and poses the skeleton, as the animated components do each frame.</summary>
		internal static void Advance(Spine.AnimationState state, Skeleton skeleton, float deltaTime)
		{
			state.Update(deltaTime);
			skeleton.UpdateWorldTransform();
		}

		public static void SetColor(this Slot slot, Color color)
		{
			slot.R = color.r;
			slot.G = color.g;
			slot.B = color.b;
			slot.A = color.a;
		}

		public static void SetColor(this RegionAttachment attachment, Color color)
		{
			attachment.R = color.r;
			attachment.G = color.g;
			attachment.B = color.b;
			attachment.A = color.a;
		}
	}
}
