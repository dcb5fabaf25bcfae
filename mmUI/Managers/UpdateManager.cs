/*
 * Checks the project web page for a newer release. CheckUpdates starts a fetch. The completion
 * handler pulls the current release version out of the HTML and raises OnUpdateAvailable when it
 * differs from the running version.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using mmCore.Common;

namespace mmUI.Managers
{
    public class UpdateManager
    {
        static string _mLatestVersion = Config.AppVersion;

        public static string LatestVersion
        {
            get { return _mLatestVersion; }
        }

        public const string WebUrl = "http://mmanager.codeplex.com/";

        public static event Action<string> OnUpdateAvailable;

        public static void CheckUpdates()
        {
            WebFetch wf = new WebFetch(WebUrl);
            wf.OnFinished += wf_OnFinished;
            wf.Fetch();
        }

        static void wf_OnFinished(object sender, FetchEventArgs e)
        {
            // Group 1 is the release name and group 2 the digits.digits version after the space;
            // [\d\D] lets the lazy gaps span line breaks.
            var regex = new Regex("<div class=\"ActivityLabel\">Current</div></td>[\\d\\D]*?<td id=\"ReleaseName\" class=\"ActivityData\">([\\d\\D]*?) ([\\d]*?\\.[\\d]*?)</td>",
                RegexOptions.Multiline);
            var match = regex.Match(e.Result);
            if (!match.Success)
                return;

            _mLatestVersion = match.Groups[2].Value;

            if (_mLatestVersion != Config.AppVersion && OnUpdateAvailable != null)
                OnUpdateAvailable(_mLatestVersion);
        }
    }
}
