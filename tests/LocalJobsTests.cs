/*
 * Exercises the parts of the application that run on this machine. These are folder preparation,
 * storing the series list through the Google account provider, credential checks, the settings
 * view model's password and storage switch, launching external programs, and the episode list the
 * main window shows. Tests set static Config values and put them back in finally blocks, because
 * Config is shared by every test and the assembly turns off parallel runs. Launches are checked by
 * shell scripts that leave a mark file, which WaitFor polls for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Google.GData.Documents;
using mmCore.Classes;
using mmCore.Common;
using mmGoogleDataProvider;
using mmUI.Managers;
using mmUI.ViewModels;
using Xunit;

namespace mmTests
{
    public class LocalJobsTests
    {
        /// <summary>
        /// Builds a fresh path in the temp folder from a new Guid with name appended; nothing is
        /// created. For example, TempPath(".xml") names an XML file that does not exist yet.
        /// </summary>
        static string TempPath(string name = null)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + (name ?? ""));
        }

        /// <summary>
        /// A shell script that leaves a mark file beside itself when it runs.
        /// </summary>
        static string MarkingScript(string path, string mark)
        {
            // The folder must exist before the script is written. The mark path is single-quoted
            // in the script, so it must not contain a quote itself.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\ntouch '" + mark + "'\n");
            // chmod makes the script executable; WaitForExit makes sure that is done before
            // anything runs it.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + path + "\"") { UseShellExecute = false }).WaitForExit();
            return path;
        }

        static void WaitFor(string file)
        {
            // Polls at most 100 times, 100 ms apart, about ten seconds in all, then fails the test
            // naming the file.
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(file), file + " was not made");
        }

        [Fact]
        public void StartPreparesTheCoversFolder()
        {
            // A Guid-named folder cannot already exist, so the Exists check below proves
            // PrepareFolders created it.
            Config.CoverDir = "Covers-" + Guid.NewGuid();
            try
            {
                Config.PrepareFolders();
                Assert.True(Directory.Exists(Path.Combine(Config.AppDir, Config.CoverDir)));
                Directory.Delete(Path.Combine(Config.AppDir, Config.CoverDir));
            }
            finally
            {
                // Puts back the folder name the other tests use.
                Config.CoverDir = "Covers";
            }
        }

        [Fact]
        public void GoogleAccountStoresTheListAndMergesLocalSeries()
        {
            // A fresh user gets a fresh document folder in DocumentsService, so nothing is stored
            // for the account yet.
            var user = "user-" + Guid.NewGuid();
            Config.ProviderType = ProviderType.GoogleAccount;
            Config.GoogleLogin = user;
            Config.Password = "secret";
            var localOnly = TempPath(".xml");
            try
            {
                // Loading for a signed-in user with no stored document gives an empty list, not
                // null.
                Assert.Empty(StorageTests.Load(TempPath(".xml")));
                MovieManager.AcceptLoadedMovies(new List<Movie>
                {
                    new Movie { Title = "Lost", Id = "0411008", Episodes = new SObservableCollection<Episode> { new Episode { Season = 1, EpisodeNo = 1, Seen = true } } }
                });
                MovieManager.SaveMovies();

                var ds = new DocumentsService(Gutils.ServiceName);
                ds.setUserCredentials(user, "secret");
                // Exactly one document titled DataFileName exists after the save.
                Assert.Single(ds.Query(new DocumentsListQuery { Title = Gutils.DataFileName, TitleExact = true }).Entries);

                // A save whose compression fails keeps the stored list.
                var folder = TempPath();
                // A directory under the name TempDataFile plus .zip in the working folder blocks
                // the compression step, as the assertions below expect.
                Directory.CreateDirectory(Path.Combine(folder, Gutils.TempDataFile + ".zip"));
                var previous = Environment.CurrentDirectory;
                Environment.CurrentDirectory = folder;
                try
                {
                    // The stream carries the user:password pair the provider reads; the save must
                    // report failure instead of storing the empty list.
                    Assert.False(new GoogleDataProvider().SaveMovies(new MemoryStream(Encoding.UTF8.GetBytes(user + ":secret")), new List<Movie>()));
                }
                finally
                {
                    Environment.CurrentDirectory = previous;
                    Directory.Delete(folder, true);
                }
                // Still one document: the failed save neither removed the stored list nor added
                // another.
                Assert.Single(ds.Query(new DocumentsListQuery { Title = Gutils.DataFileName, TitleExact = true }).Entries);

                // What EncodeStream gives, DecodeStream reads back.
                var encoded = Gutils.EncodeStream(new MemoryStream(Encoding.UTF8.GetBytes("<MovieList />")));
                // Rewinds so DecodeStream reads the encoded data from its start.
                encoded.Seek(0, SeekOrigin.Begin);
                Assert.Equal("<MovieList />", new StreamReader(Gutils.DecodeStream(encoded)).ReadToEnd());

                // The local file has a Lost with the same Id as the stored one but another title,
                // plus a Fringe the account lacks.
                new mmXmlDataProvider.XmlDataProvider().SaveMovies(localOnly, new List<Movie>
                {
                    new Movie { Title = "Lost (local)", Id = "0411008" }, new Movie { Title = "Fringe", Id = "1119644" }
                });
                var movies = StorageTests.Load(localOnly);

                // The merge keeps the account's Lost over the local one with the same Id,
                // including its title and seen episode, and adds the local-only Fringe after it.
                Assert.Equal(new[] { "Lost", "Fringe" }, movies.Select(m => m.Title));
                Assert.True(movies[0].Episodes.Single().Seen);
            }
            finally
            {
                // Switches back to the XML provider that the other tests expect.
                Config.ProviderType = ProviderType.XmlFile;
                File.Delete(localOnly);
            }
        }

        [Fact]
        public void GoogleAccountRefusesMissingCredentials()
        {
            Config.ProviderType = ProviderType.GoogleAccount;
            // An empty login with a password set must make loading give null instead of a list.
            Config.GoogleLogin = "";
            Config.Password = "secret";
            try
            {
                Assert.Null(StorageTests.Load(TempPath(".xml")));
            }
            finally
            {
                Config.ProviderType = ProviderType.XmlFile;
            }

            var provider = new GoogleDataProvider();
            // Without a colon the stream holds no user:password pair, so reading gives null and
            // saving false. An empty user before the colon also fails to save.
            Assert.Null(provider.ReadMovies(new MemoryStream(Encoding.UTF8.GetBytes("nocolon"))));
            Assert.False(provider.SaveMovies(new MemoryStream(Encoding.UTF8.GetBytes("nocolon")), new List<Movie>()));
            Assert.False(provider.SaveMovies(new MemoryStream(Encoding.UTF8.GetBytes(":secret")), new List<Movie>()));
        }

        [Fact]
        public void SettingsStoreTheEncryptedPasswordAndChooseTheStorage()
        {
            // Created on the current thread's Dispatcher.
            var vm = new SettingsWindowVm(Dispatcher.CurrentDispatcher);
            vm.Password = "p@ss:word";
            // The stored setting differs from the typed password and is not empty. After Reload,
            // the view model still reads the plain password, so it decrypts the stored value.
            Assert.NotEqual("p@ss:word", mmUI.Properties.Settings.Default.password);
            Assert.NotEmpty(mmUI.Properties.Settings.Default.password);
            mmUI.Properties.Settings.Default.Reload();
            Assert.Equal("p@ss:word", vm.Password);

            // PasswordEnabled follows RememberPassword only while the Google account is chosen.
            // Switching back to XmlFile turns it off even though RememberPassword is still true.
            vm.UseGoogleAccount = true;
            Assert.Equal(ProviderType.GoogleAccount, Config.ProviderType);
            vm.RememberPassword = true;
            Assert.True(vm.PasswordEnabled);
            vm.RememberPassword = false;
            Assert.False(vm.PasswordEnabled);
            vm.RememberPassword = true;
            vm.UseGoogleAccount = false;
            Assert.Equal(ProviderType.XmlFile, Config.ProviderType);
            Assert.False(vm.PasswordEnabled);
        }

        [Fact]
        public void OpenJdownloaderRunsTheConfiguredProgram()
        {
            var folder = TempPath();
            var mark = Path.Combine(folder, "ran");
            var vm = new MainWindowVm(Dispatcher.CurrentDispatcher);

            // A path with no program behind it must not throw out of the command; the next run,
            // with a real script, is checked by its mark.
            Config.JdownloaderExe = Path.Combine(folder, "missing");
            vm.OpenJdownloader.Execute(null);

            Config.JdownloaderExe = MarkingScript(Path.Combine(folder, "JDownloader"), mark);
            vm.OpenJdownloader.Execute(null);
            WaitFor(mark);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FilesTubeSearchHandsTheEpisodeQueryToTheShell()
        {
            var folder = TempPath();
            var mark = Path.Combine(folder, "ran");
            // Mono runs an executable found at the path that the URL spells.
            MarkingScript(Path.Combine(folder, "http:", "www.filestube.com", "search.html?q=Lost+s02e05+720p&select=All"), mark);
            var previous = Environment.CurrentDirectory;
            // The URL becomes a relative path, so it is looked up from this working folder.
            Environment.CurrentDirectory = folder;
            try
            {
                var episode = new Episode { Season = 2, EpisodeNo = 5, AirDate = new DateTime(2005, 10, 19) };
                var vm = new MainWindowVm(Dispatcher.CurrentDispatcher)
                {
                    SelectedMovie = new Movie { Title = "Lost", Season = 2, Episodes = new SObservableCollection<Episode> { episode } },
                    SelectedEpisode = episode
                };
                Config.FilestubeArg = "720p";
                vm.ExecuteFilestubeExtension.Execute(null);
                WaitFor(mark);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BrowsingListsAiredEpisodesOfTheSeasonAndMarksThemSeen()
        {
            // Read once, so the AddDays values below and the expected date string come from the
            // same moment.
            var now = DateTime.Now;
            var first = new Episode { Season = 1, EpisodeNo = 1, AirDate = new DateTime(2004, 9, 22) };
            var second = new Episode { Season = 1, EpisodeNo = 2, AirDate = new DateTime(2004, 9, 29) };
            var later = new Episode { Season = 1, EpisodeNo = 3, AirDate = now.AddDays(10) };
            var unknown = new Episode { Season = 1, EpisodeNo = 4, AirDate = DateTime.MinValue };
            var seen = new Episode { Season = 2, EpisodeNo = 1, AirDate = new DateTime(2005, 9, 21), Seen = true };
            var next = new Episode { Season = 2, EpisodeNo = 2, AirDate = now.AddDays(5) };
            // The episodes are shuffled, so the list the view model shows must be sorted by its
            // own code.
            var movie = new Movie { Title = "Lost", Season = 1, SeasonCount = 2, Episodes = new SObservableCollection<Episode> { later, first, unknown, second, next, seen } };
            var changed = new List<string>();
            movie.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var vm = new MainWindowVm(Dispatcher.CurrentDispatcher) { SelectedMovie = movie };

            // Only season-1 episodes that have aired are listed, newest first. The later episode
            // airs in ten days and the unknown one has MinValue, so the list is second, then
            // first.
            Assert.Equal(new[] { second, first }, vm.Episodes);
            // The earliest future air date across all seasons as a short date: next, due in five
            // days, beats later, due in ten.
            Assert.Equal(now.AddDays(5).ToShortDateString(), vm.NextEpisodeAirDate);
            // Counts first and second: later and next have not aired, unknown has no date, and
            // seen is seen.
            Assert.Equal(2, movie.NotSeenTilToday);
            Assert.False(vm.AllEpisodesSelected);

            // Selecting all marks every listed episode seen, leaves unaired and undated ones
            // alone, and makes the movie raise NotSeenTilToday so views recount.
            vm.AllEpisodesSelected = true;
            Assert.True(first.Seen && second.Seen);
            Assert.False(later.Seen || unknown.Seen);
            Assert.Equal(0, movie.NotSeenTilToday);
            Assert.Contains("NotSeenTilToday", changed);

            // Changing the movie's season refreshes the list; in season 2 only seen has aired.
            movie.Season = 2;
            Assert.Equal(new[] { seen }, vm.Episodes);
        }
    }
}
