/*
 * Attach a Placeholder property to text boxes. While it is set, the placeholder is written into
 * Text whenever the box loses focus while empty or blank, and cleared on focus when the text still
 * equals it. The change handler wires the focus events and applies the placeholder at once, so
 * XAML only needs to set the attached property.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
	public static class TextBoxExtensions
	{
		//http://stackoverflow.com/questions/833943/watermark-hint-text-placeholder-textbox-in-wpf

		public static readonly DependencyProperty PlaceholderProperty =
			DependencyProperty.RegisterAttached("Placeholder", typeof(string), typeof(TextBoxExtensions), new PropertyMetadata(null, PlaceholderChanged));

		static void PlaceholderChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var textbox = dependencyObject as TextBox;
			if (textbox == null)
				return;

			// Unsubscribing first keeps handlers from stacking when the value changes more than
			// once; with a null value they stay removed.
			textbox.LostFocus -= OnLostFocus;
			textbox.GotFocus -= OnGotFocus;

			if (args.NewValue != null)
			{
				textbox.GotFocus += OnGotFocus;
				textbox.LostFocus += OnLostFocus;
			}

			// Runs the lost-focus logic once, so an empty box shows the placeholder right away.
			OnLostFocus(textbox, null);
		}

		static void OnLostFocus(object sender, RoutedEventArgs routedEventArgs)
		{
			var textbox = sender as TextBox;

			if (String.IsNullOrEmpty(textbox.Text) || String.IsNullOrWhiteSpace(textbox.Text))
				textbox.Text = GetPlaceholder(textbox);
		}

		static void OnGotFocus(object sender, RoutedEventArgs routedEventArgs)
		{
			var textbox = sender as TextBox;
			var placeholder = GetPlaceholder(textbox);

			// Text that the user typed and that matches the placeholder is also cleared, because
			// the two cannot be told apart.
			if (textbox.Text == placeholder)
				textbox.Text = string.Empty;
		}

        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static void SetPlaceholder(DependencyObject element, String value)
		{
			element.SetValue(PlaceholderProperty, value);
		}

        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static string GetPlaceholder(DependencyObject element)
		{
			return (string)element.GetValue(PlaceholderProperty);
		}
	}
}
