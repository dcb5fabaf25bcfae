/*
 * Builds a FilesTube search URL from a show's title, an episode's season and number, and an
 * optional extra term, then opens it through the shell. The one-argument Execute passes null as
 * the extra term to the full overload, and Title supplies the label shown for this action.
 */
using System;
using System.Net;
using mmCore.Interfaces;
using mmCore.Classes;

namespace mmFilestubeExtension
{
    public class FilestubeExtension : IEpisodeExtension
    {
        static string SearchFilesTubeFor(string movie, int  season,int ep, string arg)
        {
            // The title and extra term are URL-encoded, spaces becoming '+' so the query reads as
            // separate words; season and episode are padded to two digits, e.g. "Lost", 2, 5 gives
            // "Lost+s02e05".
            string searchTerm = string.Format("{0}+s{1}e{2}", WebUtility.UrlEncode(movie), AddZero(season), AddZero(ep));
            // A null or empty extra term adds nothing, leaving just the title and episode code.
            if (!string.IsNullOrEmpty(arg))
            {
                searchTerm += string.Format("+{0}", WebUtility.UrlEncode(arg));
            }
            return string.Format("http://www.filestube.com/search.html?q={0}&select=All", searchTerm);
        }
        static string AddZero(int value)
        {
            // Values under 10 get one leading zero, so 7 gives "07" while 12 stays "12".
            if (value < 10)
            {
                return string.Format("0{0}", value);
            }
            return value.ToString();
        }
        static void OpenWebPage(string web)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = web;
            // Shell execution lets the OS hand the URL to its registered handler instead of trying
            // to run it as a program.
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }
        #region IEpisodeExtension Members

        public void Execute(Movie movie, Episode ep, object arg)
        {
            // A non-null arg becomes the extra search term through its ToString text.
            OpenWebPage(SearchFilesTubeFor(movie.Title, ep.Season, ep.EpisodeNo, arg == null ? null : arg.ToString()));
        }

        public void Execute(Movie movie, Episode ep)
        {
            Execute(movie, ep, null);
        }

        public string Title
        {
            get { return "Search FilesTube..."; }
        }

        #endregion
    }
}
