using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using UltraGauge.Property;

namespace UltraGauge
{
	/// <summary>
	/// A digit.
	/// </summary>
	public class Digit : ComponentWithInputs, IDisposable
	{
		/// <summary>
		/// Indicates the type of numeric data a digit visualizes
		/// </summary>
		public enum ValueTypes
		{
			/// <summary>
			/// Data as-is.
			/// </summary>
			Number,
			/// <summary>
			/// Represents minutes of a timestamp.
			/// </summary>
			Minutes,
			/// <summary>
			/// Represents seconds of a timestamp.
			/// </summary>
			Seconds
		}

		private const string S_DIGIT_TRANSPARENCY 	= "transparency";
		private const string S_DIGIT_VALUE_TYPE = "valueType";
		private const string S_DIGIT_DIVISOR = "divisor";
		private const string S_DIGIT_SRC 			= "src";
		private const string S_DIGIT_WIDTH			= "width";
		private const string S_DIGIT_HEIGHT			= "height";

		/// <summary>
		/// There is a single input, "value", at index 0.
		/// </summary>
		private static string[] _inputNames = new string[] { "value" };

		private bool _disposed = false;
		private float _opacity;
		private double _divisor;
		private ValueTypes _valueType;
		private string[] _imageFiles = null; // length 10
		private ImageAttributes _imageAttributes = null;
		private Bitmap[] _images = null;		// length 10
		private double _testValue;

		/// <summary>
		/// Constructs a new digit.
		/// </summary>
		public Digit()
		{
			// -1 marks the value as not yet loaded. SetDefaults or DeSerialize replaces it before
			// use.
			_opacity = -1f;
			_divisor = -1d;
		}

		/// <summary>
		/// Destroys the current instance.
		/// </summary>
		~Digit()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases all resources used by the current instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases all resources used by the current instance.
		/// </summary>
		/// <param name="disposing">True when called explicitly, false when called by the destructor</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// The guard lets Dispose run more than once without disposing the bitmaps twice. The
			// base class is still called each time.
			if (!_disposed)
			{
				// Bitmaps and attributes are managed wrappers, so they are only touched on an
				// explicit Dispose, not from the finalizer.
				if (disposing)
				{
					if (_imageAttributes != null) _imageAttributes.Dispose();
					if (_images != null)
					{
						// Dispose each Bitmap...
						foreach (Image image in _images)
							if (image != null)
								image.Dispose();
					}
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Gets the help topic corresponding to the 'Properties tool window' of the current component type.
		/// </summary>
		public override string PropertiesHelpTopic
		{
			get
			{
				return UltraGauge.Properties.Resources.Digit_PropertiesHelpTopic;
			}
		}

		/// <summary>
		/// Returns the friendly component name.
		/// </summary>
		public override string FriendlyName
		{
			get
			{
				return UltraGauge.Properties.Resources.Digit_FriendlyName;
			}
		}

		/// <summary>
		/// Returns an array with input names.
		/// </summary>
		public override IList<string> InputNames
		{
			get
			{
				return _inputNames;
			}
		}

		/// <summary>
		/// Deserializes the properties of the current component from a corresponding XmlNode.
		/// </summary>
		/// <param name="gaugeDir">The directory where the source file of this gauge resides</param>
		/// <param name="componentNode">The XmlNode containing the properties of the current component</param>
		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);
			_opacity = XMLTools.GetRequiredFloatAttribute(componentNode, S_DIGIT_TRANSPARENCY);
			_valueType = (ValueTypes)XMLTools.GetEnumAttribute(componentNode, S_DIGIT_VALUE_TYPE, typeof(ValueTypes), ValueTypes.Number);
			_divisor = XMLTools.GetRequiredDoubleAttribute(componentNode, S_DIGIT_DIVISOR);
			// The -1 default leaves the size unset so Configure can derive it from the images.
			width = XMLTools.GetFloatAttribute(componentNode, S_DIGIT_WIDTH, -1f).Value;
			height = XMLTools.GetFloatAttribute(componentNode, S_DIGIT_HEIGHT, -1f).Value;

			// The previous bitmaps are disposed before a reload so that repeated deserialization
			// does not keep their GDI resources alive.
			if (_images != null)
			{
				foreach (Image image in _images)
					if (image != null)
						image.Dispose();
				_images = null;
			}

			_imageFiles = new string[10];
			_images = new Bitmap[10];
			for (int i = 0; i < 10; ++i)
			{
				// The attributes src0 through src9 are all required. An empty value leaves that
				// slot without an image.
				_imageFiles[i] = XMLTools.GetRequiredStringAttribute(componentNode, S_DIGIT_SRC + i);
				if (_imageFiles[i].Length > 0)
				{
					try
					{
						Bitmap image = null;
						OpenGaugeImageFile(ref image, gaugeDir, _imageFiles[i]);
						_images[i] = image;
					}
					catch (Exception)
					{
						// The file name is blanked so the next Serialize writes an empty source
						// and HasAllImages reports the slot as missing.
						MessageBox.Show("Cannot find image file " + _imageFiles[i] + ". Treating as if it is not set.");
						_imageFiles[i] = "";
					}
				}
			}
		}

		/// <summary>
		/// Adds an XmlNode containing the relevant properties of this instance to componentNode.
		/// </summary>
		/// <param name="gaugeDir">The directory where the source file of this gauge resides</param>
		/// <param name="xmlDoc">The XmlDocument object used to create XML nodes.</param>
		/// <param name="componentNode">The XmlNode to which componentNode must be added. This node represents this ComponentWithInputs instance</param>
		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);
			XMLTools.AddAttribute(xmlDoc, componentNode, S_DIGIT_TRANSPARENCY, _opacity);
			XMLTools.AddAttribute(xmlDoc, componentNode, S_DIGIT_VALUE_TYPE, _valueType);
			XMLTools.AddAttribute(xmlDoc, componentNode, S_DIGIT_DIVISOR, _divisor);
			XMLTools.AddAttribute(xmlDoc, componentNode, S_DIGIT_WIDTH, width);
			XMLTools.AddAttribute(xmlDoc, componentNode, S_DIGIT_HEIGHT, height);
			// All ten sources are written, including empty ones, so DeSerialize finds every
			// required src attribute.
			for (int i = 0; i < 10; ++i)
				XMLTools.AddAttribute(xmlDoc, componentNode, S_DIGIT_SRC + i, _imageFiles[i]);
		}

		/// <summary>
		/// Clones the properties of the specified object.
		/// </summary>
		/// <param name="orig">An object from which to clone properties</param>
		public override void CloneFrom(Component orig)
		{
			Digit origDigit = (Digit)orig;
			_opacity = origDigit._opacity;
			_valueType = origDigit._valueType;
			_divisor = origDigit._divisor;
			width = origDigit.width;
			height = origDigit.height;
			_testValue = origDigit._testValue;
			// Each bitmap is cloned so this instance owns, and later disposes, its own copies
			// independently of the original.
			_imageFiles = new string[10];
			_images = new Bitmap[10];
			for (int i = 0; i < 10; ++i)
			{
				_imageFiles[i] = origDigit._imageFiles[i];
				if (origDigit._images[i] != null)
					_images[i] = (Bitmap)origDigit._images[i].Clone();
			}
			base.CloneFrom(orig);
		}

		/// <summary>
		/// Called after the properties are configured and a change of transparency was detected.
		/// </summary>
		/// <param name="transparency">The transparancy value</param>
		/// <param name="inputs">A list containing input definitions for each input index</param>
		/// <param name="dataLogger">The data logger contains the values of the datafields configured as inputs</param>
		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// The attributes are rebuilt on every Configure so a change of transparency takes
			// effect. They are left null when any image is missing, and that stops Draw from
			// drawing.
			if (_imageAttributes != null)
			{
				_imageAttributes.Dispose();
				_imageAttributes = null;
			}

			if (HasAllImages)
			{
				// The per-digit opacity is scaled by the gauge-wide transparency. For example, 0.5
				// * 0.8 = 0.4.
				_imageAttributes = MakeImageAttributes(_opacity * transparency);
				// A negative size means "not set". It is taken from the image for '0', so the ten
				// images are expected to share one size.
				if (width < 0)
					width = _images[0].Width;
				if (height < 0)
					height = _images[0].Height;
			}
			else
			{
				// Without all ten images there is no image size to copy, so a fixed 25 x 50
				// placeholder size is used.
				if (width < 0)
					width = 25;
				if (height < 0)
					height = 50;
			}

			base.Configure(transparency, inputs, dataLogger);
		}

		/// <summary>
		/// Creates a new instance of the current component type.
		/// </summary>
		/// <returns>A new instance of the current component type</returns>
		public override Component CreateInstance()
		{
			return new Digit();
		}

		/// <summary>
		/// When implemented by a derived class, initializes all data used by this component that is available in a data logger before the gauge is first drawn
		/// </summary>
		/// <param name="inputs">A list of input connections</param>
		/// <param name="dataLogger">A list of DataProfile objects that are registered with data loggers and have a DataFeedID corresponding to a datafeed used by the current gauge</param>
		public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// The test value starts from the logger's current value for input 0, which is the only
			// input.
			_testValue = GetLoggerValue(0, dataLogger);
			base.InitializeTestValues(inputs, dataLogger);
		}

		/// <summary>
		/// Draws the current instance on the specified graphics buffer at the specified position.
		/// </summary>
		/// <param name="buffer">The graphics where to draw</param>
		/// <param name="parentX">The X-offset of the parent component</param>
		/// <param name="parentY">The Y-offset of the parent component</param>
		/// <param name="dataLogger">A list of DataProfile objects that are registered with data loggers and have a DataFeedID corresponding to a datafeed used by the current gauge</param>
		/// <param name="useTestValues">Specifies whether the drawn value must come from the test-values (true) or from dataLogger (false)</param>
		public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
		{
			// _imageAttributes is only created by Configure when all ten images are loaded, so
			// inside this block every _images slot is non-null and any digit index 0 to 9 can be
			// drawn.
			if (_imageAttributes != null)
			{
				double value = 0;

				// Get value
				if ((dataLogger == null) || useTestValues)
					value = _testValue;
				else
					value = GetLoggerValue(0, dataLogger);

				// Mangle value based in _valueType
				switch (_valueType)
				{
					// Minutes takes whole minutes from a value counted in seconds. For example,
					// 754 becomes floor(12.57) = 12.
					case ValueTypes.Minutes:
						value = Math.Floor(value / 60);
						break;
					// Seconds keeps the remainder within the minute. For example, 754 - 12 * 60 =
					// 34.
					case ValueTypes.Seconds:
						value -= Math.Floor(value / 60) * 60;
						break;
				}

				// Draw digit
				uint digit = ((uint)(value/_divisor)) % 10;
				// The index is the integer part of value / _divisor, modulo 10. For example, value
				// 1234 with divisor 10 gives 123, so image 3 is drawn; with divisor 100 it gives
				// 12, so image 2.
				DrawImage(buffer, _images[digit], _imageAttributes, parentX + x, parentY + y, width, height);
			}

			base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
		}

		/// <summary>
		/// Resets all properties to their default value.
		/// </summary>
		public override void SetDefaults()
		{
			base.SetDefaults();
			// The defaults are full opacity, the raw number, and a divisor of 1, so the last
			// integer digit of the value is shown.
			_opacity = 1;
			_valueType = ValueTypes.Number;
			_divisor = 1;
			_testValue = 0;
			if (_images != null)
			{
				foreach (Image image in _images)
					if (image != null)
						image.Dispose();
				_images = null;
			}

			// Every slot starts empty, which keeps HasAllImages false until ten images are chosen.
			_imageFiles = new string[10];
			_images = new Bitmap[10];
			for (int i = 0; i < 10; ++i)
				_imageFiles[i] = "";
		}

		/// <summary>
		/// Adds a number of PropertyGroup instances to the specified list. This method is called by GetProperties
		/// </summary>
		/// <param name="propertyGroups">A list to which PropertyGroup instances can be added</param>
		protected override void GetPropertyGroups(List<UltraGauge.Property.PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			PropertyGroup propertyGroup = new PropertyGroup(UltraGauge.Properties.Resources.Digit_PropName_VisualisationProperties);
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new UltraGauge.Property.EnumProperty(S_DIGIT_VALUE_TYPE, UltraGauge.Properties.Resources.Digit_PropDesc_VisualisationProperties_ValueType));
			// The divisor is listed in both groups under the same key, here as a decade scale and
			// below as a free double value.
			propertyGroup.Properties.Add(new DecadeProperties.DecadeScaleProperty(S_DIGIT_DIVISOR, UltraGauge.Properties.Resources.Digit_PropDesc_CalculationProperties_Divisor));
			propertyGroup.Properties.Add(new FloatProperty(S_DIGIT_TRANSPARENCY, UltraGauge.Properties.Resources.Digit_PropDesc_VisualisationProperties_Transparency, 0, 1, TransparencySpinChange));
			propertyGroup.Properties.Add(new FloatProperty(S_DIGIT_WIDTH, UltraGauge.Properties.Resources.Digit_PropDesc_VisualisationProperties_Width, 1e-06f, 2000f, 1f, this, "Width"));
			propertyGroup.Properties.Add(new FloatProperty(S_DIGIT_HEIGHT, UltraGauge.Properties.Resources.Digit_PropDesc_VisualisationProperties_Height, 1e-06f, 2000f, 1f, this, "Height"));
			string initialDir = GetGaugeDir();
			for (int i = 0; i < 10; ++i)
				propertyGroup.Properties.Add(new ImageProperty("ImageFile" + i, string.Format(UltraGauge.Properties.Resources.Digit_PropDesc_VisualisationProperties_Bitmap, i), initialDir));
			propertyGroup = new PropertyGroup(UltraGauge.Properties.Resources.Digit_PropName_CalculationProperties);
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new DoubleProperty(S_DIGIT_DIVISOR, UltraGauge.Properties.Resources.Digit_PropDesc_CalculationProperties_Divisor, MinDoubleDataValue, MaxDoubleDataValue, 1));
		}

		private void SetImageFile(int i, string value)
		{
			try
			{
				// Avoid needless resetting of same values
				if (_imageFiles[i] == value)
					return;

				// Load image
				Bitmap image = null;
				// A null or empty name clears the slot. In that case image stays null and the old
				// bitmap is still disposed.
				if (value != null && value.Length > 0)
					OpenGaugeImageFile(ref image, null, value);

				// Dispose old files
				if (_images[i] != null)
					_images[i].Dispose();

				// Store relevant data
				_imageFiles[i] = value == null ? "" : value;
				_images[i] = image;

				// Reset width/height so that it is updated in Configure()
				width = -1;
				height = -1;
			}

			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			// These notifications are raised even when loading failed, so the property editor
			// refreshes either way.
			OnPropertyChanged("Images");
			OnPropertyChanged("Width");
			OnPropertyChanged("Height");
		}

		/// <summary>
		/// Gets the name of the current XmlNode.
		/// </summary>
		public override string XmlNodeName
		{
			get
			{
				return UltraGauge.Properties.Resources.Digit_XmlNodeName;
			}
		}

		/// <summary>
		/// Returns a string representation of the current instance.
		/// </summary>
		public override string Description
		{
			get
			{
				 return UltraGauge.Properties.Resources.Digit_Description;
			}
		}

		/// <summary>
		/// Returns a boolean value indicating whether all UI properties have a valid value.
		/// </summary>
		public override bool HasValidSettings
		{
			get
			{
				// Both checks are always evaluated, because & does not short-circuit.
				return HasValidInputs & HasAllImages;
			}
		}

		/// <summary>
		/// Gets a value indicating whether an image is set for each of the ten characters.
		/// </summary>
		public bool HasAllImages
		{
			get
			{
				// This requires _images to have been allocated by SetDefaults, DeSerialize or
				// CloneFrom.
				foreach (Bitmap bmp in _images)
					if (bmp == null)
						return false;
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the divisor by which the input value is divided before its last decimal digit is used as the digit index.
		/// </summary>
		public double Divisor
		{
			get
			{
				return _divisor;
			}
			set
			{
				_divisor = value;
			}
		}

		/// <summary>
		/// Indicates the type of numeric data a digit visualizes.
		/// </summary>
		public ValueTypes ValueType
		{
			get
			{
				return _valueType;
			}
			set
			{
				_valueType = value;
			}
		}

		/// <summary>
		/// Gets or sets the transparency (0...1) of the digit.
		/// </summary>
		public float Transparency
		{
			get
			{
				return _opacity;
			}
			set
			{
				_opacity = value;
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '0' character.
		/// </summary>
		public string ImageFile0
		{
			get
			{
				return _imageFiles[0];
			}
			set
			{
				SetImageFile(0, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '1' character.
		/// </summary>
		public string ImageFile1
		{
			get
			{
				return _imageFiles[1];
			}
			set
			{
				SetImageFile(1, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '2' character.
		/// </summary>
		public string ImageFile2
		{
			get
			{
				return _imageFiles[2];
			}
			set
			{
				SetImageFile(2, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '3' character.
		/// </summary>
		public string ImageFile3
		{
			get
			{
				return _imageFiles[3];
			}
			set
			{
				SetImageFile(3, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '4' character.
		/// </summary>
		public string ImageFile4
		{
			get
			{
				return _imageFiles[4];
			}
			set
			{
				SetImageFile(4, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '5' character.
		/// </summary>
		public string ImageFile5
		{
			get
			{
				return _imageFiles[5];
			}
			set
			{
				SetImageFile(5, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '6' character.
		/// </summary>
		public string ImageFile6
		{
			get
			{
				return _imageFiles[6];
			}
			set
			{
				SetImageFile(6, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '7' character.
		/// </summary>
		public string ImageFile7
		{
			get
			{
				return _imageFiles[7];
			}
			set
			{
				SetImageFile(7, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '8' character.
		/// </summary>
		public string ImageFile8
		{
			get
			{
				return _imageFiles[8];
			}
			set
			{
				SetImageFile(8, value);
			}
		}

		/// <summary>
		/// Gets or sets the image file for the '9' character.
		/// </summary>
		public string ImageFile9
		{
			get
			{
				return _imageFiles[9];
			}
			set
			{
				SetImageFile(9, value);
			}
		}

		/// <summary>
		/// Gets or sets the test-value to show in this digit.
		/// </summary>
		public double TestValue
		{
			get
			{
				return _testValue;
			}
			set
			{
				_testValue = value;
			}
		}
	}
}
