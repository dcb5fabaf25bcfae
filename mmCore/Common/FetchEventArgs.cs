using System;

namespace mmCore.Common
{
    public class FetchEventArgs : EventArgs
    {
        /// <summary>
        /// The text fetched; empty when the download failed.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// The object handed to WebFetch.Fetch.
        /// </summary>
        public object Data { get; set; }
    }
}
