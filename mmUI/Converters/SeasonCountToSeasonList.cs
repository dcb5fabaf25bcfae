/*
 * Turns a season count into the labels "Season 1" through "Season N" for binding; a count of 0 or
 * less gives an empty list, and converting back returns the list's length.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;

namespace mmUI.Converters
{
  public class SeasonCountToSeasonList : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var numberOfSeasons = (int)value;
      var seasonList = new List<string>();
      for (int i = 1; i <= numberOfSeasons; ++i)
      {
        seasonList.Add(string.Format("Season {0}", i));
      }
      return seasonList;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return ((List<string>) value).Count;
    }
  }
}
