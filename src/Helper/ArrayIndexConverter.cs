using System;
using System.Globalization;
using System.Windows.Data;

namespace SalaahTimes.Helper
{
    /// <summary>
    /// Returns the item of a string array (first value) at a prayer's Id (second value, an XmlAttribute)
    /// </summary>
    public class ArrayIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string[] items = values[0] as string[];
            int index;
            // Returns null, so nothing is shown, when the array is absent, the Id is not an
            // integer, or the Id lies beyond the array.
            if (items == null || !int.TryParse(Common.GetXmlValue(values[1]) as string, out index) || index >= items.Length)
            {
                return null;
            }
            return items[index];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
