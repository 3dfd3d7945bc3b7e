// Stand-in for the spine-csharp runtime (namespace Spine), in the customised form the game calls:
// skeleton data (slots, skins, animations), the skeleton and its slots, skins and attachments.
// There are no bones and no drawing here: the stand-in holds the state the game reads and writes.
using System;
using System.Collections.Generic;

namespace Spine
{
	/// <summary>A list whose backing array is exposed as <see cref="Items"/>.</summary>
	public class ExposedList<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item)
		{
			if (Count == Items.Length) Array.Resize(ref Items, Items.Length * 2);
			Items[Count++] = item;
		}
	}

	public class Animation
	{
		public string Name { get; private set; }
		/// <summary>Length in seconds.</summary>
		public float Duration { get; set; }

		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}
	}

	public class SlotData
	{
		public int Index { get; private set; }
		public string Name { get; private set; }
		/// <summary>The attachment shown in the setup pose.</summary>
		public string AttachmentName { get; set; }

		public SlotData(int index, string name)
		{
			Index = index;
			Name = name;
		}
	}

	public class SkeletonData
	{
		/// <summary>Data with no art behind it: every animation name plays for 1 s.</summary>
		bool placeholder;

		public ExposedList<SlotData> Slots { get; private set; }
		public List<Skin> Skins { get; private set; }
		public Skin DefaultSkin { get; set; }
		public List<Animation> Animations { get; private set; }

		public SkeletonData()
		{
			Slots = new ExposedList<SlotData>();
			Skins = new List<Skin>();
			Animations = new List<Animation>();
		}

		/// <summary>Empty data standing for a skeleton whose art is not shipped: an empty default skin, no slots.</summary>
		internal static SkeletonData Placeholder()
		{
			SkeletonData data = new SkeletonData();
			data.placeholder = true;
			data.DefaultSkin = new Skin("default");
			data.Skins.Add(data.DefaultSkin);
			return data;
		}

		/// <summary>The animation of this name, or null (on placeholder data, a 1 s animation of any name).</summary>
		public Animation FindAnimation(string animationName)
		{
			foreach (Animation a in Animations) {
				if (a.Name == animationName) return a;
			}
			if (!placeholder || animationName == null) return null;
			Animation made = new Animation(animationName, 1f);
			Animations.Add(made);
			return made;
		}

		public Skin FindSkin(string skinName)
		{
			foreach (Skin s in Skins) {
				if (s.Name == skinName) return s;
			}
			return null;
		}
	}

	public abstract class Attachment
	{
		public string Name { get; private set; }

		protected Attachment(string name)
		{
			if (name == null) throw new ArgumentNullException("name", "name cannot be null.");
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A textured quad; its corners (<see cref="Offset"/>) follow from position, rotation, size and the atlas region's trim.</summary>
	public class RegionAttachment : Attachment
	{
		public const int BLX = 0, BLY = 1, ULX = 2, ULY = 3, URX = 4, URY = 5, BRX = 6, BRY = 7;

		public float X { get; set; }
		public float Y { get; set; }
		public float Rotation { get; set; }
		public float ScaleX { get; set; }
		public float ScaleY { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public float R { get; set; }
		public float G { get; set; }
		public float B { get; set; }
		public float A { get; set; }
		public string Path { get; set; }
		public object RendererObject { get; set; }
		public float RegionOffsetX { get; set; }
		public float RegionOffsetY { get; set; }
		public float RegionWidth { get; set; }
		public float RegionHeight { get; set; }
		public float RegionOriginalWidth { get; set; }
		public float RegionOriginalHeight { get; set; }
		public float[] Offset { get; private set; }
		public float[] UVs { get; private set; }

		public RegionAttachment(string name) : base(name)
		{
			ScaleX = 1;
			ScaleY = 1;
			R = G = B = A = 1;
			Offset = new float[8];
			UVs = new float[8];
		}

		public void SetUVs(float u, float v, float u2, float v2, bool rotate)
		{
			float[] uvs = UVs;
			if (rotate) {
				uvs[URX] = u;
				uvs[URY] = v2;
				uvs[BRX] = u;
				uvs[BRY] = v;
				uvs[BLX] = u2;
				uvs[BLY] = v;
				uvs[ULX] = u2;
				uvs[ULY] = v2;
			} else {
				uvs[ULX] = u;
				uvs[ULY] = v2;
				uvs[URX] = u;
				uvs[URY] = v;
				uvs[BRX] = u2;
				uvs[BRY] = v;
				uvs[BLX] = u2;
				uvs[BLY] = v2;
			}
		}

		/// <summary>Recomputes the four corners from position, rotation, scale, size and the region's trim.</summary>
		public void UpdateOffset()
		{
			float width = Width, height = Height;
			float localX2 = width * 0.5f, localY2 = height * 0.5f;
			float localX = -localX2, localY = -localY2;
			if (RegionOriginalWidth != 0) {
				localX += RegionOffsetX / RegionOriginalWidth * width;
				localY += RegionOffsetY / RegionOriginalHeight * height;
				localX2 -= (RegionOriginalWidth - RegionOffsetX - RegionWidth) / RegionOriginalWidth * width;
				localY2 -= (RegionOriginalHeight - RegionOffsetY - RegionHeight) / RegionOriginalHeight * height;
			}
			localX *= ScaleX;
			localY *= ScaleY;
			localX2 *= ScaleX;
			localY2 *= ScaleY;
			double radians = Rotation * Math.PI / 180;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			float localXCos = localX * cos + X, localXSin = localX * sin;
			float localYCos = localY * cos + Y, localYSin = localY * sin;
			float localX2Cos = localX2 * cos + X, localX2Sin = localX2 * sin;
			float localY2Cos = localY2 * cos + Y, localY2Sin = localY2 * sin;
			float[] offset = Offset;
			offset[BLX] = localXCos - localYSin;
			offset[BLY] = localYCos + localXSin;
			offset[ULX] = localXCos - localY2Sin;
			offset[ULY] = localY2Cos + localXSin;
			offset[URX] = localX2Cos - localY2Sin;
			offset[URY] = localY2Cos + localX2Sin;
			offset[BRX] = localX2Cos - localYSin;
			offset[BRY] = localYCos + localX2Sin;
		}
	}

	/// <summary>Attachments by slot index and name.</summary>
	public class Skin
	{
		readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

		public string Name { get; private set; }

		public Skin(string name)
		{
			if (name == null) throw new ArgumentNullException("name", "name cannot be null.");
			Name = name;
		}

		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			if (attachment == null) throw new ArgumentNullException("attachment", "attachment cannot be null.");
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		public Attachment GetAttachment(int slotIndex, string name)
		{
			Attachment attachment;
			attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
			return attachment;
		}
	}

	public class Slot
	{
		public SlotData Data { get; private set; }
		public Skeleton Skeleton { get; private set; }
		public float R { get; set; }
		public float G { get; set; }
		public float B { get; set; }
		public float A { get; set; }
		public Attachment Attachment { get; set; }

		public Slot(SlotData data, Skeleton skeleton)
		{
			Data = data;
			Skeleton = skeleton;
			SetToSetupPose();
		}

		/// <summary>White, showing the setup attachment.</summary>
		public void SetToSetupPose()
		{
			R = G = B = A = 1;
			Attachment = Data.AttachmentName == null ? null : Skeleton.GetAttachment(Data.Index, Data.AttachmentName);
		}
	}

	public class Skeleton
	{
		public SkeletonData Data { get; private set; }
		public ExposedList<Slot> Slots { get; private set; }
		public Skin Skin { get; private set; }

		public Skeleton(SkeletonData data)
		{
			if (data == null) throw new ArgumentNullException("data", "data cannot be null.");
			Data = data;
			Slots = new ExposedList<Slot>();
			for (int i = 0; i < data.Slots.Count; i++) Slots.Add(new Slot(data.Slots.Items[i], this));
		}

		public Slot FindSlot(string slotName)
		{
			for (int i = 0; i < Slots.Count; i++) {
				if (Slots.Items[i].Data.Name == slotName) return Slots.Items[i];
			}
			return null;
		}

		/// <summary>The index of the slot, or -1.</summary>
		public int FindSlotIndex(string slotName)
		{
			for (int i = 0; i < Slots.Count; i++) {
				if (Slots.Items[i].Data.Name == slotName) return i;
			}
			return -1;
		}

		/// <summary>Back to the setup pose; with <paramref name="resetSlots"/> the slots' colours and attachments too.</summary>
		public void SetToSetupPose(bool resetSlots)
		{
			if (!resetSlots) return;
			for (int i = 0; i < Slots.Count; i++) Slots.Items[i].SetToSetupPose();
		}

		/// <summary>Computes the bones' world transforms; the stand-in's skeletons have no bones.</summary>
		public void UpdateWorldTransform()
		{
		}

		/// <summary>Sets the skin by name; throws if the data has no such skin.</summary>
		public void SetSkin(string skinName)
		{
			Skin skin = Data.FindSkin(skinName);
			if (skin == null) throw new ArgumentException("Skin not found: " + skinName, "skinName");
			SetSkin(skin);
		}

		/// <summary>Sets the skin; with no skin before, each slot shows the new skin's setup attachment.</summary>
		public void SetSkin(Skin newSkin)
		{
			if (newSkin != null && Skin == null) {
				for (int i = 0; i < Slots.Count; i++) {
					Slot slot = Slots.Items[i];
					string name = slot.Data.AttachmentName;
					if (name != null) {
						Attachment attachment = newSkin.GetAttachment(i, name);
						if (attachment != null) slot.Attachment = attachment;
					}
				}
			}
			Skin = newSkin;
		}

		/// <summary>The attachment from the current skin, else from the default skin, or null.</summary>
		public Attachment GetAttachment(int slotIndex, string attachmentName)
		{
			if (Skin != null) {
				Attachment attachment = Skin.GetAttachment(slotIndex, attachmentName);
				if (attachment != null) return attachment;
			}
			return Data.DefaultSkin != null ? Data.DefaultSkin.GetAttachment(slotIndex, attachmentName) : null;
		}
	}
}
