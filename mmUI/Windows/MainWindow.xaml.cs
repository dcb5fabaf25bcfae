/*
 * Code-behind for the main window, which switches between movie, episode and search panels with
 * storyboards, loads movie data at start and saves it before closing. Loading and saving run on
 * thread-pool threads. Their completion events from MovieManager are marshalled back through the
 * Dispatcher before the UI is touched. Closing takes two passes: the first close request is
 * cancelled while the save runs, and the save-completed handler closes the window again with
 * closing allowed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.IO;
using mmUI.Managers;
using mmUI.ViewModels;
using mmCore.Classes;
using mmCore.Common;
using System.Linq;

namespace mmUI.Windows
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Which panel the slider currently shows; the button handlers read and change it together with
    /// the storyboard they start.
    /// </summary>
    enum SlideState
    {
      Movies,
      Episodes,
      Search
    }

    SlideState _mState;
    /// <summary>
    /// Set once a save has started, so repeated close requests during the save are only cancelled.
    /// </summary>
    bool _mClosing;
    /// <summary>
    /// Set by the save-completed handler just before Close, so the second pass is let through.
    /// </summary>
    bool _mCanClose;

    public MainWindow()
    {
      InitializeComponent();
      try
      {
        DataContext = new MainWindowVm(Dispatcher);
        ExceptionManager.OnException += (ex) =>
        {
          Dispatcher.Invoke(new Action(() =>
          {
            MessageBox.Show(string.Format("Runtime exception:\r\n\r\n{0}", ex), "MovieManager", MessageBoxButton.OK, MessageBoxImage.Error);
          }), System.Windows.Threading.DispatcherPriority.Render);
        };
      }
      catch (Exception ex)
      {
        // DataContext stays unset here, which is why the later handlers check the view model for
        // null.
        MessageBox.Show(string.Format("Initialization error:\r\n\r\n{0}", ex), "MovieManager", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    void ButtonClick1(object sender, RoutedEventArgs e)
    {
      // Slider button: Movies goes to Episodes, Episodes goes back to Movies, and Search goes back
      // to Movies while clearing the search text and results.
      if (_mState == SlideState.Movies)
      {
        _mBtSlider.Content = "Back to movies";
        _mState = SlideState.Episodes;
        view1.BeginStoryboard((Storyboard)Resources["slideLeftToRight"]);
      }
      else if (_mState == SlideState.Episodes)
      {
        _mBtSlider.Content = "Show episodes";
        _mState = SlideState.Movies;
        view1.BeginStoryboard((Storyboard)Resources["slideRightToLeft"]);
      }
      else
      {
        _mBtSlider.Content = "Show episodes";
        var model = DataContext as MainWindowVm;
        if (model != null)
        {
          // Re-enables the slider only when a movie is selected.
          model.SliderEnabled = model.SelectedMovie != null;
          model.SearchString = string.Empty;
          model.SearchResult.Clear();
        }
        _mState = SlideState.Movies;
        view1.BeginStoryboard((Storyboard)Resources["slideFromSearch"]);
      }
    }

    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
      Title += string.Format(" v{0}", Config.AppVersion);
      // On first run the provider is Unknown, so the user picks between account storage and the
      // local XML file, and the choice is saved.
      if (Config.ProviderType == ProviderType.Unknown)
      {
        if (MessageBox.Show("Do you want to use google account to store data?", "Google account", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          Config.ProviderType = ProviderType.GoogleAccount;
        }
        else
        {
          Config.ProviderType = ProviderType.XmlFile;
        }
      }

      if (Config.ProviderType == ProviderType.GoogleAccount)
      {
        // The login window is shown when the password is not remembered or when the password or
        // login is empty; cancelling it falls back to the local file.
        if (!Config.SavePassword || string.IsNullOrEmpty(Config.Password) || string.IsNullOrEmpty(Config.GoogleLogin))
        {
          var loginWindow = new LoginWindow();
          loginWindow.ShowDialog();
          Config.ProviderType = loginWindow.Canceled ? ProviderType.XmlFile : ProviderType.GoogleAccount;
        }
      }

      // The handler is attached before the load is queued, so a load that finishes quickly still
      // reaches it.
      MovieManager.OnLoaded += (movies) =>
      {
        Dispatcher.Invoke(new Action(() =>
          {
            // A null result means the load failed. A failed account load is followed by one load
            // of the local file on a worker thread, whose result comes back to this handler; a
            // local file that cannot be read leaves the list empty.
            if (movies == null && Config.ProviderType != ProviderType.XmlFile)
            {
              MessageBox.Show("Could not access movie data, local data file will be used.", "Connection problem", MessageBoxButton.OK, MessageBoxImage.Warning);
              Config.ProviderType = ProviderType.XmlFile;
              ThreadPool.QueueUserWorkItem(o => MovieManager.LoadMovies(Path.Combine(Config.AppDir, "data.xml")));
              return;
            }

            MovieManager.AcceptLoadedMovies(movies ?? new List<Movie>());

            var model = DataContext as MainWindowVm;
            if (model != null)
            {
              model.SelectedMovie = MovieManager.Movies.ToList().FirstOrDefault();
              model.ReloadAllMovies.Execute(null);
            }

            // This subscription comes after the early return above, so a failed account load
            // followed by the local-file load subscribes only once.
            UpdateManager.OnUpdateAvailable += version =>
            {
              Dispatcher.Invoke(new Action(() =>
              {
                if (Config.ShowUpdatesNotifications && MessageBox.Show(string.Format("Version {0} available. Do you want to download new version now?", version), "Update available", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                  Utils.OpenWebPage("http://downloads.example/");
                }
                Title += string.Format(" :: version {0} available! go to: downloads.example", version);
              }));
            };
            UpdateManager.CheckUpdates();

            _mLoading.BeginStoryboard((Storyboard)Resources["loadSlide"]);
          }), System.Windows.Threading.DispatcherPriority.Render);
      };

      ThreadPool.QueueUserWorkItem(o =>
      {
        MovieManager.LoadMovies(Path.Combine(Config.AppDir, "data.xml"));
      });
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (_mCanClose)
      {
        return;
      }
      // Every close request before the save finishes is cancelled.
      e.Cancel = true;
      if (_mClosing)
      {
        return;
      }
      _mClosing = true;
      _mLoading.BeginStoryboard((Storyboard)Resources["saveSlide"]);
      MovieManager.OnSaved += () =>
      {
        Dispatcher.Invoke(new Action(() =>
        {
          _mCanClose = true;
          // _mCanClose must be set first; otherwise this Close would be cancelled again by the
          // _mClosing check and the window would stay open.
          this.Close();
        }));
      };
      ThreadPool.QueueUserWorkItem(o =>
      {
        MovieManager.SaveMovies();
      });
    }

    private void WindowClosed(object sender, EventArgs e)
    {
    }

    private void ButtonClick(object sender, RoutedEventArgs e)
    {
      // Search is ignored while episodes are shown or the text is empty, and pressing it again
      // while already in Search changes nothing.
      if (_mState == SlideState.Episodes || string.IsNullOrEmpty(_mTbSearch.Text))
      {
        return;
      }
      if (_mState == SlideState.Movies)
      {
        _mBtSlider.Content = "Back to movies";
        _mState = SlideState.Search;
        view1.BeginStoryboard((Storyboard)Resources["slideToSearch"]);
      }
    }

    private void MBtSelectClick(object sender, RoutedEventArgs e)
    {
      if (_mState == SlideState.Search)
      {
        _mState = SlideState.Movies;
        _mBtSlider.Content = "Show episodes";
        view1.BeginStoryboard((Storyboard)Resources["slideFromSearch"]);
      }
    }

    private void MTbSearchTextChanged(object sender, TextChangedEventArgs e)
    {
      // Pushes the text to the bound source on every change instead of waiting for the binding's
      // own update trigger.
      if (_mTbSearch != null)
        _mTbSearch.GetBindingExpression(TextBox.TextProperty).UpdateSource();
    }

    private void _mBtSettings_Click(object sender, RoutedEventArgs e)
    {
      // Modal; Config saves settings as they change, so nothing is read back here.
      var win = new SettingsWindow();
      win.ShowDialog();
    }
  }
}
