/*
 * Converts a parameter's byte array to a string with the ToString1251 extension and back with
 * ToBytes1251; null stays null in both directions.
 */
using System;
using ObreFen.Common.Extensions;

namespace ObreFen.WPF
{
    public class StringParameterValueConverter : IParameterValueConverter<Array, string>
    {
        public string Convert(Array input)
        {
            if (input == null)
            {
                return null;               
            }
            return input.ToString1251();
        }

        public Array ConvertBack(string input)
        {
            if (input == null)
            {
                return null;
            }
            return input.ToBytes1251();
        }
    }
}
