/*
 * An ObservableCollection of T marked Serializable; Movie keeps its episodes in one.
 */
using System;
using System.Collections.ObjectModel;

namespace mmCore.Common
{
    [Serializable]
    public class SObservableCollection<T> : ObservableCollection<T>
    {
    }
}
