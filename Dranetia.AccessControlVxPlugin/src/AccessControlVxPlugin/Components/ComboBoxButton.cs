using System;
using System.Windows;
using System.Windows.Controls;

namespace Dranetia.AccessControlVxPlugin.Components
{
    public class ComboBoxButton : ComboBox
    {
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(Object), typeof(ComboBoxButton), null);

        public Object ButtonContent
        {
            get => GetValue(ButtonContentProperty);

            set => SetValue(ButtonContentProperty, value);
        }

        /// <summary>
        /// Raised with the clicked item and its index each time an item is chosen, including the
        /// same item twice.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        static ComboBoxButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxButton),
                new FrameworkPropertyMetadata(typeof(ComboBoxButton)));
        }

        /// <summary>
        /// Constructor start listening to the SelectionChanged event. 
        /// </summary>
        public ComboBoxButton()
        {
            SelectionChanged += ComboBoxButtonSelectionChanged;
        }

        private void ComboBoxButtonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedItem != null)
            {
                ItemClicked?.Invoke(this, new ItemClickedEventArgs(SelectedItem, SelectedIndex));
                // Set back to -1, which will allow the same item to be selected and the Selection Changed event to be fired
                SelectedIndex = -1;
            }

        }
    }
}
