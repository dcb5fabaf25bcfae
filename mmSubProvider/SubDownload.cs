/*
 * Looks up the download address of one episode's subtitle, using one or two chained web fetches.
 * SubtitleAvailable stores the episode number in a field and fetches the season page.
 * OnMovieDetailsFinished finds that episode's row with an English flag link. A link that already
 * names a subtitle is turned straight into a download URL. Any other link is fetched as an episode
 * page, and wf_OnFinished picks its most downloaded entry. Results and handled failures both go
 * out through OnSubtitleAvailable, with an empty string meaning nothing was found.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using mmCore;
using mmCore.Common;

namespace mmSubProvider
{
    public class SubDownload
    {
        public event Action<SubSearchResult, String> OnSubtitleAvailable; 
        /// <summary>
        /// Carries the requested episode from SubtitleAvailable to the OnMovieDetailsFinished
        /// callback, which reads the value stored last.
        /// </summary>
        private int _mEpisode;

        public void SubtitleAvailable(SubSearchResult movie, int season, int episode)
        {
            WebFetch wf = new WebFetch(SubUtils.GetMovieUrl(movie.Id, season));
           
            wf.OnFinished += OnMovieDetailsFinished;


            // Stored before the fetch starts so the value is already in place whenever the
            // callback runs.
            _mEpisode = episode;

            // The movie is handed to the fetch so it comes back as e.Data in the callback.
            wf.Fetch(movie);
        }

        private void OnMovieDetailsFinished(object sender, FetchEventArgs e)
        {
            var movie = e.Data as SubSearchResult;

            // A null movie is still reported, so a listener always hears back on this path.
            if (movie == null)
            {
                if (OnSubtitleAvailable != null) 
                    OnSubtitleAvailable(movie, string.Empty);
                return;
            }

            // For episode 3 this matches a row cell such as "<td>2x03</td>", then lazily the first
            // following nobr link with the English flag; group 1 is that href without ".html".
            string lRegex = String.Format("<td>[\\d]*?x{0}</td>[\\d\\D]*?<nobr><a href=\"([\\d\\D]*?).html\"><img src=\"images/flags/en.gif\"",
                                          SubUtils.AddZero(_mEpisode));

            try
            {
                Regex lSearchRegex = new Regex(lRegex, RegexOptions.Multiline);

                Match lRegexMatch = lSearchRegex.Match(e.Result);

                if (lRegexMatch.Success)
                {
                    var lEpisodeId = lRegexMatch.Groups[1].Value;

                    // it's matching episode's subid
                    if (lEpisodeId.Contains ("subtitle"))
                    {
                        // Drops the "subtitle-" prefix, for example "subtitle-4821" gives "4821".
                        var lSubId = lEpisodeId.Substring("subtitle-".Length);

                        if (OnSubtitleAvailable != null)
                            OnSubtitleAvailable(movie, SubUtils.GetSubtitleUrl(lSubId));

                        return;
                    }

                    // Any other link, such as an episode page, needs a second fetch to pick among
                    // its subtitles.
                    ProcessEpisodeSubtitles(movie, lEpisodeId);

                }
                else if (OnSubtitleAvailable != null)
                {
                    OnSubtitleAvailable(movie, string.Empty);
                }

            }
            catch (Exception exception)
            {
                // Regex or page errors are reported and still answered with an empty URL so the
                // caller is not left waiting.
                ExceptionManager.ReportError(exception);
                if (OnSubtitleAvailable != null)
                    OnSubtitleAvailable(movie, String.Empty);
            }
        }

        private void ProcessEpisodeSubtitles(SubSearchResult movie, string episodeId)
        {

            WebFetch wf = new WebFetch(String.Format("http://www.tvsubtitles.net/{0}.html", episodeId));
            wf.OnFinished += wf_OnFinished;
            wf.Fetch(movie);

           
        }

        void wf_OnFinished(object sender, FetchEventArgs e)
        {
            // Group 2 holds the whole download count shown in each entry; the entry with the
            // highest count is chosen.
            Regex lSearchRegex = new Regex("<a href=\"/subtitle-([\\d]*?).html[\\d\\D]*?(\\d+)</p></div></a>", RegexOptions.Multiline);

            Match lRegexMatch = lSearchRegex.Match(e.Result);
            // Counts must exceed 0 to be chosen; with a strict greater-than, ties keep the earlier
            // entry, so counts 120, 340, 340 pick the second entry.
            var mostd = 0;
            string mostdId = String.Empty;
            if (!lRegexMatch.Success)
            {
                if (OnSubtitleAvailable != null)
                    OnSubtitleAvailable(e.Data as SubSearchResult, string.Empty);
                return;
            }
            
            while (lRegexMatch.Success)
            {
                string subId = lRegexMatch.Groups[1].Value;

                var dled = int.Parse(lRegexMatch.Groups[2].Value);

                if (dled > mostd)
                {
                    mostd = dled;
                    mostdId = subId;

                }
                lRegexMatch = lRegexMatch.NextMatch();
            }

            if (OnSubtitleAvailable != null)
                OnSubtitleAvailable (e.Data as SubSearchResult, SubUtils.GetSubtitleUrl(mostdId));
        }

       
    }
}
