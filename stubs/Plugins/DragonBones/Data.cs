// Stands in for the DragonBones 5.x runtime's data side: parses the skeleton and atlas JSON for names, skins and animation timings (no meshes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DragonBones
{
	public class DragonBonesData
	{
		public string name;
		internal float frameRate;
		internal readonly List<string> armatureNames = new List<string>();
		internal readonly Dictionary<string, ArmatureData> armatures = new Dictionary<string, ArmatureData>();
	}

	public class ArmatureData
	{
		public string name;
		internal float frameRate;
		internal string defaultAnimation;
		internal readonly List<SlotData> slots = new List<SlotData>();
		public readonly Dictionary<string, SkinData> skins = new Dictionary<string, SkinData>();
		internal readonly Dictionary<string, AnimationData> animations = new Dictionary<string, AnimationData>();
	}

	internal class SlotData
	{
		public string name;
		public int displayIndex;
	}

	public class SkinData
	{
		public string name;
		internal readonly Dictionary<string, List<DisplayData>> displays = new Dictionary<string, List<DisplayData>>();

		/// <summary>
		/// A slot with no displays gets a new empty list in this stub, where the DragonBones
		/// runtime returns null.
		/// </summary>
		public List<DisplayData> GetDisplays(string slotName) =>
			displays.TryGetValue(slotName, out var list) ? list : new List<DisplayData>();
	}

	public class DisplayData
	{
		public string name;
		internal string type;
	}

	internal class AnimationData
	{
		public string name;
		public float duration; // seconds
		public int playTimes;
	}

	public class TextureAtlasData
	{
		public string name;
		public string imagePath;
		public uint width, height;
		internal float scale = 1;
	}

	internal static class DataParser
	{
		public static DragonBonesData ParseSkeleton(Dictionary<string, object> raw, string name)
		{
			if (raw == null || !(Get(raw, "armature") is List<object> armatures)) return null;
			var data = new DragonBonesData { name = name ?? Str(raw, "name", ""), frameRate = Num(raw, "frameRate", 24) };
			foreach (var a in armatures.OfType<Dictionary<string, object>>())
			{
				var armature = new ArmatureData { name = Str(a, "name", ""), frameRate = Num(a, "frameRate", data.frameRate) };
				if (armature.frameRate <= 0) armature.frameRate = data.frameRate > 0 ? data.frameRate : 24;
				foreach (var s in List(a, "slot"))
					armature.slots.Add(new SlotData { name = Str(s, "name", ""), displayIndex = (int)Num(s, "displayIndex", 0) });
				foreach (var s in List(a, "skin"))
				{
					var skin = new SkinData { name = Str(s, "name", "") };
					if (skin.name.Length == 0) skin.name = "default";
					foreach (var slot in List(s, "slot"))
						skin.displays[Str(slot, "name", "")] = List(slot, "display").Select(d => new DisplayData { name = Str(d, "name", ""), type = Str(d, "type", "image") }).ToList();
					armature.skins[skin.name] = skin;
				}
				foreach (var an in List(a, "animation"))
				{
					var anim = new AnimationData { name = Str(an, "name", ""), duration = Num(an, "duration", 1) / armature.frameRate, playTimes = (int)Num(an, "playTimes", 1) };
					armature.animations[anim.name] = anim;
				}
				foreach (var action in List(a, "defaultActions"))
					if (armature.defaultAnimation == null) armature.defaultAnimation = Str(action, "gotoAndPlay", null);
				data.armatureNames.Add(armature.name);
				data.armatures[armature.name] = armature;
			}
			return data;
		}

		public static void ParseAtlas(Dictionary<string, object> raw, TextureAtlasData atlas, string name, float scale)
		{
			atlas.name = name ?? Str(raw, "name", "");
			atlas.imagePath = Str(raw, "imagePath", "");
			atlas.width = (uint)Num(raw, "width", 0);
			atlas.height = (uint)Num(raw, "height", 0);
			atlas.scale = scale;
		}

		static object Get(Dictionary<string, object> d, string key) => d != null && d.TryGetValue(key, out var v) ? v : null;
		static string Str(Dictionary<string, object> d, string key, string fallback) => Get(d, key) is string s ? s : fallback;
		static float Num(Dictionary<string, object> d, string key, float fallback) => Get(d, key) is IConvertible c && !(c is string) ? Convert.ToSingle(c) : fallback;
		static IEnumerable<Dictionary<string, object>> List(Dictionary<string, object> d, string key) =>
			Get(d, key) is List<object> list ? list.OfType<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
	}
}
