// Stands in for the Unity engine: UnityEngine.Animator and its controllers. There are no animation assets,
// so a controller has no clips, and only the states, transitions and clip events that Assets/prefabs.json gives it
// (its default state, the state each trigger or integer value leads to, the message a state's clip sends at its
// end): Play, a trigger, an integer set to a value ("State=1") or (for the default state) the object's becoming
// active enters the state, which, its clip being blank, has played to its end (normalizedTime 1, and its event sent
// to the object) from the next frame on; other parameters lead nowhere.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		int m_StateHash;
		int m_EnterFrame;
		bool m_Entered;
		RuntimeAnimatorController m_Controller;

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; Rebind(); } }
		public float speed { get; set; } = 1f;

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

		// A state's name hash is that of its full path, "Base Layer.Name".
		public void Play(string stateName)
		{
			Play(StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName));
			SendEndEvent(stateName);
		}

		// The state's clip, blank, ends on the next frame: its event is sent then, if the animator still plays it.
		void SendEndEvent(string stateName)
		{
			int hash = m_StateHash;
			if (m_Controller != null && m_Controller.m_Events != null && m_Controller.m_Events.TryGetValue(stateName, out string message))
			{
				EngineLoop.Post(() => { if (IsAlive && gameObject.activeInHierarchy && m_StateHash == hash) SendMessage(message); });
			}
		}
		public void Play(int stateNameHash)
		{
			m_Entered = true;
			m_StateHash = stateNameHash;
			m_EnterFrame = Time.frameCount;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!m_Entered) Rebind();
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_FullPath = m_StateHash;
			info.m_NormalizedTime = m_StateHash == 0 ? 0f : (Time.frameCount > m_EnterFrame ? 1f : 0f);
			return info;
		}

		// Back to the controller's entry: its default state, if it has one, which plays as Play's does. An animator
		// enters it when its object becomes active.
		public void Rebind()
		{
			m_Entered = true;
			string state = m_Controller != null ? m_Controller.m_DefaultState : null;
			m_StateHash = string.IsNullOrEmpty(state) ? 0 : StringToHash("Base Layer." + state);
			if (m_StateHash != 0) SendEndEvent(state);
		}

		public void SetTrigger(string name)
		{
			if (m_Controller != null && m_Controller.m_Transitions != null && m_Controller.m_Transitions.TryGetValue(name, out string state)) Play(state);
		}
		public void SetBool(string name, bool value) { }
		public void SetInteger(string name, int value) { SetTrigger(name + "=" + value); }
		public void SetFloat(string name, float value) { }
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal float m_NormalizedTime;

		public int nameHash { get { return m_FullPath; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	public class RuntimeAnimatorController : Object
	{
		internal string m_DefaultState;
		// Trigger name (or an integer parameter's "name=value") -> the state it leads to.
		internal Dictionary<string, string> m_Transitions;
		// State name -> the message its clip's event sends when the clip ends.
		internal Dictionary<string, string> m_Events;

		// A blank controller has no clips.
		internal virtual AnimationClip[] Clips { get { return new AnimationClip[0]; } }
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

		internal override AnimationClip[] Clips
		{
			get
			{
				AnimationClip[] original = m_Controller != null ? m_Controller.Clips : new AnimationClip[0];
				AnimationClip[] result = new AnimationClip[original.Length];
				for (int i = 0; i < original.Length; i++)
					result[i] = m_Overrides.TryGetValue(original[i], out AnimationClip o) && o != null ? o : original[i];
				return result;
			}
		}

		// A copy of the pairs; assigning them back applies the overrides.
		public AnimationClipPair[] clips
		{
			get
			{
				AnimationClip[] original = m_Controller != null ? m_Controller.Clips : new AnimationClip[0];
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
	}

	public sealed class Avatar : Object { }

	public sealed class AnimationClip : Object { }
}
