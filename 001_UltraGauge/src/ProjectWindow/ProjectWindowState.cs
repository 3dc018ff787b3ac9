/*
 * Keeps the project window's per-user layout: a window position and size record, three column
 * widths, the sort column and direction, and the last template name. LoadFromXml reads them from a
 * ProjectWindow element, passing a default for each attribute, and SaveToXml writes the same
 * element back. Validate runs ClampInt over every integer with its range and default on both load
 * and save. ShowWindow applies the stored layout to a window and HideWindow captures it back, so a
 * save reflects the layout as of the last hide. The setters pass ClampInt the previous value
 * instead of the default.
 */
namespace ProjectWindow
{
	using System.Xml;
	using System.Xml.XPath;
	using System.Windows;


	// encapsulates the user-specific settings of the project window (window position/size, column widths, sort order and last used template)
	internal class ProjectWindowState
	{
		/// <summary>
		/// These strings are the attribute and element keys in the saved XML, so changing one makes
		/// LoadFromXml fall back to the default for that value.
		/// </summary>
		private const string XML_projectWindow = "ProjectWindow";
		private const string XML_nameColumnWidth = "nameColumnWidth";
		private const string XML_createdColumnWidth = "createdColumnWidth";
		private const string XML_modifiedColumnWidth = "modfiedColumnWidth";
		private const string XML_sortColumn = "sortColumn";
		private const string XML_sortDirection = "sortDirection";
		private const string XML_lastTemplate = "lastTemplate";

		// default values
		private const int DEFAULT_nameColumnWidth = 135;
		private const int DEFAULT_createdColumnWidth = 135;
		private const int DEFAULT_modifiedColumnWidth = 135;
		/// <summary>
		/// Sort columns are numbered 0 to 2, matching SORT_COLUMN_MIN and SORT_COLUMN_MAX below.
		/// </summary>
		private const int DEFAULT_sortColumn = 1;	// created

        private const int DEFAULT_sortDirection = 0;

		private const string DEFAULT_lastTemplate = "HD Template";

		/// <summary>
		/// Created with the window defaults in the constructor; LoadFromXml, Reset, ShowWindow and
		/// HideWindow all delegate to it.
		/// </summary>
		private WindowLayoutModels.LayoutState windowLayout;

		// properities

		private int nameColumnWidth;
		private int createdColumnWidth;
		private int modifiedColumnWidth;
		private int sortColumn;
		private int sortDirection;

		private string lastTemplate;

        // default window size/location
        private const double DEFAULT_WINDOW_WIDTH = 175;
        private const double DEFAULT_WINDOW_LEFT = 0;
        private const double DEFAULT_WINDOW_HEIGHT = 450;
        private const double DEFAULT_WINDOW_TOP = 400;

        private const bool DEFAULT_WINDOW_maximized = false;

		/// <summary>
		/// The sort column has three valid values (0, 1, 2) and the sort direction two (0, 1).
		/// </summary>
		private const int SORT_COLUMN_MIN = 0;
		private const int SORT_COLUMN_MAX = 2;

		private const int SORT_DIRECTION_MIN = 0;
		private const int SORT_DIRECTION_MAX = 1;

		/// <summary>
		/// Only the window layout is initialised here; until LoadFromXml or Reset runs, the integer
		/// fields hold 0 and lastTemplate holds null rather than the DEFAULT_ values.
		/// </summary>
		public ProjectWindowState()
		{
            // create the window config object with default position/size
            windowLayout = new WindowLayoutModels.LayoutState
            (
                DEFAULT_WINDOW_LEFT,
                DEFAULT_WINDOW_TOP,
                DEFAULT_WINDOW_WIDTH,
                DEFAULT_WINDOW_HEIGHT,
                DEFAULT_WINDOW_maximized
            );
		}

		public void LoadFromXml( XPathNavigator source )
		{
			// Reads from the ProjectWindow child of source, the same element that SaveToXml
			// creates.
			XPathNavigator node = UltraGauge.XMLTools.GetRequiredSingleNode( source, ProjectWindowState.XML_projectWindow );

			windowLayout.LoadFromXml( node );

			// Each attribute read is given its default; for example, a stored sortColumn of 7 is
			// read as is and then reaches ClampInt in Validate with range 0 to 2 and fallback 1.
			nameColumnWidth = UltraGauge.XMLTools.GetInt32Attribute( node, XML_nameColumnWidth, DEFAULT_nameColumnWidth ).Value;
			createdColumnWidth = UltraGauge.XMLTools.GetInt32Attribute( node, XML_createdColumnWidth, DEFAULT_createdColumnWidth ).Value;
			modifiedColumnWidth = UltraGauge.XMLTools.GetInt32Attribute( node, XML_modifiedColumnWidth, DEFAULT_modifiedColumnWidth ).Value;
			sortColumn = UltraGauge.XMLTools.GetInt32Attribute( node, XML_sortColumn, DEFAULT_sortColumn ).Value;
			sortDirection = UltraGauge.XMLTools.GetInt32Attribute( node, XML_sortDirection, DEFAULT_sortDirection ).Value;
			// lastTemplate is the one value that Validate does not check.
			lastTemplate = UltraGauge.XMLTools.GetStringAttribute( node, XML_lastTemplate, DEFAULT_lastTemplate);

            // Validate runs after all reads, so range checks see the loaded values.
            Validate();
		}

		public void SaveToXml( XmlDocument doc, XmlNode parentNode )
		{
            // Validating first means the saved values have passed the same range checks as loaded
            // ones.
            Validate();

			XmlElement node = UltraGauge.XMLTools.AddSubNode( doc, parentNode, XML_projectWindow );

			// The layout record writes its data into the ProjectWindow node before the column and
			// sort attributes are added.
			windowLayout.SaveToXml( doc, node );

            UltraGauge.XMLTools.AddAttribute( doc, node, XML_nameColumnWidth, nameColumnWidth );
            UltraGauge.XMLTools.AddAttribute( doc, node, XML_createdColumnWidth, createdColumnWidth );
            UltraGauge.XMLTools.AddAttribute( doc, node, XML_modifiedColumnWidth, modifiedColumnWidth );
            UltraGauge.XMLTools.AddAttribute( doc, node, XML_sortColumn, sortColumn );
            UltraGauge.XMLTools.AddAttribute( doc, node, XML_sortDirection, sortDirection );
            UltraGauge.XMLTools.AddAttribute( doc, node, XML_lastTemplate, lastTemplate );
		}

		public void ShowWindow( Window window )
		{
			windowLayout.ApplyToWindow( window );
		}


		public void HideWindow( Window window )
		{
			windowLayout.CaptureFromWindow( window );
		}

		public void Reset()
		{
			// Reset needs no Validate call: each default lies inside its range (135 in 1 to 5000,
			// 1 in 0 to 2, 0 in 0 to 1).
			windowLayout.Reset();

			nameColumnWidth = DEFAULT_nameColumnWidth;
			createdColumnWidth = DEFAULT_createdColumnWidth;
			modifiedColumnWidth = DEFAULT_modifiedColumnWidth;
			sortColumn = DEFAULT_sortColumn;
			sortDirection = DEFAULT_sortDirection;

			lastTemplate = DEFAULT_lastTemplate;
		}

		private void Validate()
		{
			// Column widths are held to 1 to 5000, with the matching default as the fallback.
			Configuration.LayoutSettings.ClampInt( ref nameColumnWidth, 1, 5000, DEFAULT_nameColumnWidth );
			Configuration.LayoutSettings.ClampInt( ref createdColumnWidth, 1, 5000, DEFAULT_createdColumnWidth );
			Configuration.LayoutSettings.ClampInt( ref modifiedColumnWidth, 1, 5000, DEFAULT_modifiedColumnWidth );
			Configuration.LayoutSettings.ClampInt( ref sortColumn, SORT_COLUMN_MIN, SORT_COLUMN_MAX, DEFAULT_sortColumn );
			Configuration.LayoutSettings.ClampInt( ref sortDirection, SORT_DIRECTION_MIN, SORT_DIRECTION_MAX, DEFAULT_sortDirection );
		}

		public int GetNameColumnWidth()
		{
			return this.nameColumnWidth;
		}
		/// <summary>
		/// The value is stored first and then checked with the previous width as fallback; for
		/// example, setting 0 when the width was 200 calls ClampInt with range 1 to 5000 and
		/// fallback 200.
		/// </summary>
		public void SetNameColumnWidth( int value )
		{
			int oldValue = this.nameColumnWidth;

			this.nameColumnWidth = value;

			Configuration.LayoutSettings.ClampInt( ref nameColumnWidth, 1, 5000, oldValue );
		}

		public int GetCreatedColumnWidth()
		{
			return this.createdColumnWidth;
		}
		public void SetCreatedColumnWidth( int value )
		{
			int oldValue = this.createdColumnWidth;

			this.createdColumnWidth = value;

			Configuration.LayoutSettings.ClampInt( ref createdColumnWidth, 1, 5000, oldValue );
		}

		public int GetModifiedColumnWidth()
		{
			return this.modifiedColumnWidth;
		}
		public void SetModifiedColumnWidth( int value )
		{
			int oldValue = this.modifiedColumnWidth;

			this.modifiedColumnWidth = value;

			Configuration.LayoutSettings.ClampInt( ref modifiedColumnWidth, 1, 5000, oldValue );
		}

		public int GetSortColumn()
		{
			return this.sortColumn;
		}
		/// <summary>
		/// Same pattern as the width setters, with the sort column range 0 to 2 and the previous
		/// column as fallback.
		/// </summary>
		public void SetSortColumn( int value )
		{
			int oldValue = this.sortColumn;

			this.sortColumn = value;

			Configuration.LayoutSettings.ClampInt( ref sortColumn, SORT_COLUMN_MIN, SORT_COLUMN_MAX, oldValue );
		}

		public int GetSortDirection()
		{
			return this.sortDirection;
		}
		public void SetSortDirection( int value )
		{
			int oldValue = this.sortDirection;

			this.sortDirection = value;

			Configuration.LayoutSettings.ClampInt( ref sortDirection, SORT_DIRECTION_MIN, SORT_DIRECTION_MAX, oldValue );			
		}

		public string GetLastTemplate()
		{
			return this.lastTemplate;
		}
		/// <summary>
		/// The name is stored unchecked, and SaveToXml writes it as given.
		/// </summary>
		public void SetLastTemplate( string value )
		{
			this.lastTemplate = value;
		}
	}

}
