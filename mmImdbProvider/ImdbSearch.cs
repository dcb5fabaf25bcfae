/*
 * Searches IMDb for TV series by title and parses each result row of the returned page with one
 * regex. Every new hit is passed to OnSearchProgress as soon as it is parsed, and the full list
 * goes to OnFound when the page is done. After an exception, OnFound gets null instead and the
 * partial list is dropped, although its items were already sent as progress. Search returns false
 * for null or empty text without fetching.
 */
using System;
using System.Collections.Generic;
using mmCore.Interfaces;
using mmCore.Common;
using System.Text.RegularExpressions;
using System.Web;

namespace mmImdbProvider
{
    public class ImdbSearch : ISearchable<SearchMovieResult>
    {
        #region Events

        /// <summary>
        /// Receives the complete, possibly empty list, or null on failure.
        /// </summary>
        private Action<List<SearchMovieResult>> m_onFound;
        public event Action<List<SearchMovieResult>> OnFound
        {
            add { m_onFound += value; }
            remove { m_onFound -= value; }
        }

        private Action<SearchMovieResult> m_onSearchProgress;
        public event Action<SearchMovieResult> OnSearchProgress
        {
            add { m_onSearchProgress += value; }
            remove { m_onSearchProgress -= value; }
        }

        #endregion

        #region ISearchable<SearchMovieResult> Members

        public bool Search(string strSearch)
        {
            if (string.IsNullOrEmpty(strSearch))
                return false;

            WebFetch wf = new WebFetch(MovieUtils.GetSearchUrl(strSearch));
            wf.OnFinished += wf_OnFinished;
            wf.Fetch();
            return true;
        }

        void wf_OnFinished(object sender, FetchEventArgs e)
        {
            List<SearchMovieResult> content = new List<SearchMovieResult>();
            try
            {
                const string regexMovie = "<tr class=\"even detailed\">[\\d\\D]*?<img src=\"(http://ia.media-[\\d\\D]*?jpg)\"[\\d\\D]*?></a>[\\n\\r\\s]*?</td>[\\n\\r\\s]*?<td class=\"title\">[\\d\\D]*?<a href=\"/title/tt(\\d{7})/\">([\\D\\d]*?)</a>[\\d\\D]*?<span class=\"year_type\">\\(([\\d\\D]*?) [\\D\\d]*?\\)</span>";

                Regex rgx = new Regex(regexMovie, RegexOptions.Multiline);
                Match m = rgx.Match(e.Result);
                // Only adjacent rows with the same Id are skipped, so a duplicate
                // separated by another row is still reported.
                string previousId = string.Empty; //imdb seems to produce duplicates in the search results. Take care of this!
                while (m.Success)
                {
                    // The comparison is against the Id, so two different series with
                    // the same title in a row are both reported.
                    if (m.Groups[2].Value == previousId)
                    {
                        m = m.NextMatch();
                        continue;
                    }

                    previousId = m.Groups[2].Value;

                    SearchMovieResult smr = new SearchMovieResult()
                    {
                        CoverUrl = m.Groups[1].Value,
                        Id = m.Groups[2].Value,
                        Title = HttpUtility.HtmlDecode(m.Groups[3].Value),
                        Year = m.Groups[4].Value
                    };
                    // Progress is raised after the item is added, so the final list and the
                    // progress calls contain the same items.
                    content.Add(smr);
                    if (m_onSearchProgress != null)
                        m_onSearchProgress(smr);

                    m = m.NextMatch();
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.ReportError(exc);
                if (m_onFound != null)
                    m_onFound(null);
                // Returning here keeps OnFound from being raised a second time with the partial
                // list.
                return;
            }

            if (m_onFound != null)
                m_onFound(content);
        }
        #endregion
    }
}
