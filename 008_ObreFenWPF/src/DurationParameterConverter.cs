/*
 * Converts a numeric parameter of type T to int with Convert.ToInt32, and back to T with
 * Convert.ChangeType.
 */
using System;

namespace ObreFen.WPF
{
    public class DurationParameterConverter<T> : IParameterValueConverter<T, int>
    {
        public int Convert(T input)
        {
            return System.Convert.ToInt32(input);
        }

        public T ConvertBack(int input)
        {
            return (T)System.Convert.ChangeType(input, typeof(T));
        }
    }
}
