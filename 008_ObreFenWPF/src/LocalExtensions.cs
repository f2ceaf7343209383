/*
 * Helpers for WPF views. One checks whether a content control's text would be cut off by measuring
 * it with the control's own font, padding and size. Two others reach the window behind a templated
 * element and get a window's native handle. The last pair turns an enum into a
 * member-to-display-name dictionary using localized strings, falling back to the member name.
 */
using ObreFen.Common;
using ObreFen.WPF.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObreFen.WPF
{
    public static class LocalExtensions
    {
        public static bool IsTextTrimmed(this ContentControl contentControl, bool wrap = true)
        {
            if (contentControl == null)
            {
                return false;
            }
            double totalWidth = 0;
            double totalHeight = 0;
            // Width is read first and a positive ActualWidth then overrides it, so the laid-out
            // size wins over the declared one; NaN (auto) and zero are skipped.
            if (!double.IsNaN(contentControl.Width) && contentControl.Width > 0)
            {
                totalWidth = contentControl.Width;
            }

            if (!double.IsNaN(contentControl.ActualWidth) && contentControl.ActualWidth > 0)
            {
                totalWidth = contentControl.ActualWidth;
            }

            // With no usable width there is nothing to measure against, so the text is reported as
            // not trimmed.
            if (totalWidth == 0)
            {
                return false;
            }

            // Height is resolved the same way, but zero is allowed here; it only turns off the
            // height check further down.
            if (!double.IsNaN(contentControl.Height) && contentControl.Height > 0)
            {
                totalHeight = contentControl.Height;
            }

            if (!double.IsNaN(contentControl.ActualHeight) && contentControl.ActualHeight > 0)
            {
                totalHeight = contentControl.ActualHeight;
            }

            var currentTypeface = new Typeface(
                contentControl.FontFamily,
               contentControl.FontStyle,
               contentControl.FontWeight,
               contentControl.FontStretch);

            // Content is measured through ToString, so non-text content is measured by its string
            // form, and null content is measured as empty text.
            var formattedText = new FormattedText(
                contentControl.Content?.ToString() ?? string.Empty,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                contentControl.FlowDirection,
                currentTypeface,
                contentControl.FontSize,
                contentControl.Foreground);

            var totalWidthPadding = contentControl.Padding.Left + contentControl.Padding.Right;
            var totalHeightPadding = contentControl.Padding.Top + contentControl.Padding.Bottom;

            if (wrap)
            {
                // The text is wrapped within the width left after horizontal padding, clamped at
                // zero because a negative maximum width is not accepted.
                formattedText.MaxTextWidth = Math.Max(0, totalWidth - totalWidthPadding);
            }

            // When wrapping, MinWidth is the widest piece that cannot be broken, such as the
            // longest word; otherwise the whole single line is used. Example: width 100 and
            // padding 5+5 with a 95-wide line gives 105 > 100, so the text is trimmed.
            var isTooLong = wrap
                                 ? formattedText.MinWidth + totalWidthPadding > totalWidth
                                 : formattedText.Width + totalWidthPadding > totalWidth;
            // Height only matters when wrapping and when a height was found.
            bool isTooTall = wrap && totalHeight > 0 && formattedText.Height + totalHeightPadding > totalHeight;

            return isTooTall || isTooLong;
        }

        public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
        {
            // The cast throws if the argument is not a FrameworkElement; the action runs only when
            // the templated parent is a Window.
            if (((FrameworkElement)templateFrameworkElement).TemplatedParent is Window window)
            {
                action(window);
            }
        }

        public static IntPtr GetWindowHandle(this Window window)
        {
            var wih = new WindowInteropHelper(window);
            // Returns zero until the window's native window has been created.
            return wih.Handle;
        }

        /// <summary>
        /// Builds keys like "Enum.Color.Printer.Red" for member Red of enum Color with
        /// deviceTypeName "Printer". Values and names come back in the same order, so index i pairs
        /// them.
        /// </summary>
        public static Dictionary<T, string> GetEnumUIValuesList<T>(string deviceTypeName) where T : Enum
        {
            var result = new Dictionary<T, string>();

            Array values = Enum.GetValues(typeof(T));
            string[] names = Enum.GetNames(typeof(T));

            for (int i = 0; i < values.Length; i++)
            {
                T item = (T)values.GetValue(i);
                // Members for which IsRangeIgnored is true are left out of the result.
                if (item.IsRangeIgnored())
                {
                    continue;
                }

                var displayAttribute = LocalizationHelper.GetByKey("Enum." + item.GetType().Name + "." + deviceTypeName + "." + item);

                if (displayAttribute.Empty())
                {
                    displayAttribute = (string)names.GetValue(i);
                }

                // Two names sharing one value give the same key, and Add throws on the second.
                result.Add(item, displayAttribute);
            }

            return result;
        }

        /// <summary>
        /// Same as the overload above, but the key has no device-type part, for example
        /// "Enum.Color.Red".
        /// </summary>
        public static Dictionary<T, string> GetEnumUIValuesList<T>() where T : Enum
        {
            var result = new Dictionary<T, string>();

            Array values = Enum.GetValues(typeof(T));
            string[] names = Enum.GetNames(typeof(T));

            for (int i = 0; i < values.Length; i++)
            {
                T item = (T)values.GetValue(i);
                if (item.IsRangeIgnored())
                {
                    continue;
                }

                var displayAttribute = LocalizationHelper.GetByKey("Enum." + item.GetType().Name + "." + item);

                if (displayAttribute.Empty())
                {
                    displayAttribute = (string)names.GetValue(i);
                }

                result.Add(item, displayAttribute);
            }

            return result;
        }
    }

}
