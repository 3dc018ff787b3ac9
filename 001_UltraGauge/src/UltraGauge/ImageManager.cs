/*
 * Keeps one shared instance for loading bitmaps from files, and offers static helpers that switch
 * a Graphics object between high-quality anti-aliased drawing and plain aliased drawing. GetImage
 * reads the file on every call, so each caller gets a separate Bitmap to dispose.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace UltraGauge
{
	/// <summary>
	/// A class which manages loading/unloading image objects.
	/// </summary>
	public class ImageManager
	{
		/// <summary>
		/// The only instance, created when the type is first used; the constructor is private, so
		/// callers reach it through Singleton.
		/// </summary>
		static readonly ImageManager	m_singleton = new ImageManager();
		Dictionary<String, Bitmap>	m_dictImages; 

		#region Private Constructor
		/// <summary>
		/// Initializes a new instance of the ImageManager class.
		/// </summary>
		private ImageManager()
		{
			m_dictImages = new Dictionary<String, Bitmap>();
		}
		#endregion Private Constructor

		#region Public Methods

		#region GetImage
		public Bitmap GetImage(String imagePath)
		{
			// Each call returns a new Bitmap loaded from imagePath rather than an entry from
			// m_dictImages, so the caller must dispose it.
			return new Bitmap(imagePath);
		}
		#endregion	//GetImage

		#region Clear
		public void Clear()
		{
			m_dictImages.Clear();
		}
		#endregion	//Clear

		#region Dump
		public void Dump()
		{
			foreach (KeyValuePair<String, Bitmap> item in m_dictImages)
			{
			}
		}
		#endregion	//Dump

		#endregion //Public Methods


		#region Singleton

		public static ImageManager	Singleton
		{
			get 
			{
				return m_singleton; 
			}
		}
		#endregion	//Singleton

		#region Common Functions

		/// <summary>
		/// Pairs with TurnOffAntiAliasing: a caller can switch to aliased output for crisp pixel
		/// edges and come back here for smooth output.
		/// </summary>
		public static void SetGraphicsOptions(Graphics graphics)
		{
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
		}

		public static void TurnOffAntiAliasing(Graphics graphics)
		{
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
		}
		#endregion	//Common Functions
	}
}
