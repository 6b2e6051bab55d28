/*
 * Hosts the main plugin view and forwards its UI events to a MainViewModel. If the DataContext is
 * not already a MainViewModel after InitializeComponent, one is resolved from the container. The
 * mouse handlers toggle the filter panel, the close button asks the view model to close the
 * plugin, and a selection in the events grid fills the details pane and may select the matching
 * access-control user.
 */
using System.Windows.Input;
using Unity;
using Dranetia.AccessControlVxPlugin.Utilities;

namespace Dranetia.AccessControlVxPlugin.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Dranetia.AccessControlVxPlugin.ViewModel;
    using Dranetia.Phoenix.Common;

    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Constructor for MainView
        /// </summary>
        public MainView()
        {
            this.InitializeComponent();
            // Leaves a view model that was set during InitializeComponent in place and otherwise
            // resolves one from the container.
            if (!(this.DataContext is MainViewModel))
            {
                var mainVM = ViewModelLocator.Container.Resolve<MainViewModel>();
                this.DataContext = mainVM;
            }
        }
        private void RectangleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handle click event for the rectangle.
            ToggleShowFilter();
        }
        private void ImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handle image click event
            ToggleShowFilter();
        }

        /// <summary>
        /// Both mouse handlers share this toggle. It does nothing when the DataContext is not a
        /// MainViewModel.
        /// </summary>
        void ToggleShowFilter()
        {
            MainViewModel vm = DataContext as MainViewModel;
            if (vm != null)
            {
                vm.ShowFilter = !vm.ShowFilter;
            }
        }

        /// <summary>
        /// Called when you click the 'Close' button.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void CloseButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            MainViewModel viewModel = this.DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.ClosePlugin();
            }
        }

        /// <summary>
        /// Called when something is selected in the Events grid.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void EventsControlSomethingSelected(object sender, EventArgs e)
        {
            // The handler only acts when the sender is an EventsControl and the DataContext is a
            // MainViewModel; otherwise the selection is ignored.
            EventsControl eventControl = sender as EventsControl;
            if (eventControl != null)
            {
                var viewModel = this.DataContext as MainViewModel;
                if (viewModel != null)
                {
                    viewModel.DetailsItem = eventControl.CurrentDetailsItem;
                    viewModel.ShowDetails = true;
                    // Only runs when the view model enables it, and it runs after DetailsItem has
                    // been assigned above, since the user id is read from that item.
                    if (viewModel.ACSelectUserOnEventSelection)
                    {
                        SerEventDevice item = viewModel.DetailsItem;
                        if (item != null)
                        {
                            // A missing or empty user_id entry skips the search, so the current
                            // user selection stays unchanged.
                            string userId = item.GetExtraDataProperty("user_id");
                            if (!string.IsNullOrEmpty(userId))
                            {
                                // Linear search with exact string equality. The first matching
                                // user is selected, and if no user matches, SelectedAccessUser
                                // keeps its previous value.
                                foreach (AccessUser user in viewModel.AccessControlUsers)
                                {
                                    if (user.Id == userId)
                                    {
                                        viewModel.SelectedAccessUser = user;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void StackPanelRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling to ancestors, so an enclosing
            // scroll viewer does not scroll to bring the focused child into view.
            e.Handled = true;
        }

        private void FilterTabItemGotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void AccessControlTabItemGotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
