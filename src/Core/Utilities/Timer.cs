/*
 * Counts time handed to Tick. Once the set time has passed, every Tick calls the callback until
 * Reset starts the count again. TimeCtrl drives a timer differently: it fires once per start or
 * Reset (see TimeCtrl).
 */
using System;

namespace Core.Utilities
{
    public class Timer
    {
        readonly Action m_Callback;
        public float time { get; private set; }
        public float elapsed { get; private set; }
        /// <summary>Set when TimeCtrl has fired this timer since its last Reset.</summary>
        internal bool fired;

        public Timer(float time, Action callback)
        {
            this.time = time;
            m_Callback = callback;
        }

        public bool isDue => elapsed >= time;

        public void Tick(float deltaTime)
        {
            elapsed += deltaTime;
            if (isDue && m_Callback != null)
            {
                m_Callback();
            }
        }

        public void Reset()
        {
            elapsed = 0;
            fired = false;
        }
    }

    /// <summary>
    /// Ticks the timers started on it each Update; a started timer fires once, and again only after
    /// a Reset.
    /// </summary>
    public class TimeCtrl
    {
        readonly bool m_Unscaled;
        readonly System.Collections.Generic.List<Timer> m_Timers = new System.Collections.Generic.List<Timer>();

        /// <param name="unscaled">Tick with unscaled time instead of Time.deltaTime.</param>
        public TimeCtrl(bool unscaled)
        {
            m_Unscaled = unscaled;
        }

        public void StartTimer(Timer timer)
        {
            timer.Reset();
            if (!m_Timers.Contains(timer))
            {
                m_Timers.Add(timer);
            }
        }

        /// <summary>Stops ticking the timer until it is started again.</summary>
        public void StopTimer(Timer timer)
        {
            m_Timers.Remove(timer);
        }

        public void Update()
        {
            float delta = m_Unscaled ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime;
            foreach (var timer in m_Timers.ToArray())
            {
                if (timer.fired) continue;
                if (timer.elapsed + delta >= timer.time) timer.fired = true;
                timer.Tick(delta);
            }
        }
    }
}
