/*
 * Drives the web-facing jobs against the pages and bytes given to web.Page for each address:
 * series search, details and episode reading, subtitle lookup, downloads and the update check. The
 * jobs answer on worker threads through events. Await turns an event-style start into a blocking
 * wait of at most 15 seconds, and WaitFor polls a condition for files written in the background.
 * The last test registers no pages and checks that each job still finishes and reports its errors
 * through ExceptionManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using mmCore.Classes;
using mmCore.Common;
using mmImdbProvider;
using mmSubProvider;
using mmUI.Managers;
using Xunit;

namespace mmTests
{
    public class WebJobsTests
    {
        /// <summary>
        /// Placeholder {0} is the id used in both link and image, {1} the title as HTML, and {2}
        /// the year.
        /// </summary>
        const string LostRow = "<tr class=\"even detailed\"><td class=\"image\"><a href=\"/title/tt{0}/\"><img src=\"http://ia.media-imdb.com/images/{0}.jpg\" height=\"74\"></a>\n</td>\n" +
                               "<td class=\"title\"><a href=\"/title/tt{0}/\">{1}</a> <span class=\"year_type\">({2} TV Series)</span></td></tr>\n";

        /// <summary>
        /// Placeholder {0} is the season, {1} the episode number, {2} the title and {3} the air
        /// date text; Episodes formats one entry per string array.
        /// </summary>
        const string EpisodeEntry = "<h3>Season {0}, Episode {1}: <a href=\"/title/tt0000001/\">{2}</a></h3><span class=\"less-emphasis\">Original Air Date&mdash;<strong>{3}</strong></span>\n";

        static T Await<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            // TrySetResult ignores a second raise of the event instead of throwing, so a job that
            // answers twice does not break the test.
            start(value => done.TrySetResult(value));
            // Waits at most 15 seconds; Result is read only after the task completed.
            Assert.True(done.Task.Wait(15000), "timed out");
            return done.Task.Result;
        }

        static void WaitFor(Func<bool> condition)
        {
            // Tries 150 times, 100 ms apart, about 15 seconds in all.
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (IOException)
                {
                    // The file is still being written.
                }
                Thread.Sleep(100);
            }
            Assert.Fail("timed out");
        }

        static string Episodes(params string[][] entries)
        {
            return "<html><body>" + string.Concat(entries.Select(e => string.Format(EpisodeEntry, e))) + "</body></html>";
        }

        [Fact]
        public void SearchReportsEachSeriesOnceAndSavesItsThumbnail()
        {
            using (var web = new WebStandIn())
            {
                // Four rows: Lost twice with one id, then two Lost & Found rows with different
                // ids. The search must drop the repeated id, keep page order, and turn &amp; into
                // &.
                web.Page("www.imdb.com/search/title?title=lost&title_type=tv_series", "<table>" +
                    string.Format(LostRow, "0411008", "Lost", "2004") + string.Format(LostRow, "0411008", "Lost", "2004") +
                    string.Format(LostRow, "1429449", "Lost &amp; Found", "2009") + string.Format(LostRow, "1600001", "Lost &amp; Found", "2011") + "</table>");
                web.Page("ia.media-imdb.com/images/0411008.jpg", new byte[] { 1, 2, 3 });

                var search = new ImdbSearch();
                var progress = new List<SearchMovieResult>();
                search.OnSearchProgress += progress.Add;
                // OnFound is subscribed before Search starts, so an answer from the worker thread
                // cannot arrive unheard.
                var found = Await<List<SearchMovieResult>>(done => { search.OnFound += done; Assert.True(search.Search("lost")); });

                Assert.Equal(new[] { "0411008", "1429449", "1600001" }, found.Select(r => r.Id));
                Assert.Equal(new[] { "Lost", "Lost & Found", "Lost & Found" }, found.Select(r => r.Title));
                Assert.Equal(new[] { "2004", "2009", "2011" }, found.Select(r => r.Year));
                Assert.Equal("http://ia.media-imdb.com/images/0411008.jpg", found[0].CoverUrl);
                // Progress is raised once per result, in the same order as the final list.
                Assert.Equal(found, progress);
                // An empty search string is refused.
                Assert.False(new ImdbSearch().Search(""));

                // Registered only under the escaped form, with spaces as plus signs and & as %26,
                // so a single result proves the title was escaped.
                web.Page("www.imdb.com/search/title?title=Lost+%26+Found&title_type=tv_series", "<table>" + string.Format(LostRow, "1429449", "Lost &amp; Found", "2009") + "</table>");
                var andFound = new ImdbSearch();
                Assert.Equal(new[] { "1429449" }, Await<List<SearchMovieResult>>(done => { andFound.OnFound += done; andFound.Search("Lost & Found"); }).Select(r => r.Id));

                Config.CoverDir = "Covers";
                Config.PrepareFolders();
                var thumbnail = Path.Combine(Config.AppDir, Config.CoverDir, found[0].Id + "m.jpg");
                File.Delete(thumbnail);
                Utils.Download(found[0].CoverUrl, thumbnail);
                // Download returns before the file is written, so the test polls until the three
                // bytes are there.
                WaitFor(() => File.Exists(thumbnail) && File.ReadAllBytes(thumbnail).Length == 3);
            }
        }

        [Fact]
        public void AddingASeriesReadsItsDetailsAndEpisodes()
        {
            using (var web = new WebStandIn())
            {
                // The season links come out of order (1, 3, 2), and the expected SeasonCount 3 is
                // the highest. The cover is the image inside img_primary.
                web.Page("www.imdb.com/title/tt0411008/", "<td id=\"img_primary\">\n<a onclick=\"x\" href=\"/media/\"><img src=\"http://ia.media-imdb.com/images/cover.jpg\"></a></td>" +
                    "<a href=\"episodes#season-1\">1</a> <a href=\"episodes#season-3\">3</a> <a href=\"episodes#season-2\">2</a>");
                // A TBA air date must read as MinValue, and &amp; in a title as &.
                web.Page("www.imdb.com/title/tt0411008/episodes", Episodes(
                    new[] { "1", "1", "Pilot: Part 1", "22 September 2004" },
                    new[] { "3", "1", "A Tale of Two Cities &amp; More", "TBA" }));
                // A page with no season links gives SeasonCount 0.
                web.Page("www.imdb.com/title/tt0000002/", "<td id=\"img_primary\"></td>");

                var details = new ImdbDetails();
                var movie = Await<Movie>(done => { details.OnFinished += done; details.Read(new SearchMovieResult { Id = "0411008", Title = "Lost" }); });

                Assert.Equal("Lost", movie.Title);
                Assert.Equal("http://ia.media-imdb.com/images/cover.jpg", movie.CoverWeb);
                Assert.Equal(3, movie.SeasonCount);
                Assert.Equal(1, movie.Season);

                var reader = new ImdbEpisodeReader();
                var read = Await<Movie>(done => { reader.OnFinished += done; reader.Read(movie); });

                // The reader fills the same Movie object it was given.
                Assert.Same(movie, read);
                Assert.Equal(new[] { "1/1 Pilot: Part 1", "3/1 A Tale of Two Cities & More" }, movie.Episodes.Select(e => e.Season + "/" + e.EpisodeNo + " " + e.Title));
                Assert.Equal(new[] { new DateTime(2004, 9, 22), DateTime.MinValue }, movie.Episodes.Select(e => e.AirDate));

                var noSeasons = new ImdbDetails();
                Assert.Equal(0, Await<Movie>(done => { noSeasons.OnFinished += done; noSeasons.Read(new SearchMovieResult { Id = "0000002", Title = "Gone" }); }).SeasonCount);
            }
        }

        [Fact]
        public void ReloadingEpisodesAddsUpdatesAndRemoves()
        {
            using (var web = new WebStandIn())
            {
                // The page lists episodes 1, 2 and 4, while the movie holds 1, 2 and 3.
                web.Page("www.imdb.com/title/tt0411008/episodes", Episodes(
                    new[] { "1", "1", "Pilot", "22 September 2004" },
                    new[] { "1", "2", "Tabula Rasa", "6 October 2004" },
                    new[] { "1", "4", "Walkabout", "13 October 2004" }));
                var pilot = new Episode { Season = 1, EpisodeNo = 1, Title = "Pilot", AirDate = new DateTime(2004, 9, 22), Seen = true };
                var moved = new Episode { Season = 1, EpisodeNo = 2, Title = "Tabula Rasa", AirDate = new DateTime(2004, 9, 29), Seen = true };
                var gone = new Episode { Season = 1, EpisodeNo = 3, Title = "Lost Episode", AirDate = new DateTime(2004, 10, 1) };
                var movie = new Movie { Id = "0411008", Title = "Lost", Episodes = new SObservableCollection<Episode> { pilot, moved, gone } };

                var reader = new ImdbEpisodeReader();
                var added = new List<Episode>();
                reader.OnProgress += (m, ep) => added.Add(ep);
                Await<Movie>(done => { reader.OnFinished += done; reader.Read(movie); });

                // Only the new episode 4 is reported through OnProgress.
                Assert.Equal(new[] { 4 }, added.Select(e => e.EpisodeNo));
                // Episode 3, missing from the page, is removed. The existing objects are kept in
                // place and the new one is appended.
                Assert.Equal(new[] { pilot, moved, added[0] }, movie.Episodes);
                Assert.Equal(new DateTime(2004, 10, 6), moved.AirDate);
                // Episode 2 takes the page's air date but keeps its seen mark.
                Assert.True(moved.Seen);
            }
        }

        static string FindSubtitle(string title, int season, int episode)
        {
            var provider = new SubProvider();
            return Await<string>(done => { provider.OnFound += done; Assert.True(provider.FindSubtitle(title, season, episode)); });
        }

        [Fact]
        public void SubtitlesAreFoundAndExtracted()
        {
            using (var web = new WebStandIn())
            {
                // The search result lists Lost and Lost Girl; a Lost search must pick the show
                // whose name matches exactly. Fringe gets the same page, which has no show of that
                // name.
                const string shows = "<a href=\"/tvshow-65.html\">Lost</a> <a href=\"/tvshow-99.html\">Lost Girl</a>";
                web.Page("www.tvsubtitles.net/search.php?q=Lost", shows);
                web.Page("www.tvsubtitles.net/search.php?q=lost", shows);
                web.Page("www.tvsubtitles.net/search.php?q=Fringe", shows);
                web.Page("tvsubtitles.net/tvshow-65-1.html", "<h2>Lost</h2><a href=\"tvshow-65-1.html\">1</a><a href=\"tvshow-65-6.html\">6</a>");
                web.Page("tvsubtitles.net/tvshow-99-1.html", "<h2>Lost Girl</h2><a href=\"tvshow-99-1.html\">1</a>");
                web.Page("tvsubtitles.net/tvshow-65-2.html",
                    "<tr><td>2x04</td><td>Other</td><td><nobr><a href=\"subtitle-404.html\"><img src=\"images/flags/en.gif\"></a></nobr></td></tr>" +
                    "<tr><td>2x05</td><td>...And Found</td><td><nobr><a href=\"subtitle-777.html\"><img src=\"images/flags/en.gif\"></a></nobr></td></tr>" +
                    "<tr><td>2x06</td><td>Abandoned</td><td><nobr><a href=\"episode-888.html\"><img src=\"images/flags/en.gif\"></a></nobr></td></tr>");
                web.Page("www.tvsubtitles.net/episode-888.html",
                    "<a href=\"/subtitle-101.html\"><div><p>HDTV</p><p>20</p></div></a>" +
                    "<a href=\"/subtitle-102.html\"><div><p>DVD</p><p>9</p></div></a>");
                var zip = new MemoryStream();
                // leaveOpen keeps zip usable; disposing the archive first writes the complete zip
                // before ToArray copies it.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(archive.CreateEntry("Lost.2x05.srt").Open()))
                    writer.Write("1\n00:00:01,000 --> 00:00:02,000\nHello\n");
                web.Page("tvsubtitles.net/download-777.html", zip.ToArray());

                var direct = FindSubtitle("Lost", 2, 5);
                // 2x05 links straight to subtitle-777, and the answer is the download address with
                // the same number.
                Assert.Equal("http://tvsubtitles.net/download-777.html", direct);
                // Lowercase lost still finds the show. 2x06 links to an episode page listing two
                // subtitles, and the expected answer is the download address for subtitle-101.
                Assert.Equal("http://tvsubtitles.net/download-101.html", FindSubtitle("lost", 2, 6));
                // No match gives an empty string, not null.
                Assert.Equal("", FindSubtitle("Fringe", 1, 1));
                // An empty title is refused before any search starts.
                Assert.False(new SubProvider().FindSubtitle("", 1, 1));

                var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                Utils.DownloadAndExtract(direct, folder);
                var subtitle = Path.Combine(folder, "Lost.2x05.srt");
                // The entry lands in folder under its own name; polling waits for the background
                // extraction.
                WaitFor(() => File.Exists(subtitle) && File.ReadAllText(subtitle).Contains("Hello"));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UpdateCheckReportsOnlyANewRelease()
        {
            using (var web = new WebStandIn())
            {
                // Placeholder {0} is the release number shown on the page.
                const string page = "<tr><td><div class=\"ActivityLabel\">Current</div></td>\n<td id=\"ReleaseName\" class=\"ActivityData\">Release {0}</td></tr>";
                var raised = new List<string>();
                Action<string> handler = raised.Add;
                UpdateManager.OnUpdateAvailable += handler;
                try
                {
                    web.Page("mmanager.codeplex.com/", string.Format(page, "0.55"));
                    UpdateManager.CheckUpdates();
                    // The first check reports the release once and stores it in LatestVersion.
                    WaitFor(() => raised.Count == 1);
                    Assert.Equal("0.55", raised[0]);
                    Assert.Equal("0.55", UpdateManager.LatestVersion);

                    web.Page("mmanager.codeplex.com/", string.Format(page, "0.54"));
                    UpdateManager.CheckUpdates();
                    // The lower release raises no event, so the wait is on LatestVersion.
                    WaitFor(() => UpdateManager.LatestVersion == "0.54");
                    // Still one raise: the second check stored the lower release without reporting
                    // it.
                    Assert.Single(raised);
                }
                finally
                {
                    UpdateManager.OnUpdateAvailable -= handler;
                }
            }
        }

        [Fact]
        public void APageThatCannotBeFetchedStillFinishesEachJobAndIsReported()
        {
            var errors = new List<Exception>();
            // Locked because reports come from worker threads.
            Action<Exception> report = ex => { lock (errors) errors.Add(ex); };
            ExceptionManager.OnException += report;
            try
            {
                // No pages are registered here, so every fetch fails.
                using (new WebStandIn())
                {
                    var search = new ImdbSearch();
                    // A failed search still answers, with an empty list; failed details give null;
                    // a failed subtitle lookup gives an empty string.
                    Assert.Empty(Await<List<SearchMovieResult>>(done => { search.OnFound += done; search.Search("nothing"); }));

                    var details = new ImdbDetails();
                    Assert.Null(Await<Movie>(done => { details.OnFinished += done; details.Read(new SearchMovieResult { Id = "0000003" }); }));

                    Assert.Equal("", FindSubtitle("Lost", 1, 1));
                }
                lock (errors)
                    Assert.True(errors.OfType<System.Net.WebException>().Count() >= 3);
            }
            finally
            {
                ExceptionManager.OnException -= report;
            }
        }
    }
}
