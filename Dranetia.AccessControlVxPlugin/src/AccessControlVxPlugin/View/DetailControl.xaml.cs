/*
 * Code-behind for the detail panel: after loading its XAML, it resolves a PluginLog from the Unity
 * container on ViewModelLocator.Container and keeps it in _logger.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

using Dranetia.AccessControlVxPlugin.Messages;
using Dranetia.AccessControlVxPlugin.ViewModel;
using System.Windows;
using System.Windows.Controls;
using PluginLogger;
using Unity;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for DetailControl.xaml
    /// </summary>
    public partial class DetailControl : UserControl
    {
        private PluginLog _logger;

        public DetailControl()
        {
            InitializeComponent();
            // The container must already be set up when this control is constructed.
            _logger = ViewModelLocator.Container.Resolve<PluginLog>();
        }
    }
}
