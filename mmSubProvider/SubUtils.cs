/*
 * Builds the site's season, download and search URLs and pads episode numbers for matching.
 */
using System;

namespace mmSubProvider
{
    public class SubUtils
    {
        public static string GetMovieUrl(string aId, int aSeason)
        {
            return String.Format("http://tvsubtitles.net/tvshow-{0}-{1}.html", aId, aSeason);
        }

        public static string GetSubtitleUrl(string aSubId)
        {
            return String.Format("http://tvsubtitles.net/download-{0}.html", aSubId);
        }

        public static string MovieSearchUrl
        {
            get
            {
                return "http://www.tvsubtitles.net/search.php";
            }
        }

        public static string AddZero(int value)
        {
            // Pads to two digits, for example 7 gives "07" while 12 stays "12".
            if (value < 10)
            {
                return String.Format("0{0}",value);
            }

            return value.ToString();
        }
    }
}
