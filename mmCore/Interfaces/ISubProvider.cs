/*
 * Looks up a subtitle for one episode and answers through OnFound.
 */
using System;

namespace mmCore.Interfaces
{
    public interface ISubProvider
    {
        event Action<string> OnFound;

        bool FindSubtitle(string title, int season, int episode);
    }
}
