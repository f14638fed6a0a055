/*
 * Plays background music through the object's AudioSource. Clips come from the bgms array by name
 * or, for names listed in assetBundleBgms, are loaded through AssetBundleLoader. It remembers
 * whether the playing clip came from a bundle so that clip is unloaded when replaced. It also
 * fades between tracks and keeps volume and mute in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class BgmManager : SingletonBehaviour<BgmManager>
{
    const string bgmVolumeKey = "Zaldetia/tugume/BGM";
    const string bgmMuteKey = "Zaldetia/tugume/BgmMute";

    public AudioClip[] bgms;
    public string[] assetBundleBgms;
    
    const float fadeTime = 0.5f;
    private bool mMute = false;

    private AudioSource mAudio;
    private float mGlobalVolume = 1f;
    string currentClipPath = null;
    bool currentIsAssetBundle;
    AudioClip loadBgm;

    public override void SingleAwake()
    {
        this.mAudio = this.GetComponent<AudioSource>();
        LoadVolume();
    }

    public void Stop()
    {
        // Fades out into a null clip. Clearing currentClipPath lets the next Play of the same name
        // start again.
        this.PlayClip(null, true, false, false);
        this.currentClipPath = null;
    }

    public void Play(string path)
    {
        this.Play(path, true, true);
    }

    public void Play(string path, bool fade, bool loop)
    {
        // Asking again for the current track does nothing.
        if (path == this.currentClipPath) return;

        this.currentClipPath = path;
        
        var clip = System.Array.Find(bgms, c => c.name == path);
        if (clip != null)
            PlayClip(clip, fade, loop, false);
        else LoadBgmAsset(path, c =>
        {
            // currentClipPath is set before the load starts, so a clip that arrives after another
            // Play or a Stop is unloaded instead of played.
            if (path != this.currentClipPath)
            {
                SingletonBehaviour<AssetBundleLoader>.Instance.Unload(c);
                return;
            }
            PlayClip(c, fade, loop, true);
        });
    }

    public void PreloadBgm(string path)
    {
        LoadBgmAsset(path, c =>
        {
            loadBgm = c;
        });
    }

    public void PlayPreloadedBgm(bool fade, bool loop)
    {
        StartCoroutine(PlayPreloadedBgmRoutine(fade, loop));
    }

    IEnumerator PlayPreloadedBgmRoutine(bool fade, bool loop)
    {
        float maxTime = 5f;
        // Waits up to 5 seconds of frame deltaTime. On timeout nothing plays, and loadBgm keeps
        // whatever clip arrives later.
        while (loadBgm == null)
        {
            maxTime -= Time.deltaTime;
            if (maxTime < 0f) yield break;
            yield return null;
        }

        PlayClip(loadBgm, fade, loop, true);
        loadBgm = null;
    }

    private void LoadBgmAsset(string path, System.Action<AudioClip> onSuccess = null)
    {
        var assetBundlePath = System.Array.Find(assetBundleBgms, s => s == path);
        if (assetBundlePath != null)
            AssetBundleLoader.Instance.Load(assetBundlePath, (AudioClip c) =>
            {
                if (onSuccess != null) onSuccess(c);
            });
        else Debug.LogWarning("none sound clip");
    }

    private void PlayClip(AudioClip clip, bool fade, bool loop, bool isAssetBundle)
    {
        if (fade) StartCoroutine(PlayFade(clip, loop, isAssetBundle));
        else
        {
            // Without a fade, the volume is set back to the full setting, since an earlier fade
            // may have left it lower.
            this.mAudio.volume = this.soundVolume;
            PlayClip(clip, loop, isAssetBundle);
        }
    }


    private void PlayClip(AudioClip clip, bool loop, bool isAssetBundle)
    {
        // The outgoing clip is unloaded only if it came from a bundle; clips from the bgms array
        // are kept.
        if (currentIsAssetBundle)
        {
            SingletonBehaviour<AssetBundleLoader>.Instance.Unload(mAudio.clip);
        }
        this.mAudio.clip = clip;
        this.mAudio.loop = loop;
        this.mAudio.Play();
        currentIsAssetBundle = isAssetBundle;
    }

    IEnumerator PlayFade(AudioClip clip, bool loop, bool isAssetBundle)
    {
        float t = 1f;
        float time = Time.realtimeSinceStartup;
        while (t > 0.05f)
        {
            // Real time drives the fade, so timeScale has no effect. t falls by elapsed/0.5 each
            // frame, e.g. a 30 ms frame lowers it by 0.06. The clip swaps once t is at or below
            // 0.05, and t then climbs back to 1.
            t = Mathf.Min(1f, t - (Time.realtimeSinceStartup - time) / fadeTime);
            time = Time.realtimeSinceStartup;
            this.mAudio.volume = t * this.soundVolume;
            yield return 0;
        }
        PlayClip(clip, loop, isAssetBundle);
        while (t < 1f)
        {
            t = Mathf.Min(1f, t + (Time.realtimeSinceStartup - time) / fadeTime);
            time = Time.realtimeSinceStartup;
            this.mAudio.volume = t * this.soundVolume;
            yield return 0;
        }
    }

    public float soundVolume
    {
        get { return mGlobalVolume; }
        set
        {
            this.mGlobalVolume = value;
            this.mAudio.volume = value;
            // Raising the volume above 0.05 starts the source again if it had stopped.
            if (value > 0.05f && !this.mAudio.isPlaying)
            {
                this.mAudio.Play();
            }
        }
    }

    public bool isMute
    {
        get
        {
            return this.mMute;
        }
        set
        {
            this.mMute = value;
            this.mAudio.mute = value;
        }
    }
    
    public void LoadVolume()
    {
        //Loading
        this.soundVolume = PlayerPrefs.GetFloat(bgmVolumeKey, 1f);
        // The defaults are full volume and unmuted; mute is stored as 1 or 0.
        this.isMute = PlayerPrefs.GetInt(bgmMuteKey, 0) == 1;
    }
    public void SaveVolume()
    {
        PlayerPrefs.SetFloat(bgmVolumeKey, this.soundVolume);
        PlayerPrefs.SetInt(bgmMuteKey, this.isMute ? 1 : 0);
        PlayerPrefs.Save();
    }
}
