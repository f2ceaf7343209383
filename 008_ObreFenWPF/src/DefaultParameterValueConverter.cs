/*
 * Identity converter: both directions return the input unchanged, for parameters whose raw and
 * displayed types match.
 */
using System;

namespace ObreFen.WPF
{
    public class DefaultParameterValueConverter<T> : IParameterValueConverter<T, T>
    {
        public T Convert(T input)
        {
            return input;
        }

        public T ConvertBack(T input)
        {
            return input;
        }
    }
}
