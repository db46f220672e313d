/*
 * Provides a user control whose outline color and thickness are dependency properties, so a parent
 * can set or bind them for each instance. The CLR properties only forward to GetValue and
 * SetValue, and the WPF property system handles storage, defaults and change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlateUserControlMVVM.UI
{
	/// <summary>
	/// Interaction logic for circleborder.xaml
	/// </summary>
	public partial class CircleBorder : UserControl
	{
		/// <summary>
		/// Instances that never set a color read LightSkyBlue from this metadata default, and all
		/// of those instances share the same frozen brush.
		/// </summary>
		public static readonly DependencyProperty StrokeColorProperty = DependencyProperty.Register(
		                                                                                            "StrokeColor",
		                                                                                            typeof(Brush),
		                                                                                            typeof(CircleBorder),
		                                                                                            new UIPropertyMetadata(
		                                                                                                                   Brushes.
		                                                                                                                   LightSkyBlue));

		/// <summary>
		/// Registered as int with a default of 1, so a thickness of 1 applies until one is set, and
		/// SetValue rejects a value of another type such as a double.
		/// </summary>
		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
		                                                                                                "StrokeThickness",
		                                                                                                typeof(int),
		                                                                                                typeof(CircleBorder),
		                                                                                                new UIPropertyMetadata(
		                                                                                                                       1));

		/// <summary>
		/// StrokeColor of CircleBorder
		/// </summary>
		public Brush StrokeColor
		{
			get { return (Brush)GetValue(StrokeColorProperty); }
			set { SetValue(StrokeColorProperty, value); }
		}

		/// <summary>
		/// StrokeThickness of CircleBorder
		/// </summary>
		public int StrokeThickness
		{
			// Unboxing to int cannot fail here, because the property system returns the boxed
			// default of 1 when nothing has been assigned.
			get { return (int)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of <see cref="CircleBorder"/>.
		/// </summary>
		public CircleBorder()
		{
			// Must run before the control is shown, so that the elements and bindings declared for
			// this control exist.
			InitializeComponent();
		}
	}
}
