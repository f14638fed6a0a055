// Stands in for the Unity engine: UnityEngine.AssetBundle. There are no real bundles; a bundle's bytes are
// read as follows: a PNG or JPEG image is a bundle whose main asset is that Texture2D; a JSON object
// {"name": "...", "type": "ClassName"} is a bundle whose main asset is a blank placeholder of that type and
// name (see Placeholder); anything else is not a bundle (assetBundle is null), as with damaged data in Unity.
using System;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		Object m_MainAsset;

		public Object mainAsset { get { return m_MainAsset; } }

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.m_AssetBundle = Read(binary);
			request.m_IsDone = true;
			return request;
		}

		static AssetBundle Read(byte[] binary)
		{
			if (binary == null || binary.Length == 0) return null;
			Texture2D texture = new Texture2D(2, 2);
			if (texture.LoadImage(binary))
			{
				AssetBundle imageBundle = new AssetBundle();
				imageBundle.m_MainAsset = texture;
				return imageBundle;
			}
			JObject descriptor;
			try { descriptor = JObject.Parse(Encoding.UTF8.GetString(binary)); }
			catch (Exception) { return null; }
			string name = (string)descriptor["name"] ?? "";
			Type type = FindType((string)descriptor["type"]);
			AssetBundle bundle = new AssetBundle();
			bundle.m_Name = name;
			bundle.m_MainAsset = Placeholder.Asset(name, type);
			return bundle;
		}

		static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return typeof(GameObject);
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
				if (t != null && typeof(Object).IsAssignableFrom(t)) return t;
			}
			return typeof(GameObject);
		}

		public Object LoadAsset(string name) { return Placeholder.Asset(name); }
		public Object LoadAsset(string name, Type type) { return Placeholder.Asset(name, type); }
		public T LoadAsset<T>(string name) where T : Object { return (T)Placeholder.Asset(name, typeof(T)); }
		public Object Load(string name) { return LoadAsset(name); }
		public Object Load(string name, Type type) { return LoadAsset(name, type); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects && m_MainAsset != null) m_MainAsset.m_Destroyed = true;
			m_Destroyed = true;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_AssetBundle;
		public AssetBundle assetBundle { get { return m_AssetBundle; } }
	}
}
