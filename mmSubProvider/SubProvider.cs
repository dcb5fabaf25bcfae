/*
 * Implements ISubProvider by chaining a show search with a subtitle lookup. FindSubtitle checks
 * its input, keeps title, season and episode in fields, starts the search and returns true at
 * once. ss_OnFound picks one show and passes it to SubDownload, whose result is forwarded through
 * OnFound as a URL or an empty string.
 */
using mmCore.Interfaces;
using System;
using System.Collections.Generic;
using mmCore;
using mmCore.Common;

namespace mmSubProvider
{
    public class SubProvider : ISubProvider
    {
        private int _mSeason;
        private int _mEp;
        public event Action<String> OnFound;

        String _mTitle;

        public bool FindSubtitle(string title, int season, int episode)
        {

            // Rejected input gets false and raises no event.
            if (String.IsNullOrEmpty(title) || season <= 0 || episode <= 0)
                return false;


            _mSeason = season;
            _mEp = episode;
            _mTitle = title;

            var ss = new SubSearch();
            ss.OnFound += ss_OnFound;
            ss.Search(title);



            return true;
        }

        void ss_OnFound(List<SubSearchResult> result)
        {
            SubSearchResult subresult = null;

            // A single result is used without comparing titles; otherwise the first
            // case-insensitive exact title match wins, and no match yields an empty string.
            if (result.Count != 1)
            {
                foreach (var r in result)
                {
                    if (r.Title.ToLower() == _mTitle.ToLower())
                    {
                        subresult = r;
                        break;
                    }
                }

                if (subresult == null)
                {
                    if (OnFound != null)
                        OnFound(String.Empty);

                    return;
                }

            }
            else
                subresult = result[0];

            var sd = new SubDownload();

            sd.OnSubtitleAvailable += sd_OnSubtitleAvailable;

            sd.SubtitleAvailable(subresult, _mSeason, _mEp);

        }

        void sd_OnSubtitleAvailable(SubSearchResult result, string url)
        {
            if (OnFound != null)
                OnFound (url);
        }
    }
}
