/*
 * Code-behind for a list of access points. Each selection change copies the list's selected items
 * into the MainViewModel's SelectedAccessPoints. A click on a row's toggle button builds an
 * AccessPointStateChangeMessage from that row's AccessPoint, flips Normal to Locked or Locked to
 * Normal, and sends it through the default MvvmLight messenger.
 */
using GalaSoft.MvvmLight.Ioc;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Dranetia.AccessControlVxPlugin.ViewModel;
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.AccessControlIPC.ACSTypes;
using GalaSoft.MvvmLight.Messaging;
using Dranetia.AccessControlVxPlugin.Messages;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for AccessPointListView.xaml
    /// </summary>
    public partial class AccessPointListView : UserControl
    {
        public AccessPointListView()
        {
            InitializeComponent();
        }

        private void ApListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes the view's DataContext is a MainViewModel.
            MainViewModel vm = DataContext as MainViewModel;
            // A new list is built on every change, so the view model gets a snapshot and not the
            // list's live SelectedItems collection.
            List<AccessPoint> selectedItems = new List<AccessPoint>();
            foreach (AccessPoint item in apListView.SelectedItems)
            {
                selectedItems.Add(item);
            }
            vm.SelectedAccessPoints = selectedItems;
            
        }

        private void ToggleACPointStateButtonClick(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = (ToggleButton)sender;
            if (tb != null && tb.DataContext != null)
            {
                // Each row's toggle button inherits that row's AccessPoint as its DataContext.
                AccessPoint ap = tb.DataContext as AccessPoint;
                if (ap != null)
                {
                    AccessPointStateChangeMessage message = new AccessPointStateChangeMessage { AccessPoint = ap.GetACSAccessPoint() };
                    // A status other than Normal or Locked matches no case, and the message is
                    // still sent with the status unchanged.
                    switch (message.AccessPoint.Status)
                    {
                        case ACSAccessPointStatus.ACSAccessPointNormal:
                            message.AccessPoint.Status = ACSAccessPointStatus.ACSAccessPointLocked;
                            break;
                        case ACSAccessPointStatus.ACSAccessPointLocked:
                            message.AccessPoint.Status = ACSAccessPointStatus.ACSAccessPointNormal;
                            break;
                    }

                    // Delivered to every recipient registered for AccessPointStateChangeMessage.
                    Messenger.Default.Send(message);
                }
            }
        }
    }
}
