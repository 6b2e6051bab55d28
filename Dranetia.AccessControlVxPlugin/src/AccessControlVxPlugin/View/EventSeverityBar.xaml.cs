/*
 * Shows a severity level as a row of ten cells. When the Severity dependency property changes, its
 * callback passes the new value to SetBarColors. SetBarColors walks cells 1 through 10 and has
 * SetCellColor paint each one with either that cell's own brush or the shared gray brush. A cell
 * is lit when its position is at or below the severity, so the lit cells always form an unbroken
 * run starting at cell 1. SetBarColors is public, and calling it directly repaints the cells
 * without changing Severity.
 */
using System.Windows.Media;

namespace Dranetia.AccessControlVxPlugin.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EventSeverityBar.xaml
    /// </summary>
    public partial class EventSeverityBar : UserControl
    {
        /// <summary>
        /// Brush for unlit cells. Every cell that is off shares this one instance.
        /// </summary>
        private SolidColorBrush _eventSeverityGray = new SolidColorBrush(Color.FromRgb(121, 122, 124));
        /// <summary>
        /// Brushes 1 to 10 each belong to the cell with the same number, not to a severity level. A
        /// lit cell always shows its own brush, so a severity of 6 shows brushes 1 through 6 side
        /// by side.
        /// </summary>
        private SolidColorBrush _eventSeverity1 = new SolidColorBrush(Color.FromRgb(55, 181, 126));
        private SolidColorBrush _eventSeverity2 = new SolidColorBrush(Color.FromRgb(95, 196, 107));
        private SolidColorBrush _eventSeverity3 = new SolidColorBrush(Color.FromRgb(150, 211, 84));
        private SolidColorBrush _eventSeverity4 = new SolidColorBrush(Color.FromRgb(183, 211, 64));
        private SolidColorBrush _eventSeverity5 = new SolidColorBrush(Color.FromRgb(219, 219, 22));
        private SolidColorBrush _eventSeverity6 = new SolidColorBrush(Color.FromRgb(255, 221, 0));
        private SolidColorBrush _eventSeverity7 = new SolidColorBrush(Color.FromRgb(242, 184, 0));
        private SolidColorBrush _eventSeverity8 = new SolidColorBrush(Color.FromRgb(234, 144, 0));
        private SolidColorBrush _eventSeverity9 = new SolidColorBrush(Color.FromRgb(228, 101, 0));
        private SolidColorBrush _eventSeverity10 = new SolidColorBrush(Color.FromRgb(204, 0, 0));
        /// <summary>
        /// WPF calls OnSeverityChanged only when the effective value changes, so the default of -9
        /// never reaches it. Until Severity is first set, the cells keep whatever Fill they started
        /// with. Setting the same value twice also causes no repaint.
        /// </summary>
        public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register("Severity", typeof(int), typeof(EventSeverityBar), new PropertyMetadata(-9, OnSeverityChanged));

        /// <summary>
        /// Constructor for the new EventSeverityBar control
        /// </summary>
        public EventSeverityBar()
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
                // Bindings write through SetValue directly and skip this wrapper, so the
                // repainting lives in OnSeverityChanged rather than here.
                this.SetValue(SeverityProperty, value);
            }
        }

        /// <summary>
        /// Runs for every change of Severity, whether from code or from a binding. If the new value
        /// is outside 0 to 10, SetBarColors throws inside this callback, and the exception surfaces
        /// from the code that set Severity.
        /// </summary>
        private static void OnSeverityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as EventSeverityBar).SetBarColors((int)e.NewValue);
        }

        /// <summary>
        /// Paints one cell: true picks the cell's own brush and false picks gray. A position
        /// outside 1 to 10 matches no case and changes nothing.
        /// </summary>
        private void SetCellColor(int cellPos, bool showColor)
        {
            switch (cellPos)
            {
                case 1:
                    if (showColor == true)
                    {
                        SeverityBarCell1.Fill = _eventSeverity1;
                    }
                    else
                    {
                        SeverityBarCell1.Fill = _eventSeverityGray;
                    }
                    break;
                case 2:
                    if (showColor == true)
                    {
                        SeverityBarCell2.Fill = _eventSeverity2;
                    }
                    else
                    {
                        SeverityBarCell2.Fill = _eventSeverityGray;
                    }
                    break;
                case 3:
                    if (showColor == true)
                    {
                        SeverityBarCell3.Fill = _eventSeverity3;
                    }
                    else
                    {
                        SeverityBarCell3.Fill = _eventSeverityGray;
                    }
                    break;
                case 4:
                    if (showColor == true)
                    {
                        SeverityBarCell4.Fill = _eventSeverity4;
                    }
                    else
                    {
                        SeverityBarCell4.Fill = _eventSeverityGray;
                    }
                    break;
                case 5:
                    if (showColor == true)
                    {
                        SeverityBarCell5.Fill = _eventSeverity5;
                    }
                    else
                    {
                        SeverityBarCell5.Fill = _eventSeverityGray;
                    }
                    break;
                case 6:
                    if (showColor == true)
                    {
                        SeverityBarCell6.Fill = _eventSeverity6;
                    }
                    else
                    {
                        SeverityBarCell6.Fill = _eventSeverityGray;
                    }
                    break;
                case 7:
                    if (showColor == true)
                    {
                        SeverityBarCell7.Fill = _eventSeverity7;
                    }
                    else
                    {
                        SeverityBarCell7.Fill = _eventSeverityGray;
                    }
                    break;
                case 8:
                    if (showColor == true)
                    {
                        SeverityBarCell8.Fill = _eventSeverity8;
                    }
                    else
                    {
                        SeverityBarCell8.Fill = _eventSeverityGray;
                    }
                    break;
                case 9:
                    if (showColor)
                    {
                        SeverityBarCell9.Fill = _eventSeverity9;
                    }
                    else
                    {
                        SeverityBarCell9.Fill = _eventSeverityGray;
                    }
                    break;
                case 10:
                    if (showColor)
                    {
                        SeverityBarCell10.Fill = _eventSeverity10;
                    }
                    else
                    {
                        SeverityBarCell10.Fill = _eventSeverityGray;
                    }
                    break;
            }
        }

        /// <summary>
        /// Set the 1 - 10 bars colored
        /// </summary>
        /// <param name="severity"> number of bars to color </param>
        public void SetBarColors(int severity)
        {
            // Accepts 0 through 10, and 0 grays all ten cells. Anything below 0 or above 10 throws
            // before any cell is touched, so the previous colors stay.
            if (severity < 0 || severity > 10)
            {
                throw new System.InvalidOperationException();
            }

            // Every cell is repainted on each call, so lowering the severity also grays cells that
            // were lit earlier. For example, severity 4 lights cells 1 to 4 and grays 5 to 10, and
            // a later severity of 2 grays cells 3 and 4 as well.
            for (int i = 1; i < 11; i++)
            {
                if (severity >= i)
                {
                    SetCellColor(i, true);
                }
                else
                {
                    SetCellColor(i, false);
                }
            }
        }
    }
}
