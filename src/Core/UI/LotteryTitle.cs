/*
 * Drives the chasing lights around the draw title. It uses 26 dots, each with an on and an off
 * image under ImgTitle. Awake collects the images. OnEnable seeds alternating states, starts the
 * timer and does one flip at once. Each later flip inverts every dot, so the lit and unlit dots
 * swap places every aniInterval, which gives the chasing effect.
 */
using Core.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class LotteryTitle : MonoBehaviour
    {
        private List<bool> m_LightStates = new List<bool>();
        private List<Image> m_LightOnImgs = new List<Image>();
        private List<Image> m_LightOffImgs = new List<Image>();
        public float aniInterval = 0.2f;
        /// <summary>
        /// The loops build child names from 1 to this number, so the hierarchy must contain
        /// GoDotItem1 through GoDotItem26.
        /// </summary>
        private const int DOT_IMG_NUM = 26;

        private void InitTrans()
        {
            for (var i = 1; i <= DOT_IMG_NUM; i++)
            {
                m_LightOnImgs.Add(transform.Find($"ImgTitle/GoDotItem{i}/ImgOn").GetComponent<Image>());
                m_LightOffImgs.Add(transform.Find($"ImgTitle/GoDotItem{i}/ImgOff").GetComponent<Image>());
            }
        }
        private void InitData()
        {
            m_LightStates.Clear();
            for (var i = 1; i <= DOT_IMG_NUM; i++)
            {
                // Odd-numbered dots start lit and even-numbered dots start dark, which gives the
                // alternating pattern.
                m_LightStates.Add(i % 2 == 1);
            }
        }

        private void Awake()
        {
            InitTrans();
        }

        private void OnEnable()
        {
            InitData();
            StartAniTimer();
            // The immediate flip means that on the first enable the even-numbered dots are lit
            // first.
            UpdState();
        }

        private void Update()
        {
            if (m_AniTimer != null)
            {
                // The timer is only created in OnEnable, so nothing ticks before the object is
                // first enabled.
                m_AniTimer.Tick(Time.deltaTime);
            }
        }
        private Timer m_AniTimer;
        private float m_AniLeftTime;
        private void OnAniTimerUpd()
        {
            // The flip happens once the frame times add up to aniInterval. For example, 0.2
            // seconds of 0.05-second frames means a flip every fourth callback.
            m_AniLeftTime -= Time.deltaTime;
            if (m_AniLeftTime <= 0f)
            {
                UpdState();
                m_AniLeftTime = aniInterval;
            }
        }
        private void StartAniTimer()
        {
            m_AniLeftTime = aniInterval;
            if (m_AniTimer == null)
            {
                m_AniTimer = new Timer(aniInterval, OnAniTimerUpd);
            }
            else
            {
                ResetAniTimer();
            }
        }
        private void ResetAniTimer()
        {
            if (m_AniTimer != null)
            {
                m_AniTimer.Reset();
            }
        }

        private void UpdState()
        {
            for (var i = 0; i < m_LightStates.Count; i++)
            {
                m_LightStates[i] = !m_LightStates[i];
            }
            UpdImg();
        }

        private void UpdImg()
        {
            bool OnShow = false;
            for (var i = 0; i < m_LightOnImgs.Count; i++)
            {
                OnShow = m_LightStates[i];
                // Each dot always shows exactly one of its two images.
                m_LightOnImgs[i].gameObject.SetActive(OnShow);
                m_LightOffImgs[i].gameObject.SetActive(!OnShow);
            }
        }
    }
}
