/*
 * Keeps one process-wide movie collection and syncs it with an XML file and, when the configured
 * provider is a Google account, with a Google data provider. LoadMovies reads the file and merges
 * in the remote list. It then passes the result to OnLoaded subscribers and does not change
 * Movies; the collection changes only when AcceptLoadedMovies is given a list. SaveMovies writes
 * Movies to the path kept from the last LoadMovies, so a load must come first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using mmCore.Classes;
using mmCore.Interfaces;
using mmGoogleDataProvider;
using mmXmlDataProvider;

namespace mmUI.Managers
{
    public class MovieManager
    {
        /// <summary>
        /// Path from the last LoadMovies call; SaveMovies writes to it, and it is null before any
        /// load.
        /// </summary>
        static string _mPath;
        /// <summary>
        /// A single readonly instance, so bindings to Movies stay attached; AcceptLoadedMovies
        /// replaces its contents in place.
        /// </summary>
        static readonly ObservableCollection<Movie> _mMovies = new ObservableCollection<Movie>();

        public static ObservableCollection<Movie> Movies
        {
            get { return _mMovies; }
        }

        public static event Action<List<Movie>> OnLoaded;
        public static event Action OnSaved;

        public static void LoadMovies(string path)
        {
            _mPath = path;
            IDataProvider dp = new XmlDataProvider();

            List<Movie> movies = ((XmlDataProvider)dp).ReadMovies(path);
            if (Config.ProviderType == ProviderType.GoogleAccount)
            {
                dp = new GoogleDataProvider();
                // The provider receives the credentials as the UTF-8 bytes of login:password
                // wrapped in a stream.
                byte[] stringData = Encoding.UTF8.GetBytes(String.Format("{0}:{1}", Config.GoogleLogin, Config.Password));
                MemoryStream ms = new MemoryStream(stringData);
                List<Movie> gmovies = dp.ReadMovies(ms);
                // Remote entries win, and local movies whose Id is missing remotely are appended.
                // Example: local Ids 1,2 and remote Ids 2,3 give 2,3,1, with 2 taken from the
                // remote list.
                if (movies != null && gmovies != null && movies.Count > 0)
                {
                    foreach (Movie movie in
                        movies.Where(movie => gmovies.Where(m => m.Id == movie.Id).Count() == 0))
                    {
                        gmovies.Add(movie);
                    }
                }
                movies = gmovies;
            }

            if (OnLoaded != null)
                OnLoaded(movies);
        }

        public static void AcceptLoadedMovies(List<Movie> movies)
        {
            _mMovies.Clear();
            foreach (Movie movie in movies)
            {
                _mMovies.Add(movie);
            }
        }

        public static void SaveMovies()
        {
            IDataProvider dp = new XmlDataProvider();

            ((XmlDataProvider) dp).SaveMovies(_mPath, _mMovies.ToList());
            if (Config.ProviderType == ProviderType.GoogleAccount)
            {
                dp = new GoogleDataProvider();
                byte[] stringData = Encoding.UTF8.GetBytes(String.Format("{0}:{1}", Config.GoogleLogin, Config.Password));
                MemoryStream ms = new MemoryStream(stringData);
                dp.SaveMovies(ms, _mMovies.ToList());
            }

            if (OnSaved != null)
                OnSaved();
        }
    }
}
