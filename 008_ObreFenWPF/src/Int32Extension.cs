/*
 * A XAML markup extension that hands back its stored integer as a boxed Int32 value.
 */
using System;
using System.Windows.Markup;

namespace ObreFen.WPF {

    public sealed class Int32Extension : MarkupExtension
    {
        public Int32Extension(int value)
        {
            Value = value;
        }

        public int Value { get; set; }

        public override object ProvideValue(IServiceProvider sp)
        {
            return Value;
        }
    }
}
