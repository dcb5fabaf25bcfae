/*
 * Movie lists are loaded from and saved to XML by wrapping them in MovieList and running
 * XmlSerializer over a stream, while the path overloads open or create the file and pass the
 * stream on. Serialization errors go to ExceptionManager.ReportError and show up in the return
 * value, which is null from reading and false from saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using mmCore.Classes;
using mmCore.Common;
using mmCore.Interfaces;

namespace mmXmlDataProvider
{
    public class XmlDataProvider : IDataProvider
    {
        public const string ProviderVersion = "0.1.0.0";

        public List<Movie> ReadMovies(string aPath)
        {
            // A missing file gives an empty list, while a file that fails to deserialize gives
            // null.
            if (!File.Exists(aPath))
                return new List<Movie>();

            var f = new FileStream(aPath, FileMode.Open);
            var result = ReadMovies(f);
            f.Close();
            return result;
        }

        public List<Movie> ReadMovies(Stream str)
        {
            Object o;
            try
            {
                var xs = new XmlSerializer(typeof (MovieList));
                TextReader tr = new StreamReader(str);
                o = xs.Deserialize(tr);
            }
            catch (Exception ex)
            {
                ExceptionManager.ReportError(ex);
                // Callers must tell this null apart from the empty list returned for a missing
                // file.
                return null;
            }

            // The Version read back is not checked, so only the list is returned.
            return ((MovieList) o).Movies;
        }

        public bool SaveMovies(string aPath, List<Movie> aMovies)
        {
            // The list is written to a file beside aPath first and copied over aPath only when
            // the save succeeds, so a failed save leaves the existing file as it was.
            var tempPath = aPath + ".tmp";
            var f = new FileStream(tempPath, FileMode.Create);
            var result = SaveMovies(f, aMovies);
            f.Close();
            if (result)
                File.Copy(tempPath, aPath, true);
            // The temporary file is removed whether or not the save succeeded.
            File.Delete(tempPath);
            return result;
        }

        public bool SaveMovies(Stream str, List<Movie> aMovies)
        {
            try
            {
                // Each save stamps the current ProviderVersion into the output.
                var mm = new MovieList {Movies = aMovies, Version = ProviderVersion};

                var xs = new XmlSerializer(typeof (MovieList));
                TextWriter tw = new StreamWriter(str);
                xs.Serialize(tw, mm);
            }
            catch (Exception ex)
            {
                ExceptionManager.ReportError(ex);
                return false;
            }
            return true;
        }
            
        /// <summary>
        /// This wrapper is serialized instead of the bare list, so the XML carries Version next to
        /// Movies.
        /// </summary>
        [Serializable]
        public class MovieList
        {
            public List<Movie> Movies { get; set; }
            public string Version { get; set; }
        }

    }
}
