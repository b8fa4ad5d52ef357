/*
 * Keeps one persistent audio controller that, every frame, picks the ambiance and music from the
 * active scene and the level manager's mode. It then starts, stops, retargets or reparameterizes
 * two FMOD emitters to match that choice. Timeline markers can replace or mute either choice
 * through SetOverride and CancelOverride, and Update applies them after computing the defaults. It
 * also loops two speed-up sounds while the cloud runs at 2x or 4x, and plays one-shot sounds for
 * other scripts. Every bus volume is saved to PlayerPrefs on quit and loaded again in Awake.
 */
using System;
using System.Linq;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake. PlaySound returns early when it is null, while
    /// SetOverride and CancelOverride read it directly.
    /// </summary>
    public static AudioManager Instance;

    /// <summary>
    /// When non-null, Update applies this marker's ambience and music choices on top of the
    /// computed defaults.
    /// </summary>
    public AudioOverrideMarker Override { get; set; }
    
    [Header("Cloud")]
    public bool HasCloudAmbiance;
    public FmodEventParam CloudAmbianceParam;
    
    public bool HasCloudMusic;
    public EventReference CloudMusic;

    /// <summary>
    /// Starting volume for buses whose path contains "ambiance" when no saved value exists.
    /// </summary>
    public float DefaultAmbianceVolume = 0.3f;
    
    [Header("Title")]
    public EventReference TitleMusic;
    public FmodEventParam TitleAmbianceParam;
    public bool TitleHasAmbiance;

    
    [SerializeField]
    private StudioEventEmitter Speed2XAudioEvent;
    
    [SerializeField]
    private StudioEventEmitter Speed4XAudioEvent;
    
    public StudioEventEmitter AmbianceEmitter;
    public StudioEventEmitter MusicEmitter;

    public static bool IsMuted
    {
        get => RuntimeManager.IsMuted;
        set => RuntimeManager.MuteAllEvents(value);
    }

    public string SfxBusName = "bus:/SFX";

    /// <summary>
    /// Used in place of the mode while the mode is WorldMap, so the previous mode's audio carries
    /// on there.
    /// </summary>
    public LevelManagerModes? LastMode;

    private bool _wasInCredits;

    private void Awake()
    {
        // Duplicates destroy themselves, so the first instance and its loaded bus settings persist
        // across scene loads.
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(this);
        Instance = this;
        LoadBusSettings();
    }

    private void Update()
    {
        // No level editor means neither speed sound plays. Approximately is used to compare the
        // float speed.
        var speed2X = LevelEditor.Instance && Mathf.Approximately(LevelEditor.Instance.CloudSpeed, 2f);
        var speed4X = LevelEditor.Instance && Mathf.Approximately(LevelEditor.Instance.CloudSpeed, 4f);

        // Play and Stop run only when the emitter's state differs from the wanted state, so a
        // looping sound is not restarted every frame.
        if (Speed2XAudioEvent.IsPlaying() && !speed2X) Speed2XAudioEvent.Stop();
        if (!Speed2XAudioEvent.IsPlaying() && speed2X) Speed2XAudioEvent.Play();

        if (Speed4XAudioEvent.IsPlaying() && !speed4X) Speed4XAudioEvent.Stop();
        if (!Speed4XAudioEvent.IsPlaying() && speed4X) Speed4XAudioEvent.Play();

        var scene = SceneManager.GetActiveScene();
        var sceneName = scene.name;
        // The level manager is consulted only while a LevelEditor instance exists. Otherwise the
        // targets below all fall to none.
        var levelManager = LevelEditor.Instance ? LevelManager.Instance : null;
        LevelManagerModes? mode = levelManager != null ? levelManager.Mode : null;
        var modeToUse = mode == LevelManagerModes.WorldMap ? LastMode : mode;

        var isLoading = sceneName == "Loading";
        
        var isCredits = sceneName == "Credits";
        if (isCredits != !_wasInCredits)
        {
            var bus = RuntimeManager.GetBus(SfxBusName);
            bus.setMute(isCredits);
        }

        _wasInCredits = isCredits;
        
        // The Loading scene uses the title settings, while Credits or a missing level manager
        // select nothing. Otherwise Overworld takes the current island asset's settings, and both
        // cloud modes take the cloud settings. Any other mode value throws.
        var targetAmbiance = isLoading ? TitleAmbianceParam 
            : isCredits ? null
            : levelManager == null ? null
            : modeToUse switch
            {
                LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.AmbianceParameter,
                LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => CloudAmbianceParam,
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };

        var targetAmbienceActive = isLoading ? TitleHasAmbiance 
            : isCredits ? false
            : levelManager == null ? false
            : modeToUse switch
            {
                LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.HasAmbiance,
                LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => HasCloudAmbiance,
                null => false,
                _ => throw new ArgumentOutOfRangeException()
            };

        EventReference? targetMusic = isLoading ? TitleMusic 
            : isCredits ? null
            : levelManager == null ? null
            : modeToUse switch
            {
                LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.Music,
                LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => CloudMusic,
                null => null,
                _ => throw new ArgumentOutOfRangeException()
            };

        

        // Title music is on whenever the Loading scene is active, while the title ambiance has its
        // own flag.
        var targetMusicActive = isLoading ? true
            : isCredits ? false
            : levelManager == null ? false
            : modeToUse switch
            {
                LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.HasMusic,
                LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => HasCloudMusic,
                null => false,
                _ => throw new ArgumentOutOfRangeException()
            };

        // Mute forces the ambiance off, and Override forces it on with the marker's parameter.
        // Default keeps the computed choice.
        if (Override)
            switch (Override.AmbienceOverride)
            {
                case TimelineSoundOverrides.Default:
                    break;
                case TimelineSoundOverrides.Mute:
                    targetAmbienceActive = false;
                    break;
                case TimelineSoundOverrides.Override:
                    targetAmbienceActive = true;
                    targetAmbiance = Override.AmbianceParameter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        
        // Set only when the override music uses a parameter. Otherwise the music event's
        // parameters are left untouched.
        FmodEventParam targetMusicOverride = null;
        if (Override)
            switch (Override.MusicOverride)
            {
                case TimelineSoundOverrides.Default:
                    break;
                case TimelineSoundOverrides.Mute:
                    targetMusicActive = false;
                    break;
                case TimelineSoundOverrides.Override:
                    targetMusicActive = true;
                    targetMusic = Override.Music;
                    if (Override.UseMusicParam)
                        targetMusicOverride = Override.MusicParameter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        var musicIsPlaying = MusicEmitter.IsPlaying();
        // The GUID of the emitter's current event is compared with the target to detect a change
        // of track.
        MusicEmitter.EventDescription.getID(out var guid);
        // Null when there is no target music, which makes mustUpdateEvent true.
        var targetEventGuid = targetMusic?.Guid;
        
        var mustUpdateEvent = !guid.Equals(targetEventGuid);

        // Ensures that targetMusic.Value is read below only when a target exists.
        targetMusicActive &= targetMusic != null;
        
        if (musicIsPlaying)
        {
            if (targetMusicActive)
            {
                // The same track keeps playing uninterrupted, and only the override parameter is
                // reapplied each frame.
                if (!mustUpdateEvent) 
                {
                    if (targetMusicOverride != null)
                        MusicEmitter.EventInstance.setParameterByID(targetMusicOverride.ParamId, targetMusicOverride.Value);
                }
                else
                {
                    // Switching track means stopping, swapping the event reference, calling Lookup
                    // so the emitter resolves the new event, and playing again.
                    MusicEmitter.Stop();
                    MusicEmitter.EventReference = targetMusic.Value;
                    MusicEmitter.Lookup();
                    MusicEmitter.Play();

                    if (targetMusicOverride != null)
                        MusicEmitter.EventInstance.setParameterByID(targetMusicOverride.ParamId, targetMusicOverride.Value);
                }
            }
            else
            {
                // Nothing should play, either because the target has no music or because an
                // override muted it.
                MusicEmitter.Stop();
            }
        }
        else
        {
            if (targetMusicActive)
            {
                // Starts from silence, so the reference is set and looked up before Play.
                MusicEmitter.EventReference = targetMusic.Value;
                MusicEmitter.Lookup();
                MusicEmitter.Play();
                
                if (targetMusicOverride != null)
                    MusicEmitter.EventInstance.setParameterByID(targetMusicOverride.ParamId, targetMusicOverride.Value);
            }
        }

        // The ambiance emitter's event is never swapped. The chosen FmodEventParam only sets a
        // parameter on it, and its Event field is not read here.
        bool ambieIsPlaying = AmbianceEmitter.IsPlaying();
        
        targetAmbienceActive &= targetAmbiance != null;
        
        if (ambieIsPlaying)
        {
            if (targetAmbienceActive)
            {
                // Reapplied every frame while playing, so a change of island or override takes
                // effect without restarting the ambiance.
                AmbianceEmitter.EventInstance.setParameterByID(targetAmbiance.ParamId, targetAmbiance.Value);
            }
            else
            {
                AmbianceEmitter.Stop();
            }
        }
        else
        {
            if (targetAmbienceActive)
            {
                
                // The parameter is set on the instance right after Play starts it.
                AmbianceEmitter.Play();
                AmbianceEmitter.EventInstance.setParameterByID(targetAmbiance.ParamId, targetAmbiance.Value);
            }
        }
        
    }

    /// <summary>
    /// Forwards to the GameObject overload, so the sound follows the component's object.
    /// </summary>
    public static void PlaySound(EventReference evtRef, Component component)
    {
        if (!Instance)
            return;
        
        PlaySound(evtRef, component.gameObject);
    }

    public static void PlaySound(EventReference evtRef, GameObject gameObject)
    {
        if (!Instance)
            return;
        
        RuntimeManager.PlayOneShotAttached(evtRef, gameObject);
    }
    
    /// <summary>
    /// Plays at a fixed world point that does not follow any object.
    /// </summary>
    public static void PlaySound(EventReference evtRef, Vector3 position)
    {
        if (!Instance)
            return;
        RuntimeManager.PlayOneShot(evtRef, position);
    }

    /// <summary>
    /// Bus volumes reach PlayerPrefs only here, at application quit.
    /// </summary>
    void OnApplicationQuit()
    {
        SaveBusSettings();
    }

    /// <summary>
    /// Prefix for PlayerPrefs keys. For example, "bus:/SFX" is stored under BusSettingPrefix +
    /// "bus:/SFX".
    /// </summary>
    const string BusSettingPrefix = "LLM_AUDIO+";

    /// <summary>
    /// Walks every bank's buses and restores each saved volume. When no value is saved, a path
    /// containing "ambiance" in any letter case starts at DefaultAmbianceVolume (0.3 unless changed
    /// in the inspector), and other buses start at 1.0.
    /// </summary>
    private void LoadBusSettings()
    {
        RuntimeManager.StudioSystem.getBankList(out Bank[] banks);
        foreach (Bank bank in banks)
        {
            bank.getBusList(out Bus[] busses);
            // Skips banks that return no bus list.
            if (busses != null)
            {
                foreach (Bus bus in busses)
                {
                    bus.getPath(out string busPath);

                    var defVol = busPath.ToLower().Contains("ambiance") ? DefaultAmbianceVolume : 1.0f;
                    
                    float busVolume = PlayerPrefs.GetFloat(BusSettingPrefix + busPath, defVol);
                    SetBusVolume(busPath, busVolume);
                }
            }
        }
    }
    /// <summary>
    /// Mirrors LoadBusSettings with the same keys, so the volume stored for each bus path is the
    /// one restored on the next start.
    /// </summary>
    private void SaveBusSettings()
    {
        RuntimeManager.StudioSystem.getBankList(out Bank[] banks);
        foreach (Bank bank in banks)
        {
            bank.getBusList(out Bus[] busses);
            if (busses != null)
            {
                foreach (Bus bus in busses)
                {
                    bus.getPath(out string busPath);
                    bus.getVolume(out float busVolume);
                    PlayerPrefs.SetFloat(BusSettingPrefix + busPath, busVolume);
                }
            }
        }
    }
    
    public float GetBusVolume(string busName)
    {
        Bus bus = RuntimeManager.GetBus(busName);
        bus.getVolume(out float volume); 

        return volume;
    }
    
    /// <summary>
    /// Static, so the slider and other callers can set a volume without going through Instance.
    /// </summary>
    public static void SetBusVolume(string busName, float volume)
    {
        RuntimeManager.GetBus(busName).setVolume(volume);
    }

    /// <summary>
    /// The latest marker wins and replaces any earlier override.
    /// </summary>
    public static void SetOverride(AudioOverrideMarker audioOverrideMarker)
    {
        Instance.Override = audioOverrideMarker;
    }

    /// <summary>
    /// Clears the override only if ovr is still the active one, so ending an older marker leaves a
    /// newer marker in place.
    /// </summary>
    public static void CancelOverride(AudioOverrideMarker ovr)
    {
        if (Instance.Override == ovr)
            Instance.Override = null;
    }

}

/// <summary>
/// A serializable parameter choice. ParamId is rebuilt from two ints on each access, and Value is
/// what gets set on the event.
/// </summary>
[Serializable]
public class FmodEventParam
{
    public EventReference Event;
    public int Data1;
    public int Data2;
    public float Value;

    /// <summary>
    /// The unchecked cast keeps the bit pattern, so Data1 = -1 becomes data1 = 4294967295.
    /// </summary>
    public FMOD.Studio.PARAMETER_ID ParamId => new()
    {
        data1 = unchecked((uint)Data1),
        data2 = unchecked((uint)Data2)
    };
}
