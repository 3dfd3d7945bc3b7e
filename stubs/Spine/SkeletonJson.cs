// Stand-in for spine-csharp's SkeletonJson (namespace Spine): reads from a Spine JSON export the
// parts the stand-in holds: slots with their setup attachments, the skins' region attachments
// (placed on the atlas regions when the atlases have them) and each animation's name and
// duration (its last key time). Bones and timelines are not kept.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Spine
{
	public class SkeletonJson
	{
		readonly AtlasAttachmentLoader loader;

		public float Scale { get; set; }

		public SkeletonJson(params Atlas[] atlasArray)
		{
			loader = new AtlasAttachmentLoader(atlasArray);
			Scale = 1;
		}

		public SkeletonData ReadSkeletonData(string json)
		{
			JObject root = JObject.Parse(json);
			SkeletonData data = new SkeletonData();

			JArray slots = root["slots"] as JArray;
			if (slots != null) {
				foreach (JToken s in slots) {
					SlotData slot = new SlotData(data.Slots.Count, (string)s["name"]);
					slot.AttachmentName = (string)s["attachment"];
					data.Slots.Add(slot);
				}
			}

			// skins: an object of skins (before 3.8) or an array of {name, attachments}
			JToken skins = root["skins"];
			if (skins is JObject) {
				foreach (JProperty p in ((JObject)skins).Properties()) data.Skins.Add(ReadSkin(data, p.Name, p.Value as JObject));
			} else if (skins is JArray) {
				foreach (JToken s in (JArray)skins) data.Skins.Add(ReadSkin(data, (string)s["name"], s["attachments"] as JObject));
			}
			data.DefaultSkin = data.FindSkin("default");

			JObject animations = root["animations"] as JObject;
			if (animations != null) {
				foreach (JProperty p in animations.Properties()) data.Animations.Add(new Animation(p.Name, LastKeyTime(p.Value)));
			}
			return data;
		}

		Skin ReadSkin(SkeletonData data, string name, JObject slots)
		{
			Skin skin = new Skin(name);
			if (slots == null) return skin;
			foreach (JProperty slotEntry in slots.Properties()) {
				int slotIndex = -1;
				for (int i = 0; i < data.Slots.Count; i++) {
					if (data.Slots.Items[i].Name == slotEntry.Name) slotIndex = i;
				}
				JObject attachments = slotEntry.Value as JObject;
				if (slotIndex < 0 || attachments == null) continue;
				foreach (JProperty a in attachments.Properties()) {
					JObject map = a.Value as JObject;
					if (map == null) continue;
					string type = (string)map["type"] ?? "region";
					if (type != "region") continue;
					string attachmentName = (string)map["name"] ?? a.Name;
					string path = (string)map["path"] ?? attachmentName;
					AtlasRegion region = loader.FindRegion(path, -1);
					RegionAttachment attachment = new RegionAttachment(a.Name);
					attachment.Path = path;
					if (region != null) AtlasAttachmentLoader.SetRegion(attachment, region);
					attachment.X = Float(map, "x", 0) * Scale;
					attachment.Y = Float(map, "y", 0) * Scale;
					attachment.ScaleX = Float(map, "scaleX", 1);
					attachment.ScaleY = Float(map, "scaleY", 1);
					attachment.Rotation = Float(map, "rotation", 0);
					attachment.Width = Float(map, "width", 32) * Scale;
					attachment.Height = Float(map, "height", 32) * Scale;
					attachment.UpdateOffset();
					skin.AddAttachment(slotIndex, a.Name, attachment);
				}
			}
			return skin;
		}

		static float Float(JObject map, string name, float defaultValue)
		{
			JToken t = map[name];
			return t == null ? defaultValue : (float)t;
		}

		/// <summary>The largest "time" of any key in the animation.</summary>
		static float LastKeyTime(JToken token)
		{
			float max = 0;
			JObject o = token as JObject;
			if (o != null) {
				foreach (JProperty p in o.Properties()) {
					if (p.Name == "time" && (p.Value.Type == JTokenType.Float || p.Value.Type == JTokenType.Integer)) max = Math.Max(max, (float)p.Value);
					else max = Math.Max(max, LastKeyTime(p.Value));
				}
			} else if (token is JArray) {
				foreach (JToken t in (JArray)token) max = Math.Max(max, LastKeyTime(t));
			}
			return max;
		}
	}
}
