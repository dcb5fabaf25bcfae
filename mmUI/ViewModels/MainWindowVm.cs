/*
 * View model of the main window. It searches IMDb, adds a chosen result as a series to the shared
 * MovieManager.Movies, lists the aired episodes of the selected series, reloads episode data and
 * launches the download and subtitle extensions. Provider results arrive through events, and every
 * change to bound collections and flags is applied through the Dispatcher given to the
 * constructor. An add runs as a chain: a placeholder is inserted, ImdbDetails reads details,
 * ImdbEpisodeReader reads episodes, and dbd_OnFinished fills or removes the placeholder. Selecting
 * a series or changing its Season rebuilds Episodes, and _mLoadingEpisodes gates CanReloadEpisodes
 * while reloads run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using mmCore.Classes;
using mmCore.Common;
using mmUI.Properties;
using mmFilestubeExtension;
using mmImdbProvider;
using mmJdownloaderExtension;
using mmSubProvider;
using mmUI.Managers;
using mmUI.UiUtils;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using SearchOption = System.IO.SearchOption;
using Utils = mmCore.Common.Utils;

namespace mmUI.ViewModels
{
    public class MainWindowVm : NotifyPropertyChangedBase
    {
        Movie _mSelectedMovie;
        Episode _mSelectedEpisode;
        /// <summary>
        /// True while a single or all-series reload runs; it is written directly, so each writer
        /// raises CanReloadEpisodes itself.
        /// </summary>
        bool _mLoadingEpisodes;
        /// <summary>
        /// Dispatcher through which provider callbacks apply their changes to bound state.
        /// </summary>
        readonly Dispatcher _mDispatcher;
        SearchMovieResult _mSelectedSearchResult;
        bool _mSliderEnabled;
        bool _mIsSearching;
        /// <summary>
        /// Always the same instance; ReloadEpisodes refills it, and every episode in it has
        /// ep_PropertyChanged attached until ClearEpisodes detaches it.
        /// </summary>
        readonly ObservableCollection<Episode> _mEpisodes = new ObservableCollection<Episode>();
        readonly ObservableCollection<SearchMovieResult> _mSearchResult = new ObservableCollection<SearchMovieResult>();
        string _mSearchString = String.Empty;

        public MainWindowVm(Dispatcher disp)
        {
            _mDispatcher = disp;
        }

        /// <summary>
        /// True when every listed episode is Seen, so an empty list also reads as true; setting it
        /// marks each listed episode, and each of those raises its own Seen change.
        /// </summary>
        public bool AllEpisodesSelected
        {
            get { return Episodes != null && Episodes.All(ep => ep.Seen); }
            set
            {
                if (Episodes == null)
                    return;
                foreach (Episode episode in Episodes)
                {
                    episode.Seen = value;
                }
                RaisePropertyChanged(() => AllEpisodesSelected);
            }
        }

        public bool IsSearching
        {
            get { return _mIsSearching; }
            set
            {
                _mIsSearching = value;
                RaisePropertyChanged(() => IsSearching);
            }
        }

        public bool IsSearchResultSelected
        {
            get { return SelectedSearchResult != null; }
        }

        /// <summary>
        /// Each read of the property builds a new command; each run creates its own ImdbSearch, and
        /// IsSearching stays true until dbs_OnFound clears it. The slider is enabled only if Search
        /// reports that it started.
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                return new RelayCommand(o => {
                    ImdbSearch dbs = new ImdbSearch();
                    IsSearching = true;
                    dbs.OnFound += dbs_OnFound;
                    if (dbs.Search(SearchString))
                    {
                        SliderEnabled = true;
                    }
                });
            }
        }

        public RelayCommand AddSelectedSearchResult
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (SelectedSearchResult == null) 
                        return;

                    // A series with the same Id is already listed, so only the search box and
                    // results are cleared and nothing is added.
                    if (MovieManager.Movies.Where(mov => mov.Id == SelectedSearchResult.Id).Count() != 0)
                    {
                        _mDispatcher.Invoke(
                            new Action(() =>
                                           {
                                               SearchString = string.Empty;
                                               SearchResult.Clear();
                                           }), DispatcherPriority.DataBind);
                        return;
                    }

                    // A placeholder with Reloading set shows in the list at once while details and
                    // episodes are fetched; each add hands its own placeholder on.
                    var movieToAdd = new Movie
                                       {
                                           Title = SelectedSearchResult.Title,
                                           Id = SelectedSearchResult.Id,
                                           Reloading = true
                                       };
                    _mDispatcher.Invoke(
                        new Action(() => MovieManager.Movies.Add(movieToAdd)), DispatcherPriority.DataBind);

                    var idd = new ImdbDetails();
                    // The lambda captures this add's placeholder, so overlapping adds each
                    // complete their own entry.
                    idd.OnFinished += movie => idd_OnFinished(movie, movieToAdd);
                    idd.Read(SelectedSearchResult);
                });
            }
        }

        /// <summary>
        /// A null details result goes straight to removing the placeholder; otherwise the cover is
        /// fetched and the episode read starts.
        /// </summary>
        void idd_OnFinished(Movie movie, Movie movieToAdd)
        {
            var dbd = new ImdbEpisodeReader();
            if (movie == null)
            {
                dbd_OnFinished(null, movieToAdd);
                return;
            }

            // Runs on the callback's thread before any dispatch, downloading the cover only if it
            // is not on disk yet.
            UpdateMovieCover(movie);

            dbd.OnFinished += read => dbd_OnFinished(read, movieToAdd);
            dbd.Read(movie);
        }

        /// <summary>
        /// Fills or removes the placeholder of the add that read this movie.
        /// </summary>
        void dbd_OnFinished(Movie movie, Movie movieToAdd)
        {
            _mDispatcher.Invoke(new Action(() =>
            {
                if (movie == null)
                {
                    MovieManager.Movies.Remove(movieToAdd);
                }
                else
                {
                    // Fields are copied onto the placeholder instead of replacing it, so the list
                    // item and any bindings to it stay the same object.
                    movieToAdd.CoverLocal = movie.CoverLocal;
                    movieToAdd.CoverWeb = movie.CoverWeb;
                    movieToAdd.Episodes = movie.Episodes;
                    movieToAdd.Season = movie.Season;
                    movieToAdd.SeasonCount = movie.SeasonCount;
                    movieToAdd.Reloading = false;
                }

                // The search is cleared whether the add succeeded or was dropped.
                SearchString = string.Empty;
                SearchResult.Clear();
            }), DispatcherPriority.DataBind);
        }

        void dbs_OnFound(List<SearchMovieResult> result)
        {
            if (result != null)
            {
                foreach (SearchMovieResult movieResult in result)
                {
                    // Search covers are named Id plus m.jpg, e.g. tt1 gives tt1m.jpg, apart from
                    // the tt1.jpg series cover written by UpdateMovieCover; an existing file is
                    // not downloaded again.
                    movieResult.CoverLocal = Path.Combine(Config.AppDir, Config.CoverDir,
                                                          String.Format("{0}m.jpg", movieResult.Id));
                    if (!File.Exists(movieResult.CoverLocal))
                    {
                        Utils.Download(movieResult.CoverUrl, movieResult.CoverLocal);
                    }
                }
            }

            // A null result still clears the list and ends the searching state.
            _mDispatcher.Invoke(new Action(() => {
                SearchResult.Clear();
                if (result != null)
                {
                    foreach (SearchMovieResult movieResult in result)
                    {
                        SearchResult.Add(movieResult);
                    }
                }
                IsSearching = false;
            }), DispatcherPriority.DataBind);
        }

       

        public string SearchString
        {
            set
            {
                _mSearchString = value;
                RaisePropertyChanged(() => SearchString);
            }
            get { return _mSearchString; }
        }

        public ObservableCollection<SearchMovieResult> SearchResult
        {
            get { return _mSearchResult; }
        }

        public SearchMovieResult SelectedSearchResult
        {
            set
            {
                _mSelectedSearchResult = value;
                // IsSearchResultSelected is derived from this value, so its change is raised as
                // well.
                RaisePropertyChanged(() => IsSearchResultSelected);
                RaisePropertyChanged(() => SelectedSearchResult);
            }
            get { return _mSelectedSearchResult; }
        }

        /// <summary>
        /// Exposes the shared collection itself, so adds and removes made through MovieManager
        /// appear here.
        /// </summary>
        public ObservableCollection<Movie> Movies
        {
            get { return MovieManager.Movies; }
        }

        public bool IsMovieSelected
        {
            get { return _mSelectedMovie != null; }
        }

        public Movie SelectedMovie
        {
            get { return _mSelectedMovie; }
            set
            {
                // Clears first so the old series' episodes lose their handlers before the
                // selection changes.
                ClearEpisodes();
                if (_mSelectedMovie != null)
                {
                    _mSelectedMovie.PropertyChanged -= SelectedMoviePropertyChanged;
                }
                _mSelectedMovie = value;
                if (_mSelectedMovie != null)
                {
                    _mSelectedMovie.PropertyChanged += SelectedMoviePropertyChanged;
                }

                // ReloadEpisodes runs only for a non-null selection, which meets its precondition.
                if (_mSelectedMovie != null)
                {
                    SliderEnabled = true;
                    ReloadEpisodes();
                }
                else
                {
                    SliderEnabled = false;
                }

                // The properties after it are all derived from the selection, so each is raised
                // after the swap.
                RaisePropertyChanged(() => SelectedMovie);
                RaisePropertyChanged(() => CanReloadEpisodes);
                RaisePropertyChanged(() => Episodes);
                RaisePropertyChanged(() => NextEpisodeAirDate);
                RaisePropertyChanged(() => IsMovieSelected);
            }
        }

        void SelectedMoviePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Season change on the selected series lists that season's episodes instead.
            if (e.PropertyName == "Season")
            {
                ReloadEpisodes();
            }
        }

        /// <summary>
        /// Expects _mSelectedMovie to be non-null; every caller checks or sets it first.
        /// </summary>
        void ReloadEpisodes()
        {
            if (_mEpisodes.Count != 0)
            {
                ClearEpisodes();
            }

            if (_mSelectedMovie.Episodes == null)
                return;

            // Keeps episodes of the selected season that have aired by now and carry a real date
            // (MinValue counts as unset), newest first. Example: one aired last week, one last
            // month, one due next week gives last week then last month.
            var eps = _mSelectedMovie.Episodes.ToList()
                .Where(i => i.AirDate <= DateTime.Now && 
                    i.AirDate != DateTime.MinValue && 
                    i.Season == _mSelectedMovie.Season)
                .OrderByDescending(i => i.AirDate);
            foreach (Episode episode in eps)
            {
                episode.PropertyChanged += ep_PropertyChanged;
                _mEpisodes.Add(episode);
            }
            // The Seen state of the whole list depends on the new contents.
            RaisePropertyChanged(() => AllEpisodesSelected);
        }

        void ClearEpisodes()
        {
            foreach (Episode episode in _mEpisodes)
            {
                // Detaches before clearing so removed episodes no longer call back into this view
                // model.
                episode.PropertyChanged -= ep_PropertyChanged;
            }
            _mEpisodes.Clear();
        }

        void ep_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Seen")
            {
                if (SelectedMovie != null)
                {
                    // Any Seen toggle makes the views read the series' NotSeenTilToday count
                    // again; the set only raises the change.
                    SelectedMovie.NotSeenTilToday = 0;
                    // One episode's change can flip whether all are seen.
                    RaisePropertyChanged(() => AllEpisodesSelected);
                }
            }
        }

        public string NextEpisodeAirDate
        {
            get
            {
                if (_mSelectedMovie != null && _mSelectedMovie.Episodes != null)
                {
                    // Looks across all seasons for the earliest future air date and formats it in
                    // the current culture's short date form; with no selection or no future
                    // episode it reads unknown.
                    var ep = _mSelectedMovie.Episodes.ToList()
                        .Where(i => i.AirDate > DateTime.Now).OrderBy(i => i.AirDate).FirstOrDefault();

                    if (ep != null)
                        return ep.AirDate.ToShortDateString();
                }
                return "unknown";
            }
        }

        public ObservableCollection<Episode> Episodes
        {
            get { return _mEpisodes; }
        }

        public Episode SelectedEpisode
        {
            get { return _mSelectedEpisode; }
            set
            {
                _mSelectedEpisode = value;
                RaisePropertyChanged(() => SelectedEpisode);
            }
        }

        public bool SliderEnabled
        {
            get { return _mSliderEnabled; }
            set
            {
                _mSliderEnabled = value;
                RaisePropertyChanged(() => SliderEnabled);
            }
        }

        public bool LoadingEpisodes
        {
            get { return _mLoadingEpisodes; }
        }

        public bool CanReloadEpisodes
        {
            // Reload is offered only with a series selected and no reload running.
            get { return !LoadingEpisodes && SelectedMovie != null; }
        }

        public RelayCommand RemoveSelectedMovie 
        {
            get 
            {
                return new RelayCommand(arg => {
                    if (SelectedMovie == null) return;

                    // Nothing is removed unless the user confirms with Yes.
                    if (MessageBox.Show(
                        string.Format("Are you really sure you want to remove movie series: \"{0}\"?", SelectedMovie.Title), 
                        Resources.RemoveSelectedMovie, 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }

                    Movie movie = SelectedMovie;
                    // The selection moves to the first other series, or to null when none is left,
                    // before removal, so the selection never points at a removed item.
                    SelectedMovie = MovieManager.Movies.FirstOrDefault(m => m != movie);
                    MovieManager.Movies.Remove(movie);
                    
                });
            }
        }

        public RelayCommand ReloadSelectedMovieEpisodes
        {
            get
            {
                return new RelayCommand(arg => {
                    if (SelectedMovie == null) return;

                    var dber = new ImdbEpisodeReader();
                    // Marks the series as reloading and empties the list until dbel_OnFinished
                    // rebuilds it.
                    SelectedMovie.Reloading = true;
                    dber.OnFinished += dbel_OnFinished;
                    dber.Read(SelectedMovie);
                    _mLoadingEpisodes = true;
                    ClearEpisodes();
                    RaisePropertyChanged(() => CanReloadEpisodes);

                });
            }
        }

        /// <summary>
        /// Lists the episodes of the series selected at completion, if any, which may differ from
        /// the movie reloaded if the selection changed meanwhile; the count is reset on the movie
        /// reloaded.
        /// </summary>
        void dbel_OnFinished(Movie movie)
        {
            // The cover is fetched on the callback's thread before dispatching.
            UpdateMovieCover(movie);
            
            _mDispatcher.Invoke(new Action(() =>
            {
                if (SelectedMovie != null)
                    ReloadEpisodes();
                _mLoadingEpisodes = false;
                movie.Reloading = false;
                movie.NotSeenTilToday = 0;
                RaisePropertyChanged(() => CanReloadEpisodes);
            }), DispatcherPriority.DataBind);
        }

        public RelayCommand ReloadAllMovies
        {
            get
            {
                return new RelayCommand(o => {
                    // With no series no reload finishes, so loading starts only when there is one.
                    _mLoadingEpisodes = Movies.Count != 0;
                    RaisePropertyChanged(() => CanReloadEpisodes);
                    // The completion counter restarts at zero before any read is started; each
                    // series gets its own reader, and all of them report to dber_OnFinished.
                    _mReloaded = 0;
                    foreach (Movie movie in Movies)
                    {
                        var dber = new ImdbEpisodeReader();
                        dber.OnFinished += dber_OnFinished;
                        movie.Reloading = true;
                        dber.Read(movie);
                    }
                });
            }
        }

        static void UpdateMovieCover(Movie movie)
        {
            // Series covers are stored as Id.jpg under the cover directory; CoverLocal is set
            // whether or not a download happened.
            string localFile = Path.Combine(Config.AppDir, Config.CoverDir, String.Format("{0}.jpg", movie.Id));
            if (!File.Exists(localFile))
            {
                Utils.Download(movie.CoverWeb, localFile);
            }

            movie.CoverLocal = localFile;
        }

        /// <summary>
        /// Reads finished in the current all-series reload; it is compared with the current
        /// Movies.Count.
        /// </summary>
        int _mReloaded;
        void dber_OnFinished(Movie movie)
        {
            UpdateMovieCover(movie);
            _mDispatcher.Invoke(new Action(() =>
                                    {
                                        movie.Reloading = false;
                                        movie.NotSeenTilToday = 0;
                                        Interlocked.Increment(ref _mReloaded);
                                        // Loading ends when the count of finished reads matches
                                        // the number of series, e.g. on the third completion with
                                        // three series.
                                        if (_mReloaded == Movies.Count)
                                        {
                                            _mLoadingEpisodes = false;
                                            RaisePropertyChanged(() => CanReloadEpisodes);
                                        }
                                    }), DispatcherPriority.DataBind);
        }

        public RelayCommand OpenJdownloader
        {
            get
            {
                return new RelayCommand(o => {
                    var je = new JdownloaderExtension();
                    // Passes no movie or episode, only the configured executable.
                    je.Execute(null, null, Config.JdownloaderExe);
                });
            }
        }

        public RelayCommand ExecuteFilestubeExtension
        {
            get
            {
                return new RelayCommand(o => {
                    // Both a series and an episode must be selected; otherwise the command does
                    // nothing.
                    if (SelectedMovie == null || SelectedEpisode == null)
                        return;
                    var fe = new FilestubeExtension();
                    fe.Execute(SelectedMovie, SelectedEpisode, Config.FilestubeArg);
                });
            }
        }

        public RelayCommand DownloadSubtitles
        {
            get
            {
                return new RelayCommand(o => {
                    if (SelectedMovie == null || SelectedEpisode == null)
                        return;
                    var sp = new SubProvider();
                    sp.OnFound += sp_OnFound;
                    // The search is keyed by series title, selected season and episode number; the
                    // result arrives in sp_OnFound.
                    sp.FindSubtitle(SelectedMovie.Title, SelectedMovie.Season, SelectedEpisode.EpisodeNo);
                });
            }
        }

        void sp_OnFound(string url)
        {
            // The folder dialog opens on the UI thread owned by the main window; the subtitle is
            // downloaded and extracted only if a folder is confirmed.
            _mDispatcher.Invoke(new Action(() =>
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                if (dialog.ShowDialog(Application.Current.MainWindow.GetIWin32Window()) ==
                    System.Windows.Forms.DialogResult.OK)
                {
                    Utils.DownloadAndExtract(url, dialog.SelectedPath);
                }
            }), DispatcherPriority.Render);
        }
    }
}
