// Ad SDK stand-in (not the ad SDK; ads are not rebuilt): initialisation calls back, a load hands a
// rewarded ad to the listener, and showing it calls the interaction listener as a real view would
// (show, then complete or skip, then close). RewardVideoAd.viewOutcome (or AD_VIEW=skip) picks
// whether views complete (the default) or are skipped.
using System;
using UnityEngine;

namespace PangleBase
{
    public static class Pangle
    {
        public delegate void PangleInitializeCallBack(bool success, string message);
        /// <summary>
        /// Always reports success on a later frame, whereas the SDK's callback can report a failed
        /// initialisation with success false.
        /// </summary>
        public static void InitializeSDK(PangleInitializeCallBack callback) => Runtime.Post(() => callback(true, "stand-in ready"));
    }
}

namespace ByteDance.Union
{
    public enum AdOrientation { Vertical = 1, Horizontal = 2 }

    public sealed class AdSlot
    {
        public string CodeId { get; private set; }
        public string UserId { get; private set; }
        public sealed class Builder
        {
            readonly AdSlot slot = new AdSlot();
            public Builder SetCodeId(string id) { slot.CodeId = id; return this; }
            public Builder SetSupportDeepLink(bool b) => this;
            public Builder SetImageAcceptedSize(int w, int h) => this;
            public Builder SetUserID(string id) { slot.UserId = id; return this; }
            public Builder SetMediaExtra(string s) => this;
            public Builder SetOrientation(AdOrientation o) => this;
            public AdSlot Build() => slot;
        }
    }

    public interface IRewardVideoAdListener
    {
        void OnError(int code, string message);
        void OnRewardVideoAdLoad(RewardVideoAd ad);
        void OnExpressRewardVideoAdLoad(ExpressRewardVideoAd ad);
        void OnRewardVideoCached();
    }
    public interface IRewardAdInteractionListener
    {
        void OnAdShow();
        void OnAdVideoBarClick();
        void OnAdClose();
        void OnVideoSkip();
        void OnVideoComplete();
        void OnVideoError();
        void OnRewardVerify(bool rewardVerify, int rewardAmount, string rewardName);
    }
    public interface IAppDownloadListener
    {
        void OnIdle();
        void OnDownloadActive(long totalBytes, long currBytes, string fileName, string appName);
        void OnDownloadPaused(long totalBytes, long currBytes, string fileName, string appName);
        void OnDownloadFailed(long totalBytes, long currBytes, string fileName, string appName);
        void OnDownloadFinished(long totalBytes, string fileName, string appName);
        void OnInstalled(string fileName, string appName);
    }

    public enum ViewOutcome { Complete, Skip }

    public class RewardVideoAd : IDisposable
    {
        /// <summary>How a shown view ends; AD_VIEW=skip in the environment makes views skipped.</summary>
        public static ViewOutcome viewOutcome = Environment.GetEnvironmentVariable("AD_VIEW") == "skip" ? ViewOutcome.Skip : ViewOutcome.Complete;
        IRewardAdInteractionListener listener;
        public bool disposed;
        public void SetRewardAdInteractionListener(IRewardAdInteractionListener l) => listener = l;
        public void SetDownloadListener(IAppDownloadListener l) { }
        public void ShowRewardVideoAd()
        {
            var l = listener;
            l?.OnAdShow();
            Runtime.Post(() =>
            {
                if (viewOutcome == ViewOutcome.Complete) { l?.OnVideoComplete(); l?.OnRewardVerify(true, 1, "reward"); }
                else l?.OnVideoSkip();
                l?.OnAdClose();
            });
        }
        public void Dispose() => disposed = true;
    }
    public class ExpressRewardVideoAd : RewardVideoAd { }

    public class AdNative
    {
        /// <summary>
        /// A load here always succeeds on a later frame with a plain RewardVideoAd, so OnError and
        /// OnExpressRewardVideoAdLoad are never called; the SDK reports a failed load through
        /// OnError.
        /// </summary>
        public void LoadRewardVideoAd(AdSlot slot, IRewardVideoAdListener listener) =>
            Runtime.Post(() => { listener.OnRewardVideoAdLoad(new RewardVideoAd()); listener.OnRewardVideoCached(); });
    }

    public static class SDK
    {
        public static AdNative CreateAdNative() => new AdNative();
        public static void RequestPermissionIfNecessary() { }
    }
}
