/*
 * A popup button built on BasePopupButton whose look comes from dependency properties: a text
 * label and six brushes for the hover and active states (background, foreground and border). The
 * static constructor runs once per type, before any instance. It overrides the default style key
 * so WPF picks the style keyed by SimplePopupButton, and it registers every property. Each CLR
 * property only wraps GetValue and SetValue, so a value can come from a style, a binding or a
 * local set alike, following the usual dependency property precedence.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dranetia.AccessControlVxPlugin.Components
{
	public class SimplePopupButton : BasePopupButton
	{
		static SimplePopupButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SimplePopupButton), new FrameworkPropertyMetadata(typeof(SimplePopupButton)));

			// No metadata is given, so ButtonText defaults to null until something sets it.
			ButtonTextProperty =
				DependencyProperty.Register("ButtonText", typeof(string), typeof(BasePopupButton));
			// All six brush properties default to Brushes.White. Any hover or active state that no
			// style or caller sets therefore resolves to white. Brushes.White is a frozen shared
			// brush, so every instance can share this one default.
			HoverBackgroundProperty = DependencyProperty.Register("HoverBackground", typeof(Brush), typeof(SimplePopupButton), new FrameworkPropertyMetadata(Brushes.White));
			HoverForegroundProperty = DependencyProperty.Register("HoverForeground", typeof(Brush), typeof(SimplePopupButton), new FrameworkPropertyMetadata(Brushes.White));
			HoverBorderBrushProperty = DependencyProperty.Register("HoverBorderBrush", typeof(Brush), typeof(SimplePopupButton), new FrameworkPropertyMetadata(Brushes.White));
			ActiveBackgroundProperty = DependencyProperty.Register("ActiveBackground", typeof(Brush), typeof(SimplePopupButton), new FrameworkPropertyMetadata(Brushes.White));
			ActiveForegroundProperty = DependencyProperty.Register("ActiveForeground", typeof(Brush), typeof(SimplePopupButton), new FrameworkPropertyMetadata(Brushes.White));
			ActiveBorderBrushProperty = DependencyProperty.Register("ActiveBorderBrush", typeof(Brush), typeof(SimplePopupButton), new FrameworkPropertyMetadata(Brushes.White));
		}

		/// <summary>
		/// These fields are readonly yet unassigned here, because the static constructor above
		/// assigns them.
		/// </summary>
		public static readonly DependencyProperty ButtonTextProperty;
		public static readonly DependencyProperty HoverBackgroundProperty;
		public static readonly DependencyProperty HoverForegroundProperty;
		public static readonly DependencyProperty HoverBorderBrushProperty;
		public static readonly DependencyProperty ActiveBackgroundProperty;
		public static readonly DependencyProperty ActiveForegroundProperty;
		public static readonly DependencyProperty ActiveBorderBrushProperty;
		
		public string ButtonText
		{
			get { return (string)GetValue(ButtonTextProperty); }
			set { SetValue(ButtonTextProperty, value); }
		}

		public Brush HoverBackground
		{
			get { return (Brush)GetValue(HoverBackgroundProperty); }
			set { SetValue(HoverBackgroundProperty, value); }
		}

		public Brush HoverForeground
		{
			get { return (Brush)GetValue(HoverForegroundProperty); }
			set { SetValue(HoverForegroundProperty, value); }
		}

		public Brush HoverBorderBrush
		{
			get { return (Brush)GetValue(HoverBorderBrushProperty); }
			set { SetValue(HoverBorderBrushProperty, value); }
		}

		public Brush ActiveBackground
		{
			get { return (Brush)GetValue(ActiveBackgroundProperty); }
			set { SetValue(ActiveBackgroundProperty, value); }
		}

		public Brush ActiveForeground
		{
			get { return (Brush)GetValue(ActiveForegroundProperty); }
			set { SetValue(ActiveForegroundProperty, value); }
		}

		public Brush ActiveBorderBrush
		{
			get { return (Brush)GetValue(ActiveBorderBrushProperty); }
			set { SetValue(ActiveBorderBrushProperty, value); }
		}
	}
}
