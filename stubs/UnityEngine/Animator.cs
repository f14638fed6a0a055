// Stands in for the Unity engine: UnityEngine.Animator and its controllers. There are no animation assets,
// so a controller has no states or transitions: Play enters the named state, which, its clip being blank,
// has played to its end (normalizedTime 1) from the next frame on; triggers and parameters are kept.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		int m_StateHash;
		int m_ShortHash;
		int m_EnterFrame;
		float m_EnterTime;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public int layerCount { get { return 1; } }

		// Unity's hash of a state or parameter name: CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			string full = stateName.Contains(".") ? stateName : "Base Layer." + stateName;
			string shortName = full.Substring(full.LastIndexOf('.') + 1);
			Enter(StringToHash(full), StringToHash(shortName));
		}
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { Enter(stateNameHash, stateNameHash); }
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash); }

		void Enter(int fullHash, int shortHash)
		{
			m_StateHash = fullHash;
			m_ShortHash = shortHash;
			m_EnterFrame = Time.frameCount;
			m_EnterTime = Time.time;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_FullPath = m_StateHash;
			info.m_Name = m_ShortHash;
			info.m_NormalizedTime = m_StateHash == 0 ? 0f : (Time.frameCount > m_EnterFrame ? 1f : 0f);
			info.m_Length = 0f;
			return info;
		}

		public bool IsInTransition(int layerIndex) { return false; }

		// Back to the controller's entry: no state.
		public void Rebind()
		{
			m_StateHash = 0;
			m_ShortHash = 0;
			m_Parameters.Clear();
		}
		public void Update(float deltaTime) { }

		public void SetTrigger(string name) { m_Parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { m_Parameters[id] = true; }
		public void ResetTrigger(string name) { m_Parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { m_Parameters[id] = false; }
		public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_Parameters[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return m_Parameters.TryGetValue(id, out object v) && v is bool b && b; }
		public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Parameters[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return m_Parameters.TryGetValue(id, out object v) && v is int i ? i : 0; }
		public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Parameters[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return m_Parameters.TryGetValue(id, out object v) && v is float f ? f : 0f; }
	}

	public struct AnimatorStateInfo
	{
		internal int m_Name;
		internal int m_FullPath;
		internal float m_NormalizedTime;
		internal float m_Length;

		public int nameHash { get { return m_FullPath; } }
		public int fullPathHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_Name; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public bool loop { get { return false; } }
		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPath || hash == m_Name;
		}
		public bool IsTag(string tag) { return false; }
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2
	}

	public class RuntimeAnimatorController : Object
	{
		public virtual AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}

	public sealed class AnimationClipPair
	{
		public AnimationClip originalClip;
		public AnimationClip overrideClip;
	}

	public sealed class AnimatorOverrideController : RuntimeAnimatorController
	{
		RuntimeAnimatorController m_Controller;
		readonly Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; m_Overrides.Clear(); }
		}

		public override AnimationClip[] animationClips
		{
			get
			{
				AnimationClip[] original = m_Controller != null ? m_Controller.animationClips : new AnimationClip[0];
				AnimationClip[] result = new AnimationClip[original.Length];
				for (int i = 0; i < original.Length; i++) result[i] = this[original[i]];
				return result;
			}
		}

		// A copy of the pairs; assigning them back applies the overrides.
		public AnimationClipPair[] clips
		{
			get
			{
				AnimationClip[] original = m_Controller != null ? m_Controller.animationClips : new AnimationClip[0];
				AnimationClipPair[] pairs = new AnimationClipPair[original.Length];
				for (int i = 0; i < original.Length; i++)
				{
					pairs[i] = new AnimationClipPair();
					pairs[i].originalClip = original[i];
					m_Overrides.TryGetValue(original[i], out pairs[i].overrideClip);
				}
				return pairs;
			}
			set
			{
				foreach (AnimationClipPair pair in value)
				{
					if (pair.originalClip == null) continue;
					if (pair.overrideClip == null) m_Overrides.Remove(pair.originalClip);
					else m_Overrides[pair.originalClip] = pair.overrideClip;
				}
			}
		}

		public AnimationClip this[AnimationClip clip]
		{
			get { return clip != null && m_Overrides.TryGetValue(clip, out AnimationClip o) && o != null ? o : clip; }
			set { if (clip != null) m_Overrides[clip] = value; }
		}

		public AnimationClip this[string name]
		{
			get
			{
				foreach (AnimationClip c in m_Controller != null ? m_Controller.animationClips : new AnimationClip[0])
					if (c != null && c.name == name) return this[c];
				return null;
			}
			set
			{
				foreach (AnimationClip c in m_Controller != null ? m_Controller.animationClips : new AnimationClip[0])
					if (c != null && c.name == name) m_Overrides[c] = value;
			}
		}
	}

	public sealed class Avatar : Object
	{
		public bool isValid { get { return true; } }
		public bool isHuman { get { return false; } }
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }
	}

	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}
}
