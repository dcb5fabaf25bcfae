/*
 * Contract for loading and saving the Movie list given a stream; SaveMovies returns whether it
 * succeeded.
 */
using System.Collections.Generic;
using System.IO;
using mmCore.Classes;

namespace mmCore.Interfaces
{
    public interface IDataProvider
    {
        List<Movie> ReadMovies(Stream str);
        bool SaveMovies(Stream str, List<Movie> aMovies);
    }
}
