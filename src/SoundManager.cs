/*
 * Plays background music, jingles and sound effects through one persistent instance reached by
 * static methods. Init adds one looping BGM source, one jingle source and one source per SE clip
 * to the object, and Sound ids index the serialized clip arrays. Most static calls return quietly
 * when no instance exists. A static enable switch silences playback while still recording the
 * requested BGM.
 */
using UnityEngine;

/// <summary>
/// Ids are indexes into the bgm and se arrays; BGM and SE ids overlap, so each is only valid for
/// its own kind.
/// </summary>
public static class Sound {
  public static int BGM_Title = 0;
  public static int BGM_Home = 1;
  public static int BGM_Job = 2;
  public static int BGM_Ending = 3;

  public static int SE_Button = 0;
  public static int SE_Cancel = 1;
  public static int SE_Close = 2;
  public static int SE_JobNormal = 3;
  public static int SE_JobGood = 4;
  public static int SE_JobStart = 5;

  public static int SE_IronFall = 6;
  public static int SE_Brush = 7;
  public static int SE_Break = 8;
  public static int SE_IronRotate = 9;
  public static int SE_CleanUp = 10;
}

public class SoundManager : MonoBehaviour {

  private static SoundManager instance;

  private AudioSource bgmSource;
  private AudioSource jingleSource;
  private AudioSource[] seSource;

  [SerializeField]
  private AudioClip[] bgm;
  [SerializeField]
  private AudioClip[] jingle;
  [SerializeField]
  private AudioClip[] se;

  private AudioClip currentBgm;
  private AudioClip currentJingle;

  private const float VolumeRate = 1.0f;

  /// <summary>
  /// The first instance wins and survives scene loads; any later copy destroys its own object, so
  /// Init runs once.
  /// </summary>
  void Awake() {
    if (instance == null) {
      instance = this;
      DontDestroyOnLoad(gameObject);
      Init();
    } else {
      Destroy(gameObject);
    }
  }

  void Init() {
    Debug.Log("SoundManager.Init()");
    bgmSource = gameObject.AddComponent<AudioSource>();
    bgmSource.loop = true;
    bgmSource.volume = 1f * VolumeRate;

    jingleSource = gameObject.AddComponent<AudioSource>();
    jingleSource.volume = 1f * VolumeRate;

    // One source per clip lets different effects overlap; replaying the same id restarts that
    // source.
    seSource = new AudioSource[se.Length];
    for (int i = 0; i < se.Length; i++) {
      seSource[i] = gameObject.AddComponent<AudioSource>();
      seSource[i].clip = se[i];
      seSource[i].volume = 1f * VolumeRate;
    }
  }

  static bool enable = true;

  public static void PlayBgm(int id, bool restart = false) {
    Debug.Log("PlayBgm " + id);
    if (instance == null) {
      return;
    }
    // Recorded before the enable check, so PlayLastBgm can resume this track once sound is
    // re-enabled.
    instance.currentBgm = instance.bgm[id];
    if (!enable) {
      return;
    }
    // If the same clip is already playing it is left alone unless restart is true, so repeat calls
    // keep the track going without a restart.
    if (!restart && instance.bgmSource.clip == instance.currentBgm && instance.bgmSource.isPlaying) {
      return;
    }
    instance.bgmSource.Stop();
    instance.bgmSource.clip = instance.bgm[id];
    instance.bgmSource.Play();
  }

  public static void PlayLastBgm() {
    Debug.Log("PlayLastBgm");
    if (!enable || instance == null) {
      return;
    }
    if (instance.currentBgm == null) {
      return;
    }
    instance.bgmSource.clip = instance.currentBgm;
    instance.bgmSource.Play();
  }

  public static void SetBgmTime(float time) {
    if (instance == null || instance.currentBgm == null) {
      return;
    }
    instance.bgmSource.time = time;
  }

  public static void StopBgm() {
    Debug.Log("StopBgm");
    if (instance == null) {
      return;
    }
    instance.bgmSource.Stop();
  }

  public static float GetCurrentBgmLength() {
    // Returns 0 when no BGM has been requested; otherwise it gives the requested track's length,
    // even while sound is disabled.
    if (instance.currentBgm == null) {
      return 0f;
    }
    return instance.currentBgm.length;
  }

  public static float GetCurrentBgmTime() {
    if (instance.currentBgm == null) {
      return 0f;
    }
    return instance.bgmSource.time;
  }

  public static bool IsBgmPlaying() {
    if (instance == null || instance.currentBgm == null) {
      return false;
    }
    return instance.bgmSource.isPlaying;
  }

  public static void SetBgmVolume(float v) {
    if (instance == null) {
      return;
    }
    instance.bgmSource.volume = v * VolumeRate;
  }

  public static void SetBgmPitch(float v) {
    if (instance == null || instance.currentBgm == null) {
      return;
    }
    instance.bgmSource.pitch = v;
  }

  public static void PlayJingle(int id) {
    Debug.Log("PlayJingle " + id);
    if (!enable || instance == null) {
      return;
    }
    instance.jingleSource.Stop();
    instance.jingleSource.clip = instance.jingle[id];
    instance.currentJingle = instance.jingle[id];
    instance.jingleSource.Play();
  }

  public static bool IsJinglePlaying() {
    if (instance == null) {
      return false;
    }
    return instance.jingleSource.isPlaying;
  }

  public static void StopJingle() {
    Debug.Log("StopJingle");
    if (instance == null) {
      return;
    }
    instance.currentJingle = null;
    instance.jingleSource.Stop();
  }

  public static void PlaySe(int id, bool loop = false) {
    Debug.Log("PlaySe " + id);
    if (!enable || instance == null) {
      return;
    }
    // The loop flag is set per call, so one id can be looped and later played once.
    instance.seSource[id].loop = loop;
    instance.seSource[id].Play();
  }

  public static void StopSe(int id) {
    Debug.Log("StopSe " + id);
    if (instance == null) {
      return;
    }
    instance.seSource[id].Stop();
  }

  public static void SetSeVolume(float v) {
    if (instance == null) {
      return;
    }
    foreach (var se in instance.seSource) {
      se.volume = v * VolumeRate;
    }
  }

  public static void StopAllSe() {
    Debug.Log("StopAllSe");
    if (instance == null) {
      return;
    }
    foreach (var se in instance.seSource) {
      se.Stop();
    }
  }

  /// <summary>
  /// Disabling stops every source at once; enabling starts nothing, and music resumes only on the
  /// next PlayBgm or PlayLastBgm.
  /// </summary>
  public static void SetEnable(bool b) {
    Debug.Log("SoundEnable " + b);
    enable = b;
    if (!enable) {
      StopBgm();
      StopJingle();
      StopAllSe();
    }
  }
}
