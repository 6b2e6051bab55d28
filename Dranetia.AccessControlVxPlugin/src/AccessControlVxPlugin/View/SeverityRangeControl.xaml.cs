using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dranetia.Phoenix.Common.Components.Buttons;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for SeverityRangeControl.xaml
    /// </summary>
    public partial class SeverityRangeControl
    {
        private const int _lowSeverity = 1;
        private const int _highSeverity = 10;

        /// <summary>
        /// Raised with the begin text, then the end text, after every button click and after every
        /// keystroke that is accepted.
        /// </summary>
        public event Action<string, string> SeverityRangeChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public SeverityRangeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Increment the beginNumberText number up to a high of _highSeverity
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void BeginUpClick(object sender, RoutedEventArgs e)
        {
            try 
            {
                // int.Parse throws on empty or non-numeric text. The catch below then resets the
                // control instead of stepping the value.
                int currentNum = int.Parse(beginNumberText.Text);
                currentNum++;

                if (currentNum > _highSeverity)
                {
                    currentNum = _highSeverity;
                }

                beginNumberText.Text = currentNum.ToString();

                // Keeps begin at or below end by raising end to match the new begin.
                int endNum = int.Parse(endNumberText.Text);
                if (currentNum > endNum)
                {
                    endNumberText.Text = currentNum.ToString();
                }
            }
            catch (Exception)
            {
                // Any parse failure in either box sets both to the high end, so the range stays
                // ordered at 10-10.
                beginNumberText.Text = _highSeverity.ToString();
                endNumberText.Text = _highSeverity.ToString();
            }

            RaiseSeverityRangeChanged();
        }

        /// <summary>
        /// Decrement the beginNumberText number down to a low of _lowSeverity
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void BeginDownClick(object sender, RoutedEventArgs e)
        {
            try
            {
                int currentNum = int.Parse(beginNumberText.Text);
                currentNum--;

                if (currentNum < _lowSeverity)
                {
                    currentNum = _lowSeverity;
                }

                beginNumberText.Text = currentNum.ToString();
            }
            catch (Exception)
            {
                // Only begin is reset here. Lowering begin can never put it above end.
                beginNumberText.Text = _lowSeverity.ToString();
            }

            RaiseSeverityRangeChanged();
        }
        
        /// <summary>
        /// Increment the endNumberText number up to a high of _highSeverity
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void EndUpClick(object sender, RoutedEventArgs e)
        {
            try
            {
                int currentNum = int.Parse(endNumberText.Text);
                currentNum++;

                if (currentNum > _highSeverity)
                {
                    currentNum = _highSeverity;
                }

                endNumberText.Text = currentNum.ToString();
            }
            catch (Exception)
            {
                // Only end is reset here. Raising end can never put it below begin.
                endNumberText.Text = _highSeverity.ToString();
            }

            RaiseSeverityRangeChanged();
        }

        /// <summary>
        /// Decrement the endNumberText number down to a low of _lowSeverity
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void EndDownClick(object sender, RoutedEventArgs e)
        {
            try
            {
                int currentNum = int.Parse(endNumberText.Text);
                currentNum--;

                if (currentNum < _lowSeverity)
                {
                    currentNum = _lowSeverity;
                }

                endNumberText.Text = currentNum.ToString();

                // Keeps end at or above begin by lowering begin to match the new end.
                int beginNum = int.Parse(beginNumberText.Text);
                if (beginNum > currentNum)
                {
                    beginNumberText.Text = currentNum.ToString();
                }
            }
            catch (Exception)
            {
                // Any parse failure in either box sets both to the low end, so the range stays
                // ordered at 1-1.
                beginNumberText.Text = _lowSeverity.ToString();
                endNumberText.Text = _lowSeverity.ToString();
            }

            RaiseSeverityRangeChanged();
        }

        /// <summary>
        /// Returns true if the given string is a number
        /// </summary>
        /// <param name="text">string to validate as a numeric value</param>
        /// <returns>result of string validation</returns>
        private bool ValidateStringAsNumber(string text)
        {
            // Rejects any character other than digits, '.' and '-'. A '.' or '-' passes this
            // check, but int.Parse then throws on it and the catch below blocks the keystroke.
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Text input validation - only accept numbers between _lowSeverity and _highSeverity
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!ValidateStringAsNumber(e.Text))
            {
                e.Handled = true;
                return;
            }

            // PreviewTextInput fires before the box changes, so the candidate text is built by
            // hand. For example, "1" followed by "0" gives "10", which is accepted. "10" followed
            // by "1" gives "101", which is rejected.
            string temp = formText(sender as TextBox, e.Text);

            try
            {
                int newNumber = int.Parse(temp);
                if (newNumber < _lowSeverity || newNumber > _highSeverity)
                {
                    e.Handled = true;
                    return;
                }

                // Typing into one box can move the other box so that begin stays at or below end.
                if (sender == beginNumberText)
                {
                    int endNum = int.Parse(endNumberText.Text);
                    if (newNumber > endNum)
                    {
                        endNumberText.Text = newNumber.ToString();
                    }
                    // Passes newNumber rather than the box text, because the typed character is
                    // not in the box yet.
                    SeverityRangeChanged(newNumber.ToString(), endNumberText.Text);
                }
                else
                {
                    int beginNum = int.Parse(beginNumberText.Text);
                    if (newNumber < beginNum)
                    {
                        beginNumberText.Text = newNumber.ToString();
                    }
                    SeverityRangeChanged(beginNumberText.Text, newNumber.ToString());
                }
            }
            catch (Exception)
            {
                // Blocks the keystroke when the candidate or the other box cannot be parsed.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the supplied text in addtion to the current text in the textbox
        /// </summary>
        /// <param name="textbox">textbox to check input against</param>
        /// <param name="preview">supplied text that will be added</param>
        /// <returns>text that will be in the textbox if the preview were to succeed</returns>
        string formText(TextBox textbox, string preview)
        {
            /* text is selected, will become new value */
            if (textbox.SelectionLength == textbox.Text.Length)
            {
                // Also matches an empty box, where both lengths are 0, so the first character
                // typed becomes the whole value.
                return preview;
            }

            return textbox.Text + preview;
        }

        /// <summary>
        /// Raises the SeverityRangeChanged event
        /// </summary>
        public void RaiseSeverityRangeChanged()
        {
            // Reads the current box text, so callers receive strings that have not been
            // range-checked.
            SeverityRangeChanged(beginNumberText.Text, endNumberText.Text);
        }
    }
}
