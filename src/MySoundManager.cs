/*
 * Lazily built singleton that plays music and effects from Resources. The first Insatnce access
 * creates a persistent GameObject holding one looping AudioSource for background music. Effect
 * sources are added to that object on demand and recycled through an idle list. Both play methods
 * check the DataMgr switches first. Effect recycling runs as a coroutine on GameManager, so that
 * singleton must exist before PlaySound is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TowerDefense.Game;
using Core.Utilities;
/// <summary>
/// 声音管理类
/// </summary>
public class MySoundManager
{
    private static MySoundManager m_Insatnce;
    /// <summary>
    /// The holder GameObject survives scene loads, so one manager and its sources serve the whole
    /// session.
    /// </summary>
    public static MySoundManager Insatnce
    {
        get
        {
            if (m_Insatnce == null)
            {
                m_Insatnce = new MySoundManager();
                m_Insatnce.asObj = new GameObject("SoundManger");
                //因为这个对象要继续使用 所以我们需要过场景不移除
                GameObject.DontDestroyOnLoad(m_Insatnce.asObj);
                //动态的添加一个音乐播放组件 专门用于播放背景音乐
                m_Insatnce.bgmAS = m_Insatnce.asObj.AddComponent<AudioSource>();
                m_Insatnce.bgmAS.loop = true;
                m_Insatnce.soundAS = new List<AudioSource>();
            }
            return m_Insatnce;
        }
    }
    private AudioSource bgmAS;
    private List<AudioSource> soundAS;
    private GameObject asObj;

    /// <summary>
    /// Marks whether background music counts as playing; PlayBGM relies on it to skip restarting
    /// the same track.
    /// </summary>
    private bool m_IsPlayingBgm = false;

    //播放背景音乐
    public void PlayBGM(string name)
    {
        // With music off it stops the current music and returns. Calling again with the same
        // clip name while the flag is set does nothing, so scenes can call it freely.
        if (!DataMgr.instance.musicOn)
        {
            stopBgm();
            return;
        }

        //如果已经存在一个背景音乐
        if (m_Insatnce.bgmAS.clip != null && m_Insatnce.bgmAS.clip.name == name && m_IsPlayingBgm)
            return;
        AudioClip ac = Resources.Load<AudioClip>("Music/BGM/"+name);
        if (ac == null)
        {
            Debug.LogError("无资源 Music/Sound/" + name);
            return;
        }
        m_Insatnce.bgmAS.clip = ac;
        m_Insatnce.bgmAS.Play();
        m_IsPlayingBgm = true;
    }

    public void stopBgm()
    {
        m_Insatnce.bgmAS.Stop();
        m_IsPlayingBgm = false;
    }

    /// <summary>
    /// Lets callers mark the music as stopped without stopping it, which forces the next PlayBGM to
    /// reload and restart the clip.
    /// </summary>
    public void SetIsPlayBGM(bool val)
    {
        m_IsPlayingBgm = val;
    }

    //播放音乐音效
    public void PlaySound(string name= "button", bool loop = false, float pitch= 1)
    {
        if (!DataMgr.instance.soundOn)
            return;

        AudioClip ac = Resources.Load<AudioClip>("Music/Sound/"+name);
        if (ac == null)
        {
            Debug.LogError("无资源 Music/Sound/" + name);
            return;
        }
        AudioSource asTemp;
        // soundAS holds only idle sources. One is taken from the front, or a new component is
        // added when none are idle, so the source count grows to the peak number of overlapping
        // effects.
        if (m_Insatnce.soundAS.Count <= 0)
            //动态的添加一个音频播放组件 专门用于播放音效
            asTemp = m_Insatnce.asObj.AddComponent<AudioSource>();
        else
        {
            //直接拿出0号位置去重复使用
            asTemp = m_Insatnce.soundAS[0];
            m_Insatnce.soundAS.RemoveAt(0);
        }
        asTemp.clip = ac;
        asTemp.loop = loop;
        asTemp.pitch = pitch;
        asTemp.Play();

        // The source rejoins the idle list once it has stopped playing, and no sooner than the
        // clip's length in seconds, measured in scaled time because WaitForSeconds follows
        // Time.timeScale. A looping source stays out until stopSoundLoop lets it end.
        Singleton<GameManager>.instance.StartCoroutine(RecoveryAS(ac.length, asTemp));
    }

    private IEnumerator RecoveryAS(float time, AudioSource asTemp)
    {
        yield return new WaitForSeconds(time);
        while (asTemp.isPlaying)
        {
            yield return null;
        }
        m_Insatnce.soundAS.Add(asTemp);
    }

    /// <summary>
    /// 停止播放所有循环音效
    /// </summary>
    /// <param name="name"></param>
    public void stopSoundLoop(string name)
    {
        // Every effect source is searched, also one still waiting in RecoveryAS. Clearing loop
        // lets a clip end after its current pass instead of cutting it off.
        foreach (AudioSource audio in m_Insatnce.asObj.GetComponents<AudioSource>())
        {
            if (audio != m_Insatnce.bgmAS && audio.clip.name == name) {
                audio.loop = false;
            }
        }
    }
}
