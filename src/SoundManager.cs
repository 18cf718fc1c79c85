/*
 * Plays all game audio through one lazily created object. The first read of it creates that
 * object, adds three AudioSources for music, effects and voice kept in static fields, and runs
 * LoadSounds. Every instance method uses those statics, so it must be read before anything else.
 * Music methods load a clip by Resources path and swap it onto the music source, while effects and
 * voices are looked up by clip name in static lists. Muting works through volume 0 or 1, read from
 * the PlayerPrefs keys MuteBGM and MuteSFX.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound의 중심, 게임 전역의 Sound를 관리한다.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// 게임에 있는 BGM 목록
    /// </summary>
    public static List<AudioClip> BGM_INGAME = new List<AudioClip>();
    /// <summary>
    /// 게임에 있는 월드맵 BGM 목록
    /// </summary>
    public static List<AudioClip> BGM_WORLDMAP = new List<AudioClip>();
    /// <summary>
    /// 게임에 있는 음향 목록
    /// </summary>
    public static List<AudioClip> SFXS = new List<AudioClip>();
    /// <summary>
    /// 게임에 있는 음성 목록
    /// </summary>
    public static List<AudioClip> VOICES = new List<AudioClip>();

    /// <summary>
    /// BGM을 재생할 때 필요한 참조 변수
    /// </summary>
    static AudioSource _audioBGM;
    /// <summary>
    /// 음향을 재생할 때 필요한 참조 변수
    /// </summary>
    static AudioSource _audioSFX;
    /// <summary>
    /// 음성을 재생할 때 필요한 참조 변수
    /// </summary>
    static AudioSource _audioVoice;

    public static AudioClip SFX_BUTTON;

    /// <summary>
    /// 싱글톤을 지키기 위한 단일 인스턴스
    /// </summary>
    static SoundManager _instance;


    /// <summary>
    /// BGM, SFX, VOICE 목록 할당
    /// </summary>
    void LoadSounds()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so a fresh install starts unmuted at
        // volume 1; the voice source follows the MuteSFX key.
        _audioBGM.volume = (PlayerPrefs.GetInt("MuteBGM") == 1 ? 0 : 1);
        _audioSFX.volume = (PlayerPrefs.GetInt("MuteSFX") == 1 ? 0 : 1);
        _audioVoice.volume = (PlayerPrefs.GetInt("MuteSFX") == 1 ? 0 : 1);

        // Only SFXS is filled here, and LoadSounds leaves BGM_INGAME, BGM_WORLDMAP and VOICES
        // empty. A path Resources.Load cannot find adds null, which PlaySFX skips.
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_selreria_logo"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_button_start"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_button_common"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_indicator_cash"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_indicator_common"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_pause"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_0"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_1"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_2"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_3"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_4"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_5"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_6"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/block_7"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_magictouch"));
        SFXS.Add(Resources.Load<AudioClip>("sounds/sfx_magictouch_loop"));
    }

    /// <summary>
    /// BGM, SFX, VOICE의 Mute 상태 바꾸기
    /// </summary>
    /// <param name="isBGM">BGM 변경인지?</param>
    /// <param name="isMute">Mute 할 것인지?</param>
    public void SetMuteState(bool isBGM, bool isMute)
    {
        // Only the live volume changes; nothing is written to PlayerPrefs, and unmuting sets
        // volume 1 even after SetVolumeBGM chose a lower level.
        if (isBGM)
        {
            _audioBGM.volume = (isMute ? 0 : 1);
        }
        else
        {
            _audioSFX.volume = (isMute ? 0 : 1);
            _audioVoice.volume = (isMute ? 0 : 1);
        }
    }

    public void SetVolumeBGM(float volume)
    {
        // A saved MuteBGM of 1 blocks all changes, including the effects volume below.
        if(PlayerPrefs.GetInt("MuteBGM") == 1)
        {
            return;
        }

        // Only a source that is playing right now takes the new volume; one that is silent keeps
        // its old level.
        if(_audioBGM.isPlaying)
        {
            _audioBGM.volume = volume;
        }

        if(_audioSFX.isPlaying)
        {
            _audioSFX.volume = volume;
        }
    }

    public void InTitleBGM()
    {
        string soundName = "sounds/bgm_title";

        // Unlike the other music methods, this one always reloads and restarts the title track,
        // even if it is already playing.
        if (_audioBGM.isPlaying)
        {
            _audioBGM.Stop();
        }

        _audioBGM.clip = Resources.Load<AudioClip>(soundName);
        _audioBGM.loop = true;
        _audioBGM.Play();
    }

    /// <summary>
    /// 게임 내 BGM으로 변경
    /// </summary>
    public void InGameBGM()
    {
        string soundName = "sounds/bgm_ingame";
        AudioClip sound = Resources.Load<AudioClip>(soundName);

        // Returns early when this clip is already set, so a repeated call does not restart the
        // track.
        if (_audioBGM.clip == sound)
        {
            return;
        }

        if (_audioBGM.isPlaying)
        {
            _audioBGM.Stop();
        }
        _audioBGM.clip = sound;
        _audioBGM.loop = true;
        _audioBGM.Play();
    }

    public void WinnerBGM()
    {
        string soundName = "sounds/bgm_winner";
        AudioClip sound = Resources.Load<AudioClip>(soundName);

        if (_audioBGM.clip == sound)
        {
            return;
        }

        if (_audioBGM.isPlaying)
        {
            _audioBGM.Stop();
        }
        _audioBGM.clip = sound;
        // The track is not looped, so it plays once; its clip stays assigned, so ResumeBGM can
        // start it again.
        _audioBGM.loop = false;
        _audioBGM.Play();
    }

    public void FailedBGM()
    {
        string soundName = "sounds/bgm_failed";
        AudioClip sound = Resources.Load<AudioClip>(soundName);

        if (_audioBGM.clip == sound)
        {
            return;
        }

        if (_audioBGM.isPlaying)
        {
            _audioBGM.Stop();
        }

        _audioBGM.clip = sound;
        _audioBGM.loop = false;
        _audioBGM.Play();
    }

    public void EndingBGM()
    {
        string soundName = "sounds/bgm_title_endless";
        AudioClip sound = Resources.Load<AudioClip>(soundName);

        if (_audioBGM.clip == sound)
        {
            return;
        }

        if (_audioBGM.isPlaying)
        {
            _audioBGM.Stop();
        }

        _audioBGM.clip = sound;
        _audioBGM.loop = false;
        _audioBGM.Play();
    }

    /// <summary>
    /// BGM 끄기
    /// </summary>
    public void StopBGM(bool forceStop = false)
    {
        // Without forceStop, a paused track is left in place, because isPlaying is false while
        // paused; forceStop clears the clip in either case.
        if (forceStop)
        {
            _audioBGM.Stop();
            _audioBGM.clip = null;
        }
        else
        {
            if (_audioBGM.isPlaying)
            {
                _audioBGM.Stop();
                _audioBGM.clip = null;
            }
        }
    }

    /// <summary>
    /// BGM 정지
    /// </summary>
    public void PauseBGM()
    {
        if (_audioBGM.isPlaying)
        {
            _audioBGM.Pause();
        }
    }

    /// <summary>
    /// BGM 정지해체
    /// </summary>
    public void ResumeBGM()
    {
        // Play is skipped when no clip is set, as after StopBGM.
        if (!_audioBGM.isPlaying)
        {
            if (_audioBGM.clip != null)
            {
                _audioBGM.Play();
            }
        }
    }

    /// <summary>
    /// SFX 끄기
    /// </summary>
    public void StopSFX()
    {
        if (_audioSFX.isPlaying)
        {
            _audioSFX.Stop();
            _audioSFX.clip = null;
        }
    }

    /// <summary>
    /// SFX, Voice 정지
    /// </summary>
    public void PauseAllSFX()
    {
        // Stop is used rather than Pause, so ResumeAllSFX starts each source's assigned clip from
        // the beginning; clips started with PlayOneShot do not come back.
        _audioSFX.Stop();
        _audioVoice.Stop();
    }

    /// <summary>
    /// SFX, Voice 재생
    /// </summary>
    public void ResumeAllSFX()
    {
        _audioSFX.Play();
        _audioVoice.Play();
    }

    /// <summary>
    /// Voice 재생
    /// </summary>
    public void PlayVoice(string name, bool loop = false)
    {
        // The first non-null clip whose name matches wins; a looped play leaves the voice source's
        // loop flag set to true, since nothing here resets it.
        foreach (AudioClip _clip in VOICES)
        {
            if (_clip == null)
            {
                continue;
            }

            if (_clip.name == name)
            {
                if (loop)
                {
                    _audioVoice.loop = true;
                    _audioVoice.clip = _clip;
                    _audioVoice.Play();
                }
                else
                {
                    _audioVoice.PlayOneShot(_clip);
                }
                break;
            }
        }
    }

    /// <summary>
    /// SFX 재생
    /// </summary>
    public void PlaySFX(string name, bool loop = false)
    {
        // Names are asset names without the folder, so PlaySFX("block_3") matches the clip loaded
        // from sounds/block_3.
        foreach (AudioClip _clip in SFXS)
        {
            if (_clip == null)
            {
                continue;
            }

            if (_clip.name == name)
            {
                if (loop)
                {
                    // The looped effect becomes the source's clip, so a later looped call replaces
                    // it and StopSFX ends it.
                    _audioSFX.loop = true;
                    _audioSFX.clip = _clip;
                    _audioSFX.Play();
                }
                else
                {
                    // A one-shot plays over the source's clip and leaves its loop as it is.
                    _audioSFX.PlayOneShot(_clip);
                }

                break;
            }
        }
    }

    /// <summary>
    /// 이 함수는 게임에 최초 진입할 때, 딱 한번만 호출된다.
    /// </summary>
    public static SoundManager it
    {
        get
        {
            // The three sources are created before LoadSounds because it sets their volumes
            // straight away.
            if (_instance == null)
            {
                _instance = Common.CreateSingleton<SoundManager>("(Singleton)SoundManager");
                _audioBGM = _instance.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                _audioSFX = _instance.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                _audioVoice = _instance.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;

                _instance.LoadSounds();
            }

            return _instance;
        }
    }
}
