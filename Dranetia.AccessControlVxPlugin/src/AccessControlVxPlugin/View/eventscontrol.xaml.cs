/*
 * Provides the events list panel: it turns selected access-control events into timed video launch
 * content, drags that content to the host with a custom count cursor and a floating drop window,
 * and shows event details in a slide-out panel or a popup. A mouse move past the system drag
 * threshold builds _contentList from one event or from every selected event, and DoDrag then runs
 * a blocking drag with it. During the drag, the feedback and continue handlers share _dragCursor
 * and _newDropWindow with DoDrag. If the drag ends with no effect, the content goes to the host
 * directly. Other handlers acknowledge or suppress events and ask for user images through the
 * messenger.
 */
using GalaSoft.MvvmLight.Messaging;
using Unity;
using Dranetia.AccessControlVxPlugin.Messages;
using Dranetia.AccessControlVxPlugin.Model;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.AccessControlVxPlugin.ViewModel;
using Dranetia.Phoenix.PluginHostInterfaces;
using PluginLogger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for EventsControl.xaml
    /// </summary>
    public partial class EventsControl : UserControl
    {
        // Constants which define the rectangle for the layout being dragged
        private const double RectangleWidth = 1536;
        private const double RectangleHeight = 864;

        /// <summary>
        /// Window-relative point where the left button went down; mouse-move compares against it to
        /// decide when a drag starts.
        /// </summary>
        private Point _startPoint = new Point(0, 0);
        /// <summary>
        /// Content for the current drag, filled by StartDraggingList or StartDraggingItem and read
        /// by DoDrag; it survives between drags until one of them replaces it.
        /// </summary>
        private IList<LaunchContent> _contentList;
        private PluginLog _logger;
        /// <summary>
        /// Cursor built in DoDrag for the current drag and applied on every GiveFeedback callback.
        /// </summary>
        private Cursor _dragCursor;
        /// <summary>
        /// Floating window shown while the drag is over no valid target; it exists only between its
        /// creation in DoDrag and the end of DoDragDrop.
        /// </summary>
        private DragDropWindow _newDropWindow;
        /// <summary>
        /// Stays true for the whole drag because DragDrop.DoDragDrop blocks until the drop ends, so
        /// mouse moves during the drag cannot start a second one.
        /// </summary>
        private Boolean IsDragging;
        private LaunchDataSource _launchDataSource;
        /// <summary>
        /// Rebuilt by each CreateLaunchContentListFromEvent call with one entry per data source of
        /// a single event.
        /// </summary>
        private List<LaunchDataSource> _launchDataSourceList;

        public event EventHandler SomethingSelected;

        public EventsControl()
        {
            InitializeComponent();
            // The logger and view model come from the shared container, so this control can be
            // created from XAML without constructor arguments.
            _logger = ViewModelLocator.Container.Resolve<PluginLog>();
            // A DataContext already supplied as a MainViewModel is kept; anything else is replaced
            // with the container's instance.
            if (!(DataContext is MainViewModel))
            {
                var viewModel = ViewModelLocator.Container.Resolve<MainViewModel>();
                DataContext = viewModel;
            }

            // Register drag feedback events - these are triggered on the source of the drag (i.e. a camera in layout) 
            GiveFeedback += new GiveFeedbackEventHandler(DragSourceGiveFeedback);
            // Both handlers run on this control as the drag source; they rely on _dragCursor and
            // _newDropWindow that DoDrag sets before the drag starts.
            QueryContinueDrag += new QueryContinueDragEventHandler(DragSourceContinue);
        }

        /// <summary>
        /// Updated on every selection change, and set to null when the selected item is not an
        /// event.
        /// </summary>
        public SerEventDevice CurrentDetailsItem { get; set; }

        /// <summary>
        /// Change the visual representation of the dragged item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragSourceGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // When _dragCursor is null because the icon could not be built, the cursor is reset to
            // none rather than left at the default.
            Mouse.SetCursor(_dragCursor);

            // These lines make sure the cursor change shows
            e.UseDefaultCursors = false;
            e.Handled = true;

            // Update the display of the off destination DragDropWindow
            if (e.Effects == DragDropEffects.Move)
            {
                // A Move effect means the pointer is over a target that accepts the content, so
                // the floating window is hidden to avoid covering it.
                if (_newDropWindow != null)
                    if (_newDropWindow.IsActive)
                        _newDropWindow.Hide();
            }
            else if (e.Effects == DragDropEffects.None || e.Effects == DragDropEffects.Scroll)
            {
                // With no accepted effect, the window is moved to the pointer and shown; a window
                // that is already active is left alone, so it is not shown again on every feedback
                // call.
                if (_newDropWindow != null)
                    if (!_newDropWindow.IsActive)
                    {

                        _newDropWindow.UpdateWindowLocation();

                        _newDropWindow.Show();
                    }
            }
        }

        // Get the cursor for drag and drop from drag and drop icon XAML

        private Cursor GetDragCursor(int eventCount)
        {
            // The dragged-event count replaces the CAMCOUNT placeholder in the badge label, so
            // dragging three events draws "3" in the red circle in the icon's top-right corner.
            var icon = XamlReader.Load(new XmlTextReader(new StringReader(@"<UserControl 
                                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                                    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                                    <Grid x:Name=""root"" Width=""60"" Height=""60"" >
                                    <Image x:Name=""CameraIcon"" Width=""60"" Height=""60"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" Source=""{StaticResource DragCameraIconGeneral}""/>
                                    <Canvas>
                                        <Ellipse Fill=""#FFEA2323"" Width=""20"" Height=""20"" Canvas.Left=""40"" Canvas.Top=""0""/>
                                        <Label x:Name=""CameraName"" Width=""20"" Height=""20"" Content=""CAMCOUNT"" Foreground=""White"" FontFamily=""Arial"" FontSize=""11"" FontWeight=""Bold"" Canvas.Left=""40"" Canvas.Top=""0"" HorizontalContentAlignment=""Center"" VerticalContentAlignment=""Center"" />
                                    </Canvas>
                                </Grid>
                            </UserControl>".Replace("CAMCOUNT", eventCount.ToString())))) as FrameworkElement;

            // XamlReader can return an object that is not a FrameworkElement, and the cast then
            // yields null; in that case no cursor is made.
            if (icon != null)
            {
                // The element is never put in a visual tree, so it is measured and arranged by
                // hand to get a real size before it is turned into a bitmap cursor.
                icon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                icon.Arrange(new Rect(0.0, 0.0, icon.DesiredSize.Width, icon.DesiredSize.Height));

                // The hotspot is at the icon's center, so for the 60×60 grid the pointer sits at
                // (30, 30) in the middle of the image.
                return CursorHelper.CreateCursor(
                    icon,
                    (int)(icon.RenderSize.Width / 2.0),
                    (int)(icon.RenderSize.Height / 2.0));
            }

            return null;
        }

        /// <summary>
        /// Sets the state of the icon depending on position, for use by the next event handler:
        /// the DragSourceGiveFeedback event handler above
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragSourceContinue(object sender, QueryContinueDragEventArgs e)
        {
            // The drag keeps going only while the left button is held; releasing it anywhere drops
            // the content.
            if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) != 0)
            {
                // Update the display of the Drag and Drop window
                if (_newDropWindow != null)
                {
                    // The window follows the pointer on each query. When no window exists, the
                    // event is left unhandled and WPF's default decision applies.
                    _newDropWindow.UpdateWindowLocation();
                    e.Action = DragAction.Continue;
                    e.Handled = true;
                }
            }
            else
            {
                // Finish drag and drop
                e.Action = DragAction.Drop;
                e.Handled = true;
            }
        }

        private void DragSourcePreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Remember the current position.
            _startPoint = e.GetPosition(null);
            // Marking the press handled stops it from routing further, so only this handler sees
            // the button-down on the drag source.
            e.Handled = true;
        }

        private void DragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The IsDragging guard blocks re-entry while the blocking DoDragDrop call is still
            // running.
            if ((e.LeftButton == MouseButtonState.Pressed) && (!IsDragging))
            {
                Point mousePos = e.GetPosition(null);
                // The drag starts only after the pointer moves further than the system's minimum
                // drag distance on either axis, so ordinary clicks do not begin a drag.
                if ((Math.Abs(mousePos.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(mousePos.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    // Get the dragged ListViewItem
                    EventListViewItem listViewItem 
                      = FindListViewItem(sender as DependencyObject) as EventListViewItem;

                    // The list view is found by walking up the visual tree from the sender;
                    // without one, nothing is dragged.
                    ListView listView = FindListView(sender as DependencyObject) as ListView;

                    if (listView != null)
                    {
                        IsDragging = true;
                        e.Handled = true;
                        // Dragging a row that is already selected drags the whole selection;
                        // dragging an unselected row drags only that row's event.
                        if (listViewItem.IsSelected)
                        {
                            // There are multiple Camera Rows Selected
                            StartDraggingList(listViewItem, listView.SelectedItems, e);
                        }
                        else
                        {
                            SerEventDevice serEvent = listViewItem.Content as SerEventDevice;
                            StartDraggingItem(listViewItem, serEvent, e);
                        }

                        // Reached only after DoDragDrop returns, because the drag call blocks
                        // until the drop completes.
                        IsDragging = false;
                    }
                }
            }
        }

        private void StartDraggingList(EventListViewItem listViewItem, IList eventList, MouseEventArgs e)
        {
            if (eventList.Count > 0)
            {
                // A fresh list is built on each call, so content from an earlier drag never mixes
                // with the current selection.
                _contentList = new List<LaunchContent>();
                foreach (var currentObject in eventList)
                {
                    try
                    {
                        SerEventDevice eventDevice = currentObject as SerEventDevice;
                        // CreateLaunchContentFromEvent fills _launchDataSource, but only the
                        // per-data-source list from the next call is added to the drag content.
                        CreateLaunchContentFromEvent(eventDevice);
                        CreateLaunchContentListFromEvent(eventDevice);
                        // Every data source of every selected event is added, so two events with
                        // two sources each give four entries and a badge of 4.
                        if (_launchDataSourceList != null && _launchDataSourceList.Count > 0)
                        {
                            foreach (LaunchContent launchContent in _launchDataSourceList)
                                _contentList.Add(launchContent);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing event is logged and skipped, and the loop moves on to the
                        // remaining selected events.
                        _logger.TraceError("Unable to start drag and drop. Problem retrieving data source id:" + ex.Message);
                    }
                }

                // Called even if every event failed; DoDrag itself does nothing when the list is
                // empty.
                DoDrag(listViewItem, e);
            }
        }

        private void StartDraggingItem(EventListViewItem listViewItem, SerEventDevice eventDevice, MouseEventArgs e)
        {
            //construct llaunchcontent 
            try
            {
                CreateLaunchContentFromEvent(eventDevice);
                CreateLaunchContentListFromEvent(eventDevice);
                // When the event has no data sources, _contentList is not replaced and no drag
                // starts.
                if (_launchDataSourceList != null && _launchDataSourceList.Count > 0)
                {
                    _contentList = new List<LaunchContent>();
                    // foreach casts each LaunchDataSource to LaunchContent as it copies it into
                    // the drag list.
                    foreach (LaunchContent eventObject in _launchDataSourceList)
                        _contentList.Add(eventObject);
                    DoDrag(listViewItem, e);
                }
            }
            catch (Exception ex) {
                _logger.TraceError("Unable to start drag and drop. Problem retrieving data source id:" + ex.Message);
            }

        }

        private void DoDrag(ListViewItem listViewItem, MouseEventArgs e)
        {
            if (_contentList != null && _contentList.Count > 0)
            {
                // The badge count equals the number of data sources being dragged, not the number
                // of events.
                _dragCursor = GetDragCursor(_contentList.Count);

                // The drop window is tied to the element under the pointer and is sized with the
                // 1536×864 layout rectangle.
                _newDropWindow = new DragDropWindow(e.OriginalSource as FrameworkElement, RectangleWidth, RectangleHeight);

                // Blocks until the drop or cancel finishes; the feedback and continue handlers run
                // during this call.
                var effect = DragDrop.DoDragDrop(listViewItem, _contentList, DragDropEffects.Move);

                // No drag-drop effect was performed, return event to list of available events to drag or drop
                if (effect == DragDropEffects.None)
                {
                    if (DataContext is MainViewModel mainViewModel && mainViewModel.HostGeneral != null)
                    {
                        if (_contentList != null && _contentList.Count > 0)
                        {
                            // The host receives its own copy of the list, so later changes to
                            // _contentList do not affect it.
                            var lstEventContent = new List<Phoenix.PluginHostInterfaces.LaunchContent>(_contentList);
                            mainViewModel.HostGeneral.LaunchContentList(lstEventContent);
                    
                        }
                    }
                }
                // The window is closed and cleared after every drag, so the feedback handlers find
                // no stale window next time.
                if (_newDropWindow != null)
                {
                    _newDropWindow.Close();
                    _newDropWindow = null;
                }
            }
        }

        private void CreateLaunchContentFromEvent(SerEventDevice eventDevice)
        {
            // Cleared first, so a null event leaves no launch data from an earlier call.
            _launchDataSource = null;
            if (eventDevice != null)
            {
                // Playback defaults to now when the event time cannot be parsed, and to the parsed
                // event time otherwise.
                DateTime? playbackTime = DateTime.UtcNow;
                TimeSpan? loopDuration = null;
                try
                {
                    DateTime playbackDateTime;
                    if (TimeHelper.UtcStringToDateTime(eventDevice.Time, out playbackDateTime))
                        playbackTime = playbackDateTime;

                    // Shift time back for more context
                    playbackTime = playbackTime - TimeSpan.FromSeconds(5);

                    // Set loop duration to show clips in 10 second intervals
                    loopDuration = TimeSpan.FromSeconds(10);
                }
                catch (Exception ex)
                {
                    // On any failure the start time is dropped; the loop duration may still be
                    // null if the failure came before it was set.
                    playbackTime = null;
                }
                _launchDataSource = new LaunchDataSource()
                {
                    DataSourceId = eventDevice.GetDataSourceIdWithoutValidation(),
                    StartTimeUtc = playbackTime,
                    IsPlaying = true,
                    LoopDuration = loopDuration
                };
            }
        }

        private void CreateLaunchContentListFromEvent(SerEventDevice eventDevice)
        {
            // Always replaced with a new list, so a null event or an event with no sources leaves
            // it empty rather than stale.
            _launchDataSourceList = new List<LaunchDataSource>();
            if (eventDevice != null)
            {
                // Uses the same time rule as CreateLaunchContentFromEvent: the parsed event time,
                // or now, minus 5 seconds, looping for 10 seconds.
                DateTime? playbackTime = DateTime.UtcNow;
                TimeSpan? loopDuration = null;
                try
                {
                    DateTime playbackDateTime;
                    if (TimeHelper.UtcStringToDateTime(eventDevice.Time, out playbackDateTime))
                        playbackTime = playbackDateTime;

                    // Shift time back for more context
                    playbackTime = playbackTime - TimeSpan.FromSeconds(5);

                    // Set loop duration to show clips in 10 second intervals
                    loopDuration = TimeSpan.FromSeconds(10);
                }
                catch (Exception ex)
                {
                    playbackTime = null;
                }
                // One launch entry is made per data source id, and all entries share the same
                // start time and loop.
                List<String> dataSourceIds = eventDevice.GetDataSourceIdListWithoutValidation();
                foreach (String dataSourceId in dataSourceIds)
                {
                    LaunchDataSource launchDataSource = new LaunchDataSource()
                    {
                        DataSourceId = dataSourceId,
                        StartTimeUtc = (playbackTime.HasValue) ? playbackTime.Value.ToUniversalTime() : playbackTime,
                        IsPlaying = true,
                        LoopDuration = loopDuration
                    };
                    _launchDataSourceList.Add(launchDataSource);
                }
            }
        }

        private void ElistViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lv = sender as EventListView;
            if (lv != null)
            {
                // Any selected item that is not an event leaves CurrentDetailsItem null, and then
                // no notification is raised.
                this.CurrentDetailsItem = lv.SelectedItem as SerEventDevice;
                if (CurrentDetailsItem != null)
                {
                    // Subscribers are told only when an actual event is selected; they can read it
                    // from CurrentDetailsItem.
                    this.SomethingSelected.Invoke(this, new EventArgs());
                }
            }
        }

        private void ElistViewScrollChanged(object sender, RoutedEventArgs e)
        {
        }

        private void AcknowledgedPreviewMouse(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                EventListViewItem listViewItem
                      = FindListViewItem(sender as DependencyObject) as EventListViewItem;

                if (listViewItem != null)
                {
                    SerEventDevice serEvent = listViewItem.Content as SerEventDevice;
                    if (serEvent != null)
                    {
                        // The acknowledgement is started but not awaited, so the message and the
                        // filter refresh happen right away rather than after it finishes.
                        serEvent.AcknowledgeAsync();
                        // Other parts of the plugin learn about the acknowledgement through the
                        // default messenger, with the event attached.
                        Messenger.Default.Send(new AccessControlEventAcknowledgeMessage() { EventDevice = serEvent });
                        // The refresh is queued on the dispatcher rather than run inline, so it
                        // runs after the current mouse handling completes.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MainViewModel mainViewModel = this.DataContext as MainViewModel;
                            if (mainViewModel != null)
                                mainViewModel.ApplyCurrentFilter(true);
                        }));
                    }
                }
            }
        }

        private void DragDestinationEnter(object sender, DragEventArgs e)
        {
            // Every destination handler reports Link, so content dragged over this control is
            // offered as a link no matter the phase.
            e.Effects = DragDropEffects.Link;
        }

        private void DragDestinationLeave(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
        }

        private void DragDestinationOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
        }

        private void DragDestinationDrop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
        }


        private async void InProgressChecked(object sender, RoutedEventArgs e)
        {
            // Checking the box marks the row's event in progress by suppressing it.
            await HandleEventInProgress(sender as CheckBox, true);
        }

        private async void InProgressUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking reverses it by unsuppressing the event.
            await HandleEventInProgress(sender as CheckBox, false);
        }

        private async Task HandleEventInProgress(CheckBox checkbox, Boolean inProgress) 
        {
            if (checkbox != null)
            {
                // The box stays disabled while the request is pending, so the user cannot send a
                // second toggle before the first completes.
                checkbox.IsEnabled = false;
                try
                {
                    EventListViewItem listViewItem
                      = FindListViewItem(checkbox) as EventListViewItem;

                    if (listViewItem != null)
                    {
                        SerEventDevice serEvent = listViewItem.Content as SerEventDevice;
                        if (serEvent != null)
                        {
                            if (inProgress)
                            {
                                // The suppress or unsuppress call is awaited, so the finally block
                                // runs only once the request ends.
                                await serEvent.SuppressAsync();
                            }
                            else
                            {
                                await serEvent.UnSuppressAsync();
                            }
                        }
                    }
                }
                finally
                {
                    // Re-enabled even when the request throws, so the box never stays locked.
                    checkbox.IsEnabled = true;
                }
            }
        }

        private void ElistViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Alt with a double-click opens the details panel with the fast animation instead of
            // changing the selection.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                SlideOutDetails(sender as EventListView, true);
                return;
            }

            var lv = sender as EventListView;
            // A plain double-click on a selected row clears the selection.
            if (lv.SelectedItem != null)
                lv.SelectedItem = null;

        }

        private void CopyDetailsMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Shows details for the list's current selection with the normal-speed slide.
            SlideOutDetails(eListView);
        }

        private void DetailsSlideOutClose(object sender, RoutedEventArgs e)
        {
            ((Storyboard)Resources["SlideDetailsIn"]).Begin(this);
        }

        private void CopyAllClicked(object sender, RoutedEventArgs e)
        {
            // The whole details text goes to the clipboard, then the panel slides back in.
            Clipboard.SetText(SlideOutDetailsTextBox.Text);
            ((Storyboard)Resources["SlideDetailsIn"]).Begin(this);
        }

        private void SlideOutDetails(EventListView lv, Boolean fast = false)
        {
            // The index is checked against the item count because SelectedIndex is -1 when nothing
            // is selected.
            if (lv != null && lv.SelectedIndex >= 0 && lv.SelectedIndex < lv.Items.Count)
            {
                SerEventDevice eventDevice = lv.Items[lv.SelectedIndex] as SerEventDevice;
                if (eventDevice != null)
                {
                    String details = GetDetailsText(eventDevice);
                    SlideOutDetailsTextBox.Text = details;
                    // The fast storyboard is used only for the Alt+double-click path; other
                    // callers get the normal slide.
                    if (fast) {
                        ((Storyboard)Resources["SlideDetailsOutFast"]).Begin(this);
                    }
                    else {
                        ((Storyboard)Resources["SlideDetailsOut"]).Begin(this);
                    }
                }
            }
        }

        private String GetDetailsText(SerEventDevice ed)
        {
            // Builds the text one line per field, starting with type, status, local time in a
            // fixed 12-hour format, name and severity.
            String details = "Type: " + ed.SituationTypeForDisplay;
            details += "\nStatus: " + ed.Status;
            details += "\nTime: " + TimeHelper.UtcStringToLocalTimeString(ed.Time, "M/d/yyyy hh:mm:ss tt");
            details += "\nName: " + ed.EventSourceForDisplay;

            details += "\nSeverity: " + ed.UserSeverity.ToString();

            // IP address, device type and user name lines appear only when there is a value, and
            // an Unknown device type is omitted.
            if(!string.IsNullOrEmpty(ed.Dev_Ip))
                details += "\nIP Address: " + ed.Dev_Ip;
            if (ed.Dev_DeviceType != DeviceType.Unknown)
                details += "\nDevice Type: " + ed.Dev_DeviceType.ToString();

            if (!string.IsNullOrEmpty(ed.SourceUserNameForDisplay))
                details += "\nuser Name: " + ed.SourceUserNameForDisplay;

            if (ed.Properties != null)
            {
                foreach (var prop in ed.Properties)
                {
                    // The raw "_data" property is skipped; every other property is written as a
                    // label followed by its value.
                    if (prop.Key == "_data")
                        continue;
                    String name = MainViewModel.GetCamelCaseName(prop.Key);
                    name = MainViewModel.PrepLabel(name);
                    // A value that reads as JSON after name conversion is pretty-printed on the
                    // lines that follow its label.
                    String value = MainViewModel.GetCamelCaseName(prop.Value.ToString());
                    if (JsonFormatter.IsJson(value))
                    {
                        value = "\n" + JsonFormatter.FormatJson(value);
                    }
                    details += "\n" + name + " " + value;
                }
                // Extra data is listed only when Properties is present, each entry indented by
                // three spaces under an "Extra Data:" heading.
                if (ed.ExtraDataProperties != null && ed.ExtraDataProperties.Count > 0)
                {
                    details += "\nExtra Data:";
                    foreach (var exprop in ed.ExtraDataProperties)
                    {
                        String name = MainViewModel.GetCamelCaseName(exprop.Key);
                        name = MainViewModel.PrepLabel(name);
                        String value = MainViewModel.GetCamelCaseName(exprop.Value.ToString());
                        details += "\n   " + name + " " + value;
                    }
                }
            }
            return details;
        }

        private void OpenPopupWithDetails(EventListView lv)
        {
            // Uses the same selection check and text as the slide-out panel, but shows the text in
            // the popup and gives it keyboard focus.
            if (lv != null && lv.SelectedIndex >= 0 && lv.SelectedIndex < lv.Items.Count)
            {
                SerEventDevice eventDevice = lv.Items[lv.SelectedIndex] as SerEventDevice;
                if (eventDevice != null)
                {
                    String details = GetDetailsText(eventDevice);
                    DetailsTextBox.Text = details;
                    DetailsPopup.IsOpen = true;
                    DetailsTextBox.Focus();
                
                }
            }
        }


        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            DetailsPopup.IsOpen = false;
        }

        private void UserImageMouseEnter(object sender, MouseEventArgs e)
        {

            try
            {
                // Any failure here, including a source that is not an Image, is ignored, so
                // hovering never raises an error.
                var eventObj = ((Image)e.Source).DataContext as SerEventDevice;

                // An image is requested only once per event: after the reply fills UserImage,
                // later hovers send nothing.
                if (eventObj != null && eventObj.UserImage == null)
                {
                    // The request needs a user_id in the event's extra data; without one, no
                    // message is sent.
                    String id = eventObj.GetExtraDataProperty("user_id");
                    if (!string.IsNullOrEmpty(id))
                        Messenger.Default.Send(new UserImageMessage() { UserId = id, EventObject = eventObj });

                }

            }
            catch { }
        }

        /// <summary>
        /// Finds the nearest ListViewItem above a given item on the visual tree.
        /// </summary>
        /// <param name="dependencyObject">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent that is a ListViewItem. If no matching
        /// item can be found, a null reference is returned.</returns>
        public DependencyObject FindListViewItem(DependencyObject dependencyObject)
        {   
                // The search starts at the parent, so passing a ListViewItem returns the next
                // ListViewItem above it, not the item itself.
                var parent = VisualTreeHelper.GetParent(dependencyObject);
                if (parent == null) return null;
                // Recurses one level per call until it finds a ListViewItem or reaches the root,
                // where GetParent returns null.
                return parent as ListViewItem ?? FindListViewItem(parent);
        }

        public DependencyObject FindListView(DependencyObject dependencyObject)
        {
            // Works the same way as FindListViewItem but stops at the first ListView above the
            // element.
            var parent = VisualTreeHelper.GetParent(dependencyObject);
            if (parent == null) return null;
            return parent as ListView ?? FindListView(parent);
        }

        private void eListView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A right-button release on the list opens the details popup for the selected event.
            if (e.ChangedButton == MouseButton.Right)
            {
                OpenPopupWithDetails(sender as EventListView);
            }
        }
    }
}
