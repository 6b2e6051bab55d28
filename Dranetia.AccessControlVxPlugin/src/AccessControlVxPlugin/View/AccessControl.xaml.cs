/*
 * Lets the user browse, add, edit and delete access-control system entries held by the shared
 * MainViewModel. It switches between a list grid and a settings grid inside the access-control
 * panel, and between that panel and a setup panel. Every handler reads and writes state through
 * the DataContext, which the constructor fills from the container when the XAML has not. Form
 * controls are synced with the view model by hand: bindings are pulled into the controls when
 * setup opens, and pushed back only after validation and an accepted AddAccessControl, followed by
 * SaveAccessControlSettings. Deletion goes through a confirmation prompt that carries
 * DeleteCommand.
 */
using GalaSoft.MvvmLight.Command;
using Unity;
using Dranetia.AccessControlVxPlugin.Model;
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.AccessControlVxPlugin.ViewModel;
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for AccessControl.xaml
    /// </summary>
    public partial class AccessControl : UserControl
    {
        /// <summary>
        /// Identifies the SettingVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty SettingVisibilityProperty =
            DependencyProperty.Register("SettingVisibility",
               typeof(bool), typeof(AccessControl),
               new PropertyMetadata(false, new PropertyChangedCallback(OnSettingVisibilityChanged)));

        /// <summary>
        /// Created on the first read of DeleteCommand and reused after that.
        /// </summary>
        private ICommand _deleteCommand;

        /// <summary>
        /// Gets and sets the SettingVisibility property. This dependency property
        /// indicates whether the setup visiblity.
        /// </summary>
        public bool SettingVisibility
        {
            get { return (bool)GetValue(SettingVisibilityProperty); }
            set { SetValue(SettingVisibilityProperty, value); }
        }

        public AccessControl()
        {
            InitializeComponent();

            // When the XAML has not supplied a MainViewModel, the container's single shared
            // instance is used. Incoming events are re-enabled on it and SitCat is cleared before
            // it becomes the DataContext.
            if (!(DataContext is MainViewModel))
            {
                var mainViewModel = ViewModelLocator.Container.Resolve<MainViewModel>();
                mainViewModel.EventPluginState.IgnoreIncomingEvents = false;
                mainViewModel.EventPluginState.SitCat = null;
                DataContext = mainViewModel;
            }

            // Starts on the access-control panel with the setup panel hidden; SettingVisibility or
            // the settings button switches them.
            setupStackPanel.Visibility = Visibility.Collapsed;
            acStackPanel.Visibility = Visibility.Visible;

            // Only an SSLEnabled setting of exactly "0" trims the list view; a missing, blank or
            // any other value leaves all columns as declared in XAML.
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["SSLEnabled"]) && ConfigurationManager.AppSettings["SSLEnabled"] == "0")
            {
                GridViewColumn column = null;

                // Headers are matched by their text, so the strings "Auto Sel" and "SSL" must stay
                // in step with the XAML column headers.
                foreach (GridViewColumn c in gvAccessList.Columns)
                {
                    if (Convert.ToString(c.Header) == "Auto Sel")
                    {
                        c.Header = "Auto Select";
                        c.Width = 140;
                    }
                    if (Convert.ToString(c.Header) == "SSL")
                    {
                        column = c;
                    }
                }

                // The SSL column is removed after the loop so that the column collection is not
                // changed while it is being enumerated.
                if (column != null)
                {
                    gvAccessList.Columns.Remove(column);
                }
            }
        }

        /// <summary>
        /// Opens setup mode: shows the setup panel and hides the list panel, the settings button,
        /// the systems list and the manufacturer controls, all of which
        /// CloseAccessControlSettingsButtonClick restores.
        /// </summary>
        private void AccessControlSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            setupStackPanel.Visibility = Visibility.Visible;
            accessControlSettingsButton.Visibility = Visibility.Hidden;
            acStackPanel.Visibility = Visibility.Collapsed;
            accessControlSystems.Visibility = Visibility.Collapsed;
            // UpdateTarget copies the current view-model values into the IP, port, SSL and
            // auto-select controls, so setup opens showing the stored values rather than whatever
            // the controls held before.
            accessControlIPEdit.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            accessControlPortEdit.GetBindingExpression(Phoenix.Common.Components.NumericUpDown.ValueProperty).UpdateTarget();
            useSSLCheckbox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            autoselectcheckbox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            accessControlManufacture.Visibility = Visibility.Collapsed;
            addManufacturerCheckBox.Visibility = Visibility.Collapsed;

            if (DataContext is MainViewModel viewModel)
            {
                // Clears ShowACLoading and sets IsSettingEnabled while setup is open; closing
                // setup resets only IsSettingEnabled.
                viewModel.ShowACLoading = false;
                viewModel.IsSettingEnabled = true;
            }
        }
        /// <summary>
        /// Nothing changes when validation fails, and the form stays open when AddAccessControl
        /// returns false.
        /// </summary>
        private void SaveAccessControlSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            if (Validate())
            {
                if (DataContext is MainViewModel viewModel)
                {
                    var isUpdate = viewModel.AddAccessControl();

                    if (!isUpdate) return;

                    // With the entry accepted and the list non-empty, the control values are
                    // pushed into the view model with UpdateSource before
                    // SaveAccessControlSettings(true) is called.
                    if (isUpdate && viewModel.AccessControlList != null && viewModel.AccessControlList.Count > 0)
                    {
                        accessControlIPEdit.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                        accessControlPortEdit.GetBindingExpression(Phoenix.Common.Components.NumericUpDown.ValueProperty).UpdateSource();
                        useSSLCheckbox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
                        autoselectcheckbox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
                        viewModel.SaveAccessControlSettings(true);
                    }
                }
                // Switches back to the list grid and clears the selection, so Edit and Delete need
                // a fresh choice; this also runs when the DataContext is not a MainViewModel.
                grdAccessControlList.Visibility = Visibility.Visible;
                grdSetting.Visibility = Visibility.Collapsed;
                accessControlListView.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Checks the IP first, then the server name. Only the first failure is reported in a
        /// message box, and the method returns false at once, so both fields must pass for true.
        /// </summary>
        private bool Validate()
        {
            bool isValid = false;

            if (ValidateIP(accessControlIPEdit.Text))
            {
                isValid = true;
            }
            else
            {
                ConfirmationMessage.Show("Info", "Invalid IP address");
                isValid = false;
                return isValid;
            }

            if (!string.IsNullOrWhiteSpace(accessControlServerName.Text))
            {
                isValid = true;
            }
            else
            {
                ConfirmationMessage.Show("Info", "server name should not be empty");
                isValid = false;
                return isValid;
            }

            return isValid;
        }

        private bool ValidateIP(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
            {
                return false;
            }

            string[] ipArray = ip.Split('.');
            if (ipArray.Length != 4)
            {
                return false;
            }
            byte tempForParsing;

            // tempForParsing only receives the parsed value, which is discarded; all that counts
            // is whether each part parses.
            return ipArray.All(r => byte.TryParse(r, out tempForParsing));
        }

        /// <summary>
        /// Cancel access control setting button click.
        /// hide the access control setting page.
        /// </summary>
        private void CloseAccessControlSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            setupStackPanel.Visibility = Visibility.Collapsed;
            accessControlSettingsButton.Visibility = Visibility.Visible;
            acStackPanel.Visibility = Visibility.Visible;
            accessControlSystems.Visibility = Visibility.Visible;
            accessControlManufacture.Visibility = Visibility.Visible;
            addManufacturerCheckBox.Visibility = Visibility.Visible;
            
            if (DataContext is MainViewModel viewModel)
            {
                viewModel.IsSettingEnabled = false;
            }
        }

        /// <summary>
        /// Any selection change in the combo box refreshes the selected access user's image on the
        /// view model.
        /// </summary>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                viewModel.UpdateSelectedAccessUserImage();
            }
        }

        /// <summary>
        /// Keyboard filter for the IP box: setting Handled to true drops the typed character, so
        /// only digits and '.' get through. E.g. "7" and "." are kept, while "a" or "-" is
        /// rejected.
        /// </summary>
        private static void ValidateIP(TextCompositionEventArgs e)
        {
            char digit = Convert.ToChar(e.Text);
            if (char.IsDigit(digit) || digit.Equals('.'))
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Property change call back function
        /// </summary>
        /// <param name="d">Dependency object, entry point to the .cs from the XAML</param>
        /// <param name="e">Event arguments</param>
        private static void OnSettingVisibilityChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true acts: it shows setup and hides the list panel and settings
            // button, without the binding refresh the settings button does. A change to false
            // leaves the panels as they are.
            AccessControl obj = (AccessControl)d;
            bool? newValue = e.NewValue as bool?;
            if (newValue != null)
            {
                if (newValue == true)
                {
                    obj.setupStackPanel.Visibility = Visibility.Visible;
                    obj.accessControlSettingsButton.Visibility = Visibility.Hidden;
                    obj.acStackPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// validate IP input from keyboard
        /// </summary>
        private void TxtIpAddressPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidateIP(e);
        }

        /// <summary>
        /// Add Access control setting button click.
        /// Clear all fields on the setting page.
        /// </summary>
        private void AddAccessControlSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // Clears the view model's entry fields before showing the settings grid, so the form
            // starts blank for a new system.
            if (DataContext is MainViewModel viewModel)
            {
                viewModel.ClearAccessControlSystemEntry();
            }

            grdAccessControlList.Visibility = Visibility.Collapsed;
            grdSetting.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it copies the selected system's values into
        /// the view model's form properties, keeps the system in EditAccessControl, and shows the
        /// settings grid.
        /// </summary>
        private void EditSettingButtonClick(object sender, RoutedEventArgs e)
        {
            if (accessControlListView.SelectedIndex != -1)
            {
                if (DataContext is MainViewModel viewModel)
                {
                    // The list view's selected index is used directly as an index into
                    // AccessControlList, so both must list entries in the same order.
                    AccessControlSystem acs = viewModel.AccessControlList[accessControlListView.SelectedIndex];
                    viewModel.EditAccessControl = acs;
                    viewModel.AccessControlIP = acs.IPAddress;
                    viewModel.AccessControlPort = acs.Port;
                    viewModel.ACUseSSL = acs.UseSSL;
                    viewModel.ServerName = acs.ServerName;
                    viewModel.AutoSelectEvents = acs.AutoSelectEvents;
                }

                grdAccessControlList.Visibility = Visibility.Collapsed;
                grdSetting.Visibility = Visibility.Visible;
            }
        }

        private void DeleteSettingButtonClick(object sender, RoutedEventArgs e)
        {
            if (accessControlListView.SelectedIndex != -1)
            {
                // No deletion happens here; DeleteCommand is handed to the confirmation prompt.
                ConfirmationMessage.Show("Confirm", "Do you want to delete this?", DeleteCommand);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                // One RelayCommand is created on first access, and the same instance is returned
                // from then on.
                _deleteCommand = _deleteCommand ?? new RelayCommand(Delete);
                return _deleteCommand;
            }
        }

        /// <summary>
        /// Reads the selection when the command runs, removes that entry from AccessControlList,
        /// calls SaveAccessControlSettings(true) and clears the selection.
        /// </summary>
        private void Delete()
        {
            if (DataContext is MainViewModel viewModel)
            {
                AccessControlSystem acs = viewModel.AccessControlList[accessControlListView.SelectedIndex];
                viewModel.AccessControlList.Remove(acs);
                viewModel.SaveAccessControlSettings(true);
                accessControlListView.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Cancel access control setting button click
        /// </summary>
        private void CancelAccessControlSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // Returns to the list without validating or saving, and unlike Save it keeps the
            // current list selection.
            grdAccessControlList.Visibility = Visibility.Visible;
            grdSetting.Visibility = Visibility.Collapsed;
        }
    }
}
