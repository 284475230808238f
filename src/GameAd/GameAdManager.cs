/*
 * Loads and shows Pangle rewarded video ads and reports ad events through HttpManager.SendBuryReq.
 * The first access to instance runs Init, which records the screen size and starts SDK
 * initialization; the init callback then loads the first ad. A load builds an ad slot and hands a
 * RewardVideoAdListener to the SDK, which stores the loaded ad in rewardAd and attaches a
 * RewardAdInteractionListener. That listener reports completed or skipped views, raises onAdClose
 * and reloads a fresh ad when the shown one closes, so rewardAd cycles through loaded, shown and
 * replaced.
 */
using System;
using System.Collections.Generic;
using Http;
using UnityEngine;
using ByteDance.Union;
using Core.Utilities;
using PangleBase;

namespace GameAd
{
    public class GameAdManager
    {
        public const string APP_ID = "YOUR_APP_ID";

        public const string REWARD_AD_SLOT_ID = "YOUR_REWARD_AD_SLOT_ID";

        /// <summary>
        /// Defaults only; Init overwrites both with the real screen size before any slot is built,
        /// and they become the accepted image size.
        /// </summary>
        private int m_DesignWidth = 1080;
        private int m_DesignHeight = 1920;

        private AdNative adNative;
        /// <summary>
        /// Set only by the load listener, so it stays null until the SDK finishes loading;
        /// ShowRewardAd treats null as not loaded yet.
        /// </summary>
        public RewardVideoAd rewardAd;

        /// <summary>
        /// Raised through SaftlyCallAdClosed after a video is completed or skipped, not on the SDK
        /// close callback.
        /// </summary>
        public event Action onAdClose;

        static private GameAdManager m_instance;
        /// <summary>
        /// Init runs right after creation, so the SDK starts on first access. The init callback
        /// reads instance again and finds m_instance already set, so it does not create a second
        /// instance.
        /// </summary>
        static public GameAdManager instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new GameAdManager();
                    m_instance.Init();
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Creates the native loader once but requests permissions on every access, which means on
        /// every ad load.
        /// </summary>
        private AdNative AdNative
        {
            get
            {
                if (adNative == null)
                    adNative = SDK.CreateAdNative();
                SDK.RequestPermissionIfNecessary();
                return adNative;
            }
        }

        public string GetUserId()
        {
            return DataMgr.instance.userId;
        }

        /// <summary>
        /// Wraps one show_ad event with the given ad type, such as reward_ad, in a one-element
        /// list; SendBuryReq adds the common player fields.
        /// </summary>
        public void AddAdBury(string adType)
        {
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            paramDic.Add("type", "show_ad");
            Dictionary<string, string> dataParam = new Dictionary<string, string>();
            dataParam.Add("ad_type", adType);
            paramDic.Add("data", dataParam);

            List<object> list = new List<object>();
            list.Add(paramDic);

            HttpManager.instance.SendBuryReq(list);
        }

        /// <summary>
        /// Runs when SDK initialization finishes and loads the first ad whether success is true or
        /// false.
        /// </summary>
        static void callbackmethod(bool success, string message)
        {
            Debug.Log("`````````````````初始化``````" + success + "-----" + message);
            instance.LoadRewardAd();
        }

        private void Init()
        {
            m_DesignWidth = Screen.width;
            m_DesignHeight = Screen.height;

            Pangle.InitializeSDK(callbackmethod);
        }

        int getScreenOrientationConfig()
        {
            return 1;
        }

        /// <summary>
        /// Disposes any ad already held, so only one loaded ad is kept. rewardAd stays null until
        /// RewardVideoAdListener.OnRewardVideoAdLoad stores the new ad.
        /// </summary>
        public void LoadRewardAd()
        {
            if (rewardAd != null)
            {
                rewardAd.Dispose();
                rewardAd = null;
            }

            string codeId = REWARD_AD_SLOT_ID;

            if (getScreenOrientationConfig() == 1)
            {
                codeId = REWARD_AD_SLOT_ID;
            }

            var userId = GetUserId();
            var adSlot = new AdSlot.Builder()
                .SetCodeId(codeId)
                .SetSupportDeepLink(true)
                .SetImageAcceptedSize(m_DesignWidth, m_DesignHeight)
                .SetUserID(userId)
                .SetMediaExtra("media_extra")
                .SetOrientation(AdOrientation.Horizontal)
                .Build();

            // The load is asynchronous: the ad arrives through the listener, not as a return
            // value.
            AdNative.LoadRewardVideoAd(adSlot, new RewardVideoAdListener(this));
        }

        /// <summary>
        /// If nothing is loaded yet, the call only starts a load and returns, so the caller must
        /// call again once the ad has arrived. The show_ad event is sent only when an ad is
        /// actually shown.
        /// </summary>
        public void ShowRewardAd()
        {
            if (rewardAd == null)
            {
                Debug.LogError("请先加载广告");
                LoadRewardAd();
                return;
            }
            rewardAd.ShowRewardVideoAd();
            AddAdBury("reward_ad");
        }

        /// <summary>
        /// Builds the same slot and uses the same listener as LoadRewardAd.
        /// </summary>
        public void LoadExpressRewardAd()
        {
            if (rewardAd != null)
            {
                rewardAd.Dispose();
                rewardAd = null;
            }

            string codeId = REWARD_AD_SLOT_ID;

            if (getScreenOrientationConfig() == 1)
            {
                codeId = REWARD_AD_SLOT_ID;
            }

            var userId = GetUserId();
            var adSlot = new AdSlot.Builder()
                .SetCodeId(codeId)
                .SetSupportDeepLink(true)
                .SetImageAcceptedSize(m_DesignWidth, m_DesignHeight)
                .SetUserID(userId)
                .SetMediaExtra("media_extra")
                .SetOrientation(AdOrientation.Horizontal)
                .Build();

            AdNative.LoadRewardVideoAd(adSlot, new RewardVideoAdListener(this));
        }

        /// <summary>
        /// Unlike ShowRewardAd, it sends no show_ad event.
        /// </summary>
        public void ShowExpressRewardAd()
        {
            if (rewardAd == null)
            {
                Debug.LogError("请先加载广告");
                LoadRewardAd();
                return;
            }
            rewardAd.ShowRewardVideoAd();
        }

        /// <summary>
        /// Checks for subscribers first, so the call does nothing when no handler is registered.
        /// </summary>
        public void SaftlyCallAdClosed()
        {
            if (onAdClose != null)
                onAdClose();
        }
    }

    /// <summary>
    /// Handles loaded ads the same way as RewardVideoAdListener and differs only in the message it
    /// logs when a video is cached.
    /// </summary>
    sealed class ExpressRewardVideoAdListener : IRewardVideoAdListener
    {
        private GameAdManager m_Manager;
        public ExpressRewardVideoAdListener(GameAdManager manager)
        {
            m_Manager = manager;
        }

        public void OnError(int code, string message)
        {
            Debug.LogError("OnRewardError: " + message);
        }

        public void OnRewardVideoAdLoad(RewardVideoAd ad)
        {
            Debug.Log("OnRewardVideoAdLoad");
            ad.SetRewardAdInteractionListener(new RewardAdInteractionListener(m_Manager));
            ad.SetDownloadListener(new AppDownloadListener(m_Manager));
            m_Manager.rewardAd = ad;
        }

        public void OnExpressRewardVideoAdLoad(ExpressRewardVideoAd ad)
        {
        }

        public void OnRewardVideoCached()
        {
            Debug.Log("OnExpressRewardVideoCached");
        }
    }

    sealed class RewardVideoAdListener : IRewardVideoAdListener
    {
        private GameAdManager m_Manager;
        public RewardVideoAdListener(GameAdManager manager)
        {
            m_Manager = manager;
        }
        public void OnError(int code, string message)
        {
            Debug.LogError("OnRewardError: " + message);
        }

        /// <summary>
        /// The interaction and download listeners are attached before the ad is given to the
        /// manager, so they are already in place once ShowRewardAd can see it. An ad that an
        /// earlier load left in place is disposed, as LoadRewardAd does.
        /// </summary>
        public void OnRewardVideoAdLoad(RewardVideoAd ad)
        {
            Debug.Log("OnRewardVideoAdLoad");
            ad.SetRewardAdInteractionListener(new RewardAdInteractionListener(m_Manager));
            ad.SetDownloadListener(new AppDownloadListener(m_Manager));
            if (m_Manager.rewardAd != null)
            {
                m_Manager.rewardAd.Dispose();
            }
            m_Manager.rewardAd = ad;
        }

        /// <summary>
        /// Express ads are ignored here and never reach rewardAd.
        /// </summary>
        public void OnExpressRewardVideoAdLoad(ExpressRewardVideoAd ad)
        {
        }

        public void OnRewardVideoCached()
        {
            Debug.Log("OnRewardVideoCached");
        }
    }

    sealed class RewardAdInteractionListener : IRewardAdInteractionListener
    {
        private GameAdManager m_Manager;
        public RewardAdInteractionListener(GameAdManager m_Manager)
        {
            this.m_Manager = m_Manager;
        }

        public void OnAdShow()
        {
            Debug.Log("rewardVideoAd show");
        }

        public void OnAdVideoBarClick()
        {
            Debug.Log("rewardVideoAd bar click");
        }

        /// <summary>
        /// Loads the next ad after every close, and LoadRewardAd disposes the closed ad first. No
        /// event is raised here, because completion or skip has already raised onAdClose.
        /// </summary>
        public void OnAdClose()
        {
            Debug.Log("rewardVideoAd close");
            if (m_Manager.rewardAd != null)
                m_Manager.LoadRewardAd();
        }

        /// <summary>
        /// A skip sends is_completed 0 and still raises onAdClose, so subscribers get both outcomes
        /// through the same event.
        /// </summary>
        public void OnVideoSkip()
        {
            Debug.Log("rewardVideoAd skip");
            AddAdBury(false);
            m_Manager.SaftlyCallAdClosed();
        }

        public void OnVideoComplete()
        {
            Debug.Log("rewardVideoAd complete");
            AddAdBury(true);
            m_Manager.SaftlyCallAdClosed();
        }

        public void OnVideoError()
        {
            Debug.LogError("rewardVideoAd error");
        }

        public void OnRewardVerify(bool rewardVerify, int rewardAmount, string rewardName)
        {
            Debug.Log("rewardVideoAd verify:" + rewardVerify + " amount:" + rewardAmount + " name:" + rewardName);
        }

        /// <summary>
        /// Sends {type: show_ad_result, data: {is_completed: n}}; a completed video gives n = 1 and
        /// a skipped one gives n = 0.
        /// </summary>
        public void AddAdBury(bool isCompleted)
        {
            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            paramDic.Add("type", "show_ad_result");
            Dictionary<string, int> dataParam = new Dictionary<string, int>();
            int isCompletedInt = isCompleted ? 1 : 0;
            dataParam.Add("is_completed", isCompletedInt);
            paramDic.Add("data", dataParam);
            List<object> list = new List<object>();
            list.Add(paramDic);
            HttpManager.instance.SendBuryReq(list);
        }
    }
}
