/*
 * Holds one search hit as bindable properties: title, IMDb Id, cover URL, local cover path and
 * year. Each setter stores its value and then raises a change notification naming the property
 * through a lambda.
 */
using mmCore.Common;
using System;
using System.Xml.Serialization;

namespace mmImdbProvider
{
    [Serializable]
    public class SearchMovieResult : NotifyPropertyChangedBase
    {
        #region Attributes
        /// <summary>
        /// XmlSerializer writes only public members, so the data is serialized through the
        /// properties, not these fields.
        /// </summary>
        [XmlIgnore]
        private string _title;
        [XmlIgnore]
        private string _id;
        [XmlIgnore]
        private string _coverUrl;
        [XmlIgnore]
        private string _coverLocal;
        [XmlIgnore]
        private string _year;
        #endregion

        #region Properties
        public string Title
        {
            // The field is set before the notification, so handlers that read Title see the new
            // value.
            set { _title = value; RaisePropertyChanged(() => Title); }
            get { return _title; }
        }

        public string Id
        {
            set { _id = value; RaisePropertyChanged(() => Id); }
            get { return _id; }
        }

        public string CoverUrl
        {
            set { _coverUrl = value; RaisePropertyChanged(() => CoverUrl); }
            get { return _coverUrl; }
        }

        /// <summary>
        /// Not set by the search; it stays null until the main window's view model stores the thumbnail.
        /// </summary>
        public string CoverLocal
        {
            set { _coverLocal = value; RaisePropertyChanged(() => CoverLocal); }
            get { return _coverLocal; }
        }

        public string Year
        {
            set { _year = value; RaisePropertyChanged(() => Year); }
            get { return _year; }
        }
        #endregion
    }
}
