// Stand-in for the host program's UI library (Dranetia.Phoenix.Common): plain subclasses of the WPF
// controls that the plug-in's XAML places, with the members it uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dranetia.Phoenix.Common.Components.Buttons
{
    /// <summary>
    /// A button that shows an image.
    /// </summary>
    public class HoverImageButton : Button
    {
    }

    /// <summary>
    /// The library's styled button.
    /// </summary>
    public class SeButton : Button
    {
    }
}

namespace Dranetia.Phoenix.Common.Components.ComboBoxes
{
    /// <summary>
    /// An item a FilterSelectorBox lists, with the text shown while it is selected.
    /// </summary>
    public interface IFilterSelectorBoxItem
    {
        string SelectionText { get; }
    }

    /// <summary>
    /// The item a user picked in a FilterSelectorBox.
    /// </summary>
    public class ItemSelectedEventArgs : EventArgs
    {
        public ItemSelectedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    /// <summary>
    /// A drop-down of filter items, each shown by its ToString. ItemSelected tells that the user picked an item.
    /// </summary>
    public class FilterSelectorBox : ComboBox
    {
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
            {
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(SelectedItem));
            }
        }
    }
}

namespace Dranetia.Phoenix.Common.Components
{
    /// <summary>
    /// A number box, bound two-way through Value.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).Text = e.NewValue.ToString()));

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (decimal.TryParse(Text, out decimal value))
            {
                Value = value;
            }
        }
    }

    /// <summary>
    /// A busy indicator.
    /// </summary>
    public class ProgressSpinner : ProgressBar
    {
        public ProgressSpinner()
        {
            IsIndeterminate = true;
        }
    }
}
