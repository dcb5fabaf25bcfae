/*
 * Holds one episode of a series: its season, number, title, air date and seen mark. Every setter
 * raises PropertyChanged through the base class, even when the value is unchanged, so bound views
 * update. Movie keeps these objects in its Episodes collection and counts the aired, unseen ones
 * from AirDate and Seen.
 */
using System;
using mmCore.Common;

namespace mmCore.Classes
{
    public class Episode : NotifyPropertyChangedBase
    {
        int _mSeason;
        int _mEpisodeNo;
        string _mTitle;
        DateTime _mAirDate;
        bool _mSeen;

        public int Season
        {
            get { return _mSeason; }
            set { _mSeason = value; RaisePropertyChanged(() => Season); }
        }

        public int EpisodeNo
        {
            get { return _mEpisodeNo; }
            set { _mEpisodeNo = value; RaisePropertyChanged(() => EpisodeNo); }
        }

        public string Title
        {
            get { return _mTitle; }
            set { _mTitle = value; RaisePropertyChanged(() => Title); }
        }

        /// <summary>
        /// DateTime.MinValue when the air date is unknown.
        /// </summary>
        public DateTime AirDate
        {
            get { return _mAirDate; }
            set { _mAirDate = value; RaisePropertyChanged(() => AirDate); }
        }

        public bool Seen
        {
            get { return _mSeen; }
            // Raises only Seen. A Movie's NotSeenTilToday listeners hear of the change only when
            // something sets that property.
            set { _mSeen = value; RaisePropertyChanged(() => Seen); }
        }
    }
}
