using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PlateUserControlMVVM
{
	/// <summary>
	/// Definition of WellModel.
	/// </summary>
	public class WellModel : DependencyObject
	{
		#region Private Fields

		/// <summary>
		/// Because WellModel is a DependencyObject, these properties may only be read or written on
		/// the thread that created the instance.
		/// </summary>
		public static readonly DependencyProperty SetWellBrushProperty = DependencyProperty.Register(
		                                                                                              "SetWellBrush",
		                                                                                              typeof(
			                                                                                              Brush),
		                                                                                              typeof(
			                                                                                              WellModel));

		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
		                                                                                 "IsSelected",
		                                                                                 typeof(bool),
		                                                                                 typeof(WellModel),
		                                                                                 new PropertyMetadata(false));

		/// <summary>
		/// Determines whether <see cref="WellModel"/> is set (has any liquid) or not.
		/// </summary>
		public static readonly DependencyProperty IsSetProperty = DependencyProperty.Register(
		                                                                             "IsSet",
		                                                                             typeof(bool),
		                                                                             typeof(WellModel),
		                                                                             new PropertyMetadata(false));

		/// <summary>
		/// The registered type is List&lt;WellContent&gt;, so the ICollection setter below accepts
		/// only a List or null. Any other collection makes SetValue throw.
		/// </summary>
		public static readonly DependencyProperty LiquidListProperty = DependencyProperty.Register(
		                                                                                  "LiquidList",
		                                                                                  typeof(
			                                                                                  List<WellContent>),
		                                                                                  typeof(WellModel));

		#endregion

		#region Public Properties

		/// <summary>
		/// These plain properties raise no change notification, so a binding reads them once and
		/// does not see later changes.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Gets and sets tooltip text.
		/// </summary>
		public string ToolTipText { get; set; }

		/// <summary>
		/// Gets or sets whether well was used or not
		/// </summary>
		public bool IsUsed { get; set; }

		/// <summary>
		/// Gets or sets WellModel's row position.
		/// </summary>
		public int RowNumber { get; set; }

		/// <summary>
		/// Gets or sets WellModel's column position.
		/// </summary>
		public int ColumnNumber { get; set; }

		/// <summary>
		/// Gets and sets well position (e.g "A01", "B02", etc.)
		/// </summary>
		public string Position { get; set; }

		/// <summary>
		/// Gets and sets well color if set.
		/// </summary>
		public Brush SetWellBrush
		{
			get { return (Brush)GetValue(SetWellBrushProperty); }
			set { SetValue(SetWellBrushProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of <see cref="WellModel"/>
		/// </summary>
		public WellModel()
		{
			// Brushes.Orange is frozen and shared by every well. Give a well a new brush rather
			// than modifying this one.
			SetWellBrush = Brushes.Orange;
			// Each well needs its own list, because a list given as a registration default would
			// be one instance shared by all wells. Adding or removing items raises no property
			// change; only assigning a new list does.
			LiquidList = new List<WellContent>();
		}

		/// <summary>
		/// Gets or sets index number of plates that needs to run (in PlateMapping process).
		/// </summary>
		public int RunningPlateIndex { get; set; }

		/// <summary>
		/// Gets whether this well can be set.
		/// </summary>
		public bool CanSet
		{
			get { return false; }
		}

		/// <summary>
		/// Gets whether this well can be overwritted.
		/// </summary>
		public bool CanOverwrite
		{
			get { return false; }
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		/// <summary>
		/// IsSet is stored separately from LiquidList. Nothing here updates it when liquids are
		/// added or removed.
		/// </summary>
		public bool IsSet
		{
			get { return (bool)GetValue(IsSetProperty); }
			set { SetValue(IsSetProperty, value); }
		}

		public ICollection<WellContent> LiquidList
		{
			get { return (ICollection<WellContent>)GetValue(LiquidListProperty); }
			set { SetValue(LiquidListProperty, value); }
		}

		#endregion
	}
}
