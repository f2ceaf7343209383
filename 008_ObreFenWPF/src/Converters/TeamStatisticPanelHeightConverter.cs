/*
 * Chooses a panel height from how many items are in the bound collection. A value that is not a
 * collection, or a collection with more than two items, gives 395. A collection with two items or
 * fewer, including an empty one, gives 781.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ObreFen.WPF.Common;


namespace ObreFen.WPF.Converters
{
    public class TeamStatisticPanelHeightConverter : ConverterBase
    {
        public override object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            const int SmallHeight = 395;
            IEnumerable<object> collection = value as IEnumerable<object>;
            if ( collection == null )
            {
                return SmallHeight;
            }

            // Count() walks through the whole enumerable unless the collection already knows its
            // size.
            if ( collection.Count() > 2 )
            {
                return SmallHeight;
            }

            // 395 * 2 - 9 = 781, the tall height used for up to two items.
            return SmallHeight * 2 - 9;
        }
    }
}
