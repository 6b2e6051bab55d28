/*
 * A TextBox that selects all its text when it gains keyboard focus or is double-clicked, and keeps
 * the first click from collapsing that selection. The constructor registers all three handlers
 * with handledEventsToo set to true, so they run even after other handlers have marked the events
 * handled. The first click on an unfocused box focuses it, which fires GotKeyboardFocus and
 * selects all, and then raises TextHighlighted.
 */
namespace SelectBoxControl
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class ClickSelectTextBox : TextBox
    {
        public event Action TextHighlighted;

        public ClickSelectTextBox()
        {
            AddHandler(PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText), true);
            AddHandler(MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText), true);
        }

        private void SelectivelyIgnoreMouseButton(object sender,
                                                  MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            // Walks up the visual tree from the clicked element, which may be an inner part of the
            // template, until it reaches a TextBox or runs out of parents.
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    RaiseTextHighlighted();
                    // Marking the click handled stops the default handling that would place the
                    // caret and undo the select-all done on focus.
                    e.Handled = true;
                }
            }
        }

        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }

        public void RaiseTextHighlighted()
        {
            if (TextHighlighted != null)
            {
                TextHighlighted();
            }
        }
    }
}
