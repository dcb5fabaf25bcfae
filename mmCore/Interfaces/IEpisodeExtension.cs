/*
 * An action on one episode of a series, shown by Title, run with or without an extra argument.
 */
using mmCore.Classes;

namespace mmCore.Interfaces
{
    public interface IEpisodeExtension
    {
        void Execute(Movie movie, Episode ep, object arg);
        void Execute(Movie movie, Episode ep);
        string Title { get; }
    }
}
