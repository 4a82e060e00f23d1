/*
 * Plays background music through two audio sources so that one clip can fade out while the next
 * fades in. Start builds a per-clip volume table, wraps the long and short clip arrays in shuffled
 * lists, reads the player's music volume and plays the start-game clip. Each Update starts the
 * next clip when neither source is playing, or when one is in its last FinishTime seconds and the
 * other is idle. Picks alternate between the long and short lists. The volume of each playing
 * source is recomputed every frame from its fade ramp, its table volume and the maximum music
 * volume.
 */
using static MathUtil;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    [SerializeField]
    private AudioSource MusicSource1;
    [SerializeField]
    private AudioSource MusicSource2;
    [SerializeField] 
	private float StartTime = 2.0f;
    [SerializeField] 
	private float FinishTime = 2.0f;
    [SerializeField]
    private AudioClip StartGameClip;
    [SerializeField]
    private AudioClip[] AudioClips;
    [SerializeField]
    private AudioClip[] ShortAudioClips;

    private ShuffledList<AudioClip> BigAudioClipList;
    private ShuffledList<AudioClip> ShortAudioClipList;
    private ShuffledList<AudioClip> LastAudioClipList;

    [SerializeField]
    private AudioClip[] AudioVolumeClips;
    [SerializeField]
    private float[] AudioVolumeValues;
    private Dictionary<AudioClip, float> ClipVolumeMap = new Dictionary<AudioClip, float>();

    private float mMaxMusicVolume = 1.0f;

    /// <summary>
    /// Clips that InitVolumeMap never registered log an error and fall back to 1.0, so they play at
    /// unscaled volume.
    /// </summary>
    private float GetClipVolume(AudioClip audioClip)
    {
        if (!ClipVolumeMap.ContainsKey(audioClip))
        {
            Debug.LogError("Failed to get sound volume for clip: " + audioClip.name);
            return 1.0f;
        }

        return ClipVolumeMap[audioClip];
    }

    /// <summary>
    /// Volumes already taken from the configured arrays are kept; only unlisted clips get the
    /// default 1.0.
    /// </summary>
    private void AddClipToVolumeMapIfNotAdded(AudioClip audioClip)
    {
        if (!ClipVolumeMap.ContainsKey(audioClip))
        {
            ClipVolumeMap.Add(audioClip, 1.0f);
        }
    }

    private void InitVolumeMap()
    {
        if(AudioVolumeClips == null) Debug.LogError("AudioVolumeClips array not set");
        if (AudioVolumeValues == null) Debug.LogError("AudioVolumeValues array not set");
        if(AudioVolumeClips.Length != AudioVolumeValues.Length) Debug.LogError("AudioVolumeValues array and AudioVolumeClips array have different length");

        // Configured volumes are only applied when the two arrays line up index by index.
        if (AudioVolumeClips != null && AudioVolumeValues != null && AudioVolumeClips.Length == AudioVolumeValues.Length)
        {        
            for(int i = 0; i != AudioVolumeValues.Length; i++)
            {
                // Out-of-range values are clamped to 0.1–3 and reported; for example, 5 becomes 3.
                float v = Mathf.Clamp(AudioVolumeValues[i], 0.1f, 3f);
                if(v != AudioVolumeValues[i])
                {
                    Debug.LogError("Volume value with index " + i + " was clamped. Now = " + v + ", was = " + AudioVolumeValues[i]);
            }    
                
                // The map holds one volume per clip, so a clip listed twice in AudioVolumeClips
                // makes Add throw.
                ClipVolumeMap.Add(AudioVolumeClips[i], v);    
                
            }
        }

        // This runs after the configured values, so these defaults never overwrite them.
        AddClipToVolumeMapIfNotAdded(StartGameClip);

        if (AudioClips != null)
        {
            foreach (AudioClip audioClip in AudioClips)
            {
                AddClipToVolumeMapIfNotAdded(audioClip);
            }
        }

        if (ShortAudioClips != null)
        {
            foreach (AudioClip audioClip in ShortAudioClips)
            {
                AddClipToVolumeMapIfNotAdded(audioClip);
            }
        }
    }

    internal float MaxMusicVolume
    {
        get { return mMaxMusicVolume; }
        // Clamped to 0–1 because it multiplies every source's volume in UpdateVolume.
        set { mMaxMusicVolume = Mathf.Clamp01(value); }
    }

    private static MusicManager _instance;
    public static MusicManager Instance
    {
        get
        {
            // The lazy lookup covers access before this component's Awake has run.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<MusicManager>();
                GameObject.DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys the game object of any later
    /// duplicate.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            if (this != _instance)
            {
                Destroy(gameObject);
            }
        }
    }

    private void Start()
    {
        // Must run before the first clip starts, because UpdateVolume reads the map every frame.
        InitVolumeMap();

        BigAudioClipList = new ShuffledList<AudioClip>(AudioClips);
        ShortAudioClipList = new ShuffledList<AudioClip>(ShortAudioClips);

        MaxMusicVolume = PlayerData.GetMusicVolume();

        StartClip(StartGameClip);
    }

    private void Update()
    {
        // Starting a clip comes before the volume update, so a new clip gets its fade-in volume in
        // the same frame.
        if (NeedStartNewClip()) StartClip(NextClip());
        UpdateAudioSource(MusicSource1);
        UpdateAudioSource(MusicSource2);
    }

    public void Play()
    {
    }

    private AudioClip NextClip()
    {
        // On the first call LastAudioClipList is null, so a long clip is picked; after that the
        // picks go short, long, short and so on.
        if (LastAudioClipList == BigAudioClipList)
        {
            LastAudioClipList = ShortAudioClipList;
            return ShortAudioClipList.Next();
        }

        LastAudioClipList = BigAudioClipList;
        return BigAudioClipList.Next();
    }

    private bool NeedStartNewClip()
    {
        if (!MusicSource1.isPlaying && !MusicSource2.isPlaying) return true;

        // A new clip may start while one source is still fading out, provided the other source is
        // idle, so two clips overlap for up to FinishTime seconds.
        if (IsFinishPlaying(MusicSource1) && !MusicSource2.isPlaying) return true;
        if (IsFinishPlaying(MusicSource2) && !MusicSource1.isPlaying) return true;

        return false;
    }

    private bool IsFinishPlaying(AudioSource source)
    {
        if (source.clip == null) return false;

        if (source.time > source.clip.length - FinishTime) return true;
        return false;
    }

    private void UpdateAudioSource(AudioSource source)
    {
        if (source.clip == null) return;

        if (!source.isPlaying)
        {
            // Clearing the clip of a stopped source makes later updates skip it and makes
            // IsFinishPlaying return false for it.
            source.clip = null;
            return;
        }

        UpdateVolume(source);
    }

    private void UpdateVolume(AudioSource source)
    {
        float volume = 1.0f;

        // Example with StartTime 2, FinishTime 2 and a 60-second clip: at time 1 the volume is
        // 0.5, between 2 and 58 it is 1, and at 59 it is (60-59)/2 = 0.5.
        if (source.time < StartTime)
        {
            volume = source.time / StartTime;
        }

        // The fade-out overrides the fade-in when both apply, and it is skipped for clips no
        // longer than FinishTime.
        if (source.clip.length > FinishTime && source.time > source.clip.length - FinishTime)
        {
            volume = (source.clip.length - source.time) / FinishTime;
        }

        volume = Mathf.Clamp01(volume);

        float clipVolume = GetClipVolume(source.clip);

        source.volume = clipVolume * volume * mMaxMusicVolume;
    }

    private void StartClip(AudioClip clip)
    {
        // Prefers the first source; when both sources are busy, it logs an error and starts
        // nothing.
        if (!MusicSource1.isPlaying) StartClip(MusicSource1, clip);
        else if (!MusicSource2.isPlaying) StartClip(MusicSource2, clip);
        else
        {
            Debug.LogError("Failed to start audio clip. Both music sources are busy.");
        }
    }

    private void StartClip(AudioSource source, AudioClip clip)
    {
        source.clip = clip;
        // Starts silent so that the next UpdateVolume raises the volume along the fade-in ramp.
        source.volume = 0;
        source.Play();
    }
}
