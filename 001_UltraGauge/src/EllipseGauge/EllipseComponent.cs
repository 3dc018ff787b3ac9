using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;
using UltraGauge;
using UltraGauge.Property;

namespace EllipseGauge
{
	/// <summary>
	/// Ellipse drawn around its position point: x and y are the centre, not the top-left corner.
	/// Left and Top are derived from the size worked out in Configure.
	/// </summary>
	class EllipseComponent : Component, IDisposable
	{
		#region Member Variables

		private bool disposed = false;
		private const string HORIZONTAL_RADIUS = "horizontalRadius";
		private const string VERTICAL_RADIUS = "verticalRadius";
		private float _horizontalRadius = -1;
		private float _verticalRadius = -1;
		private PenSettings _penSettings = null;

        /// <summary>
        /// Half of width and height, cached by Configure for Left and Top. They stay -1 until
        /// Configure runs, so before that Left returns x + 1.
        /// </summary>
        private float scratch_midWidth = -1;
        private float scratch_midHeight = -1;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public EllipseComponent() : base() { }

		/// <summary>
		/// Destructor
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		~EllipseComponent()
		{
			// Do not re-create Dispose clean-up code here.
			Dispose(false);
		}

		#endregion

		#region Dispose Support

		/// <summary>
		/// Implements the IDispose interface's Dispose method that can be called by the client to dispose of this component's children objects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Runs the shared clean-up with disposing true, so the pen settings are released now
			// rather than left to the finalizer.
			Dispose(true);

			// Call GC.SuppressFinalize to take this object off the
			// finalization queue and prevent finalization code for this
			// object from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		/// <param name="disposing"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			// The base clean-up runs on every call, even when this instance was already disposed.
			// Only the pen release below is guarded by the disposed flag.
			base.Dispose(disposing);

			// Check to see if Dispose has already been called.
			if (!this.disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged objects.
				if (disposing)
				{
					// Null when neither SetDefaults, DeSerialize nor CloneFrom has run, so there
					// is nothing to release.
					if (_penSettings != null)
						_penSettings.Dispose();
				}

				// Set on both the disposing and the finalizer path, so a later Dispose call does
				// not dispose the pen a second time.
				disposed = true;
			}
		}

		#endregion

		#region PropertiesHelpTopic

		/// <summary>
		/// Retrieves the name of the topic to show in the help file topic when this component is selected in the gauge.
		/// </summary>
		public override string PropertiesHelpTopic
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return UltraGauge.Properties.Resources.EllipseComponent_PropertiesHelpTopic;
			}
		}

		#endregion

		#region FriendlyName

		/// <summary>
		/// Retrieves the friendly name used when displaying this component in  the UI
		/// </summary>
		public override string FriendlyName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return UltraGauge.Properties.Resources.EllipseComponent_FriendlyName;
			}
		}

		#endregion

		#region DeSerialize

		/// <summary>
		/// Method used to populate a component with values from the XPathNavigator 
		/// </summary>
        /// <param name="gaugeDir">Folder of the gauge the component belongs to</param>
		/// <param name="componentNode">XMLNavigator containing the xml settings</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);

			// Both radii are required attributes, so a file without them does not load with the -1
			// defaults.
			_horizontalRadius = XMLTools.GetRequiredFloatAttribute(componentNode, HORIZONTAL_RADIUS);
			_verticalRadius = XMLTools.GetRequiredFloatAttribute(componentNode, VERTICAL_RADIUS);

			// The pen is read from the same component node as the radii. Serialize writes it back
			// there, also with a null argument.
			_penSettings = new PenSettings(componentNode, null); 
		}

		#endregion

		#region Serialize

		/// <summary>
		/// Called to serialize this component.
		/// </summary>
        /// <param name="gaugeDir">Folder of the gauge the component belongs to</param>
		/// <param name="xmlDocument">Parent XML document node.</param>
		/// <param name="componentNode">XmlNode object created for this specific component.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Serialize(string gaugeDir, XmlDocument xmlDocument, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDocument, componentNode);

			XMLTools.AddAttribute(xmlDocument, componentNode, HORIZONTAL_RADIUS, _horizontalRadius);
			XMLTools.AddAttribute(xmlDocument, componentNode, VERTICAL_RADIUS, _verticalRadius);

			// Requires pen settings, which exist only after SetDefaults, DeSerialize or CloneFrom.
			_penSettings.Serialize(xmlDocument, componentNode, null);
		}

		#endregion

		#region CloneFrom

		/// <summary>
		/// Clones the given instance to this instance.
		/// </summary>
		/// <param name="component">Object to clone to this instance.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void CloneFrom(Component component)
		{
			// The cast throws when the source is a different component type, so only
			// ellipse-to-ellipse cloning is supported.
			EllipseComponent ellipseComponent = (EllipseComponent)component;

			_horizontalRadius = ellipseComponent._horizontalRadius;
			_verticalRadius = ellipseComponent._verticalRadius;
			// The pen is cloned rather than shared, so disposing or resizing one ellipse leaves
			// the other's pen alone.
			_penSettings = (PenSettings)ellipseComponent._penSettings.Clone();
			base.CloneFrom(component);
		}

		#endregion

		#region Configure

		/// <summary>
		/// Allows the component to perform any work needed once instead of every frame.
		/// </summary>
		/// <param name="transparency">Transparency of the gauge this component is drawn in.</param>
		/// <param name="inputs">List of inputs attached to this gauge.</param>
		/// <param name="dataLogger">List of DataLogger objects used to populate this gauge.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// The pen is configured first because its width feeds the size below.
			_penSettings.Configure(transparency);

			// The size covers the full diameter plus one pen width on each side. For example, a
			// radius of 10 with a pen width of 1 gives a width of 22 and a half width of 11.
			width = _horizontalRadius * 2 + _penSettings.Width * 2;
			height = _verticalRadius * 2 + _penSettings.Width * 2;

            scratch_midWidth = width / 2;
            scratch_midHeight = height / 2;

			// The base runs after width and height are set, so it sees the final size.
			base.Configure(transparency, inputs, dataLogger);
		}

		#endregion

		#region CreateInstance

		/// <summary>
		/// Create an instance of the component for use in the editor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Component CreateInstance()
		{
			return new EllipseComponent();
		}

		#endregion

		#region Draw

		/// <summary>
		/// Called to have this component draw itself.
		/// </summary>
		/// <param name="graphics">The device context in which to draw the component.</param>
		/// <param name="gaugeLeft">Left edge of the whole gauge in pixels.</param>
		/// <param name="gaugeTop">Top edge of the whole gauge in pixels.</param>		
		/// <param name="dataLogger">List of DataLogger objects used to populate this gauge.</param>
		/// <param name="designTime">If true the component is being drawn in the editor.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Draw(Graphics graphics, float gaugeLeft, float gaugeTop, IList<DataProfile> dataLogger, bool designTime)
		{
			float panelCenterX = gaugeLeft + x;
			float panelCenterY = gaugeTop + y;

			// The ellipse is drawn from its centre point. The bounding box uses the radii only,
			// without the pen width.
			graphics.DrawEllipse(_penSettings.Pen, panelCenterX - _horizontalRadius, panelCenterY - _verticalRadius, _horizontalRadius * 2, _verticalRadius * 2);
			base.Draw(graphics, gaugeLeft, gaugeTop, dataLogger, designTime);
		}

		#endregion

		#region SetDefaults

		/// <summary>
		/// Sets the default radii and border pen and places the ellipse just inside the top left corner.
		/// Useful when dragging a component onto a panel from the toolbox.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void SetDefaults()
		{
			base.SetDefaults();

			_horizontalRadius = 10;
			_verticalRadius = 10;

			_penSettings = new PenSettings();
			_penSettings.SetToDefaults(1, Color.White);

			// The centre is placed one pixel past the radius. With the default radius of 10 and a
			// pen width of 1 the half width is 11, so Left and Top become 0 after Configure.
			x = _horizontalRadius + 1;
			y = _verticalRadius + 1;
		}

		#endregion

		#region GetPropertyGroups

		/// <summary>
		/// Retrieves the property groups to use in a property grid.
		/// </summary>
		/// <param name="propertyGroups">The list of settings to show in a property grid.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			// Group
			PropertyGroup propertyGroup = new PropertyGroup(UltraGauge.Properties.Resources.Misc);
			propertyGroups.Add(propertyGroup);

			//
			// Horizontal Radius
			//
			propertyGroup.Properties.Add(new FloatProperty(UltraGauge.Properties.Resources.HorizontalRadius, UltraGauge.Properties.Resources.HorizontalRadius_Desc, .000001f, 2000, 1));

			//
			// Vertical Radius
			//
			propertyGroup.Properties.Add(new FloatProperty(UltraGauge.Properties.Resources.VerticalRadius, UltraGauge.Properties.Resources.VerticalRadius_Desc, .000001f, 2000, 1));

			//
			// Border
			//
			propertyGroup.Properties.Add(new PenProperty(UltraGauge.Properties.Resources.Border, UltraGauge.Properties.Resources.Border_Desc));
		}

		#endregion

		#region ResizeToRect

		/// <summary>
		/// Called while using the Gauge Builder when doing an alt-drag to resize a component on the screen.
		/// </summary>
		/// <param name="rect">Left, Top, Right, and Bottom coordinates of this component to use as 100% size.</param>
		/// <param name="scaleLeftOffsetWidth">
		///		0 means no change, .10 means 10 percent increase, +1 or higher doubles the size.
		///		-.50, for example, would decrease by half.
		///		</param>
		/// <param name="scaleTopOffsetHeight">
		///		0 means no change, .10 means 10 percent increase, +1 or higher doubles the size.
		///		-.50, for example, would decrease by half.
		///		</param>
		/// <param name="scaleWidthHeight">
		///		0 means no change, .10 means 10 percent increase, +1 or higher doubles the size.
		///		-.50, for example, would decrease by half.
		///		</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ResizeToRect(RectangleF rect, double scaleLeftOffsetWidth, double scaleTopOffsetHeight, double scaleWidthHeight)
		{
			base.ResizeToRect(rect, scaleLeftOffsetWidth, scaleTopOffsetHeight, scaleWidthHeight);

			// Adjust out position and center it in the rect that was given in design time.
			x = rect.Left + rect.Width / 2;
			y = rect.Top + rect.Height / 2;

			// The scale is applied as a multiplier and clamped to 0.000001, so a zero or negative
			// factor cannot give a zero or negative radius. For example, 10 * 0.5 gives 5, and 10
			// * 0 gives 0.000001.
			_horizontalRadius = ((float)Math.Max(.000001f, _horizontalRadius * scaleLeftOffsetWidth));
			_verticalRadius = ((float)Math.Max(.000001f, _verticalRadius * scaleTopOffsetHeight));
			// Pen width scales by the combined factor, independently of the two radii.
			_penSettings.Resize(scaleWidthHeight);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Retrieves the XML node name to use for serialization.
		/// </summary>
		public override string XmlNodeName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return UltraGauge.Properties.Resources.EllipseComponent_XmlNodeName;
			}
		}

		/// <summary>
		/// Retrieves the description to be used for this component in the UI.
		/// </summary>
		public override string Description
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return UltraGauge.Properties.Resources.EllipseComponent_Description;
			}
		}

		/// <summary>
		/// Retrieves the left edge of this component in pixels.
		/// </summary>
		public override float Left
		{
            [MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.x - this.scratch_midWidth;
			}
		}

		/// <summary>
		/// Retrieves the top edge of this component in pixels.
		/// </summary>
		public override float Top
		{
            [MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.y - this.scratch_midHeight;
			}
		}

        /// <summary>
        /// Horizontal radius of the ellipse in pixels.
        /// </summary>
        public float HorizontalRadius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _horizontalRadius; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _horizontalRadius = value; }
        }

        /// <summary>
        /// Vertical radius of the ellipse in pixels.
        /// </summary>
        public float VerticalRadius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _verticalRadius; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _verticalRadius = value; }
        }

        /// <summary>
        /// The PenSettings object that defines the pen to draw the lines with.
        /// </summary>
        public PenSettings PenSettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _penSettings; }
        }

		#endregion
	}
}
