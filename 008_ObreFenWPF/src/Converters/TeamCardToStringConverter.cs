/*
 * Builds a one-line label for a team card from its team, category and tournament names, skipping
 * any part that is null and joining the rest with a padded bar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using ObreFen.Common;

namespace ObreFen.WPF.Converters
{
    public class TeamCardToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Anything that is not a team card passes through unchanged.
            if (!(value is ITeamCardContract teamCard))
            {
                return value;
            }

            List<string> values = new List<string>();
            if (teamCard.Team != null)
            {
                values.Add(teamCard.Team.TeamName);
            }
            if (teamCard.Category != null)
            {
                values.Add(teamCard.Category.CategoryName);
            }
            if (teamCard.Tournament != null)
            {
                values.Add(teamCard.Tournament.TournamentName);
            }

            // With only team and tournament set the result is "Team  |  Cup"; with none set it is
            // an empty string.
            return string.Join("  |  ", values);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
