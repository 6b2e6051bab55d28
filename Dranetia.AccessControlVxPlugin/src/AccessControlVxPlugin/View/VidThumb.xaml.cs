using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dranetia.AccessControlVxPlugin.Utilities;
using System.Collections.Generic;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for VidThumb
    /// </summary>
    public partial class VidThumb
    {
        private const int _lowestFrame = 0;
        private const int _highestFrame = 10;

        /// <summary>
        /// Setting this to true starts the frame loop, and setting it to false stops it. The
        /// default is false.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(VidThumb),
            new PropertyMetadata(false, OnIsOpenPropertyChanged));
        private DispatcherTimer _dispatcherTimer;
        private int _currentFrame;
        private int _totalFrames;
        private System.TimeSpan _timeBetweenFrames = System.TimeSpan.FromSeconds(1);
        /// <summary>
        /// Number of frames requested from the event device, spaced _timeBetweenFrames apart.
        /// </summary>
        private int _evenNumberOfFrames = 10;
        private bool _showingClips;
        /// <summary>
        /// List of frames of SER content
        /// </summary>
        private List<BitmapSource> _frameList;

        /// <summary>
        /// Constructor
        /// </summary>
        public VidThumb()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accessor (get) and mutator (set) for IsOpen
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Starts SER frame clips in thumbnail
        /// </summary>
        private async void StartClips()
        {
            // Prevents a second load while a loop is already running.
            if (!_showingClips)
            {
                // reset label since it's purpose is to display unavailability of clips
                VidUnavailable.Visibility = Visibility.Hidden;

                // attempt to load clips/frames
                SerEventDevice currentEventDevice = DataContext as SerEventDevice;

                if (currentEventDevice != null)
                {
                    // The await resumes on the UI thread, but IsOpen may have changed while the
                    // frames were loading.
                    _frameList = await currentEventDevice.GetDataSourceFrames(_timeBetweenFrames, _evenNumberOfFrames);
                    if (_frameList != null && _frameList.Count > 0)
                    {
                        // The frame count is captured once, and the tick handler wraps on this
                        // value.
                        _totalFrames = _frameList.Count;
                        _currentFrame = 0;

                        if (_dispatcherTimer != null)
                        {
                            // Any earlier timer is stopped at once, before a new one replaces it.
                            _dispatcherTimer.Stop();
                        }

                        _showingClips = IsOpen;
                        _dispatcherTimer = new DispatcherTimer();
                        _dispatcherTimer.Tick += dispatcherTimerTick;
                        _dispatcherTimer.Interval = _timeBetweenFrames;

                        // in case we're waiting for thumbnail needed frames to be loaded, including b/c
                        // HTTP requests are done in parallel, we check each time before we start the
                        // timer that we should be running the clip
                        if (_showingClips)
                        {
                            VidProgress.Visibility = Visibility.Hidden;
                            _dispatcherTimer.Start();
                        }
                    }
                    else
                    {
                        VidProgress.Visibility = Visibility.Hidden;
                        VidUnavailable.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    VidProgress.Visibility = Visibility.Hidden;
                    VidUnavailable.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Handler for changing of IsOpenProperty
        /// </summary>
        /// <param name="source">affected dependency object</param>
        /// <param name="e">event args</param>
        private static void OnIsOpenPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            VidThumb vidThumbControl = source as VidThumb;

            // Each change of IsOpen starts or stops the clips once.
            if ((bool)e.NewValue == true)
            {
                vidThumbControl.StartClips();
            }
            else
            {
                vidThumbControl.StopClips();
            }
        }

        /// <summary>
        /// Returns a bitmap image based upon a resource string
        /// </summary>
        /// <param name="resourceName">filename</param>
        /// <returns>bitmap source</returns>
        private BitmapSource CreateBitmapSource(string resourceName)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + resourceName));
        }

        /// <summary>
        /// Stops frame clips
        /// </summary>
        private void StopClips()
        {
            // need to coordinate this with anything else touching _showingClips with thread safety
            // since this method can be called from OnIsOpenPropertyChanged
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // This runs later on the application dispatcher, not at the moment StopClips is
                // called.
                _showingClips = false;
                if (_dispatcherTimer != null)
                {
                    _dispatcherTimer.Stop();
                    _dispatcherTimer = null;
                }
            }));
        }

        /// <summary>
        /// Tick event for internal timer that drives when to show next frames
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        void dispatcherTimerTick(object sender, EventArgs e)
        {
            if (_frameList != null)
            {
                if (_frameList.Count > _currentFrame)
                {
                    // The bounds check above guards against _currentFrame exceeding a shorter
                    // list.
                    VidImage.Source = _frameList[_currentFrame];

                    double percentage;
                    double imageWidth = VidImage.ActualWidth;

                    // for the display of the current frame, try and show it
                    if (_totalFrames > 0 && imageWidth > 10)
                    {
                        // The marker's left margin is the frame index divided by the last index,
                        // times the image width minus the 10-pixel marker. For example, with 5
                        // frames and a width of 110, frame 2 gives 2/4*100 = 50.
                        percentage = (((double)_currentFrame / (_totalFrames - 1)) * (imageWidth - 10));

                        // With a single frame the formula is 0/0, which gives NaN, so the marker
                        // is left where it is.
                        if (!double.IsNaN(percentage))
                        {
                            Thickness newThickness = VidMarker.Margin;
                            newThickness.Left = percentage;
                            VidMarker.Margin = newThickness;
                        }
                    }
                }
            }

            // Advances on every tick, even when no frame is drawn, and wraps back to the first
            // frame.
            _currentFrame++;

            if (_currentFrame >= _totalFrames)
            {
                _currentFrame = _lowestFrame;
            }

            // Stops the timer from the tick side once IsOpen is false, in case the stop request
            // was missed.
            if (IsOpen == false)
            {
                StopClips();
            }
        }
    }
}
