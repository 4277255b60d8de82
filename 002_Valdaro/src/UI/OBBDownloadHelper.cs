using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.UI
{
    /// <summary>
    /// On the splash screen: when a Google Play OBB downloader sits beside this component and the
    /// main expansion file is missing, starts its download and reports the outcome. Builds without
    /// a downloader ship everything in the package and do nothing here.
    /// </summary>
    public class OBBDownloadHelper : MonoBehaviour
    {
        [UsedImplicitly, SerializeField]
        private string _publicKey;

        [UsedImplicitly]
        private void Start()
        {
            var downloader = GetComponent<IGooglePlayObbDownloader>();
            if (downloader == null)
            {
                return;
            }

            if (downloader.GetExpansionFilePath() == null)
            {
                Extensions.GetAnalyticsManager(this).ReportObbDownload("NoExternalStorage");
                return;
            }

            if (downloader.GetMainOBBPath() != null)
            {
                Extensions.GetAnalyticsManager(this).ReportObbDownload("Present");
                return;
            }

            downloader.PublicKey = _publicKey;
            downloader.FetchOBB();
            Extensions.GetAnalyticsManager(this).ReportObbDownload("Fetching");
        }
    }
}
