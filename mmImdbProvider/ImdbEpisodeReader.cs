/*
 * Fetches a series' episodes page and merges the parsed episodes into the Movie's Episodes
 * collection in place. New episodes are announced through OnProgress and then added, while known
 * ones get their title and air date updated. Local episodes no longer on the page are removed.
 * OnFinished then receives the same Movie instance, or null after a reported exception, and any
 * changes made before the failure remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mmCore.Common;
using mmCore.Classes;
using System.Text.RegularExpressions;
using System.Web;

namespace mmImdbProvider
{
    public class ImdbEpisodeReader
    {
        #region Events
        private Action<Movie> m_onFinished;
        public event Action<Movie> OnFinished
        {
            add { m_onFinished += value; }
            remove { m_onFinished -= value; }
        }

        /// <summary>
        /// Raised once for each newly found episode, before it is added to the collection.
        /// </summary>
        private Action<Movie, Episode> m_onProgress;
        public event Action<Movie, Episode> OnProgress
        {
            add { m_onProgress += value; }
            remove { m_onProgress -= value; }
        }
        #endregion

        #region Reading

        public bool Read(Movie movie)
        {

            if (movie == null || string.IsNullOrEmpty(movie.Id))
                return false;

            // The Movie is passed to Fetch so the handler updates that same instance.
            WebFetch wf = new WebFetch(MovieUtils.GetEpisodesUrl(movie.Id));
            wf.OnFinished += wf_OnFinished;
            wf.Fetch(movie);
            return true;
        }

        void wf_OnFinished(object sender, FetchEventArgs e)
        {
            Movie m = e.Data as Movie;
            if (m == null) return;

            // The collection is created before parsing so that adds and lookups never hit null.
            if (m.Episodes == null)
                m.Episodes = new SObservableCollection<Episode>();   

            try
            {
                // Groups: 1 season, 2 episode number, 3 title link text, 4 air date text. Only
                // seven-digit title ids match.
                Regex rgx = new Regex(@"<h3>Season ([\d]*?), Episode ([\d]*?): <a href=""/title/tt\d{7}/"">([\d\D]*?)</a></h3><span class=""less-emphasis"">Original Air Date&mdash;<strong>([\d\D]*?)</strong>", RegexOptions.Multiline);
                Match ma = rgx.Match(e.Result);
                List<Episode> loaded = new List<Episode>(); //holds the changed and unchanged episodes
                while (ma.Success)
                {
                    // An empty season or episode capture makes int.Parse throw, which ends the
                    // merge in the catch block.
                    Episode ep = new Episode()
                    {
                        Season = int.Parse(ma.Groups[1].Value),
                        EpisodeNo = int.Parse(ma.Groups[2].Value),
                        Title = HttpUtility.HtmlDecode(ma.Groups[3].Value)
                    };
                    DateTime date;
                    // Date text that cannot be parsed becomes DateTime.MinValue instead of failing
                    // the episode.
                    ep.AirDate = DateTime.TryParse(ma.Groups[4].Value, out date) ? date : DateTime.MinValue;
                    loaded.Add(ep);
                    // Local episodes are matched by season and episode number only. The lazy query
                    // is re-run by Count and First over a snapshot.
                    var localEpisode = from i in m.Episodes.ToList() where i.EpisodeNo == ep.EpisodeNo && i.Season == ep.Season select i;

                    if (localEpisode.Count() == 0) //non existent episode --> set it
                    {
                        if (m_onProgress != null)
                            m_onProgress(m, ep);
                        m.Episodes.Add(ep);
                    }
                    else if (hasChanged(localEpisode.First(), ep))
                    {
                        // The existing object is changed in place rather than replaced, so
                        // references held by bindings stay valid.
                        Episode localToChange = localEpisode.First();
                        localToChange.AirDate = ep.AirDate;
                        localToChange.Title = ep.Title;
                    }
                    ma = ma.NextMatch();
                }

                //remove not anymore existent episodes
                List<Episode> toRemove = (from oep in m.Episodes
                                         where
                                             (from nep in loaded where nep.Season == oep.Season && nep.EpisodeNo == oep.EpisodeNo && nep.Title == oep.Title select nep).Count () == 0
                                         select oep).ToList();
                // toRemove is built with ToList, so the collection is not changed while the query
                // enumerates it. If a local S1E5 is missing from the page, it is removed here.
                foreach (Episode ep in toRemove)
                    m.Episodes.Remove(ep);                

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

        private static bool hasChanged(Episode original, Episode newEp)
        {
            // Two unparsed dates are both MinValue and count as equal.
            return original.Title != newEp.Title || original.AirDate != newEp.AirDate;
        }
        #endregion
    }
}
