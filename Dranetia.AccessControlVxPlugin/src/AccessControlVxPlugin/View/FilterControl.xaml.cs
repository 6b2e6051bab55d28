using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Unity;

namespace Dranetia.AccessControlVxPlugin.View
{
    using Dranetia.AccessControlVxPlugin.ViewModel;

    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        /// <summary>
        /// Constructor for FilterControl
        /// </summary>
        public FilterControl()
        {
            this.InitializeComponent();
            // A DataContext that arrives from XAML or from a parent is kept; otherwise the
            // MainViewModel comes from the Unity container that ViewModelLocator holds.
            if (!(DataContext is MainViewModel))
            {
                MainViewModel mainVM = ViewModelLocator.Container.Resolve<MainViewModel>();
                this.DataContext = mainVM;
            }
        }

        /// <summary>
        /// MainViewModel holds state for the control
        /// </summary>
        public MainViewModel MainViewModel
        {
            get { return DataContext as MainViewModel; }
        }

        /// <summary>
        /// The MainViewModel null check covers a DataContext later replaced with something else, in
        /// which case the range change is dropped.
        /// </summary>
        private void SeverityRangeControlSeverityRangeChanged(string arg1, string arg2)
        {
            if (MainViewModel != null)
            {
                MainViewModel.SeverityRangeChanged(arg1, arg2);
            }
        }

        private void SitCategoryFilterSelectorBoxItemSelected(object sender, Dranetia.Phoenix.Common.Components.ComboBoxes.ItemSelectedEventArgs e)
        {
            // Picking a category clears the chosen situation. Unlike the other handlers, this one
            // does not check for null, so it throws when the DataContext is not a MainViewModel.
            MainViewModel.Situation = null;
        }

        private void LabelMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MainViewModel != null)
            {
                // A double-click on the label flips UseMatchCamera on or off.
                MainViewModel.UseMatchCamera = !MainViewModel.UseMatchCamera;
            }
        }

        /// <summary>
        /// Validate each Date and Time Control individually
        /// </summary>
        /// <param name="sender"> object that raised RoutedEvent</param>
        /// <param name="e"> routedEventArgs </param>
        private void PARTStartDatePickerPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidateDateTimeControls(e);
        }

        /// <summary>
        /// Validate input for Date and Time Controls
        /// </summary>
        /// <param name="e"> TextCompositionEventArgs</param>
        private static void ValidateDateTimeControls(TextCompositionEventArgs e)
        {
            // Composed input may hold several characters; it is blocked when any is a letter.
            // Only letters are blocked; digits, separators and other symbols still reach the date
            // picker.
            if (!e.Text.Any(Char.IsLetter))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Validate each Date and Time Control individually
        /// </summary>
        /// <param name="sender"> object that raised RoutedEvent</param>
        /// <param name="e"> routedEventArgs </param>
        private void PARTEndDatePickerPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidateDateTimeControls(e);
        }
    }
}
