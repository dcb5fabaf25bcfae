/*
 * Fetches the title page for a search result and builds a Movie from its title, Id, cover image
 * URL and highest season number. Read starts one fetch per call, and wf_OnFinished parses the page
 * and passes the Movie to OnFinished subscribers. A missing page gives null, and so does any
 * exception, which is first reported to ExceptionManager. If the fetched data is not a
 * SearchMovieResult, the handler returns without raising anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmCore.Classes;
using mmCore.Common;
using System.Text.RegularExpressions;
using System.Web;

namespace mmImdbProvider
{
    public class ImdbDetails
    {
        #region Events

        /// <summary>
        /// Backing delegate for OnFinished, so the handler can check it for null and invoke it
        /// directly.
        /// </summary>
        private Action<Movie> m_onFinished;
        public event Action<Movie> OnFinished
        {
            add { m_onFinished += value; }
            remove { m_onFinished -= value; }
        }
        #endregion

        #region Reading

        /// <summary>
        /// Starts reading the details of the given search result
        /// </summary>
        /// <param name="movie"></param>
        /// <returns></returns>
        public bool Read(SearchMovieResult movie)
        {
            // An empty Id never starts a fetch.
            if (movie == null || string.IsNullOrEmpty(movie.Id))
                return false;

            // Each call creates its own WebFetch and passes the search result to Fetch, where the
            // handler reads it back from e.Data.
            WebFetch wf = new WebFetch(MovieUtils.GetMovieUrl(movie.Id));
            wf.OnFinished += wf_OnFinished;
            wf.Fetch(movie);
            return true;
        }

        void wf_OnFinished(object sender, FetchEventArgs e)
        {
            SearchMovieResult item = e.Data as SearchMovieResult;
            if (item == null) return;

            // A season link whose text is empty still matches the pattern, and int.Parse("") then
            // throws, so subscribers get null. For link texts 1, 2 and 3 the SeasonCount is 3.
            try
            {
                // A page that could not be fetched is empty and gives no movie; a fetched page
                // without season links gives a series with no seasons yet.
                Movie m = string.IsNullOrEmpty(e.Result) ? null : new Movie()
                {
                    Title = item.Title,
                    Id = item.Id,
                    CoverWeb = Match("id=\"img_primary\">[\\n\\r\\s]*?<a[\\s]*?onclick[\\d\\D]*?href=\"[\\d\\D]*?<img src=\"([\\d\\D]*?)\"", e.Result),
                    SeasonCount = MatchAll("<a href=\"episodes#season-[\\d]*?\">([\\d]*?)</a>", e.Result).Select(k => int.Parse(k)).DefaultIfEmpty(0).Max(),
                    Season = 1
                };
                            
                if (m_onFinished != null)
                    m_onFinished(m);
            }
            catch (Exception exc)
            {
                ExceptionManager.ReportError(exc);
                if (m_onFinished != null)
                    m_onFinished(null);
            }
        }

        /// <summary>
        /// Returns capture group 1, or an empty string when nothing matches, because a failed Match
        /// has empty groups.
        /// </summary>
        private static string Match(string regex, string html)
        {
            Regex descRegex = new Regex(regex);
            return descRegex.Match(html).Groups[1].Value;
        }

        private static IEnumerable<string> MatchAll(string regex, string html, int i = 1)
        {
            // Collects group i of every match into a list, so the pattern runs once.
            return (new Regex(regex, RegexOptions.Multiline)).Matches(html).Cast<Match>().Select(m => m.Groups[i].Value).ToList();
        }

        #endregion
    }
}
