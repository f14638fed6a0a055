// Stands in for the Unity engine: UnityEngine.AnimationCurve and Keyframe. Evaluate interpolates the keys
// with cubic Hermite segments from their tangents, as Unity does. The keys are the serialized field m_Curve,
// so Assets/prefabs.json can give a curve as { "m_Curve": [ { "time": 0, "value": 0 }, ... ] }.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField]
		Keyframe[] m_Curve = new Keyframe[0];

		public float Evaluate(float time)
		{
			Keyframe[] keys = m_Curve ?? new Keyframe[0];
			int n = keys.Length;
			if (n == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[n - 1].time) return keys[n - 1].value;
			int k = 0;
			while (k < n - 2 && time >= keys[k + 1].time) k++;
			Keyframe a = keys[k], b = keys[k + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
			return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
		}
	}
}
