/*
 * A search started by Search; it reports single items through OnSearchProgress and the whole list
 * through OnFound.
 */
using System;
using System.Collections.Generic;

namespace mmCore.Interfaces
{
    public interface ISearchable<T>
    {
        event Action<List<T>> OnFound;
        event Action<T> OnSearchProgress;

        bool Search(string searchString);
    }
}
