// Stands in for the Unity engine: UnityEngine.Resources. The game ships no Resources folder, so every path
// gives a blank placeholder asset named after it (see Placeholder).
using System;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Placeholder.Asset(path); }
		public static Object Load(string path, Type systemTypeInstance) { return Placeholder.Asset(path, systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return (T)Placeholder.Asset(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Asset = Placeholder.Asset(path, type);
			request.m_IsDone = true;
			return request;
		}
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		// A folder's assets: the stand-in has none to list.
		public static Object[] LoadAll(string path) { return new Object[0]; }
		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_IsDone = true;
			return op;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}
}
