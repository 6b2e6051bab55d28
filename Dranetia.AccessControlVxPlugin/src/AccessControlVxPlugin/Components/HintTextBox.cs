using System;
using System.Windows;
using System.Windows.Controls;
using Dranetia.Phoenix.Common.Extensions;

namespace Dranetia.AccessControlVxPlugin.Components
{
	/// <summary>
	/// Shows the hint by writing it into Text itself, so a binding on Text receives the hint while
	/// it is displayed.
	/// </summary>
	public class HintTextBox : TextBox
	{
		/// <summary>Identifies the Hint dependency property</summary>
		public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
			"Hint",
			typeof(string),
			typeof(HintTextBox),
			new PropertyMetadata(null, HintChanged));

		public static readonly DependencyProperty IsHintVisibleProperty = DependencyProperty.Register(
			"IsHintVisible",
			typeof(bool),
			typeof(HintTextBox),
			new PropertyMetadata(true));

		/// <summary>Placeholder Text</summary>
		public string Hint
		{
			get { return (string)GetValue(HintProperty); }
			set { SetValue(HintProperty, value); }
		}

		public bool IsHintVisible
		{
			get { return (bool)GetValue(IsHintVisibleProperty); }
			private set { SetValue(IsHintVisibleProperty, value); }
		}

		private FrameworkElement _textContent;

		/// <summary>
		/// Nothing runs here, so the hint first shows after a focus change, a text change or a Hint
		/// assignment.
		/// </summary>
		public HintTextBox()
		{
			GotFocus += HintTextBoxGotFocus;
			LostFocus += HintTextBoxLostFocus;
			TextChanged += HintTextBoxTextChanged;
		}

		/// <summary>This is done in order to have the text "enter/leave focus"</summary>
		private void HintTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			UpdateText();
		}

		/// <summary>This is done in order to have the text "enter/leave focus"</summary>
		private void HintTextBoxGotFocus(object sender, RoutedEventArgs e)
		{
			UpdateText();
		}

		/// <summary>Very important when setting the binding of the text programatically</summary>
		private void HintTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateText();
		}

		/// <summary>Triggered when the hint is changed</summary>
		private static void HintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var hintTextBox = d as HintTextBox;
			if (hintTextBox != null)
			{
				hintTextBox.UpdateText();
			}
		}

		private static void HintStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var hintTextBox = d as HintTextBox;
			if (hintTextBox != null)
			{
				hintTextBox.UpdateText();
			}
		}

		/// <summary>Sets or unsets the hint. It should be the only method that changes the hint/text value</summary>
		private void UpdateText()
		{
			// The hint is visible only when the box is unfocused and Text is empty or equal to
			// Hint. A typed value equal to Hint counts as the hint.
			IsHintVisible = !IsFocused && (Text.IsNullOrEmpty() || string.Equals(Text, Hint));

			if (IsHintVisible)
			{
				Text = Hint;
			}
			else if (string.Equals(Text, Hint))
			{
				// Clears the hint on focus so typing starts in an empty box. Setting Text raises
				// TextChanged again, and that second pass sets the same value and stops.
				Text = null;
			}
		}

		/// <summary>Usual override detection</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_textContent = (FrameworkElement)GetTemplateChild("PART_ContentHost");
		}
	}
}
