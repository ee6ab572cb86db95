/*
 * Combines bound values into one boolean that is true only when at least one boolean is present
 * and every boolean is true.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace JalviTix.Converters
{
    public class AndBooleanMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Take only the boolean values; all others, including null, are skipped
            var booleans = values?.OfType<bool>().ToList() ?? [];
            // Without this check, an empty or all-null list would return true, since All is true
            // on an empty sequence.
            if (booleans.Count == 0)
                return false;

            return booleans.All(v => v);
        }
    }
}
