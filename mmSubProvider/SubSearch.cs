/*
 * Searches the site for shows matching a text and collects one result per show found. Search posts
 * the text as field "q", and OnSearchFinished fetches each listed show's season 1 page. The shared
 * counter _mSearchMoviesNum tracks fetches still running, and OnSubSearchFinished adds each parsed
 * result under a lock before decrementing it. OnSearchFinished polls every 200 ms until the
 * counter reaches zero, then raises OnFound with the whole list.
 */
using System;
using System.Collections.Generic;
using mmCore;
using mmCore.Common;
using mmCore.Interfaces;
using System.Text.RegularExpressions;
using System.Threading;

namespace mmSubProvider
{
    public class SubSearch : ISearchable<SubSearchResult>
    {
        public event Action<List<SubSearchResult>> OnFound;
        public event Action<SubSearchResult> OnSearchProgress;

        /// <summary>
        /// Number of show page fetches still outstanding, changed only through Interlocked.
        /// </summary>
        private int _mSearchMoviesNum;
        private List<SubSearchResult> _mSearchResult;

        public bool Search(string searchString)
        {

            if (string.IsNullOrEmpty(searchString))
                return false;
            

            // Reset per search so counts and results from an earlier search are not mixed in.
            _mSearchMoviesNum = 0;

            _mSearchResult = new List<SubSearchResult>();

            var lSearchUrl = SubUtils.MovieSearchUrl;

            List<Tuple<string, string>> tl = new List<Tuple<string, string>>();
            tl.Add(new Tuple<string, string>("q",searchString));
            WebFetch wf = new WebFetch(lSearchUrl, tl);

            

            wf.OnFinished += OnSearchFinished;
            wf.Fetch();

            return true;


        }

        void OnSearchFinished(object sender, FetchEventArgs e)
        {
            Regex lSearchRegex = new Regex("<a href=\"/tvshow-([\\d\\D]*?).html\">", RegexOptions.Multiline);

            Match lRegexMatch = lSearchRegex.Match(e.Result);
            while (lRegexMatch.Success)
            {
                string lMovieId = lRegexMatch.Groups[1].Value;
                WebFetch wf = new WebFetch(SubUtils.GetMovieUrl(lMovieId,1));
                wf.OnFinished += OnSubSearchFinished;
                // Incremented before Fetch so the counter already covers this fetch when its
                // callback decrements it.
                Interlocked.Increment(ref _mSearchMoviesNum);
                wf.Fetch(lMovieId);

                lRegexMatch = lRegexMatch.NextMatch();
            }


            // Blocks this callback's thread; a page with no show links skips the loop and reports
            // an empty list.
            while (_mSearchMoviesNum > 0)
                Thread.Sleep(200);

            if (OnFound != null)
                OnFound(_mSearchResult);
        }

        void OnSubSearchFinished(object sender, FetchEventArgs e)
        {

            // The first h2 is taken as the title, or an empty string if there is none.
            Regex lSearchRegex  = new Regex("<h2>([\\d\\D]*?)</h2>");

            var lRegexMatch = lSearchRegex.Match(e.Result);
            string title = String.Empty;
            if (lRegexMatch.Success)
                title = lRegexMatch.Groups[1].Value;

            // e.Data is the show id, so id 12 matches links like "tvshow-12-5.html"; the highest
            // number becomes SeasonCount, or 0 if none.
            string lSearchBySeason = String.Format("<a href=\"tvshow-{0}-([\\d]*?).html\">", e.Data);
            lSearchRegex = new Regex(lSearchBySeason);
            lRegexMatch = lSearchRegex.Match(e.Result);
            int mostSeason = 0;
            while(lRegexMatch.Success)
            {
                int season = Int32.Parse(lRegexMatch.Groups[1].Value);

                if (season > mostSeason)
                {
                    mostSeason = season;
                    
                }

                lRegexMatch = lRegexMatch.NextMatch();
            }
            var res = new SubSearchResult
            {
                Title = title, 
                SeasonCount = mostSeason, 
                Id = e.Data.ToString()
            };

            if (OnSearchProgress != null)
                OnSearchProgress(res);

            // List is not thread-safe, and several show callbacks may add at once.
            lock (_mSearchResult)
            {
                _mSearchResult.Add(res);
            }

            // Decremented last so the polling loop sees this result already in the list.
            Interlocked.Decrement(ref _mSearchMoviesNum);
        }
    }
}
