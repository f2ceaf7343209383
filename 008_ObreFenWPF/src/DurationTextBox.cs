/*
 * Edits a duration as text split by a colon, keeping the bound Value between zero and MaxValue.
 * The static part registers attached Value, MaxValue and Title properties, and changing MaxValue
 * re-coerces Value so it stays in range. OnApplyTemplate wires its handlers once, and they share
 * state held in closures. Gaining focus turns the text into its editable form; arrow keys and the
 * mouse wheel step it through IncreaseDecreaseTime; TextChanged rebuilds each edit from the
 * previous text so typing overwrites digits and keeps the colon in place. Losing focus turns the
 * text back into the display string, and copy, cut, paste and drag-copy are blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObreFen.WPF.Converters;

namespace ObreFen.WPF
{
    public class DurationTextBox : TextBox
    {
        #region static members

        #region Value

        /// <summary>
        /// CoerceValue keeps Value between zero and MaxValue. Because MaxValue defaults to zero,
        /// every Value coerces to zero until MaxValue is set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached(
                "Value", 
                typeof(TimeSpan), 
                typeof(DurationTextBox), 
                new PropertyMetadata(default(TimeSpan), ValueUpdated, CoerceValue));

        public static TimeSpan GetValue(DependencyObject element) => (TimeSpan)element.GetValue(ValueProperty);

        public static void SetValue(DependencyObject element, TimeSpan value) =>
            element.SetValue(ValueProperty, value);

        #endregion

        #region MaxValue

        /// <summary>
        /// A change re-runs Value's coercion, so an already stored Value is pulled back under the
        /// new bound. The handlers built in OnApplyTemplate keep the MaxValue they read at that
        /// time.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.RegisterAttached(
                "MaxValue", 
                typeof(TimeSpan), 
                typeof(DurationTextBox), 
                new PropertyMetadata(default(TimeSpan), (d, e) => d.CoerceValue(ValueProperty)));

        public static TimeSpan GetMaxValue(DependencyObject element) => 
            (TimeSpan)element.GetValue(MaxValueProperty);

        public static void SetMaxValue(DependencyObject element, TimeSpan value) =>
            element.SetValue(MaxValueProperty, value);

        #endregion

        #region Title

        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title",
            typeof(string),
            typeof(DurationTextBox),
            new PropertyMetadata(null));

        public static string GetTitle(DependencyObject element) =>
            (string)element.GetValue(TitleProperty);

        public static void SetTitle(DependencyObject element, string value) =>
            element.SetValue(TitleProperty, value);

        #endregion

        private static void ValueUpdated(DependencyObject dp, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// A value that is not a TimeSpan is returned untouched; a TimeSpan goes to CorrectValue
        /// for clamping.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            TimeSpan basevalue;

            if (baseValue is TimeSpan)
            {
                basevalue = (TimeSpan)baseValue;
            }
            else
            {
                return baseValue;
            }

            return CorrectValue(d, basevalue);
        }

        /// <summary>
        /// Clamps to zero first, then to MaxValue. With MaxValue of 10 minutes, -5 s becomes zero
        /// and 12 minutes becomes 10 minutes; anything in between is returned unchanged.
        /// </summary>
        private static TimeSpan CorrectValue(DependencyObject d, TimeSpan timeSpan)
        {
            var min = TimeSpan.Zero;
            var max = GetMaxValue(d);
            if (timeSpan < min)
            {
                return min;
            }

            if (timeSpan > max)
            {
                return max;
            }

            return timeSpan;
        }

        #endregion

        /// <summary>
        /// Parses the text, steps it by one second or one minute, clamps it to zero..maxValue and
        /// formats it back to the editable form of maxLength characters. Null or empty input is
        /// returned as it is. Uses no instance state.
        /// </summary>
        private string IncreaseDecreaseTime(
            string input, 
            bool inscreaseSeconds, 
            int maxLength, 
            TimeSpan maxValue,
            bool increase)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var longTimeSpan = DurationTimeSpanToStringConverter.ConvertFromString(input);
            var operation = increase ? 1 : -1;
            // Seconds are stepped when the caret or pointer is past the colon, or when counting
            // down from 60 s or less. So 45 s stepped down gives 44 s rather than dropping to
            // zero, while 5 minutes stepped down in the minute part gives 4 minutes.
            if (inscreaseSeconds || (!increase && longTimeSpan.TotalSeconds <= 60))
            {
                longTimeSpan = longTimeSpan.Add(TimeSpan.FromSeconds(operation));
            }
            else
            {
                longTimeSpan = longTimeSpan.Add(TimeSpan.FromMinutes(operation));
            }

            if (longTimeSpan < TimeSpan.Zero)
            {
                longTimeSpan = TimeSpan.Zero;
            }

            if (longTimeSpan > maxValue)
            {
                longTimeSpan = maxValue;
            }

            var str = DurationTimeSpanToStringConverter.ConvertToString(longTimeSpan);
            var longStr = DurationTimeSpanToStringConverter.ConvertToEditable(str, maxLength);
            return longStr;
        }

        /// <summary>
        /// Stops the handlers from being wired a second time when the template is applied again.
        /// </summary>
        private bool handlersAdded;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (handlersAdded)
            {
                return;
            }

            handlersAdded = true;

            var splitter = ':';
            var placeholder = '_';

            // Everything below is computed once and captured by the handlers. maxLength is the
            // length of MaxValue's string form and colonIndex is the colon's position in it, so
            // the field layout follows MaxValue: if that string were 99:59, maxLength is 5 and
            // colonIndex is 2.
            var maxValue = GetMaxValue(this);
            var minValue = TimeSpan.Zero;
            var maxValueStr = DurationTimeSpanToStringConverter.ConvertToString(maxValue);
            var minValueStr = DurationTimeSpanToStringConverter.ConvertToString(minValue);
            var maxLength = maxValueStr.Length;
            var colonIndex = maxValueStr.IndexOf(splitter);

            // State shared by the handlers. activeTextBox is the focused box the wheel acts on.
            // handleTextChanged is cleared while a handler writes Text itself, so TextChanged does
            // not rewrite that write. previousText is the last accepted text, which TextChanged
            // rebuilds edits from.
            TextBox activeTextBox = null;
            var handleTextChanged = true;
            var previousText = "";

            #region copy-paste handlers

            // Drag-and-drop copies out of the box are cancelled.
            DataObject.AddCopyingHandler(this, (s, e) =>
                                                                               {
                                                                                   if (e.IsDragDrop)
                                                                                   {
                                                                                       e.CancelCommand();
                                                                                   }
                                                                               });

            // Marking the query handled while CanExecute stays false disables copy, cut and paste
            // in this box, including their keyboard shortcuts.
            CommandManager.AddPreviewCanExecuteHandler(this, (s, e) =>
                                                             {
                                                                 if (e.Command == ApplicationCommands.Copy
                                                                     || e.Command == ApplicationCommands.Cut
                                                                     || e.Command == ApplicationCommands.Paste)
                                                                 {
                                                                     e.Handled = true;
                                                                 }
                                                             });

            #endregion

            #region keyboard handlers
            // On focus the text is converted to its editable form of maxLength characters and
            // stored as the baseline for TextChanged.
            PreviewGotKeyboardFocus += (s, e) =>
            {
                var textBox = e.NewFocus as TextBox;
                if (textBox == null)
                {
                    return;
                }

                activeTextBox = textBox;
                handleTextChanged = false;
                try
                {
                    textBox.Text = DurationTimeSpanToStringConverter.ConvertToEditable(textBox.Text, maxLength);
                    previousText = textBox.Text;
                }
                finally
                {
                    handleTextChanged = true;
                }
            };

            // On leaving, the text goes through FixSeconds and is parsed and re-formatted to the
            // display string. previousText becomes null, so TextChanged leaves edits alone until
            // focus returns.
            PreviewLostKeyboardFocus += (s, e) =>
            {
                var textBox = e.OldFocus as TextBox;
                if (textBox == null)
                {
                    return;
                }

                activeTextBox = null;
                handleTextChanged = false;
                try
                {
                    var time = DurationTimeSpanToStringConverter.ConvertFromString(DurationTimeSpanToStringConverter.FixSeconds(textBox.Text));
                    textBox.Text = DurationTimeSpanToStringConverter.ConvertToString(time);
                    previousText = null;
                }
                finally
                {
                    handleTextChanged = true;
                }
            };

            // Up and Down step the field under the caret: a caret after colonIndex steps seconds,
            // anywhere else steps minutes. All other keys pass through to TextChanged.
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key != Key.Up && e.Key != Key.Down)
                {
                    return;
                }

                // handle arrow keys
                handleTextChanged = false;
                // The flag is cleared before the try, so the early return below still restores it
                // in finally.
                try
                {
                    var textBox = e.OriginalSource as TextBox;
                    if (textBox == null)
                    {
                        return;
                    }

                    var index = textBox.CaretIndex;

                    if (e.Key == Key.Up)
                    {
                        textBox.Text = IncreaseDecreaseTime(textBox.Text, index > colonIndex, maxLength, maxValue, true);
                    }
                    else if (e.Key == Key.Down)
                    {
                        textBox.Text = IncreaseDecreaseTime(textBox.Text, index > colonIndex, maxLength, maxValue, false);
                    }

                    previousText = textBox.Text;
                    // Assigning Text moves the caret, so its old index is put back.
                    textBox.CaretIndex = index;
                }
                finally
                {
                    handleTextChanged = true;
                }
            };

            #endregion

            #region mouse wheel handler
            // Acts only while a box has keyboard focus. The pointer's horizontal position, as a
            // percentage of the box width, is compared with the colon's share of the text. With
            // colonIndex 2 and maxLength 5 the marker is 2*100/4 = 50, so wheeling over the right
            // half steps seconds. A positive Delta counts up.
            PreviewMouseWheel += (sender, e) =>
            {
                handleTextChanged = false;
                try
                {
                    if (activeTextBox == null)
                    {
                        return;
                    }

                    var rectSize = activeTextBox.ActualWidth;
                    var cursorPosition = Mouse.GetPosition(activeTextBox).X;

                    var partitionMarker = colonIndex * 100 / (maxLength - 1);
                    var partition = (cursorPosition * 100) / rectSize;

                    var ci = activeTextBox.CaretIndex;
                    activeTextBox.Text = IncreaseDecreaseTime(activeTextBox.Text, partition > partitionMarker, maxLength, maxValue, e.Delta > 0);
                    previousText = activeTextBox.Text;
                    activeTextBox.CaretIndex = ci;
                }
                finally
                {
                    handleTextChanged = true;
                }
            };
            #endregion

            #region input handler
            // Rebuilds each edit from previousText instead of accepting the raw text. Digits
            // overwrite in place, removed digits become placeholders, the colon stays at
            // colonIndex and the caret is moved to match. Writes made by the other handlers (flag
            // cleared) and any edit while previousText is empty are left as they are.
            TextChanged += (s, e) =>
            {
                if (!handleTextChanged)
                {
                    return;
                }

                var textBox = e.OriginalSource as TextBox;
                var newText = textBox?.Text;

                if (string.IsNullOrEmpty(previousText))
                {
                    return;
                }

                handleTextChanged = false;
                try
                {
                    var newString = previousText;
                    var ci = textBox.CaretIndex;

                    // Each change is applied to a working copy. The first change whose added text
                    // IsValid rejects ends the loop, which keeps what was built so far and moves
                    // the caret back over the rejected character.
                    foreach (var textChange in e.Changes.ToList())
                    {
                        var offset = textChange.Offset;
                        var removedLength = textChange.RemovedLength;
                        var addedLength = textChange.AddedLength;

                        var removedStr = previousText.Substring(offset, removedLength);
                        var addedStr = newText.Substring(offset, addedLength);

                        if (!DurationTimeSpanToStringConverter.IsValid(addedStr))
                        {
                            ci--;
                            break;
                        }

                        // Removed characters are replaced by a placeholder run rather than
                        // deleted, so the length stays fixed. A removed colon is not counted,
                        // which leaves one placeholder fewer. This step always starts again from
                        // previousText.
                        if (removedLength > 0)
                        {
                            var removeLength = removedLength; // this value is modifiable
                            if (removedStr.Contains(splitter))
                            {
                                removeLength--; 
                            }

                            if (removeLength > 0)
                            {
                                newString = previousText.Remove(offset, removeLength).Insert(offset, DurationTimeSpanToStringConverter.GetPlaceholder(removeLength, placeholder));
                            }

                            // Backspace on the digit just after the colon moves the caret one more
                            // step left, in front of the colon, so the next backspace reaches the
                            // digits before it.
                            if (offset - 1 == colonIndex // remove only digit
                                && !Keyboard.IsKeyDown(Key.Delete)
                                && removedLength == 1
                                && removedLength != addedLength)
                            {
                                ci--;
                            }

                            // Deleting one character moves the caret past its placeholder, and
                            // over the colon as well when the deleted digit sat just before it.
                            if (removedLength == 1 // remove splitter
                                && Keyboard.IsKeyDown(Key.Delete))
                            {
                                ci += offset + 1 == colonIndex ? 2 : 1;
                            }
                        }

                        // Typed text overwrites the same number of characters, as in overtype
                        // mode. Typing at the colon writes just after it. Typing at or past
                        // maxLength is dropped and the caret is stepped back.
                        if (addedLength > 0)
                        {
                            if (offset < maxLength)
                            {
                                var offsetToInsert = offset;
                                if (offset == colonIndex)
                                {
                                    offsetToInsert++;
                                    ci++;
                                }

                                newString = newString.Remove(offsetToInsert, addedLength).Insert(offsetToInsert, addedStr);
                            }
                            else
                            {
                                ci--;
                            }

                            // After the digit just before the colon is typed, the caret jumps over
                            // the colon.
                            if (offset + 1 == colonIndex)
                            {
                                ci++;
                            }
                        }

                        // If the colon has gone, it is inserted back at colonIndex and the string
                        // is cut to its length before the insert, which drops the last character.
                        if (newString.IndexOf(splitter) < 0)
                        {
                            // add splitter
                            newString = newString.Insert(colonIndex, splitter.ToString()).Substring(0, newString.Length);
                            if (offset == colonIndex)
                            {
                                ci++;
                            }
                        }
                    }

                    // The result passes through Correct, and a negative caret is clamped to zero.
                    // The finally block re-arms the flag and stores the written text as the new
                    // baseline.
                    textBox.Text = DurationTimeSpanToStringConverter.Correct(newString);
                    textBox.CaretIndex = ci < 0 ? 0 : ci;
                }
                finally
                {
                    handleTextChanged = true;
                    previousText = textBox.Text;
                }
            };
            #endregion
        }
    }
}
