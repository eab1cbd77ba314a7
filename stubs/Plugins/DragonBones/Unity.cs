// Stands in for the DragonBones 5.x Unity runtime's factory and component (builds armatures from parsed data; the component advances them each frame).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DragonBones
{
	public class UnityTextureAtlasData : TextureAtlasData
	{
		public bool _disposeEnabled = true;
		public Material texture;
	}

	public abstract class BaseFactory
	{
		protected readonly Dictionary<string, DragonBonesData> dragonBonesDataMap = new Dictionary<string, DragonBonesData>();

		// rawData: the skeleton JSON as MiniJSON gives it (Dictionary<string, object>); anything else gives null.
		public DragonBonesData ParseDragonBonesData(object rawData, string name = null, float scale = 1)
		{
			// Here scale is ignored, binary data is not read and the result is not added to the
			// factory, so AddDragonBonesData has to follow. The DragonBones runtime scales the
			// data, reads binary data and adds what it parses by itself.
			return DataParser.ParseSkeleton(rawData as Dictionary<string, object>, name);
		}

		public TextureAtlasData ParseTextureAtlasData(Dictionary<string, object> rawData, object textureAtlas, string name = null, float scale = 1)
		{
			var atlas = new UnityTextureAtlasData();
			DataParser.ParseAtlas(rawData ?? new Dictionary<string, object>(), atlas, name, scale);
			if (textureAtlas is Material material) atlas.texture = material;
			return atlas;
		}

		public void AddDragonBonesData(DragonBonesData data, string name = null)
		{
			if (data != null) dragonBonesDataMap[name ?? data.name] = data;
		}

		/// <summary>
		/// disposeData is ignored, and only the data map is emptied.
		/// </summary>
		public void Clear(bool disposeData = true)
		{
			dragonBonesDataMap.Clear();
		}

		protected ArmatureData FindArmatureData(string armatureName, string dragonBonesName)
		{
			var sources = new List<DragonBonesData>();
			if (!string.IsNullOrEmpty(dragonBonesName) && dragonBonesDataMap.TryGetValue(dragonBonesName, out var named)) sources.Add(named);
			else sources.AddRange(dragonBonesDataMap.Values);
			foreach (var data in sources)
			{
				if (string.IsNullOrEmpty(armatureName) && data.armatureNames.Count > 0) return data.armatures[data.armatureNames[0]];
				if (armatureName != null && data.armatures.TryGetValue(armatureName, out var armature)) return armature;
			}
			return null;
		}
	}

	public class UnityFactory : BaseFactory
	{
		public static readonly UnityFactory factory = new UnityFactory();
		static UnityFactory() { Host.Resetting += () => factory.Clear(); }

		// Returns null when no added data holds the armature. The component sits on a new GameObject unless one is given.
		public UnityArmatureComponent BuildArmatureComponent(string armatureName, string dragonBonesName = "", string skinName = "", string textureAtlasName = "", GameObject gameObject = null, bool isUGUI = false)
		{
			var data = FindArmatureData(armatureName, dragonBonesName);
			if (data == null) return null;
			var go = gameObject ?? new GameObject(data.name);
			var component = go.GetComponent<UnityArmatureComponent>() ?? go.AddComponent<UnityArmatureComponent>();
			// skinName, textureAtlasName and isUGUI are ignored, so the armature gets no skin,
			// textures or display.
			var armature = new Armature(data);
			armature.dispatch = component.DispatchEvent;
			component.armature = armature;
			if (!string.IsNullOrEmpty(data.defaultAnimation)) armature.animation.Play(data.defaultAnimation);
			return component;
		}
	}

	public static class UnityFactoryHelper
	{
		public static Material GenerateMaterial(string shaderName, string materialName, Texture texture)
		{
			var material = new Material(Shader.Find(shaderName));
			material.name = materialName;
			material.SetTexture("_MainTex", texture);
			return material;
		}

		// The atlas image beside its JSON: the JSON path's folder (from under a "Resources" folder, if any) plus the image name, without extension.
		public static string GetTextureAtlasImagePath(string textureAtlasJSONPath, string textureAtlasImageName)
		{
			var path = textureAtlasJSONPath ?? "";
			int index = path.LastIndexOf("Resources/", StringComparison.Ordinal);
			if (index >= 0) path = path.Substring(index + "Resources/".Length);
			index = path.LastIndexOf('/');
			var imagePath = index >= 0 ? path.Substring(0, index + 1) + textureAtlasImageName : textureAtlasImageName;
			index = imagePath.LastIndexOf('.');
			return index > imagePath.LastIndexOf('/') ? imagePath.Substring(0, index) : imagePath;
		}
	}

	public class DragonBoneEventDispatcher : MonoBehaviour
	{
		readonly Dictionary<string, List<ListenerDelegate<EventObject>>> listeners = new Dictionary<string, List<ListenerDelegate<EventObject>>>();

		public void AddEventListener(string type, ListenerDelegate<EventObject> listener)
		{
			if (!listeners.TryGetValue(type, out var list)) listeners[type] = list = new List<ListenerDelegate<EventObject>>();
			list.Add(listener);
		}

		public void RemoveEventListener(string type, ListenerDelegate<EventObject> listener)
		{
			if (listeners.TryGetValue(type, out var list)) list.Remove(listener);
		}

		public void DispatchEvent(string type, EventObject eventObject)
		{
			if (listeners.TryGetValue(type, out var list))
				foreach (var listener in list.ToArray()) listener(type, eventObject);
		}
	}

	public class UnityArmatureComponent : DragonBoneEventDispatcher
	{
		public Armature armature { get; internal set; }
		public Animation animation => armature?.animation;

		void Update()
		{
			armature?.AdvanceTime(Time.deltaTime);
		}
	}
}
