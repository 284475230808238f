/*
 * Hears the download progress of an app that a rewarded ad advertises; it only logs it.
 */
using ByteDance.Union;
using UnityEngine;

namespace GameAd
{
    sealed class AppDownloadListener : IAppDownloadListener
    {
        private GameAdManager m_Manager;

        public AppDownloadListener(GameAdManager manager)
        {
            m_Manager = manager;
        }

        /// <summary>
        /// No download has started yet, so there is nothing to log.
        /// </summary>
        public void OnIdle() { }

        public void OnDownloadActive(long totalBytes, long currBytes, string fileName, string appName)
        {
            // Logs progress in bytes, e.g. "ad download X: 512/2048", with one line per progress
            // callback.
            Debug.Log("ad download " + appName + ": " + currBytes + "/" + totalBytes);
        }

        public void OnDownloadPaused(long totalBytes, long currBytes, string fileName, string appName)
        {
            Debug.Log("ad download paused: " + appName);
        }

        public void OnDownloadFailed(long totalBytes, long currBytes, string fileName, string appName)
        {
            // Logged as an error so it stands out in the console; nothing here retries the
            // download.
            Debug.LogError("ad download failed: " + appName);
        }

        /// <summary>
        /// At completion only the total size is passed, with no current byte count.
        /// </summary>
        public void OnDownloadFinished(long totalBytes, string fileName, string appName)
        {
            Debug.Log("ad download finished: " + appName);
        }

        public void OnInstalled(string fileName, string appName)
        {
            Debug.Log("ad app installed: " + appName);
        }
    }
}
