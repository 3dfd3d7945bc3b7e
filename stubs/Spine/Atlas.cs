// Stand-in for spine-csharp's texture atlas (namespace Spine: Atlas, AtlasRegion,
// AtlasAttachmentLoader), in the customised form the game calls: Atlas.regions as a list,
// AtlasRegion.index, FindRegion(name, index), AtlasAttachmentLoader(params Atlas[]) with
// NewRegionAttachment(skin, name, path, regionIndex). Reads the libGDX atlas text format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Spine
{
	public class AtlasRegion
	{
		public string name;
		public int x, y, width, height;
		public float u, v, u2, v2;
		public float offsetX, offsetY;
		public int originalWidth, originalHeight;
		public int index;
		public bool rotate;
	}

	public class Atlas
	{
		public List<AtlasRegion> regions = new List<AtlasRegion>();

		/// <summary>An atlas with no regions.</summary>
		public Atlas()
		{
		}

		/// <summary>Reads the pages and regions of a libGDX atlas text.</summary>
		public Atlas(TextReader reader)
		{
			float pageWidth = 0, pageHeight = 0;
			bool newPage = true;
			AtlasRegion region = null;
			string line;
			while ((line = reader.ReadLine()) != null) {
				if (line.Trim().Length == 0) {
					newPage = true;
					region = null;
					continue;
				}
				if (newPage) {
					// page name line, then its "key: value" lines
					newPage = false;
					pageWidth = pageHeight = 0;
					continue;
				}
				int colon = line.IndexOf(':');
				bool indented = line.Length > 0 && char.IsWhiteSpace(line[0]);
				if (colon < 0) {
					region = new AtlasRegion { name = line.Trim(), index = -1 };
					regions.Add(region);
					continue;
				}
				string key = line.Substring(0, colon).Trim();
				string[] values = line.Substring(colon + 1).Split(',');
				if (region == null || !indented) {
					if (key == "size") {
						pageWidth = Int(values, 0);
						pageHeight = Int(values, 1);
					}
					continue;
				}
				switch (key) {
				case "rotate":
					region.rotate = values[0].Trim() == "true";
					break;
				case "xy":
					region.x = Int(values, 0);
					region.y = Int(values, 1);
					break;
				case "size":
					region.width = Int(values, 0);
					region.height = Int(values, 1);
					break;
				case "orig":
					region.originalWidth = Int(values, 0);
					region.originalHeight = Int(values, 1);
					break;
				case "offset":
					region.offsetX = Int(values, 0);
					region.offsetY = Int(values, 1);
					break;
				case "index":
					region.index = Int(values, 0);
					break;
				}
				if (pageWidth > 0 && pageHeight > 0) {
					region.u = region.x / pageWidth;
					region.v = region.y / pageHeight;
					region.u2 = (region.x + (region.rotate ? region.height : region.width)) / pageWidth;
					region.v2 = (region.y + (region.rotate ? region.width : region.height)) / pageHeight;
				}
			}
		}

		static int Int(string[] values, int i)
		{
			return int.Parse(values[i].Trim(), CultureInfo.InvariantCulture);
		}

		/// <summary>The region with this name and index, or null.</summary>
		public AtlasRegion FindRegion(string name, int index)
		{
			for (int i = 0, n = regions.Count; i < n; i++) {
				if (regions[i].name == name && regions[i].index == index) return regions[i];
			}
			return null;
		}
	}

	public class AtlasAttachmentLoader
	{
		readonly Atlas[] atlasArray;

		public AtlasAttachmentLoader(params Atlas[] atlasArray)
		{
			if (atlasArray == null) throw new ArgumentNullException("atlasArray", "atlas array cannot be null.");
			this.atlasArray = atlasArray;
		}

		/// <summary>A region attachment on the region <paramref name="path"/>/<paramref name="regionIndex"/>; throws if no atlas has it.</summary>
		public RegionAttachment NewRegionAttachment(Skin skin, string name, string path, int regionIndex)
		{
			AtlasRegion region = FindRegion(path, regionIndex);
			if (region == null) throw new ArgumentException(string.Format("Region not found in atlas: {0} (region attachment: {1})", path, name));
			RegionAttachment attachment = new RegionAttachment(name);
			SetRegion(attachment, region);
			return attachment;
		}

		/// <summary>Points the attachment at the region: its texture coordinates, offsets and sizes.</summary>
		internal static void SetRegion(RegionAttachment attachment, AtlasRegion region)
		{
			attachment.RendererObject = region;
			attachment.SetUVs(region.u, region.v, region.u2, region.v2, region.rotate);
			attachment.RegionOffsetX = region.offsetX;
			attachment.RegionOffsetY = region.offsetY;
			attachment.RegionWidth = region.width;
			attachment.RegionHeight = region.height;
			attachment.RegionOriginalWidth = region.originalWidth;
			attachment.RegionOriginalHeight = region.originalHeight;
		}

		internal AtlasRegion FindRegion(string name, int index)
		{
			foreach (Atlas atlas in atlasArray) {
				if (atlas == null) continue;
				AtlasRegion region = atlas.FindRegion(name, index);
				if (region != null) return region;
			}
			return null;
		}
	}
}
