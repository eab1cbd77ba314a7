/*
 * Builds and drives a 2D scene of named objects from canvas description data in Unity. A static
 * registry holds the loaded canvas, a list of layers tied to cameras, and a list of objects. Each
 * object is a tree of groups built from description nodes, and each group places GameObjects under
 * per-layer transforms. The public static calls find an object by name and pass the request to it.
 * Variable changes only mark objects for reloading; the per-frame Update applies pending
 * deletions, reloads marked objects, then advances every group's animation callback by the elapsed
 * milliseconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using DragonBones;
using System.IO;
using Transform = UnityEngine.Transform;

namespace QuavoTo
{
	/// <summary>
	/// A singleton component whose serialized assets are read through the instance, while the scene
	/// state sits in static fields so the static API works without a reference to the component.
	/// </summary>
	public class CanvasManager : SingletonMonoBehaviour<CanvasManager> 
	{
		/// <summary>
		/// SetEffect picks among the sepia, grayscale and default materials; breath nodes assign
		/// the displace material and scroll nodes assign the scroll material.
		/// </summary>
		[SerializeField] private Material SepiaMaterial;
		[SerializeField] private Material GrayScaleMaterial;
		[SerializeField] private Material SpriteDefaultMaterial;
		[SerializeField] private Material ColorOnlyMaterial;
		[SerializeField] private Material ScrollMaterial;
		[SerializeField] private Material DisplaceMaterial;
		[SerializeField] private Sprite IconMove;
		[SerializeField] private Sprite IconCorner;
		[SerializeField] private Sprite IconPin;

	//----

		public class EffectName
		{
			/// <summary>
			/// SetEffect has no case for this value, so it falls to the default branch like any
			/// unknown name and selects the default sprite material.
			/// </summary>
			public const string NORMAL = "normal";
			public const string GREYSCALE = "greyscale";
			public const string SEPIA = "sepia";
		}

		/// <summary>
		/// Result of GetObjectPosScale. Pos and Scale include the transforms of every parent group.
		/// Influence is the camera influence of the layer the matched node resolves to, and stays 1
		/// when nothing matched.
		/// </summary>
		public class PosScale
		{
			public Vector2 Pos;
			public float Scale = 1f;
			public float Influence = 1f;
		}

	//----

		private static readonly int AnimationsCacheCount = 16;
		/// <summary>
		/// Z distance between consecutive objects in m_objects; UpdateZOrder packs each object's
		/// nested groups inside this one step.
		/// </summary>
		private static readonly float m_objectZSpacing = 1.0f;

		/// <summary>
		/// Shared by every breath animation to pick random phase offsets, so breath groups started
		/// on the same frame do not move in step.
		/// </summary>
		internal static System.Random m_random = new System.Random();

		/// <summary>
		/// List order is draw order: UpdateDrawOrder gives later entries a more negative z, and
		/// Reorder and HitTest treat the last entry as the front one.
		/// </summary>
		private static List<Object> m_objects = new List<Object>();
		/// <summary>
		/// Names given to RemoveObject. The objects stay in m_objects until ApplyDeletion runs, but
		/// GetObject already treats these names as missing.
		/// </summary>
		private static List<string> m_deleteObjects = new List<string>();
		private static List<Layer> m_layers = new List<Layer>();
		private static CanvasData m_canvas;
		private static int m_width;
		private static int m_height;
		private static CameraNode m_camera = new CameraNode();
		/// <summary>
		/// Set by an object's SetVar or Init, so the static ApplyLoad can skip the per-object pass
		/// on frames where nothing changed.
		/// </summary>
		internal static bool m_applyLoad = false;
		/// <summary>
		/// Created on the first canvas load and kept across Clear, which only empties it.
		/// </summary>
		private static SharedTextures m_textures;
		/// <summary>
		/// Created lazily with a limit of AnimationsCacheCount by whichever runs first,
		/// GetAnimation or a curve animation in Group.SetAnim.
		/// </summary>
		private static SharedAnimations m_animations;

		public static int Width { get { return m_width; } }
		public static int Height { get { return m_height; } }
		/// <summary>
		/// The camera node moves the layer contents, so the public position is stored negated:
		/// setting CameraPos to (100, 0) puts the node at (-100, 0) and shifts the content left by
		/// 100 times each layer's influence.
		/// </summary>
		public static Vector2 CameraPos 
		{ 
			get { return -m_camera.Pos; }
			set { m_camera.Pos = -value; } 
		}
		public static float CameraScale
		{
			get { return m_camera.Scale; }
			set { m_camera.Scale = value; }
		}
		
		/// <summary>
		/// Screen size seen on the previous frame; starting at zero means the first Update with a
		/// real screen size refits every layer.
		/// </summary>
		int m_prevScreenW=0;
		int m_prevScreenH=0;

		//----

		private class Node
		{
			/// <summary>
			/// One GameObject per layer name, all sharing this node's transform values; every
			/// setter below copies the new value to each of them.
			/// </summary>
			public Dictionary<string, GameObject> layers = new Dictionary<string, GameObject>();
			string name = "node";
			protected Vector3 m_pos = new Vector3();
			private bool m_flip = false;
			protected Vector3 m_rot = new Vector3();
			protected Vector3 m_scale = new Vector3(1, 1, 1);
			bool m_visible = true;
			Node m_parent = null;

			public Node(Node parent=null)
			{
				m_parent = parent;
			}

			public string Name
			{
				get { return name; }
				set { name = value; foreach (var l in layers.Values) l.name = name; }
			}

			public Vector2 Pos
			{
				 get { return m_pos; }
				 // Only x and y are replaced, so the z that ZOrder keeps in m_pos survives
				 // position changes.
				 set { m_pos.x = value.x; m_pos.y = value.y; UpdatePos(); }
			}
			public float x { get { return m_pos.x; } set { m_pos.x = value; UpdatePos(); } }
			public float y { get { return m_pos.y; } set { m_pos.y = value; UpdatePos(); } }
			public float Rot 
			{
				 get { return m_rot.z; }
				 set { m_rot.z = value; foreach (var l in layers.Values) l.transform.localEulerAngles = m_rot; }
			}
			public float Scale 
			{
				 get { return m_scale.y; }
				 // The scale is kept in the y component; UpdateScale derives x from it and the
				 // flip flag.
				 set { m_scale.y = value; UpdateScale(); }
			}
			public float ZOrder 
			{
				 get { return m_pos.z; }
				 set { m_pos.z = value; UpdatePos(); }
			}
			public bool Flip
			{
				get { return m_flip; }
				set { m_flip = value; UpdateScale(); }
			}
			public bool Visible
			{
				get { return m_visible; }
				set 
				{
					// Returning on an unchanged value avoids a SetActive call on every layer
					// object for repeated Show calls.
					if (m_visible == value)
						return;
					m_visible = value; 
					foreach (var l in layers.Values) l.gameObject.SetActive(value); 
				}
			}

			protected virtual void UpdatePos()
			{
				foreach (var l in layers.Values) l.transform.localPosition = m_pos;
			}
			protected virtual void UpdateScale()
			{
				// A flipped node mirrors horizontally: scale 2 with Flip set gives (-2, 2, 1).
				m_scale.x = m_flip ? -m_scale.y : m_scale.y;
				m_scale.z = 1;
				foreach (var l in layers.Values) l.transform.localScale = m_scale;
			}

			/// <summary>
			/// Creates the GameObject for a layer lazily. A root node attaches it under the layer's
			/// root transform. A child node first gets or creates its parent's GameObject for the
			/// same layer, so asking a deep node for a layer builds the whole chain upward. When
			/// the layer does not exist, the new object is destroyed and null is returned. The new
			/// object copies the current visibility and transform, so values set before it existed
			/// still apply.
			/// </summary>
			public GameObject GetOrAdd(string layerName)
			{
				if (layerName == null)
					return null;
				GameObject go;
				if (layers.TryGetValue(layerName, out go))
					return go;
				go = new GameObject(name);
				if (m_parent == null)
				{
					var layer = GetLayer(layerName);
					if (layer == null)
					{
						GameObject.Destroy(go);
						return null;
					}
					layer.root.AddChild(go);
				}
				else
				{
					var parent = m_parent.GetOrAdd(layerName);
					if (parent == null)
					{
						GameObject.Destroy(go);
						return null;
					}
					parent.transform.AddChild(go);
				}
				go.SetActive(m_visible);
				go.transform.localPosition = m_pos;
				go.transform.localEulerAngles = m_rot;
				go.transform.localScale = m_scale;
				layers[layerName] = go;
				return go;
			}

			/// <summary>
			/// Unlike GetOrAdd, this never creates anything; a null or empty name gives null.
			/// </summary>
			public GameObject Get(string name)
			{
				GameObject go;
				return (!string.IsNullOrEmpty(name) && layers.TryGetValue(name, out go))  ? go : null;
			}

			/// <summary>
			/// Destroying each layer object also removes child nodes' objects attached beneath it,
			/// because Unity destroys a GameObject's children with it.
			/// </summary>
			public virtual void Clear()
			{
				foreach(var l in layers.Values)
					GameObject.Destroy(l.transform.gameObject);

				layers.Clear();
			}
		};

	//----

		private class CameraNode : Node
		{
			/// <summary>
			/// Layer transforms paired with their influence factor. SetInfluence rebuilds this
			/// list, and UpdatePos and UpdateScale only touch transforms found in it.
			/// </summary>
			List<Child> m_children = new List<Child>();
			class Child
			{
				public Transform t;
				public float k;
			};
			static readonly Vector3 Scale1 = new Vector3(1, 1, 1);

			Dictionary<string, float> m_influences = new Dictionary<string, float>();

			public CameraNode() : base() {}

			/// <summary>
			/// Creates the camera's GameObject for the layer first and gives up if that fails. It
			/// then rebuilds the whole child list, so layers without an explicit influence get 1.
			/// </summary>
			public void SetInfluence(string layer, float f)
			{
				if (GetOrAdd(layer) == null)
					return;
				m_influences[layer] = f;
				m_children.Clear();
				foreach (var i in layers)
				{
					float k;
					if (!m_influences.TryGetValue(i.Key, out k))
						k = 1;
					m_children.Add(new Child(){t = i.Value.transform, k = k});
				}
			}

			public float GetInfluence(string layer)
			{
				float f;
				return (!string.IsNullOrEmpty(layer) && m_influences.TryGetValue(layer, out f)) ? f : 1;
			}

			/// <summary>
			/// Each layer moves by the camera position times its influence and keeps the shared z:
			/// position (-100, 20) with influence 0.5 gives (-50, 10), and influence 0 pins the
			/// layer in place.
			/// </summary>
			protected override void UpdatePos()
			{
				foreach (var c in m_children)
				{
					var p = m_pos * c.k;
					p.z = m_pos.z;
					c.t.localPosition = p;
				}
			}
			/// <summary>
			/// Scale is blended from 1 toward the camera scale by influence: camera scale 3 with
			/// influence 0.5 gives 2, and influence 0 keeps 1. Here x always equals y, so Flip has
			/// no effect on the camera.
			/// </summary>
			protected override void UpdateScale()
			{
				m_scale.x = m_scale.y;
				foreach (var c in m_children)
				{
					var s = Vector3.Lerp(Scale1, m_scale, c.k);
					s.z = 1;
					c.t.localScale = s;
				}
			}

			public override void Clear()
			{
				base.Clear();
				m_children.Clear();
			}
		};

	//----

		private class Group
		{
			protected Node m_root;
			protected CanvasData.Node m_desc;
			public List<Group> children;

			/// <summary>
			/// Set only when this group's node is a dragonbones node. SetAnim, SetSpeak and tag
			/// application search the subtree for groups that have one.
			/// </summary>
			public DragonBones.UnityArmatureComponent m_dragonBones;
			/// <summary>
			/// Per-frame callback that receives elapsed milliseconds. A callback may set this field
			/// to null itself to end its animation.
			/// </summary>
			private Action<int> m_animation;
			private Action m_animationFinishDelegate = null;
			private bool m_loaded = false;
			/// <summary>
			/// The owner's variable value this group was last built with; Load rebuilds only when
			/// this changes.
			/// </summary>
			private string m_value;
			private SpeechData m_speechData = null;

			private class SpeechData
			{
				public int fps;
				public int time;
				public float[] volumes;
				public DragonBones.AnimationState speakMin;
				public DragonBones.AnimationState speakMax;
			};

			public Group(CanvasData.Node desc, Node parent=null)
			{
				m_desc = desc;
				m_root = new Node(parent);
			}

			public string Name { get { return m_desc.name; } }
			public string ID {  get { return m_desc.id; } }
			public string Layer {  get { return m_desc.layer; } }
			public float ZOrder { get { return m_root.ZOrder; } set { m_root.ZOrder = value; } }

			/// <summary>
			/// Builds or refreshes this group. The layer name comes from the caller; if there is
			/// none, from a layer whose name equals the node type; if there is none, from the last
			/// layer. The node's own layer field overrides all of these and is passed down to
			/// children. When the group is already loaded and the owner's variable under this
			/// node's name is unchanged, only the children are reloaded, except breath nodes, which
			/// always rebuild. Returns false only when the description is missing, including an
			/// include whose target is not found.
			/// </summary>
			public bool Load(CanvasManager.Object owner, bool visible, string layerName)
			{
				if (m_desc == null)
					return false;

				if (string.IsNullOrEmpty(layerName))
				{
					if (m_desc.type != null)
					{
						foreach (var l in m_layers)
						{
							if (m_desc.type == l.Name)
							{
								layerName = m_desc.type;
								break;
							}
						}
					}
					if (string.IsNullOrEmpty(layerName))
					{
						if (m_layers.Count >= 1)
							layerName = m_layers[m_layers.Count - 1].Name;
					}
				}

				string layer = m_desc.layer;
				if (!string.IsNullOrEmpty(layer))
					layerName = layer;

				var value = owner.GetVar(Name);
				if (m_loaded && string.Equals(value, m_value) && m_desc.kind!="breath")
				{
					if (children != null)
						foreach (var c in children)
							c.Load(owner, visible && m_root.Visible, layerName);
					return true;
				}

				m_value = value;
				m_loaded = true;

				// A hidden parent forces hidden children; a visible parent lets the node's own
				// visible flag decide.
				if (visible)
					visible = m_desc.visible;

				m_root.Name = m_desc.kind;
				m_root.Pos = m_desc.GetPos();
				m_root.Scale = m_desc.scale;
				m_root.Visible = visible;

				switch (m_desc.kind)
				{
					case "scroll":
						{
							// Children are built first so their sprites exist before the scroll
							// material and animation are applied to each direct child.
							LoadChildren(owner, visible, layerName);

							if (children != null)
							{
								var desc = (CanvasData.Scroll)m_desc;
								foreach (var c in children)
									c.SetScrollAnim(desc.speedx, desc.speedy, desc.perspx, desc.perspy, desc.scalex, desc.scaley);
							}
						}
						return true;

					case "breath":
						{
							LoadChildren(owner, visible, layerName);
							// Runs after the children are built because the breath setup assigns
							// materials to sprites found throughout the subtree.
							ApplyBreathAnim();
						}
						return true;

					case "animation":
						{
							LoadChildren(owner, visible, layerName);
							var desc = (CanvasData.Animation)m_desc;
							if (children != null)
								foreach (var c in children)
									c.SetAnim(desc.path, (Action)null);
						}
						return true;

					case "image":
						{
							var go = m_root.GetOrAdd(layerName);
							if (go == null)
								break;
							var desc = (CanvasData.Image)m_desc;
							// An empty path draws the white texture, which the node color then
							// tints.
							var tex = string.IsNullOrEmpty(desc.path) ? Texture2D.whiteTexture : m_textures.Load(desc.path);
							if (tex == null)
								break;
							var imgo = new GameObject(desc.path);
							var sprite = imgo.AddComponent<SpriteRenderer>();
							sprite.enabled = visible;
							sprite.name = m_desc.id;
							tex.wrapMode = TextureWrapMode.Clamp;
							// Pixels per unit is 1, so the sprite's size in units equals the
							// texture size in pixels. The scale below then stretches it to w by h:
							// a 200 by 100 texture with w 400 and h 50 gets scale (2, 0.5, 1).
							sprite.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), desc.GetPivot(), 1f, 1, SpriteMeshType.FullRect);
							sprite.color = desc.GetColor();
							go.transform.AddChild(imgo);
							imgo.transform.localScale = new Vector3(desc.w / sprite.size.x, desc.h / sprite.size.y, 1);
						}
						break;

					case "text":
						{
							var desc = (CanvasData.Text)m_desc;
							// A variable on the owner with this node's name replaces the text from
							// the description.
							string text = m_value == null ? desc.text : m_value;

							if (desc.size <= 0)
								break;

							bool applied = false;
							// If a TextMesh already exists on any layer, only its text is
							// replaced, so a changed variable does not add a second text object.
							foreach (var l in m_root.layers.Values)
							{
								foreach (Transform t in l.transform)
								{
									var textMesh = t.gameObject.GetComponent<TextMesh>();
									if (textMesh != null)
									{
										textMesh.text = text;
										applied = true;
									}
								}
							}
							if (applied)
								break;

							if (string.IsNullOrEmpty(text))
								break;
							var go = m_root.GetOrAdd(layerName);
							if (go == null)
								break;
							var imgo = new GameObject("Text");
							var mesh = imgo.AddComponent<TextMesh>();
							imgo.SetActive(visible);
							mesh.text = text;
							mesh.fontSize = desc.size;
							mesh.color = desc.GetColor();
							go.transform.AddChild(imgo);
							var layerScale = GetLayer(layerName).root.localScale;
							// Dividing by the layer root's scale cancels the canvas-to-camera fit,
							// so the text size does not follow it.
							imgo.transform.localScale = new Vector3(0.5f / layerScale.x, 0.5f / layerScale.y, 1);
							// Raises the text by its rendered world height, converted back through
							// the layer scale and the camera scale.
							imgo.transform.localPosition = new Vector2(0, imgo.GetComponent<Renderer>().bounds.size.y / (layerScale.y * CameraScale));
							mesh.name = m_desc.id;
						}
						break;

					case "dragonbones":
						{
							var desc = (CanvasData.DragonBones)m_desc;

							if (string.IsNullOrEmpty(desc.path))
								break;
							var go = m_root.GetOrAdd(layerName);
							if (go == null)
								break;

							// The path must contain "_ske.json"; the atlas description is found by
							// replacing that suffix, so "a/hero_ske.json" reads "a/hero_tex.json".
							int ri = desc.path.LastIndexOf("_ske.json");
							if (ri < 0)
								break;
							string db = desc.path;
							string skelJson = ResourcesProvider.LoadText(desc.path);
							if (skelJson == null)
								break;
							Dictionary<string, object> skelData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(skelJson);

							string texPath = desc.path.Substring(0, ri) + "_tex";
							string tex = ResourcesProvider.LoadText(texPath + ".json");
							if (tex == null)
								break;
							Dictionary<string, object> texData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(tex);

							var data = DragonBones.UnityFactory.factory.ParseDragonBonesData(skelData, db);
							if (data == null)
								break;
							DragonBones.UnityFactory.factory.AddDragonBonesData(data, db);
							var atlasData = DragonBones.UnityFactory.factory.ParseTextureAtlasData(texData, null, db) as UnityTextureAtlasData;
							atlasData.imagePath = UnityFactoryHelper.GetTextureAtlasImagePath(texPath, atlasData.imagePath);

							// The atlas image goes through the shared texture cache, with ".png"
							// appended to the image path that the helper resolves.
							var tex2d = m_textures.Load(atlasData.imagePath + ".png");
							if (tex2d == null)
								break;
							var texMat = UnityFactoryHelper.GenerateMaterial("UI/Default", tex2d.name + "_UI_Mat", tex2d);

							// A width or height below 2 in the atlas data is taken from the loaded
							// texture instead.
							if (atlasData.width < 2)
								atlasData.width = (uint)tex2d.width;
							if (atlasData.height < 2)
								atlasData.height = (uint)tex2d.height;
							atlasData._disposeEnabled = false;
							atlasData.texture = texMat;

							m_dragonBones = DragonBones.UnityFactory.factory.BuildArmatureComponent(desc.armature, db);
							if (m_dragonBones == null)
								break;
							ApplyDragonbonesTags(desc.slotTags);
							// Completion events fire for every animation state. Only layer-0
							// states reach OnAnimFinish, so the speech states played on layer 1
							// never trigger a finish callback.
							ListenerDelegate<EventObject> onComplete = (string type, EventObject eventObject) =>
							{
								if (eventObject == null)
									return;
								var state = eventObject.animationState;
								if (state == null)
									return;
								// 트리거 애니메이션일 때만 밑으로
								if (state.layer == 0)
									OnAnimFinish();
							};
							m_dragonBones.AddEventListener(EventObject.COMPLETE, onComplete);

							if (!string.IsNullOrEmpty(desc.animation))
							{
								// Play times 0 means the DragonBones animation repeats without
								// end.
								m_dragonBones.animation.Play(desc.animation, 0);
							}

							m_dragonBones.name = m_desc.name;
							go.transform.AddChild(m_dragonBones.transform.gameObject);

							UnityFactory.factory.Clear(false);	//남아있는 캐쉬들 날려줌(다음번에도 로딩해야한다)
						}
						break;

					case "dragonbonestags":
						{
							// Tags go to every group of the owner object, or only to groups whose
							// description name equals target. Only groups whose armature already
							// exists are affected, so this node must come after the dragonbones
							// nodes it targets.
							var dragon = (CanvasData.DragonBonesTags)m_desc;
							if (!string.IsNullOrEmpty(dragon.target))
							{
								owner.ForEach((n) =>
								{
									if (n.Name == dragon.target)
										n.ApplyDragonbonesTags(dragon.tags);
								});
							}
							else
							{
								owner.ForEach((n) =>
								{
									n.ApplyDragonbonesTags(dragon.tags);
								});
							}
						}
						break;

					case "include":
						// Replaces this group's description with the canvas node looked up by this
						// node's id and loads again as that node. Clearing m_loaded forces a full
						// build instead of the unchanged-value shortcut.
						m_desc = m_canvas.GetNode(m_desc.id);
						m_loaded = false;
						return Load(owner, visible, layerName);

					case "variants":
						{
							// Rebuilds from scratch on every load. If the owner has no variable,
							// the default value is used. Only children whose name equals the value
							// are created, and an empty value leaves the group empty. It returns
							// before the shared LoadChildren at the end.
							Clear();
							m_loaded = true;

							var desc = (CanvasData.Variants)m_desc;
							if (m_value == null)
								m_value = desc.@default;
							if (string.IsNullOrEmpty(m_value))
								return true;

							if (m_desc.children != null)
							{
								foreach (var d in m_desc.children)
								{
									if (string.Compare(d.name, m_value) != 0)
										continue;
									var n = new Group(d, m_root);
									if (n.Load(owner, visible, layerName))
									{
										if (children == null)
											children = new List<Group>();
										children.Add(n);
									}
								}
							}
						}
						return true;

					case "cameraalpha":
						{
							var ca = (CanvasData.CameraAlpha)m_desc;

							// A callback is installed only when scaleTo exceeds scaleFrom. It maps
							// camera scale linearly onto alpha for every sprite in the subtree;
							// Lerp clamps k, so with scaleFrom 1 and scaleTo 2, camera scale 1.5
							// gives the midpoint alpha, and 3 gives scaleAlphaTo.
							if (ca.scaleTo > ca.scaleFrom)
								m_animation = (dt) => 
								{
									float k = (CameraScale - ca.scaleFrom) / (ca.scaleTo - ca.scaleFrom);
									var alpha = Mathf.Lerp(ca.scaleAlphaFrom, ca.scaleAlphaTo, k);
									ForEach((ch) =>
									{
										foreach (var l in ch.m_root.layers.Values)
										{
											foreach (Transform t in l.transform)
											{
												var sprite = t.gameObject.GetComponent<SpriteRenderer>();
												if (sprite != null)
												{
													var c = sprite.color;
													c.a = alpha;
													sprite.color = c;
												}
											}
										}
									});
								};
						}
						break;

					case "sequence":
						{
							var desc = (CanvasData.Sequence)m_desc;
							if (string.IsNullOrEmpty(desc.times))
								return true;

							// Times are seconds separated by semicolons and are turned into
							// milliseconds with a minimum of 1: "0.5;2;x" gives 500, 2000 and 1.
							string[] stimes = desc.times.Split(';');
							if (stimes.Length == 0)
								return true;

							var times = new int[stimes.Length];
							for (int i = 0; i < times.Length; i++)
							{
								float v;
								if (!float.TryParse(stimes[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v))
									v = 0;
								times[i] = (int)(v * 1000);
								if (times[i] == 0)
									times[i] = 1;
							}

							LoadChildren(owner, visible, layerName);
							// With fewer than two times, the children stay as loaded and nothing
							// switches.
							if (children == null || children.Count == 0 || times.Length <= 1)
								return true;
							for (int i = 0; i < children.Count; i++)
								children[i].Show( i==0, null );

							int time=0;
							int frame=0;
							bool loop = desc.loop;
							// The child whose index equals the frame is shown while that frame's
							// time runs, and leftover time carries over: with times 500 and 2000,
							// a 700 ms step at frame 0 moves to frame 1 with 200 ms already spent.
							// A sequence that does not loop drops its callback after the last
							// frame and leaves the last child shown.
							m_animation = (dt) =>
							{
								time += dt;
								if ( time >= times[ frame ] )
								{
									time = time % times[frame];
									frame++;
									if ( frame >= times.Length )
									{
										if (loop)
											frame = frame % times.Length;
										else
										{
											m_animation = null;
											return;
										}
									}

									for (int i = 0; i < children.Count; i++)
										children[i].Show(i == frame, null);
								}
							};
						}
						return true;
				}

				// Cases that break out of the switch, such as image, text, dragonbones, tags and
				// cameraalpha, reach this point and also get their children loaded; kinds without
				// a case only load children.
				LoadChildren(owner, visible, layerName);
				return true;
			}

			//==================================
			private void LoadChildren(CanvasManager.Object owner, bool visible, string layerName)
			{
				// The first call creates a Group for each child description and keeps only those
				// whose Load succeeds. Later calls reload the existing children without reading
				// the description list again.
				if (m_desc.children == null || m_desc.children.Count == 0)
					return;
				if (children == null)
				{
					children = new List<Group>();
					foreach (var d in m_desc.children)
					{
						var n = new Group(d, m_root);
						if (n.Load(owner, visible, layerName))
							children.Add(n);
					}
				}
				else
					foreach (var c in children)
						c.Load(owner, visible, layerName);
			}

			//===================
			private void ApplyBreathAnim()
			{
				int animTime = 0;
				// Each channel gets a random phase offset from 0 to 9999 added to its running
				// time.
				int animOffsetR = CanvasManager.m_random.Next() % 10000;
				int animOffsetG = CanvasManager.m_random.Next() % 10000;
				int animOffsetB = CanvasManager.m_random.Next() % 10000;
				int animOffsetA = CanvasManager.m_random.Next() % 10000;
				var desc = (CanvasData.Breath)m_desc;
				var materials = new List<Tuple<Material, Tuple<Vector4, Vector4>>>();
				var heightTex = m_textures.Load(desc.heightmap);
				var basePos = new Vector2();
				var baseSize = new Vector2();
				var transforms = new Dictionary<CanvasData.Node, Tuple<Vector2, Vector2>>();
				// For each image node of the breath description, records its pivot-adjusted corner
				// and size and chooses the base rectangle. A node becomes the base when neither of
				// its sides is smaller than the current base by more than 0.01 and at least one
				// side is larger by more than 0.01.
				desc.ForEach((n, p, s) =>
				{
					if (n.kind != "image")
						return;
					var img = (CanvasData.Image)n;
					var size = new Vector2(img.w, img.h) * s;
					float dist = 0.01f;
					var pivot = img.GetPivot();
					pivot.x *= size.x;
					pivot.y *= size.y;
					var pos = p + img.GetPos() * s - pivot;
					transforms[n] = new Tuple<Vector2, Vector2>(pos, size);
					if (size.x > baseSize.x - dist && size.y > baseSize.y - dist &&
						(size.x > baseSize.x + dist || size.y > baseSize.y + dist))
					{
						baseSize = size;
						basePos = pos;
					}
				});

				// Every sprite in the subtree gets the displace material, with weight vectors
				// divided by its texture size. The height map placement is the image's offset and
				// size relative to the base rectangle, so the base itself gets (0, 0, 1, 1).
				// Reading sprite.material after the assignment gives each renderer its own
				// material instance in Unity, so each sprite can hold different values.
				ForEach((ch) =>
				{
					foreach (var l in ch.m_root.layers.Values)
					{
						foreach (Transform t in l.transform)
						{
							var sprite = t.gameObject.GetComponent<SpriteRenderer>();
							if (sprite == null || sprite.sprite == null)
								continue;
							if (sprite.material == null || sprite.sprite.texture == null)
								continue;
							sprite.material = SingletonMonoBehaviour<CanvasManager>.Instance.DisplaceMaterial;
							var tex = sprite.sprite.texture;
							var dispR = new Vector4(desc.weightRX / tex.width, desc.weightRY / tex.height,
													desc.weightGX / tex.width, desc.weightGY / tex.height);
							var dispG = new Vector4(desc.weightBX / tex.width, desc.weightBY / tex.height,
													desc.weightAX / tex.width, desc.weightAY / tex.height);
							materials.Add(Tuple.Create(sprite.material, Tuple.Create(dispR, dispG)));

							sprite.material.SetTexture("_HeightTex", heightTex);
							Tuple<Vector2, Vector2> posSize;
							if (transforms.TryGetValue(ch.m_desc, out posSize))
							{
								var d = posSize.Item1 - basePos;
								d.x /= baseSize.x;
								d.y /= baseSize.y;
								sprite.material.SetVector("_HTCTransform", new Vector4(d.x, d.y,
									posSize.Item2.x / baseSize.x, posSize.Item2.y / baseSize.y));
							}
						}
					}
				});
				if (materials.Count == 0)
					return;

				// Each channel follows a sine of its time plus offset, scaled by its speed. The X
				// and Y weights of one channel share the same sine value, and R with G and B with
				// A fill the two vectors.
				m_animation = (dt) =>
				{
					animTime += dt;
					float angleR = Mathf.Sin((animTime + animOffsetR) * desc.speedR * 0.002f);
					float angleG = Mathf.Sin((animTime + animOffsetG) * desc.speedG * 0.002f);
					float angleB = Mathf.Sin((animTime + animOffsetB) * desc.speedB * 0.002f);
					float angleA = Mathf.Sin((animTime + animOffsetA) * desc.speedA * 0.002f);
					foreach (var m in materials)
					{
						m.Item1.SetVector("_OffsetRG", new Vector4(m.Item2.Item1.x * angleR, m.Item2.Item1.y * angleR, m.Item2.Item1.z * angleG, m.Item2.Item1.w * angleG));
						m.Item1.SetVector("_OffsetBA", new Vector4(m.Item2.Item2.x * angleB, m.Item2.Item2.y * angleB, m.Item2.Item2.z * angleA, m.Item2.Item2.w * angleA));
					}
				};
			}
			
			/// <summary>
			/// Gives each sprite directly under this group's layer objects the scroll material. The
			/// material read from the last sprite found receives the perspective, scale and
			/// per-frame offset.
			/// </summary>
			void SetScrollAnim(float speedx, float speedy, float perspx, float perspy, float scalex, float scaley)
			{
				Material mat = null;
				foreach (var l in m_root.layers.Values)
				{
					foreach (Transform t in l.transform)
					{
						var sprite = t.gameObject.GetComponent<SpriteRenderer>();
						if (sprite != null)
						{
							sprite.material = SingletonMonoBehaviour<CanvasManager>.Instance.ScrollMaterial;
							mat = sprite.material;
						}
					}
				}
				if (mat == null)
					return;

				// Speeds are converted from per second to per millisecond because the callback
				// receives milliseconds.
				speedx /= 1000.0f;
				speedy /= 1000.0f;
				int animTime = 0;
				Vector2 offset = new Vector2();
				// Each perspective value shrinks one of four components below 1, depending on its
				// sign: perspx 0.2 gives (1, 1, 1, 0.8) and perspx -0.2 gives (1, 0.8, 1, 1).
				Vector4 persp = new Vector4(perspy < 0 ? 1 + perspy : 1, perspx < 0 ? 1 + perspx : 1,
											perspy > 0 ? 1 - perspy : 1, perspx > 0 ? 1 - perspx : 1);
				mat.SetVector("_Perspective", persp);
				mat.SetVector("_Scale", new Vector2(1.0f / scalex, 1.0f / scaley));
				m_animation = (dt) =>
				{
					animTime += dt;
					offset.x += dt * speedx;
					offset.y += dt * speedy;
					// Keeps only the fractional part so the offset stays small: 1.25 becomes 0.25,
					// and -1.25 becomes -0.25 because the int cast truncates toward zero.
					offset.x = offset.x - (int)offset.x;
					offset.y = offset.y - (int)offset.y;
					mat.SetVector("_Offset", (Vector4)offset);
				};
			}

			/// <summary>
			/// DragonBones comes first. Every group in the subtree whose armature has the animation
			/// plays it: a negative count jumps to its last frame, and any other count plays that
			/// many times on the given layer, where 0 repeats without end. Only layer 0 records the
			/// finish callback, and only when count is above 0. If no armature had the animation,
			/// layer 0 falls back to a curve animation of that name on this group, and other layers
			/// do nothing.
			/// </summary>
			public void SetAnim(string animName, int count, int layer, Action OnFinish = null)
			{
				if (!string.IsNullOrEmpty(animName))
				{
					bool applied = false;
					ForEach((a) =>
					{
						if (a.m_dragonBones == null)
							return;
						if (a.m_dragonBones.animation.HasAnimation(animName))
							applied = true;
						else
							return;

						if (layer == 0)
							a.m_animationFinishDelegate = (count > 0) ? OnFinish : null;
						if (count < 0)
						{
							a.m_dragonBones.animation.GotoAndStopByProgress(animName, 1);
						}
						else
						{
							a.PlayDragonBonesAnim(animName, count, layer);
						}
					});
					if (applied)
					{
						// A jump to the end finishes at once, so the callback runs immediately
						// instead of waiting for a completion event.
						if (count < 0 && OnFinish != null)
							OnFinish();
						return;
					}
				}
				if (layer == 0)
				{
					m_animationFinishDelegate = null;
					SetAnim(animName, OnFinish);
				}
			}

			/// <summary>
			/// Moves animations to their end. Only the group this is called on stops speech and
			/// runs its own callback, with one large step. Every group in the subtree then advances
			/// its armature by the largest remaining time among states with finite play counts;
			/// repeating states are skipped.
			/// </summary>
			public void FinishAnim(bool root=true)
			{
				if (root)
				{
					SetSpeak(null);
					if (m_animation != null)
						m_animation(9000);
				}
				// 3. 각 차일드를 호출해준다.
				if (children != null)
					foreach (var c in children)
						c.FinishAnim(false);

				// 4. 자가 모든 애니메이션의 끝 값을 체크해서 현재 애니메이션 시간을 맞춰준다.
				if (m_dragonBones == null)
					return;

				float time = 0;
				foreach (var a in m_dragonBones.animation.GetStates())
				{
					if (a.playTimes < 1)
						continue;
					var diff = a.totalTime - a.currentTime;
					if (diff > time)
						time = diff;
				}
				if (time > 0)
					m_dragonBones.armature.AdvanceTime(time);
			}

			/// <summary>
			/// Samples the volume curve at fps frames per second with linear interpolation. With
			/// fps 30 at 50 ms, frame is 1500 / 1000 = 1 and k is (1500 % 1000) × 0.001 = 0.5,
			/// halfway between volumes[1] and volumes[2]. The weights of the speak_min and
			/// speak_max states always add up to 1. Past the last frame, speech stops.
			/// </summary>
			public void UpdateSpeak(int dt)
			{
				if (m_speechData == null)
					return;
				m_speechData.time += dt;
				int frame = m_speechData.time * m_speechData.fps / 1000;
				if (frame >= m_speechData.volumes.Length)
				{
					SetSpeak(null);
					return;
				}
				float vol = m_speechData.volumes[frame];
				if (frame + 1 < m_speechData.volumes.Length)
				{
					float k = (m_speechData.time * m_speechData.fps % 1000) * 0.001f;
					vol = Mathf.Lerp(vol, m_speechData.volumes[frame + 1], k);
				}
				m_speechData.speakMin.weight = 1 - vol;
				m_speechData.speakMax.weight = vol;
			}

			/// <summary>
			/// Tags are separated by commas. "prefix:tag" sets the current prefix, and later bare
			/// tags join that prefix; before any colon the prefix is "tag". So "a,hat:red,blue,:x"
			/// gives tag → [a] and hat → [red, blue], and ":x" is skipped. "hat:" creates the
			/// prefix with no tags.
			/// </summary>
			public void ApplyDragonbonesTags(string tags)
			{
				if (m_dragonBones == null || string.IsNullOrEmpty(tags))
					return;
				string prefix = "tag";
				var dict = new Dictionary<string, List<string>>();
				var ls = tags.Split(',');
				foreach (var s in ls)
				{
					if (s.Length < 1)
						continue;
					int sep = s.IndexOf(':');
					if (sep < 0)
					{
						if (!dict.ContainsKey(prefix))
							dict.Add(prefix, new List<string>());
						dict[prefix].Add(s);
					}
					else
					{
						if (sep == 0)
							continue; // 첫 글자가 :
						prefix = s.Substring(0, sep);
						var stag = s.Substring(sep + 1);
						if (!dict.ContainsKey(prefix))
							dict.Add(prefix, new List<string>());
						if (!string.IsNullOrEmpty(stag))
							dict[prefix].Add(stag);
					}
				}

				// dragonbones의 Slot에 skin 적용
				DragonBones.SkinData firstskin = null;
				foreach (var skin in m_dragonBones.armature.armatureData.skins.Values)
				{
					firstskin = skin;
					break;
				}
				if (firstskin == null)
					return;

				// Each slot whose name starts with a prefix is hidden with display index -1. It is
				// then shown with the first display of the first skin whose name contains any of
				// that prefix's tags. A prefix with no tags only hides the slot, and a later
				// matching prefix in the dictionary redoes the choice.
				foreach (var slot in m_dragonBones.armature.GetSlots())
				{
					foreach (var pair in dict)
					{
						if (!slot.name.StartsWith(pair.Key))
							continue;

						slot.displayIndex = -1;
						if (pair.Value == null || pair.Value.Count == 0)
							continue;
						var displays = firstskin.GetDisplays(slot.name);
						for (int i = 0; i < displays.Count; i++)
						{
							string name = displays[i].name;
							foreach (var tag in pair.Value)
							{
								if (name.IndexOf(tag) >= 0)
								{
									slot.displayIndex = i;
									break;
								}
							}
							if (slot.displayIndex >= 0)
								break;
						}
					}
				}
			}

			/// <summary>
			/// SameLayerAndGroup fading means a new state replaces only states on the same layer
			/// and group. Layer-0 plays reset to pose. While speech is active, a layer-0 play also
			/// starts the two speech states on layer 1 again and keeps the new states.
			/// </summary>
			DragonBones.AnimationState PlayDragonBonesAnim(string name, int count, int layer = 0, string group = null)
			{
				var ac = new AnimationConfig();
				ac.Clear();
				ac.fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup;
				ac.playTimes = count;
				ac.name = ac.animation = name;
				ac.layer = layer;
				ac.resetToPose = layer == 0;
				ac.group = group != null ? group : string.Empty;
				var state = m_dragonBones.animation.PlayConfig(ac);
				if (layer == 0 && m_speechData != null)
				{
					m_speechData.speakMin = PlayDragonBonesAnim("speak_min", 0, 1, "speak_min");
					m_speechData.speakMax = PlayDragonBonesAnim("speak_max", 0, 1, "speak_max");
				}
				return state;
			}

			/// <summary>
			/// Recurses into the children first. On this group, any current speech is stopped by
			/// playing speak_stop once in both speech groups. New speech starts only when the
			/// armature has both speak_min and speak_max and the voice data loads. The data is
			/// little-endian: a uint32 length, a uint32 version that must be 1, an int16 fps, an
			/// int16 count, then count floats. Each volume is multiplied by weight and capped at 1.
			/// </summary>
			public void SetSpeak(string voice, float weight = 1)
			{
				if (children != null)
				{
					foreach (var c in children)
						c.SetSpeak(voice, weight);
				}

				if (m_dragonBones == null)
					return;
				if (m_speechData != null)
				{
					m_speechData.speakMin.Stop();
					m_speechData.speakMax.Stop();
					m_speechData = null;
					PlayDragonBonesAnim("speak_stop", 1, 1, "speak_min");
					PlayDragonBonesAnim("speak_stop", 1, 1, "speak_max");
				}
				if (!m_dragonBones.animation.HasAnimation("speak_min") ||
					!m_dragonBones.animation.HasAnimation("speak_max"))
					return;

				byte[] raw = string.IsNullOrEmpty(voice) ? null : ResourcesProvider.LoadData(voice);
				if (raw == null)
					return;
				m_speechData = new SpeechData();
				m_speechData.speakMin = PlayDragonBonesAnim("speak_min", 0, 1, "speak_min");
				m_speechData.speakMax = PlayDragonBonesAnim("speak_max", 0, 1, "speak_max");
				if (m_speechData.speakMin == null || m_speechData.speakMax == null)
				{
					m_speechData = null;
					return;
				}
				m_speechData.time = 0;
				BinaryReader br = new BinaryReader(new MemoryStream(raw));
				uint len = br.ReadUInt32();
				uint version = br.ReadUInt32();
				if (version != 1)
				{
					// The speech states were already started above, so stopping goes through
					// SetSpeak(null), which stops them and clears m_speechData.
					SetSpeak(null);
					return;
				}
				m_speechData.fps = br.ReadInt16();
				int count = br.ReadInt16();
				if (count <= 0 || m_speechData.fps <= 0)
				{
					SetSpeak(null);
					return;
				}
				m_speechData.volumes = new float[count];
				for (int i = 0; i < count; i++)
				{
					m_speechData.volumes[i] = Mathf.Min(br.ReadSingle() * weight, 1.0f);
				}
				// Applies the frame-0 weights at once instead of waiting for the next Update.
				UpdateSpeak(0);
			}

			private void OnAnimFinish()
			{
				if (m_animationFinishDelegate != null)
					m_animationFinishDelegate();
			}

		//----
			private void SetAnim(string animName, Action OnFinish = null)
			{
				// Curve animation on this group's root. An empty name clears the callback and
				// finishes at once. The position curve is added to the position at the start and
				// the scale curve multiplies the starting scale, while rotation and alpha replace
				// the current values. The end test runs before time advances, so OnFinish fires on
				// the first step after the time passes Length, and that step still applies the
				// curves.
				if (string.IsNullOrEmpty(animName))
				{
					m_animation = null;
					if (OnFinish != null)
						OnFinish();
					return;
				}
				// Shares the cache and limit with GetAnimation, whichever creates it first.
				if (CanvasManager.m_animations == null)
				{
					CanvasManager.m_animations = new SharedAnimations();
					CanvasManager.m_animations.LimitCount = CanvasManager.AnimationsCacheCount;
				}
				var anim = CanvasManager.m_animations.Load(animName);
				if (anim == null)
				{
					if (OnFinish != null)
						OnFinish();
					return;
				}
				var posC = anim.GetCurve<Vector2>("pos");
				var rotC = anim.GetCurve<float>("rot");
				var scaleC = anim.GetCurve<float>("scale");
				var alphaC = anim.GetCurve<float>("alpha");
				int animTime = 0;
				Vector2 currPos = m_root.Pos;
				float currScale = m_root.Scale;

				m_animation = (int dt) => 
				{
					if (!anim.Looped && animTime > anim.Length)
					{
						m_animation = null;
						if (OnFinish != null)
							OnFinish();
					}

					animTime += dt;

					if (posC != null)
						m_root.Pos = currPos + posC.Get(animTime);

					if (rotC != null)
						m_root.Rot = rotC.Get(animTime);

					if (scaleC != null)
						m_root.Scale = currScale * scaleC.Get(animTime);

					if (alphaC != null)
					{
						// Alpha goes to the material color of every renderer directly under each
						// layer object in the subtree.
						ForEach((c) =>
						{
							foreach (var l in c.m_root.layers.Values)
							{
								foreach (Transform t in l.transform)
								{
									var sprite = t.gameObject.GetComponent<Renderer>();
									if (sprite != null && sprite.material != null)
									{
										var col = sprite.material.color;
										col.a = alphaC.Get(animTime);
										sprite.material.color = col;
									}
								}
							}
						});
					}
				};

				// Runs once with 0 ms so the first frame's values appear immediately.
				if (m_animation != null)
					m_animation(0);
			}

			/// <summary>
			/// An empty part, or a part equal to this group's name, applies the animation here and
			/// stops. Otherwise every child is searched, so each matching group in separate
			/// branches gets it, but nothing below a match does.
			/// </summary>
			public void SetAnim(string anim, string part)
			{
				if (string.IsNullOrEmpty(part) || string.Compare(Name, part)==0)
				{
					SetAnim(anim, (Action)null);
					return;
				}

				if (children == null)
					return;

				foreach (var c in children)
					c.SetAnim(anim, part);
			}

			public void SetMaterial(Material material)
			{
				if (material == null)
					return;

				foreach (var l in m_root.layers.Values)
				{
					foreach (Transform t in l.transform)
					{
						var sprite = t.gameObject.GetComponent<SpriteRenderer>();
						if (sprite != null)
							sprite.material = material;
					}
				}
				if (children == null)
					return;
				
				foreach (var c in children)
					c.SetMaterial(material);
			}

			public void SetPos(Vector2 pos, float scale=1)
			{
				m_root.Pos = pos;
				m_root.Scale = scale;
			}

			/// <summary>
			/// Before loading, the root has no values yet, so the description's position and scale
			/// are reported.
			/// </summary>
			public Vector2 GetPos()
			{
				return m_loaded ? m_root.Pos : m_desc.GetPos();
			}
			public float GetScale()
			{
				return m_loaded ? m_root.Scale : m_desc.scale;
			}

			/// <summary>
			/// Position moves linearly while scale moves geometrically, so zooming looks even: from
			/// 1 to 4 over 1 s, scale at 500 ms is 1 × 2^(2 × 0.5) = 2. The starting scale is at
			/// least 0.001 so the logarithm stays finite. Once the elapsed time exceeds the
			/// duration, the values snap to the target and OnFinish runs.
			/// </summary>
			public void SetPos(Vector2 pos, float scale, float time, Action OnFinish = null)
			{
				if (time < 0.001f)
				{
					SetPos(pos, scale);
					if (OnFinish != null)
						OnFinish();
					return;
				}

				int animCurr = 0;
				int animAll = (int)(time * 1000);
				Vector2 posFrom = m_root.Pos;
				Vector2 posTo = pos;
				float scaleFrom = Mathf.Max(m_root.Scale, 0.001f);
				float scaleTo = scale;

				m_animation = (int dt) => 
				{
					animCurr += dt;
					float k = (float)animCurr / animAll;
					m_root.Pos = Vector2.Lerp(posFrom, posTo, k);
					m_root.Scale = scaleFrom * Mathf.Pow(2, Mathf.Log(scaleTo/scaleFrom, 2) * k);
					if (animCurr > animAll)
					{
						m_root.Pos = posTo;
						m_root.Scale = scaleTo;
						m_animation = null;
						if (OnFinish != null)
							OnFinish();
					}
				};
			}

			/// <summary>
			/// Checks sprites directly under this group's object for the layer. The world point is
			/// brought into sprite space and rejected outside the sprite bounds. Then the texel
			/// under it is blitted into a 1x1 temporary render texture and read back, and any alpha
			/// above 0 counts as a hit. Children are tried afterward.
			/// </summary>
			public bool HitTest(string layer, Vector3 worldPos)
			{
				var go = m_root.Get(layer);
				if (go != null)
				{
					foreach (Transform t in go.transform)
					{
						var sprite = t.gameObject.GetComponent<SpriteRenderer>();
						if (sprite != null && sprite.sprite != null)
						{
							var pos = (Vector2)(t.gameObject.transform.InverseTransformPoint(worldPos));
							if (!sprite.sprite.bounds.Contains(pos))
								continue;
							if (sprite.sprite.texture == null)
								continue;

							var tex = sprite.sprite.texture;
							var rt = RenderTexture.GetTemporary(1, 1, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
							// Pixels per unit is 1, so sprite units are pixels: a point 50 units
							// right of the bounds' left edge on a 200-wide texture gives u 0.25.
							var p = new Vector2((pos.x - sprite.sprite.bounds.min.x) / tex.width, (pos.y - sprite.sprite.bounds.min.y) / tex.height);
							Graphics.Blit(tex, rt, new Vector2(1f / tex.width, 1f / tex.height), p);
							var rtOld = RenderTexture.active;
							RenderTexture.active = rt;
							var test = new Texture2D(1, 1);
							test.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
							test.Apply();
							var color = test.GetPixel(0, 0);
							GameObject.Destroy(test);
							// The previous active render texture is restored before the temporary
							// one is released, so other rendering that relies on it is not
							// disturbed.
							RenderTexture.active = rtOld;
							RenderTexture.ReleaseTemporary(rt);
							if (color.a <= 0)
								continue;
							return true;
						}
					}
				}

				if (children != null)
				{
					foreach (var g in children)
					{
						if (g.HitTest(layer, worldPos))
							return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Resets m_loaded so the next Load builds fully instead of taking the unchanged-value
			/// shortcut.
			/// </summary>
			public void Clear()
			{
				if (children != null)
				{
					foreach (var c in children)
						c.Clear();
					children = null;
				}
				
				m_root.Clear();
				m_animation = null;
				m_loaded = false;
			}

			/// <summary>
			/// Runs this group's callback before its children's, then advances speech for this
			/// group.
			/// </summary>
			public void Update(int dt)
			{
				if (m_animation != null)
					m_animation(dt);

				if (children != null)
				{
					foreach (var c in children)
						c.Update(dt);
				}

				UpdateSpeak(dt);
			}

			/// <summary>
			/// A null part changes only this group without recursing, and hidden parents hide their
			/// children's GameObjects anyway. A named part walks the whole subtree and sets every
			/// group with that name.
			/// </summary>
			public void Show(bool show, string part)
			{
				if (part==null || string.Compare(Name, part)==0)
				{
					m_root.Visible = show;
				}

				if (part != null && children != null)
				{
					foreach (var c in children)
						c.Show(show, part);
				}
			}

			public void SetColor(Color color)
			{
				foreach (var l in m_root.layers.Values)
				{
					foreach (Transform t in l.transform)
					{
						var sprite = t.gameObject.GetComponent<Renderer>();
						if (sprite != null)
						{
							sprite.material.color = color;
						}
					}
				}
				if (children != null)
				{
					foreach (var c in children)
					{
						c.SetColor(color);
					}
				}
			}

			public void SetFlip(bool flip)
			{
				m_root.Flip = flip;
			}

			/// <summary>
			/// Pre-order walk: the action runs on this group, then on each child subtree in list
			/// order.
			/// </summary>
			protected void ForEach(Action<Group> action)
			{
				action(this);
				if (children != null)
				{
					foreach (var c in children)
						c.ForEach(action);
				}
			}
		};

	//----

		private class Object : Group
		{
			/// <summary>
			/// The canvas node id passed to Init. AddObject keeps an existing object when it is
			/// added again with the same type.
			/// </summary>
			public string Type { get; private set; }
			/// <summary>
			/// Variables that groups read by their own name during Load; text, variants and the
			/// rebuild check use them.
			/// </summary>
			Dictionary<string, string> m_vars;
			bool m_needLoad;
			Material m_material;
			/// <summary>
			/// A curve animation requested while the object still needs loading, applied by
			/// ApplyLoad.
			/// </summary>
			string m_animation;
			string m_animationPart;
			Color m_color = Color.white;

			/// <summary>
			/// Hides Group.Name: an object is found by the name Init sets on its root node, not by
			/// a description name.
			/// </summary>
			public string Name { get { return m_root.Name; } }

			/// <summary>
			/// Its root's parent is the camera node, so each layer object of this object hangs
			/// under the camera's object for that layer and follows camera pan, zoom and influence.
			/// The real content is the single child group added by Init.
			/// </summary>
			public Object() : base(new CanvasData.Node(), CanvasManager.m_camera)
			{
				Load(this, true, null);
			}

			/// <summary>
			/// Only a real change marks the object and the manager for reloading; the rebuild waits
			/// for ApplyLoad.
			/// </summary>
			public void SetVar(string name, string value)
			{
				if (string.IsNullOrEmpty(name))
					return;

				if (m_vars == null)
					m_vars = new Dictionary<string, string>();

				string orig;
				if (m_vars.TryGetValue(name, out orig) && orig == value)
					return;

				m_vars[name] = value;
				m_needLoad = true;
				CanvasManager.m_applyLoad = true;
			}

			public string GetVar(string name)
			{
				string val;
				return (!string.IsNullOrEmpty(name) && m_vars != null && m_vars.TryGetValue(name, out val)) ? val : null;
			}

			/// <summary>
			/// Walks the built group tree from the object and combines each child's position and
			/// scale with its parent's: a parent at (10, 0) with scale 2 and a child at (5, 5) with
			/// scale 0.5 give (20, 10) with scale 1. When several groups have the ID, the last one
			/// visited wins. Influence comes from the nearest layer set on that group or an
			/// ancestor. With no match, the object's own values come back with Influence 1.
			/// </summary>
			public PosScale GetPosScale(string childId)
			{
				PosScale out_ps = new PosScale();

				// 1. 내쪽 스케일, 포지션
				out_ps.Pos = GetPos();
				out_ps.Scale = GetScale();

				// 2. ID가 없으면 내쪽 스케일, 포지션
				if (string.IsNullOrEmpty(childId))
				{
					return out_ps;
				}

				// 3. 차일드 로딩

				if (m_needLoad)
					ApplyLoad();

				Action<Group, PosScale, string> walk = null;
				walk = new Action<Group, PosScale, string>((g, ps, layer) =>
				{
					if (!string.IsNullOrEmpty(g.Layer))
						layer = g.Layer;
					// 4. 차일드 아이디가 같으면 차일드 스케일, 포지션 해주고 return
					if (g.ID == childId)
					{
						out_ps = ps;
						out_ps.Influence = CanvasManager.m_camera.GetInfluence(layer);
					}
					// 5. 차일드 아이디가 다르면 차일들 순회하며 3번, 4번, 5번 처리
					else
					{
						if (g.children != null)
						{
							foreach(var ch in g.children)
							{
								var childPos = new PosScale();
								childPos.Pos = ch.GetPos() * ps.Scale + ps.Pos;
								childPos.Scale = ch.GetScale() * ps.Scale;
								walk(ch, childPos, layer);
							}
						}
					}
				});
				walk(this, out_ps, Layer);

				return out_ps;
			}

			/// <summary>
			/// The chosen material is kept so ApplyLoad can put it back on renderers created by a
			/// later reload.
			/// </summary>
			public void SetEffect(string effectName)
			{
				switch (effectName)
				{
					case EffectName.GREYSCALE:
						m_material = SingletonMonoBehaviour<CanvasManager>.Instance.GrayScaleMaterial;
						break;

					case EffectName.SEPIA:
						m_material = SingletonMonoBehaviour<CanvasManager>.Instance.SepiaMaterial;
						break;

					default:
						m_material = SingletonMonoBehaviour<CanvasManager>.Instance.SpriteDefaultMaterial;
						break;
				}
				SetMaterial(m_material);
			}

			public new void SetColor(Color color)
			{
				// Kept so ApplyLoad can reapply a non-white color after a reload.
				m_color = color;
				base.SetColor(color);
			}

			public void SetAnim(string anim, string part)
			{
				m_animation = anim;
				m_animationPart = part;
				// While a reload is pending, the request is only stored; ApplyLoad applies it
				// after the rebuild.
				if (!m_needLoad)
					base.SetAnim(anim, part);
			}

			public new void SetAnim(string anim, int count, int layer, Action OnFinish = null)
			{
				// Loads first so armatures that a pending variable change would create exist
				// before the animation is looked up.
				ApplyLoad();
				base.SetAnim(anim, count, layer, OnFinish);
			}

			public new void SetSpeak(string voice, float weight)
			{
				ApplyLoad();
				base.SetSpeak(voice, weight);
			}

			/// <summary>
			/// Reloads the children with this object as the source of variables. It then reapplies
			/// the stored material, a non-white color and any pending curve animation, because a
			/// reload can create new renderers. Z order is set last so newly created groups get
			/// their place.
			/// </summary>
			public void ApplyLoad()
			{
				if (!m_needLoad)
					return;
				if (children != null)
				{
					foreach (var d in children)
						d.Load(this, true, null);
				}

				if (m_material != null)
					SetMaterial(m_material);

				if (m_color != Color.white)
					base.SetColor(m_color);

				if (m_animation != null)
				{
					base.SetAnim(m_animation, m_animationPart);
					m_animation = null;
				}

				UpdateZOrder(this, CanvasManager.m_objectZSpacing);
				m_needLoad = false;
			}

			/// <summary>
			/// Splits the parent's z step among the children so nested groups stay inside it: step
			/// 1 with 3 children gives 0.25 and z values -0.25, -0.5 and -0.75, and each child's
			/// own children then share 0.25.
			/// </summary>
			private static void UpdateZOrder(Group g, float scale)
			{
				if (g.children == null || g.children.Count == 0)
					return;
				float newScale = scale / (g.children.Count + 1);
				for (int i = 0; i < g.children.Count; i++)
				{
					g.children[i].ZOrder = -(i + 1) * newScale;
					UpdateZOrder(g.children[i], newScale);
				}
			}

			public void Init(string name, CanvasData.Node desc)
			{
				m_root.Name = name;
				Type = desc.id;
				children = new List<Group>();
				children.Add(new Group(desc, m_root));

				m_needLoad = true;
				CanvasManager.m_applyLoad = true;
			}

		}

	//----

		internal class Layer
		{
			public string Name { get; private set; }
			public Transform root { get; private set; }
			public Camera camera { get; private set; }
			public float ZOrder
			{
				get { return root.localPosition.z; }
				set
				{
					var p = root.localPosition;
					p.z = value;
					root.localPosition = p;
				}
			}

			/// <summary>
			/// Camera names other than background and character, including "editor", use the
			/// foreground camera.
			/// </summary>
			public Layer(string name, string cameraName)
			{
				Name = name;
				var go = new GameObject("layer<" + name + ">");
				switch (cameraName)
				{
					case "background":
						camera = SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(CameraManager.CAMERA_TYPE.BACKGROUND);
						break;

					case "character":
						camera = SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(CameraManager.CAMERA_TYPE.CHARACTER);
						break;

					case "foreground":
					default:
						camera = SingletonMonoBehaviour<CameraManager>.Instance.GetCamera(CameraManager.CAMERA_TYPE.FOREGROUND);
						break;
				}

				SingletonMonoBehaviour<CanvasManager>.Instance.transform.AddChild(go);
				// The GameObject takes the Unity layer of its camera's GameObject.
				go.layer = (camera == null) ? 1 : camera.gameObject.layer;
				root = go.transform;
				UpdateTransform();
			}

			/// <summary>
			/// Fits the canvas height to the camera's orthographic view and centers the canvas on
			/// the camera origin: a 1920 by 1080 canvas with orthographicSize 5 gets scale 10/1080,
			/// and its origin sits at (-960, -540) times that scale. With no camera or no canvas
			/// height it does nothing.
			/// </summary>
			public void UpdateTransform()
			{
				if (camera == null || CanvasManager.m_height == 0)
				{
					return;
				}

				float orthoSize = camera.orthographicSize * 2;
				float scale = orthoSize / CanvasManager.m_height;

				root.localScale = new Vector3(scale, scale, 1);

				var pos = root.localPosition;
				pos.x = CanvasManager.m_width * (-0.5f * scale);
				pos.y = CanvasManager.m_height * (-0.5f * scale);
				root.localPosition = pos;
			}

			public void Destroy()
			{
				if (root != null)
				{
					GameObject.Destroy(root.gameObject);
					root = null;
				}
			}
		}

	//----

		public static void Clear()
		{
			// Width and height return to 0, which makes UpdateTransform do nothing until the next
			// canvas load; the texture cache is emptied but kept.
			ClearObjects();
			m_width = m_height = 0;

			foreach (var l in m_layers)
				l.Destroy();
			m_layers.Clear();

			m_camera.Clear();
			CameraPos = new Vector2();
			CameraScale = 1.0f;

			SingletonMonoBehaviour<CanvasManager>.Instance.transform.DestroyChildren();
			if (m_textures != null)
				m_textures.Clear();
		}

		public static bool Load(string fileName)
		{
			Clear();

			var desc = new CanvasData();
			if (!desc.Load(fileName))
				return false;

			return Load(desc);
		}

		/// <summary>
		/// Layers are created in CAMERA_TYPE order and, within one type, in canvas order. A layer's
		/// camera name must equal the lowercased enum name exactly, and an empty or repeated layer
		/// name is skipped. This list order decides layer z and hit-test priority.
		/// </summary>
		public static bool Load(CanvasData data)
		{
			Clear();

			if (data.Width <= 0 || data.Height <= 0)
				return false;

			m_canvas = data;
			m_width = m_canvas.Width;
			m_height = m_canvas.Height;

			m_camera.Name = "camera";

			var types = Enum.GetNames(typeof(CameraManager.CAMERA_TYPE));
			foreach (var type in types)
			{
				var lowerType = type.ToLower();
				foreach (var l in m_canvas.Layers)
				{
					if (string.Compare(lowerType, l.camera) != 0)
						continue;
					if (!string.IsNullOrEmpty(l.name) && GetLayer(l.name) == null)
					{
						m_layers.Add(new Layer(l.name, l.camera));
						m_camera.SetInfluence(l.name, l.influence);
					}
				}
			}

			// The editor layer goes last, after all canvas layers.
			if (EditorInteractManager.IsInEditorMode())
				m_layers.Add(new Layer("Editor", "editor"));

			if (m_textures == null)
				m_textures = new SharedTextures();

			// tex_cache_memory takes a number ending in b, kb, mb or gb in any case: "64MB"
			// becomes 67108864 bytes and "512b" becomes 512, with products capped at int.MaxValue.
			// A valid memory limit sets the count limit to -1. A value without a trailing b leaves
			// only the count limit.
			if (m_canvas.HasAttribute("tex_cache_count") || m_canvas.HasAttribute("tex_cache_memory"))
			{
				m_textures.LimitCount = m_canvas.AttributeInt("tex_cache_count");
				var orignalMemory = m_canvas.Attribute("tex_cache_memory");
				if (!string.IsNullOrEmpty(orignalMemory))
				{
					orignalMemory = orignalMemory.ToLower();
					if (orignalMemory.Length > 1 && orignalMemory[orignalMemory.Length - 1] == 'b')
					{
						var unit = orignalMemory[orignalMemory.Length - 2];
						int count;
						if (int.TryParse(orignalMemory.Substring(0, orignalMemory.Length - (char.IsDigit(unit) ? 1 : 2)), out count))
						{
							if (unit == 'm')
							{
								count = (int)Math.Min(count * 1024L * 1024, int.MaxValue);
							}
							else if (unit == 'k')
							{
								count = (int)Math.Min(count * 1024L, int.MaxValue);
							}
							else if (unit == 'g')
							{
								count = (int)Math.Min(count * 1024L * 1024 * 1024, int.MaxValue);
							}
							m_textures.MemLimitCount = count;
							m_textures.LimitCount = -1;
						}
					}
				}
			}
			else
			{
				m_textures.LimitCount = 0;
				m_textures.MemLimitCount = 0;
			}
			
			return true;
		}

		public static void ClearObjects()
		{
			foreach (var o in m_objects)
				o.Clear();
			m_objects.Clear();
			m_deleteObjects.Clear();
		}

		/// <summary>
		/// Pending deletions run first because they match by name and would otherwise also remove a
		/// new object with a removed name. An existing object with the same type is kept untouched;
		/// one with a different type is destroyed and replaced.
		/// </summary>
		public static bool AddObject(string name, string type)
		{
			if (string.IsNullOrEmpty(name))
				return false;
			ApplyDeletion();
			var o = GetObject(name);
			if (o != null)
			{
				if (o.Type == type)
				{
					return true;
				}
				o.Clear();
				m_objects.Remove(o);
			}

			if (m_canvas == null)
				return false;
			return AddObject(name, m_canvas.GetNode(type));
		}


		/// <summary>
		/// The new object goes to the end of the list and so draws in front of the others.
		/// </summary>
		public static bool AddObject(string name, CanvasData.Node desc)
		{
			if (desc == null)
				return false;

			ApplyDeletion();
			m_objects.Add(new Object());
			m_objects[m_objects.Count - 1].Init(name, desc);
			UpdateDrawOrder();
			return true;
		}

		/// <summary>
		/// With no back object, front moves to the end. With no front object, back moves to index
		/// 0. With both, front moves only if it is currently before back: [A, B, C] with
		/// Reorder("C", "A") gives [B, C, A].
		/// </summary>
		public static void Reorder(string back, string front)
		{
			int backIdx = GetIdx(back);
			int frontIdx = GetIdx(front);
			if (backIdx < 0)
			{
				if (frontIdx < 0 || frontIdx == m_objects.Count - 1)
					return;
				var moveFront = m_objects[frontIdx];
				m_objects.RemoveAt(frontIdx);
				m_objects.Add(moveFront);
			}
			else if (frontIdx < 0)
			{
				if (backIdx <= 0)
					return;
				var moveBack = m_objects[backIdx];
				m_objects.RemoveAt(backIdx);
				m_objects.Insert(0, moveBack);
			}
			else
			{
				if (frontIdx >= backIdx)
					return;
				var moveBack = m_objects[frontIdx];
				m_objects.RemoveAt(frontIdx);
				m_objects.Insert(backIdx, moveBack);
			}
			UpdateDrawOrder();
		}

		/// <summary>
		/// Layer i is moved back by i × object count × spacing, so with 3 objects at z 0, -1 and
		/// -2, layer 1 starts at -3 and all of its objects come after those of layer 0.
		/// </summary>
		private static void UpdateDrawOrder()
		{
			for (int i = 0; i < m_layers.Count; i++)
				m_layers[i].ZOrder = -i * m_objects.Count * m_objectZSpacing;

			for (int i = 0; i < m_objects.Count; i++)
				m_objects[i].ZOrder = -i * m_objectZSpacing;
		}

		/// <summary>
		/// Text after the first dot names a child ID: "hero.hand" asks the object hero for its
		/// child hand, while a leading dot does not split. Without such an object, the canvas node
		/// with that name supplies its description values; otherwise the result is the origin with
		/// scale 1.
		/// </summary>
		public static PosScale GetObjectPosScale(string objectName)
		{
			// 1. .으로 오브젝트명/차일드ID를 분리
			int delimiter = objectName.IndexOf('.');
			string childId = null;
			if (delimiter > 0)
			{
				childId = objectName.Substring(delimiter + 1);
				objectName = objectName.Substring(0, delimiter);
			}

			// 2. 오브젝트를 찾아서 오브젝트의 메소드를 실행
			var o = GetObject(objectName);
			if (o != null)
			{
				return o.GetPosScale(childId);
			}

			if (m_canvas != null)
			{
				var desc = m_canvas.GetNode(objectName);
				if (desc != null)
				{
					var ps = new PosScale();
					ps.Pos = desc.GetPos();
					ps.Scale = desc.scale;
					ps.Influence = m_camera.GetInfluence(desc.layer);
					return ps;
				}
			}
			return new PosScale();
		}

		public static bool SetObjectVar(string objectName, string name, string value)
		{
			var o = GetObject(objectName);
			if (o == null)
				return false;
			o.SetVar(name, value);
			return true;
		}

		public static bool ShowObject(string name, bool show, string part=null)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.Show(show, part);
			return true;
		}

		public static bool SetAnim(string name, string anim, string part=null)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetAnim(anim, part);
			return true;
		}

		/// <summary>
		/// Without the object, OnFinish still runs unless count is 0, so a caller waiting on a
		/// finite or jump-to-end animation still gets its callback.
		/// </summary>
		public static bool SetAnim(string name, string anim, int count, int layer=0, Action OnFinish = null)
		{
			var o = GetObject(name);
			if (o == null)
			{
				if (OnFinish != null && count != 0)
					OnFinish();
				return false;
			}
			o.SetAnim(anim, count, layer, OnFinish);
			return true;
		}

		public static bool SetSpeak(string name, string voice, float scale)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetSpeak(voice, scale);
			return true;
		}

		public static bool SetPos(string name, Vector2 pos)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetPos(pos);
			return true;
		}

		public static bool SetPos(string name, Vector2 pos, float scale = 1)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetPos(pos, scale);
			return true;
		}

		public static bool SetColor(string name, Color color)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetColor(color);
			return true;
		}

		/// <summary>
		/// Copies the position and scale of a canvas node named by pos; a canvas must have been
		/// loaded.
		/// </summary>
		public static bool SetPos(string name, string pos)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			var desc = m_canvas.GetNode(pos);
			if (desc != null)
			{
				o.SetPos(desc.GetPos(), desc.scale);
				return true;
			}
			return false;
		}

		public static bool SetPos(string name, Vector2 pos, float scale, float time, Action OnFinish)
		{
			var o = GetObject(name);
			if (o == null)
			{
				if (OnFinish != null)
					OnFinish();
				return false;
			}
			o.SetPos(pos, scale, time, OnFinish);
			return true;
		}

		public static bool SetFlip(string name, bool flip)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetFlip(flip);
			return true;
		}

		public static bool SetEffect(string name, string effect)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.SetEffect(effect);
			return true;
		}

		/// <summary>
		/// The object's GameObjects go now, but it leaves the list only in ApplyDeletion; until
		/// then GetObject treats the name as missing.
		/// </summary>
		public static bool RemoveObject(string name)
		{
			var o = GetObject(name);
			if (o == null)
				return false;
			o.Clear();
			m_deleteObjects.Add(name);
			return true;
		}

		public static Animation GetAnimation(string name)
		{
			if (m_animations == null)
			{
				m_animations = new SharedAnimations();
				m_animations.LimitCount = AnimationsCacheCount;
			}
			return m_animations.Load(name);
		}

		public static void FinishAnimations()
		{
			foreach(var o in m_objects)
				o.FinishAnim();
		}

		public static void ApplyLoad()
		{
			if (!m_applyLoad)
				return;
			m_applyLoad = false;

			foreach (var o in m_objects)
				o.ApplyLoad();
		}

		/// <summary>
		/// Each frame refits layers on a screen size change, applies deletions, then pending
		/// reloads, then advances every object by the frame time in whole milliseconds, truncated,
		/// so 60 fps gives 16 ms steps.
		/// </summary>
		void Update()
         {
			int w = ScreenUtil.width;
			int h = ScreenUtil.height;
            if(m_prevScreenW!=w || m_prevScreenH!=h) {
                foreach (var l in m_layers)
                    l.UpdateTransform();
                m_prevScreenW = w;
                m_prevScreenH = h;
            }

			ApplyDeletion();

			ApplyLoad();

			int deltaMsec = (int)(Time.deltaTime * 1000);
			foreach (var o in m_objects)
				o.Update(deltaMsec);
		}

		private static void ApplyDeletion()
		{
			if (m_deleteObjects.Count == 0)
				return;
			// Matching by name removes every object with a deleted name, and the z order is
			// recomputed for the shorter list.
			m_objects.RemoveAll(o => { return m_deleteObjects.Contains(o.Name); });
			UpdateDrawOrder();
			m_deleteObjects.Clear();
		}

		private static void OnResize()
		{
			if (m_height == 0)
				return;

			foreach (var l in m_layers)
			{
				if (l.camera == null)
					continue;
				
				float orthoSize = l.camera.orthographicSize * 2;
				float scale = orthoSize / m_height;
				l.root.localScale = new Vector3(scale, scale, 1);
				l.root.localPosition = new Vector2(m_width, m_height) * (-0.5f * scale);
			}
		}


		/// <summary>
		/// Returns the first match in list order; names waiting for deletion give null.
		/// </summary>
		private static Object GetObject(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (m_deleteObjects.Contains(name))
				return null;
			foreach (var o in m_objects)
			{
				if (o.Name == name)
					return o;
			}
			return null;
		}

		private static int GetIdx(string name)
		{
			if (string.IsNullOrEmpty(name))
				return -1;
		
			for (int i = 0; i < m_objects.Count; i++)
			{
				if (m_objects[i].Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Uses only the first layer with a camera and inverts its canvas fit: the world point
		/// minus the canvas origin, divided by the scale. The camera node's pan and zoom are not
		/// reversed, and with no camera the input comes back unchanged.
		/// </summary>
		public static Vector2 ScreenToCanvas(Vector2 pos)
		{
			foreach (var l in m_layers)
			{
				if (l.camera == null)
					continue;
				var wp = l.camera.ScreenToWorldPoint(pos);
				float orthoSize = l.camera.orthographicSize * 2;
				float scale = orthoSize / Height;
				return ((Vector2)wp - new Vector2(Width, Height) * (-0.5f * scale)) / scale;
			}
			return pos;
		}

		/// <summary>
		/// Tests layers from last to first and, within each layer, objects from last to first,
		/// returning the first name with a non-transparent pixel under the mouse. A mouse outside
		/// the screen gives null.
		/// </summary>
		public static string HitTest()
		{
			if (!new Rect(0, 0, Screen.width, Screen.height).Contains(Input.mousePosition))
				return null;
			for (int l = m_layers.Count - 1; l >= 0; l--)
			{
				if (m_layers[l].camera == null)
					continue;
				var worldPos = m_layers[l].camera.ScreenToWorldPoint(Input.mousePosition);
				for (int c = m_objects.Count - 1; c >= 0; c--)
				{
					if (m_objects[c].HitTest(m_layers[l].Name, worldPos))
						return m_objects[c].Name;
				}
			}
			return null;
		}

		private static Layer GetLayer(string name)
		{
			if (name != null)
			{
				foreach (var l in m_layers)
					if (l.Name == name)
						return l;
			}
			return null;
		}
	};
}
