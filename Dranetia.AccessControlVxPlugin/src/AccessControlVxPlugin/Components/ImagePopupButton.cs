/*
 * A button built on BasePopupButton that exposes three image dependency properties for its normal,
 * hover and disabled looks. The static constructor runs once, before any instance exists. It
 * overrides the default style key so that WPF looks up a style keyed by ImagePopupButton, and it
 * registers the properties that the readonly fields hold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dranetia.AccessControlVxPlugin.Components
{
	public class ImagePopupButton : BasePopupButton
	{
		static ImagePopupButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ImagePopupButton), new FrameworkPropertyMetadata(typeof(ImagePopupButton)));
			// Each image starts as null until a style, binding or caller sets it.
			NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(ImagePopupButton), new PropertyMetadata(null));
			HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(ImageSource), typeof(ImagePopupButton), new PropertyMetadata(null));
			DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(ImageSource), typeof(ImagePopupButton), new PropertyMetadata(null));
		}

		public static readonly DependencyProperty NormalImageProperty;
		public static readonly DependencyProperty HoverImageProperty;
		public static readonly DependencyProperty DisabledImageProperty;

		public ImageSource NormalImage
		{
			get { return (ImageSource)GetValue(NormalImageProperty); }
			set { SetValue(NormalImageProperty, value); }
		}

		public ImageSource HoverImage
		{
			get { return (ImageSource)GetValue(HoverImageProperty); }
			set { SetValue(HoverImageProperty, value); }
		}

		public ImageSource DisabledImage
		{
			get { return (ImageSource)GetValue(DisabledImageProperty); }
			set { SetValue(DisabledImageProperty, value); }
		}
	}
}
