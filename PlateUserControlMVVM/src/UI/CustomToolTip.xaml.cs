/*
 * A user control that shows what a well contains. It holds a list of WellContent entries and a
 * position string as dependency properties for its markup to bind to. Both are registered without
 * metadata, so they read null until a caller sets them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace PlateUserControlMVVM.UI
{
	/// <summary>
	/// Interaction logic for CustomToolTip.xaml
	/// </summary>
	public partial class CustomToolTip : UserControl
	{
		#region Private Fields

		/// <summary>
		/// Because the registered type is List&lt;WellContent&gt;, SetValue accepts only a
		/// List&lt;WellContent&gt; or null and rejects other collection types.
		/// </summary>
		public static readonly DependencyProperty LiquidListProperty = DependencyProperty.Register(
		                                                                                           "LiquidList",
		                                                                                           typeof(
			                                                                                           List<
				                                                                                           WellContent
				                                                                                           >),
		                                                                                           typeof(
			                                                                                           CustomToolTip));

		public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
		                                                                                         "Position",
		                                                                                         typeof(
			                                                                                         string),
		                                                                                         typeof(
			                                                                                         CustomToolTip));

		/// <summary>
		/// NLog names this single logger after CustomToolTip, and all instances of the control
		/// share it.
		/// </summary>
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		#endregion

		#region Public Properties

		public List<WellContent> LiquidList
		{
			// Returns the same list instance that was assigned, not a copy, so later changes to
			// that list show through this property but raise no property change.
			get { return (List<WellContent>)GetValue(LiquidListProperty); }
			set { SetValue(LiquidListProperty, value); }
		}

		public string Position
		{
			get { return (string)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of <see cref="CustomToolTip"/>.
		/// </summary>
		public CustomToolTip()
		{
			// Must run before the tooltip is displayed, so that its declared elements and bindings
			// exist.
			InitializeComponent();
		}

		#endregion
	}
}
