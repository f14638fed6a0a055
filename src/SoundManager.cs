using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 効果音の管理
/// Clips are looked up by name in the SE databases: the ones added at login (AddSEDB, the
/// "Sounds/SE/SEDB" asset) first, then the ones on the prefab. PlaySound queues a request that
/// plays at the end of the frame, so one clip asked for several times in a frame plays once;
/// PlaySoundImmediate plays at once. A sound takes a free channel, or else the channel playing
/// the lowest priority at or below its own; with none it is dropped.
/// </summary>
public class SoundManager : SingletonBehaviour<SoundManager>
{
	//======================================================================
	// Constant
	//======================================================================
	const string seVolumeKey = "Zaldetia/tugume/SE";
	const string seMuteKey = "Zaldetia/tugume/SeMute";

	/// <summary>
	/// Priority of a sound asked for without one. Field sounds pass 0 and the cancel sound -1, so
	/// they give way to the interface sounds.
	/// </summary>
	const int DefaultPriority = 1;

	//======================================================================
	// Category
	//======================================================================
	public enum Category
	{
		Se,
	}

	//======================================================================
	// Field
	//======================================================================
	[SerializeField]
	private SEDB[] sedbs = new SEDB[0];

	[SerializeField]
	private int channelCount = 8;

	private List<SEDB> additionalSEDBs = new List<SEDB>();

	private AudioSource[] channels;
	private int[] channelPriorities;

	private List<Request> requests = new List<Request>();

	private bool mMute = false;
	private float mVolume = 1f;

	private class Request
	{
		public AudioClip clip;
		public float volume;
		public float pitch;
		public int priority;
	}

	//======================================================================
	// Unity Event Handler
	//======================================================================
	public override void SingleAwake()
	{
		channels = new AudioSource[channelCount];
		channelPriorities = new int[channelCount];
		for (int i = 0; i < channelCount; i++)
		{
			channels[i] = gameObject.AddComponent<AudioSource>();
			channels[i].loop = false;
		}
		LoadVolume();
	}

	void LateUpdate()
	{
		if (requests.Count == 0)
		{
			return;
		}

		// Higher priority first; a clip asked for again in the same frame is played only once.
		var pending = new List<Request>(requests);
		requests.Clear();
		pending.Sort((l, r) => r.priority - l.priority);
		var played = new HashSet<AudioClip>();
		foreach (Request request in pending)
		{
			if (played.Add(request.clip))
			{
				Play(request.clip, request.volume, request.pitch, request.priority);
			}
		}
	}

	//======================================================================
	// SEDB
	//======================================================================
	public void AddSEDB(SEDB sedb)
	{
		additionalSEDBs.Add(sedb);
	}

	public void ClearAdditionalSEDB()
	{
		additionalSEDBs.Clear();
	}

	private AudioClip FindClip(string clipName)
	{
		foreach (SEDB sedb in additionalSEDBs)
		{
			AudioClip clip = sedb.FindByClip(clipName);
			if (clip != null)
			{
				return clip;
			}
		}
		foreach (SEDB sedb in sedbs)
		{
			AudioClip clip = sedb.FindByClip(clipName);
			if (clip != null)
			{
				return clip;
			}
		}
		Debug.LogWarning("none sound clip : " + clipName);
		return null;
	}

	//======================================================================
	// Play
	//======================================================================
	public void PlaySound(string clipName)
	{
		PlaySound(clipName, 1f, 1f, DefaultPriority);
	}

	public void PlaySound(string clipName, int priority)
	{
		PlaySound(clipName, 1f, 1f, priority);
	}

	public void PlaySound(string clipName, Category category)
	{
		// Se is the only category: ordinary sound effects.
		PlaySound(clipName, 1f, 1f, DefaultPriority);
	}

	/// <summary>
	/// immediate plays now instead of at the end of the frame.
	/// </summary>
	public void PlaySound(string clipName, bool immediate)
	{
		if (immediate)
		{
			PlaySoundImmediate(clipName);
		}
		else
		{
			PlaySound(clipName);
		}
	}

	public void PlaySound(string clipName, float volume, float pitch, int priority)
	{
		AudioClip clip = FindClip(clipName);
		if (clip == null)
		{
			return;
		}
		requests.Add(new Request() { clip = clip, volume = volume, pitch = pitch, priority = priority });
	}

	public void PlaySoundImmediate(string clipName)
	{
		PlaySoundImmediate(clipName, 1f, 1f);
	}

	public void PlaySoundImmediate(string clipName, float volume, float pitch)
	{
		AudioClip clip = FindClip(clipName);
		if (clip == null)
		{
			return;
		}
		Play(clip, volume, pitch, DefaultPriority);
	}

	private void Play(AudioClip clip, float volume, float pitch, int priority)
	{
		int channel = FindChannel(priority);
		if (channel < 0)
		{
			return;
		}
		AudioSource source = channels[channel];
		source.clip = clip;
		source.volume = volume * mVolume;
		source.pitch = pitch;
		source.mute = mMute;
		source.Play();
		channelPriorities[channel] = priority;
	}

	/// <summary>
	/// A free channel, else the busy one with the lowest priority not above this one; -1 when every
	/// channel plays something more important.
	/// </summary>
	private int FindChannel(int priority)
	{
		int found = -1;
		for (int i = 0; i < channels.Length; i++)
		{
			if (!channels[i].isPlaying)
			{
				return i;
			}
			if (channelPriorities[i] <= priority && (found < 0 || channelPriorities[i] < channelPriorities[found]))
			{
				found = i;
			}
		}
		return found;
	}

	//======================================================================
	// Volume
	//======================================================================
	public bool isMute
	{
		get
		{
			return mMute;
		}
		set
		{
			mMute = value;
			foreach (AudioSource source in channels)
			{
				source.mute = value;
			}
		}
	}

	private void LoadVolume()
	{
		mVolume = PlayerPrefs.GetFloat(seVolumeKey, 1f);
		isMute = PlayerPrefs.GetInt(seMuteKey, 0) == 1;
	}

	public void SaveVolume()
	{
		PlayerPrefs.SetFloat(seVolumeKey, mVolume);
		PlayerPrefs.SetInt(seMuteKey, isMute ? 1 : 0);
		// Saves to disk now instead of waiting for the application to quit.
		PlayerPrefs.Save();
	}
}
