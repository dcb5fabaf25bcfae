/*
 * Holds one tracked series: its title, id, cover locations, the season in view, the season count
 * and its episodes. Each setter raises PropertyChanged by name. Reloading and NotSeenTilToday are
 * marked XmlIgnore, so XML serialization leaves them out of a saved list. NotSeenTilToday is
 * computed from Episodes on each read.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using mmCore.Common;

namespace mmCore.Classes
{
    public class Movie : NotifyPropertyChangedBase
    {
        string _mTitle;
        string _mId;
        string _mCoverWeb;
        string _mCoverLocal;
        int _mSeason;
        int _mSeasonCount;
        SObservableCollection<Episode> _mEpisodes;
        bool _mReloading;

        public string Title
        {
            get { return _mTitle; }
            set { _mTitle = value; RaisePropertyChanged(() => Title); }
        }

        public string Id
        {
            get { return _mId; }
            set { _mId = value; RaisePropertyChanged(() => Id); }
        }

        public string CoverWeb
        {
            get { return _mCoverWeb; }
            set { _mCoverWeb = value; RaisePropertyChanged(() => CoverWeb); }
        }

        public string CoverLocal
        {
            get { return _mCoverLocal; }
            set { _mCoverLocal = value; RaisePropertyChanged(() => CoverLocal); }
        }

        /// <summary>
        /// The season shown, one-based.
        /// </summary>
        public int Season
        {
            get { return _mSeason; }
            set { _mSeason = value; RaisePropertyChanged(() => Season); }
        }

        public int SeasonCount
        {
            get { return _mSeasonCount; }
            set { _mSeasonCount = value; RaisePropertyChanged(() => SeasonCount); }
        }

        /// <summary>
        /// May be null, for example for a series created without episodes; NotSeenTilToday treats
        /// null as zero.
        /// </summary>
        public SObservableCollection<Episode> Episodes
        {
            get { return _mEpisodes; }
            set { _mEpisodes = value; RaisePropertyChanged(() => Episodes); }
        }

        [XmlIgnore]
        public bool Reloading
        {
            get { return _mReloading; }
            set { _mReloading = value; RaisePropertyChanged(() => Reloading); }
        }

        /// <summary>
        /// How many episodes have aired by now and are not seen. It is counted on every read; a
        /// set only tells the views to read the count again.
        /// </summary>
        [XmlIgnore]
        public int NotSeenTilToday
        {
            get
            {
                if (_mEpisodes == null)
                    return 0;
                // Counts an episode only if it is unseen and has a known air date no later than
                // now. For example, take an unseen past episode, a seen past one, an unseen one
                // airing next week and an unseen one with MinValue: only the first counts, giving
                // 1. The MinValue check is needed because MinValue is earlier than any real date
                // and would otherwise always count.
                return _mEpisodes.Count(ep => !ep.Seen && ep.AirDate != DateTime.MinValue && ep.AirDate <= DateTime.Now);
            }
            // The value is ignored; setting it only makes views read the count again.
            set { RaisePropertyChanged(() => NotSeenTilToday); }
        }
    }
}
