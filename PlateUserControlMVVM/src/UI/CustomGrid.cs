/*
 * Extends Grid with state for a single well held in dependency properties: a fill brush, several
 * flags, text, a grid position and an opacity value. Because they are dependency properties,
 * styles, triggers and bindings on the grid can read them and react to changes. Each CLR property
 * only forwards to GetValue and SetValue, and the class adds no layout or rendering logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlateUserControlMVVM.UI
{
	/// <summary>
	/// Used to fill up or empty a well
	/// </summary>
	public class CustomGrid : Grid
	{
		#region Public Properties

		/// <summary>
		/// None of these registrations supplies metadata, so an unset value reads the type default:
		/// null for the brush and the text, false for the flags, and 0 for the integer properties.
		/// </summary>
		public static DependencyProperty FillProperty = DependencyProperty.Register(
		                                                                            "Fill",
		                                                                            typeof(Brush),
		                                                                            typeof(CustomGrid));

		public static DependencyProperty IsSetProperty = DependencyProperty.Register(
		                                                                             "IsSet",
		                                                                             typeof(bool),
		                                                                             typeof(CustomGrid));

		public static DependencyProperty IsUsedProperty = DependencyProperty.Register(
		                                                                              "IsUsed",
		                                                                              typeof(bool),
		                                                                              typeof(CustomGrid));

		/// <summary>
		/// Registering the same name twice for one owner type throws, so each property name here
		/// must stay unique within CustomGrid.
		/// </summary>
		public static DependencyProperty IsSelectedProperty =
			DependencyProperty.Register(
			                            "IsSelected",
			                            typeof(bool),
			                            typeof(CustomGrid));

		public static DependencyProperty TextProperty = DependencyProperty.Register(
		                                                                            "Text",
		                                                                            typeof(string),
		                                                                            typeof(CustomGrid));

		/// <summary>
		/// WellRow and WellColumn read 0 when unset, and that value cannot be told apart from an
		/// explicitly assigned first row or column.
		/// </summary>
		public static DependencyProperty WellRowProperty = DependencyProperty.Register(
		                                                                               "WellRow",
		                                                                               typeof(int),
		                                                                               typeof(CustomGrid));

		public static DependencyProperty WellColumnProperty = DependencyProperty.Register(
		                                                                                  "WellColumn",
		                                                                                  typeof(int),
		                                                                                  typeof(CustomGrid));

		/// <summary>
		/// Typed as int, so SetValue accepts only whole numbers, and a value that was never set
		/// reads 0.
		/// </summary>
		public static readonly DependencyProperty BorderOpacityProperty = DependencyProperty.Register(
		                                                                                              "BorderOpacity",
		                                                                                              typeof(int),
		                                                                                              typeof(CustomGrid));

		public Brush Fill
		{
			// The cast passes null through when no brush has been set, so code that uses Fill must
			// handle a null value.
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public bool IsSet
		{
			// Unboxing to bool works for unset values, because the property system returns the
			// boxed default false rather than null.
			get { return (bool)GetValue(IsSetProperty); }
			set { SetValue(IsSetProperty, value); }
		}

		public bool IsUsed
		{
			get { return (bool)GetValue(IsUsedProperty); }
			set { SetValue(IsUsedProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public int WellRow
		{
			get { return (int)GetValue(WellRowProperty); }
			set { SetValue(WellRowProperty, value); }
		}

		public int WellColumn
		{
			get { return (int)GetValue(WellColumnProperty); }
			set { SetValue(WellColumnProperty, value); }
		}

		public int BorderOpacity
		{
			get { return (int)GetValue(BorderOpacityProperty); }
			set { SetValue(BorderOpacityProperty, value); }
		}

		#endregion
	}
}
