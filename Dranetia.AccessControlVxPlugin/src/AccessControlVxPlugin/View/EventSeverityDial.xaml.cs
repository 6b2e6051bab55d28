/*
 * Paints the ten cells of a severity dial from a single integer. A change to Severity reaches
 * OnSeverityChanged, which hands the new value to SetDialColors. SetDialColors visits positions 1
 * to 10 in order and tells SetCellColor whether each one is lit. A lit cell takes the brush
 * matching its position and an unlit one takes gray, so any valid severity lights cells 1 up to
 * that value. The brushes are fields of each control instance and are only assigned to the cells,
 * never modified.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dranetia.AccessControlVxPlugin.View
{
    /// <summary>
    /// Interaction logic for EventSeverityDial.xaml
    /// </summary>
    public partial class EventSeverityDial : UserControl
    {
        /// <summary>
        /// The default of -9 lies outside the accepted range but never reaches the callback,
        /// because WPF invokes it only on an actual value change. The cells therefore keep their
        /// initial Fill until Severity is first assigned, and assigning the current value again
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register("Severity", typeof(int), typeof(EventSeverityDial), new PropertyMetadata(-9, OnSeverityChanged));
        /// <summary>
        /// Shared fill for every cell that is not lit.
        /// </summary>
        private SolidColorBrush EventSeverityGray = new SolidColorBrush(Color.FromRgb(121, 122, 124));
        /// <summary>
        /// Brush N is used only by cell N, whatever the severity is. With severity 3, cells 1, 2
        /// and 3 each show their own brush and the other seven show gray.
        /// </summary>
        private SolidColorBrush EventSeverity1 = new SolidColorBrush(Color.FromRgb(55, 181, 126));
        private SolidColorBrush EventSeverity2 = new SolidColorBrush(Color.FromRgb(95, 196, 107));
        private SolidColorBrush EventSeverity3 = new SolidColorBrush(Color.FromRgb(150, 211, 84));
        private SolidColorBrush EventSeverity4 = new SolidColorBrush(Color.FromRgb(183, 211, 64));
        private SolidColorBrush EventSeverity5 = new SolidColorBrush(Color.FromRgb(219, 219, 22));
        private SolidColorBrush EventSeverity6 = new SolidColorBrush(Color.FromRgb(255, 221, 0));
        private SolidColorBrush EventSeverity7 = new SolidColorBrush(Color.FromRgb(242, 184, 0));
        private SolidColorBrush EventSeverity8 = new SolidColorBrush(Color.FromRgb(234, 144, 0));
        private SolidColorBrush EventSeverity9 = new SolidColorBrush(Color.FromRgb(228, 101, 0));
        private SolidColorBrush EventSeverity10 = new SolidColorBrush(Color.FromRgb(204, 0, 0));

        /// <summary>
        /// Constructor for the new EventSeverityDial control
        /// </summary>
        public EventSeverityDial()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The severity to display in the control.  Will set between 1 and 10.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public int Severity
        {
            get
            {
                return (int)this.GetValue(SeverityProperty);
            }

            set
            {
                // Data bindings set the value through SetValue without calling this setter, which
                // is why the repaint happens in the registered callback.
                this.SetValue(SeverityProperty, value);
            }
        }

        /// <summary>
        /// Invoked for every Severity change from code or binding. A value outside 0 to 10 makes
        /// SetDialColors throw here, so the error reaches whatever assigned Severity.
        /// </summary>
        private static void OnSeverityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as EventSeverityDial).SetDialColors((int)e.NewValue);
        }

        /// <summary>
        /// Chooses the cell by position and sets its Fill to its own brush or to gray. Any position
        /// other than 1 to 10 falls through the switch and leaves every cell as it was.
        /// </summary>
        private void SetCellColor(int cellPos, bool showColor)
        {
            switch (cellPos)
            {
                case 1:
                    if (showColor == true)
                    {
                        this.SeverityBarCell1.Fill = this.EventSeverity1;
                    }
                    else
                    {
                        this.SeverityBarCell1.Fill = this.EventSeverityGray;
                    }
                    break;
                case 2:
                    if (showColor == true)
                    {
                        this.SeverityBarCell2.Fill = this.EventSeverity2;
                    }
                    else
                    {
                        this.SeverityBarCell2.Fill = this.EventSeverityGray;
                    }
                    break;
                case 3:
                    if (showColor == true)
                    {
                        this.SeverityBarCell3.Fill = this.EventSeverity3;
                    }
                    else
                    {
                        this.SeverityBarCell3.Fill = this.EventSeverityGray;
                    }
                    break;
                case 4:
                    if (showColor == true)
                    {
                        this.SeverityBarCell4.Fill = this.EventSeverity4;
                    }
                    else
                    {
                        this.SeverityBarCell4.Fill = this.EventSeverityGray;
                    }
                    break;
                case 5:
                    if (showColor == true)
                    {
                        this.SeverityBarCell5.Fill = this.EventSeverity5;
                    }
                    else
                    {
                        this.SeverityBarCell5.Fill = this.EventSeverityGray;
                    }
                    break;
                case 6:
                    if (showColor == true)
                    {
                        this.SeverityBarCell6.Fill = this.EventSeverity6;
                    }
                    else
                    {
                        this.SeverityBarCell6.Fill = this.EventSeverityGray;
                    }
                    break;
                case 7:
                    if (showColor == true)
                    {
                        this.SeverityBarCell7.Fill = this.EventSeverity7;
                    }
                    else
                    {
                        this.SeverityBarCell7.Fill = this.EventSeverityGray;
                    }
                    break;
                case 8:
                    if (showColor == true)
                    {
                        this.SeverityBarCell8.Fill = this.EventSeverity8;
                    }
                    else
                    {
                        this.SeverityBarCell8.Fill = this.EventSeverityGray;
                    }
                    break;
                case 9:
                    if (showColor)
                    {
                        this.SeverityBarCell9.Fill = this.EventSeverity9;
                    }
                    else
                    {
                        this.SeverityBarCell9.Fill = this.EventSeverityGray;
                    }

                    break;
                case 10:
                    if (showColor)
                    {
                        this.SeverityBarCell10.Fill = this.EventSeverity10;
                    }
                    else
                    {
                        this.SeverityBarCell10.Fill = this.EventSeverityGray;
                    }

                    break;
            }
        }

        /// <summary>
        /// Set the 1 - 10 bars colored
        /// </summary>
        /// <param name="severity"> number of bars to color </param>
        public void SetDialColors(int severity)
        {
            // Accepts 0 through 10, and 0 leaves all ten cells gray. An out-of-range value throws
            // before the loop, so the dial keeps the colors it had.
            if (severity < 0 || severity > 10)
            {
                throw new InvalidOperationException();
            }

            // All ten cells are reassigned on each call, which is what clears cells lit by an
            // earlier, higher severity. For example, going from 7 to 5 grays cells 6 and 7 while
            // cells 1 to 5 keep their brushes.
            for (int i = 1; i < 11; i++)
            {
                if (severity >= i)
                {
                    this.SetCellColor(i, true);
                }
                else
                {
                    this.SetCellColor(i, false);
                }
            }
        }
    }
}
