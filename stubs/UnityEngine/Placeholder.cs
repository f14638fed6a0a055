// Stands in for the Unity engine's assets: the game ships no prefab, scene or art, so an asset asked for by a
// name that has none is a blank placeholder. Placeholder is the stand-in's own API (not a Unity class), used
// by Resources, AssetBundle and the program's own Prefab and UIDB:
// - Asset(name): a cached template GameObject named as asked, kept out of the scene and never woken;
//   Instantiate copies it into the scene.
// - Asset(name, type): the same for any asset type (a blank Sprite, Texture2D, AudioClip, ... with the name;
//   for a component type, that component on the template).
// - New(name): a template like Asset(name), but a new one each time.
// - Is(gameObject): whether an object is a placeholder or a copy of one.
// Asking a placeholder for a component it lacks adds the class named like the object or its asset (or one that Assets/prefabs.json
// gives the object) where that class fits,
// else the asked type itself, and then carries all those that Assets/prefabs.json gives its object; asking it for a child it lacks gives a blank child (transform.Find: of that name; GetChild(i): named as a new object is, with blank ones before it); a component added to a placeholder gets its null serialized fields filled (a
// component field: a child placeholder carrying one, once per type along the path; a GameObject field: a
// child placeholder named after the field; another asset: a blank one; a string: ""; an array or list: an
// empty one; a [Serializable] class: a new one) and the values Assets/prefabs.json gives for the object's name (a Transform given by name: the
// object's child at that path; a component given by the object's own name: the object's own, as a prefab refers to itself).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Placeholder
	{
		static readonly Dictionary<string, GameObject> s_Templates = new Dictionary<string, GameObject>();
		static readonly Dictionary<(string, Type), Object> s_Assets = new Dictionary<(string, Type), Object>();
		static Dictionary<string, Type> s_ComponentTypes;
		static int s_AssemblyCount;
		static JObject s_Data;
		static Component s_Owner;

		public static GameObject Asset(string name)
		{
			if (name == null) name = "";
			if (s_Templates.TryGetValue(name, out GameObject template) && template != null) return template;
			template = new GameObject(BaseName(name), false);
			template.m_IsAsset = true;
			template.m_IsPlaceholder = true;
			template.m_Template = name;
			s_Templates[name] = template;
			return template;
		}

		// A template of its own, not shared with others of the same name: for a prefab field that names no asset.
		public static GameObject New(string name)
		{
			GameObject template = new GameObject(name, false);
			template.m_IsAsset = true;
			template.m_IsPlaceholder = true;
			template.m_Template = template.m_Name;
			return template;
		}

		public static Object Asset(string name, Type type)
		{
			if (type == null || type == typeof(Object) || type == typeof(GameObject)) return Asset(name);
			if (typeof(Component).IsAssignableFrom(type)) return Asset(name).GetComponent(type);
			if (s_Assets.TryGetValue((name, type), out Object asset) && asset != null) return asset;
			if (type.IsAbstract || type.IsInterface || !typeof(Object).IsAssignableFrom(type)) return null;
			string assetName = BaseName(name);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				asset = ScriptableObject.CreateInstance(type, so =>
				{
					so.m_Name = assetName;
					Fill(so);
					ApplyData(so, assetName);
				});
			}
			else
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.m_Name = assetName;
				ApplyData(asset, assetName);
			}
			s_Assets[(name, type)] = asset;
			return asset;
		}

		public static bool Is(GameObject gameObject)
		{
			return (object)gameObject != null && gameObject.m_IsPlaceholder;
		}

		// "UI/Windows/ChurchWindow" -> "ChurchWindow", as an asset is named after its file.
		static string BaseName(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash >= 0 ? path.Substring(slash + 1) : path;
		}

		// The name of the placeholder an object was copied from: "ChurchWindow(Clone)" -> "ChurchWindow".
		static string TemplateName(string name)
		{
			while (true)
			{
				string trimmed = name.TrimEnd();
				if (!trimmed.EndsWith("(Clone)", StringComparison.Ordinal)) return trimmed;
				name = trimmed.Substring(0, trimmed.Length - "(Clone)".Length);
			}
		}

		// The name Assets/prefabs.json knows an object by: its own, else its asset's path ("Barn/InventoryFacility",
		// also for a copy the program renamed), else its parent's name and its own, as a part of that prefab
		// ("IngameUIRoot/UIToggle").
		static string DataName(GameObject go)
		{
			string name = TemplateName(go.m_Name);
			if (Data[name] != null) return name;
			if (go.m_Template != null) return go.m_Template;
			Transform parent = go.m_Transform.m_Parent;
			string part = (object)parent == null ? name : TemplateName(parent.m_GameObject.m_Name) + "/" + name;
			return Data[part] != null ? part : name;
		}

		//==== Components asked of a placeholder

		// The component that GetComponent(type) finds on a placeholder lacking one: the class named like the
		// object where it is a type, else type itself when that is a concrete component class.
		static bool RequiresAnimator(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 == typeof(Animator) || req.m_Type1 == typeof(Animator) || req.m_Type2 == typeof(Animator)) return true;
			}
			return false;
		}

		internal static Component AddFor(GameObject go, Type type)
		{
			Component added = AddAsked(go, type);
			if ((object)added != null) AddGiven(go);
			return added;
		}

		static Component AddAsked(GameObject go, Type type)
		{
			Type named = ComponentType(TemplateName(go.m_Name));
			if (named != null && type.IsAssignableFrom(named)) return go.AddComponent(named);
			// A copy the program renamed ("OrderItem00") has the class named like its asset.
			named = go.m_Template == null ? null : ComponentType(BaseName(go.m_Template));
			if (named != null && type.IsAssignableFrom(named)) return go.AddComponent(named);
			// An object that Assets/prefabs.json gives a component class of its own ("AvatarCreate_Base":
			// { "AvatarCreateWindow": {} }) has that one where it fits.
			if (Data[DataName(go)] is JObject given)
			{
				foreach (JProperty p in given.Properties())
				{
					Type carried = ComponentType(p.Name);
					if (carried != null && carried != typeof(Animator) && type.IsAssignableFrom(carried)) return go.AddComponent(carried);
				}
			}
			if (s_UsualKind.TryGetValue(type, out Type usual)) return go.AddComponent(usual);
			// An Animator is not grown on request: with no animation assets its controller has no states, so
			// code that finds one would wait for a state that never comes; without one it goes on directly
			// (as BaseUI does for a screen without an Animator). Nor is a component that requires one. An object
			// that Assets/prefabs.json gives an Animator ("Animator": {}) has one.
			if (type == typeof(Animator) && Data[DataName(go)] is JObject entry && entry["Animator"] != null) return go.AddComponent(type);
			if (type == typeof(Animator) || RequiresAnimator(type)) return null;
			if (IsAddable(type)) return go.AddComponent(type);
			return null;
		}

		// A placeholder carries every component that Assets/prefabs.json gives its object, as a prefab carries its
		// own (IngameController's TutorialEventReceiver), once it is asked for one.
		static void AddGiven(GameObject go)
		{
			if (!(Data[DataName(go)] is JObject given)) return;
			foreach (JProperty p in given.Properties())
			{
				Type carried = ComponentType(p.Name);
				if (carried != null && IsAddable(carried) && go.FindComponent(carried) == null) go.AddComponent(carried);
			}
		}

		static bool IsAddable(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type != typeof(Transform);
		}

		// For the engine's abstract kinds, what a 2D game's object carries.
		static readonly Dictionary<Type, Type> s_UsualKind = new Dictionary<Type, Type>
		{
			{ typeof(Renderer), typeof(SpriteRenderer) },
			{ typeof(Collider), typeof(BoxCollider) },
			{ typeof(Collider2D), typeof(PolygonCollider2D) }
		};

		static Type ComponentType(string name)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (s_ComponentTypes == null || s_AssemblyCount != assemblies.Length)
			{
				s_AssemblyCount = assemblies.Length;
				Dictionary<string, Type> types = new Dictionary<string, Type>();
				foreach (Assembly a in assemblies)
				{
					if (a.IsDynamic) continue;
					Type[] all;
					try { all = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { all = Array.FindAll(e.Types, t => t != null); }
					foreach (Type t in all)
					{
						if (t.IsAbstract || t.IsGenericTypeDefinition || !typeof(Component).IsAssignableFrom(t)) continue;
						// A class of the global namespace wins over a namesake in another namespace.
						if (!types.ContainsKey(t.Name) || t.Namespace == null) types[t.Name] = t;
					}
				}
				s_ComponentTypes = types;
			}
			s_ComponentTypes.TryGetValue(name, out Type found);
			return found;
		}

		//==== Filling a component added to a placeholder

		internal static void Fill(Object target)
		{
			Component component = target as Component;
			for (Type t = target.GetType(); t != null && !Serialization.IsEngineBase(t); t = t.BaseType)
			{
				if (Serialization.IsStandIn(t)) continue;
				foreach (FieldInfo f in t.GetFields(Serialization.DeclaredFields))
				{
					if (!Serialization.IsSerialized(f)) continue;
					object current = f.GetValue(target);
					// A [Serializable] struct of the program's (LevelStars) gets its parts as a class does.
					if ((object)component != null && f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum
						&& f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.Namespace == null)
					{
						FillPartsOf(component, current);
						f.SetValue(target, current);
						continue;
					}
					if (current != null) continue;
					object value = (object)component != null ? FillValue(component, f) : Blank(f.FieldType, 0);
					if (value != null) f.SetValue(target, value);
				}
			}
			if ((object)component != null) ApplyData(component, DataName(component.gameObject));
		}

		static object FillValue(Component owner, FieldInfo f)
		{
			Type ft = f.FieldType;
			// A part for a GameObject field carries from the start the scripts Assets/prefabs.json gives it, as the
			// prefab's part would, though no code asks it for a component (SettingView's SNSConfig its FacebookButton).
			if (ft == typeof(GameObject))
			{
				GameObject part = Child(owner, f.Name);
				if (Data[f.Name] is JObject given)
					foreach (JProperty p in given.Properties())
						if (typeof(MonoBehaviour).IsAssignableFrom(ComponentType(p.Name))) part.GetComponent(ComponentType(p.Name));
				return part;
			}
			if (ft == typeof(Transform)) return Child(owner, f.Name).transform;
			if (typeof(Component).IsAssignableFrom(ft))
			{
				// One that Assets/prefabs.json gives the object itself (PrologueView's or the truck's Animator) is that one.
				if (Data[DataName(owner.gameObject)] is JObject given && given[ft.Name] != null) return owner.gameObject.GetComponent(ft);
				// One the object itself carries (such as an Animator that a RequireComponent added) is that one.
				for (Transform t = owner.transform; (object)t != null; t = t.m_Parent)
				{
					GameObject g = t.m_GameObject;
					if (g.m_FillType == ft) return null;
					foreach (Component c in g.m_Components)
						if (c.GetType() == ft) return (object)t == (object)owner.transform && (object)c != (object)owner ? c : null;
				}
				GameObject child = Child(owner, ft.Name);
				child.m_FillType = ft;
				Component added = AddFor(child, ft);
				if (added == null && IsAddable(ft)) added = child.AddComponent(ft);
				return added;
			}
			// Any other asset is a blank one: a data asset (ScriptableObject) named after its class, so that
			// Assets/prefabs.json can give its values, a sprite, texture, clip or controller after the field.
			if (typeof(Object).IsAssignableFrom(ft))
				return Asset(typeof(ScriptableObject).IsAssignableFrom(ft) ? ft.Name : f.Name, ft);
			return Blank(ft, 0, owner);
		}

		internal static GameObject Child(Component owner, string name)
		{
			GameObject child = new GameObject(name, false);
			child.m_IsPlaceholder = true;
			child.m_Transform.SetParentRaw(owner.transform);
			return child;
		}

		// What Unity's serializer leaves in a field it has no data for: "" for a string, an empty array or list,
		// a new instance of a [Serializable] class (its own fields treated alike; in a class that a component
		// declares for itself, such as MyHouseFacility.Icons, a GameObject, Transform or component field is a
		// part of the component's object, as in the component's own fields).
		static object Blank(Type t, int depth, Component owner = null)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth >= 7) return null;
			if (!Serialization.IsSerializableType(t, 1)) return null;
			object value = Serialization.New(t);
			bool own = (object)owner != null && t.DeclaringType != null && t.DeclaringType.IsAssignableFrom(owner.GetType());
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
			{
				foreach (FieldInfo f in bt.GetFields(Serialization.DeclaredFields))
				{
					if (!Serialization.IsSerialized(f) || f.GetValue(value) != null) continue;
					Type ft = f.FieldType;
					bool part = ft == typeof(GameObject) || ft == typeof(Transform) || typeof(Component).IsAssignableFrom(ft);
					object v = part && own ? FillValue(owner, f) : Blank(ft, depth + 1, owner);
					if (v != null) f.SetValue(value, v);
				}
			}
			return value;
		}

		//==== Assets/prefabs.json

		static JObject Data
		{
			get
			{
				if (s_Data == null)
				{
					s_Data = new JObject();
					string path = Path.Combine(AppContext.BaseDirectory, "Assets", "prefabs.json");
					if (File.Exists(path))
					{
						try { s_Data = JObject.Parse(File.ReadAllText(path)); }
						catch (Exception e) { Debug.LogException(e); }
					}
				}
				return s_Data;
			}
		}

		// Applies { "ObjectName": { "ComponentClassName": { "field": value } } } to target.
		static void ApplyData(Object target, string objectName)
		{
			if (!(Data[objectName] is JObject entry)) return;
			// While its values are read, a component named by the object's own name is this object's.
			Component outer = s_Owner;
			s_Owner = target as Component;
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				if (!(entry[t.Name] is JObject values)) continue;
				foreach (JProperty p in values.Properties())
				{
					FieldInfo f = FindField(target.GetType(), p.Name);
					if (f == null)
					{
						Debug.LogWarning("prefabs.json: " + objectName + "." + t.Name + " has no field " + p.Name);
						continue;
					}
					try
					{
						Component owner = target as Component;
						bool child = (object)owner != null && (f.FieldType == typeof(Transform) || f.FieldType == typeof(Transform[]));
						object value = child ? Children(owner, p.Value, f.FieldType) : ReadValue(p.Value, f.FieldType, f.GetValue(target));
						if ((object)owner != null && value is IList items) FillParts(owner, f, items);
						f.SetValue(target, value);
					}
					catch (Exception e)
					{
						Debug.LogWarning("prefabs.json: " + objectName + "." + t.Name + "." + p.Name + ": " + e.Message);
					}
				}
			}
			s_Owner = outer;
		}

		// The entries of a list that prefabs.json gives get the parts the data leaves out: a null entry of a
		// GameObject list a child placeholder, of a component list ("labels": [null, null]) a child placeholder
		// carrying one, as a component field gets; an
		// entry of a [Serializable] class ("stars": [{}, {}]) what a blank one of that class gets: in a class the
		// component declares, or one of the program's own outside any class (SchoolButtonContents), the parts of
		// the component's object (but a Prefab entry keeps its asset's name).
		static void FillParts(Component owner, FieldInfo field, IList items)
		{
			Type lt = field.FieldType;
			Type et = lt.IsArray ? lt.GetElementType() : lt.IsGenericType && lt.GetGenericTypeDefinition() == typeof(List<>) ? lt.GetGenericArguments()[0] : null;
			if (et == typeof(GameObject))
			{
				for (int i = 0; i < items.Count; i++)
					if (items[i] == null) items[i] = Child(owner, field.Name);
				return;
			}
			if (et != null && typeof(Component).IsAssignableFrom(et) && et != typeof(Transform))
			{
				for (int i = 0; i < items.Count; i++)
				{
					if (items[i] != null) continue;
					GameObject child = Child(owner, field.Name);
					Component added = AddFor(child, et);
					if (added == null && IsAddable(et)) added = child.AddComponent(et);
					items[i] = added;
				}
				return;
			}
			foreach (object item in items)
			{
				Type t = item == null ? null : item.GetType();
				bool own = t != null && (t.DeclaringType != null ? t.DeclaringType.IsAssignableFrom(owner.GetType()) : t.Namespace == null && t.IsDefined(typeof(SerializableAttribute), false));
				// The program's Prefab refers to an asset (by the name the data gives), not to a part of the object.
				if (!own || t.Name == "Prefab") continue;
				FillPartsOf(owner, item);
			}
		}

		// The empty serialized fields of a [Serializable] value (boxed, for a struct): its GameObject, Transform and
		// component fields the parts of the owner's object, the others what a blank one of their type gets (a Prefab).
		static void FillPartsOf(Component owner, object item)
		{
			foreach (FieldInfo f in item.GetType().GetFields(Serialization.DeclaredFields))
			{
				Type ft = f.FieldType;
				bool part = ft == typeof(GameObject) || ft == typeof(Transform) || typeof(Component).IsAssignableFrom(ft);
				if (!Serialization.IsSerialized(f) || f.GetValue(item) != null) continue;
				object v = part ? FillValue(owner, f) : Blank(ft, 1, owner);
				if (v != null) f.SetValue(item, v);
			}
		}

		// A Transform of a component given by name is a part of its object: the child at that path (Transform.Find).
		static object Children(Component owner, JToken token, Type type)
		{
			if (type == typeof(Transform)) return token.Type == JTokenType.String ? owner.transform.Find((string)token) : null;
			List<Transform> children = new List<Transform>();
			foreach (JToken name in (JArray)token) children.Add(owner.transform.Find((string)name));
			return children.ToArray();
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Serialization.DeclaredFields);
				if (f != null && !f.IsStatic) return f;
			}
			return null;
		}

		static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Converters = { new AssetNameConverter() }
		});

		static object ReadValue(JToken token, Type type, object current)
		{
			if (token is JObject && current != null && !(current is string) && !type.IsValueType)
			{
				using (JsonReader reader = token.CreateReader()) s_Serializer.Populate(reader, current);
				return current;
			}
			return token.ToObject(type, s_Serializer);
		}

		// An asset reference given by its name, as in "uis": ["ConfirmDialog", ...]: that asset's placeholder.
		sealed class AssetNameConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override bool CanWrite { get { return false; } }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType != JsonToken.String) return null;
				string name = (string)reader.Value;
				if ((object)s_Owner != null && typeof(Component).IsAssignableFrom(objectType) && name == DataName(s_Owner.gameObject))
				{
					Type named = ComponentType(BaseName(name));
					return s_Owner.gameObject.GetComponent(named != null && objectType.IsAssignableFrom(named) ? named : objectType);
				}
				// A component named by one of the object's parents is that parent's, as a prefab's part refers to its
				// root (the bookmark toggle's button: its IngameUIRoot).
				Type root = ComponentType(name);
				for (Transform t = (object)s_Owner == null ? null : s_Owner.transform.m_Parent; (object)t != null; t = t.m_Parent)
					if (root != null && objectType.IsAssignableFrom(root) && TemplateName(t.m_GameObject.m_Name) == name)
						return t.m_GameObject.GetComponent(root);
				// A part named by one of the object's own fields is that field's part, as a prefab's list refers to
				// its parts (SelectRingWindow's lockButtons: its expensiveRingButton).
				FieldInfo part = (object)s_Owner == null ? null : OwnField(s_Owner.GetType(), name);
				if (part != null && objectType.IsAssignableFrom(part.FieldType)) return part.GetValue(s_Owner);
				return Asset(name, objectType);
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

			static FieldInfo OwnField(Type type, string name)
			{
				for (; type != null && !Serialization.IsEngineBase(type); type = type.BaseType)
				{
					FieldInfo f = type.GetField(name, Serialization.DeclaredFields);
					if (f != null) return f;
				}
				return null;
			}
		}

		// Reads and writes the fields Unity serializes (public or [SerializeField]) of the program's classes.
		sealed class FieldResolver : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				if (type.Namespace != null && type.Namespace.StartsWith("System")) return base.CreateProperties(type, memberSerialization);
				List<JsonProperty> list = new List<JsonProperty>();
				HashSet<string> seen = new HashSet<string>();
				for (Type t = type; t != null && t != typeof(object) && !Serialization.IsEngineBase(t); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Serialization.DeclaredFields))
					{
						if (!Serialization.IsSerialized(f) || !seen.Add(f.Name)) continue;
						JsonProperty p = CreateProperty(f, memberSerialization);
						p.Readable = true;
						p.Writable = true;
						p.Ignored = false;
						list.Add(p);
					}
				}
				return list;
			}
		}
	}
}
