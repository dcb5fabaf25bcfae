/*
 * Checks that a series list saved through MovieManager with the XML provider loads back with all
 * its fields, and that a failed save keeps the earlier file. Load is shared with LocalJobsTests:
 * it catches the list MovieManager passes to OnLoaded and returns it, or null if none came. The
 * assembly attribute runs tests one at a time, because they share static Config and MovieManager
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mmCore.Classes;
using mmCore.Common;
using mmUI.Managers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mmTests
{
    public class StorageTests
    {
        internal static List<Movie> Load(string path)
        {
            List<Movie> loaded = null;
            // The result is read as soon as LoadMovies returns, so only an OnLoaded raised during
            // that call is caught; otherwise null comes back.
            Action<List<Movie>> handler = movies => loaded = movies;
            MovieManager.OnLoaded += handler;
            try
            {
                MovieManager.LoadMovies(path);
            }
            finally
            {
                // Unsubscribes so later loads cannot write into this closure.
                MovieManager.OnLoaded -= handler;
            }
            return loaded;
        }

        [Fact]
        public void SavedSeriesListLoadsBackWithEpisodesAndSeenMarks()
        {
            Config.ProviderType = ProviderType.XmlFile;
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // A path with no file yet loads as an empty list.
                Assert.Empty(Load(path));
                MovieManager.AcceptLoadedMovies(new List<Movie>
                {
                    new Movie
                    {
                        Title = "Lost", Id = "0411008", Season = 2, SeasonCount = 6,
                        Episodes = new SObservableCollection<Episode>
                        {
                            new Episode { Season = 1, EpisodeNo = 1, Title = "Pilot", AirDate = new DateTime(2004, 9, 22), Seen = true },
                            new Episode { Season = 2, EpisodeNo = 5, Title = "...And Found", AirDate = new DateTime(2005, 10, 19) }
                        }
                    },
                    new Movie { Title = "Fringe", Id = "1119644", Season = 1, SeasonCount = 5 }
                });
                MovieManager.SaveMovies();

                var movies = Load(path);

                Assert.Equal(new[] { "Lost", "Fringe" }, movies.Select(m => m.Title));
                var lost = movies[0];
                Assert.Equal("0411008", lost.Id);
                Assert.Equal(2, lost.Season);
                Assert.Equal(6, lost.SeasonCount);
                Assert.Equal(new[] { "Pilot", "...And Found" }, lost.Episodes.Select(e => e.Title));
                Assert.Equal(new[] { true, false }, lost.Episodes.Select(e => e.Seen));
                Assert.Equal(new DateTime(2005, 10, 19), lost.Episodes[1].AirDate);
                Assert.Equal(5, lost.Episodes[1].EpisodeNo);
                // Gives 1: the unseen second episode has aired by now, and the Pilot is seen.
                Assert.Equal(1, lost.NotSeenTilToday);

                // A list that cannot be written leaves the saved file as it was.
                MovieManager.AcceptLoadedMovies(new List<Movie> { new Movie { Title = "\uD800" } });
                MovieManager.SaveMovies();
                // Still the two earlier titles: the save of a title holding an unpaired surrogate
                // failed and left the file as it was.
                Assert.Equal(new[] { "Lost", "Fringe" }, Load(path).Select(m => m.Title));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
