using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using UltraGauge;
using UltraGauge.Property;

namespace UltraGauge.Hosting;

/// <summary>
/// The resize handle on the selection box of the selected gauges. Dragging it scales the
/// selected gauges and their components with the box, anchored at the box's top left corner;
/// the window (IGaugeResizeHandler) redraws during the drag and records the resize as one
/// undoable action when the drag ends.
/// </summary>
internal class ExportSettings : Adorner
{
	/// <summary>
	/// Size of the handle on screen, in pixels.
	/// </summary>
	private const double HandleSize = 8.0;

	private IGaugeResizeHandler m_handler;
	private Rectangle m_selectionBox;
	private Thumb m_handle;
	private VisualCollection m_children;

	private IList<Component> m_components;
	private List<System.Drawing.RectangleF> m_originalBounds;
	private IList<IList<PropertyGroup>> m_preResizeProps;
	private Rect m_originalBox;
	private double m_dragX;
	private double m_dragY;

	public ExportSettings(UltraGaugeWindow window, Rectangle selectionBox)
		: base(selectionBox)
	{
		m_handler = window;
		m_selectionBox = selectionBox;
		m_children = new VisualCollection(this);

		m_handle = new Thumb();
		m_handle.Width = HandleSize;
		m_handle.Height = HandleSize;
		m_handle.Cursor = Cursors.SizeNWSE;
		m_handle.DragStarted += OnDragStarted;
		m_handle.DragDelta += OnDragDelta;
		m_handle.DragCompleted += OnDragCompleted;
		m_children.Add(m_handle);
		// The selection box starts hidden; UpdateSelectionBox shows both together.
		Visibility = Visibility.Hidden;
	}

	/// <summary>
	/// The canvas is shown scaled; scale is canvas pixels per screen pixel, so the handle keeps
	/// its size on screen.
	/// </summary>
	public void SetScale(double scale)
	{
		m_handle.Width = HandleSize * scale;
		m_handle.Height = HandleSize * scale;
		InvalidateArrange();
	}

	private void OnDragStarted(object sender, DragStartedEventArgs e)
	{
		m_components = m_handler.SelectedComponents;
		m_originalBounds = new List<System.Drawing.RectangleF>();
		foreach (Component component in m_components)
		{
			m_originalBounds.Add(new System.Drawing.RectangleF(component.Left, component.Top, component.Width, component.Height));
		}
		m_preResizeProps = TakeSnapshot(m_components);
		m_originalBox = new Rect(Canvas.GetLeft(m_selectionBox), Canvas.GetTop(m_selectionBox), m_selectionBox.Width, m_selectionBox.Height);
		m_dragX = 0.0;
		m_dragY = 0.0;
	}

	private void OnDragDelta(object sender, DragDeltaEventArgs e)
	{
		if (m_components == null || m_originalBox.Width <= 0.0 || m_originalBox.Height <= 0.0)
		{
			return;
		}
		m_dragX += e.HorizontalChange;
		m_dragY += e.VerticalChange;
		double ratioX = Math.Max(1.0, m_originalBox.Width + m_dragX) / m_originalBox.Width;
		double ratioY = Math.Max(1.0, m_originalBox.Height + m_dragY) / m_originalBox.Height;

		for (int i = 0; i < m_components.Count; i++)
		{
			Component component = m_components[i];
			System.Drawing.RectangleF original = m_originalBounds[i];
			System.Drawing.RectangleF target;
			if (component is Gauge)
			{
				// Gauges sit on the canvas: they move away from the box's corner as they grow.
				target = new System.Drawing.RectangleF(
					(float)(m_originalBox.Left + (original.Left - m_originalBox.Left) * ratioX),
					(float)(m_originalBox.Top + (original.Top - m_originalBox.Top) * ratioY),
					(float)(original.Width * ratioX), (float)(original.Height * ratioY));
			}
			else
			{
				// Components are placed within their parent, which grows by the same ratios.
				target = new System.Drawing.RectangleF((float)(original.Left * ratioX), (float)(original.Top * ratioY),
					(float)(original.Width * ratioX), (float)(original.Height * ratioY));
			}
			double deltaWidth = component.Width == 0 ? 1.0 : target.Width / component.Width;
			double deltaHeight = component.Height == 0 ? 1.0 : target.Height / component.Height;
			component.ResizeToRect(target, deltaWidth, deltaHeight, Math.Min(deltaWidth, deltaHeight));
		}
		m_handler.OnGaugeComponentsResized(m_components);
	}

	private void OnDragCompleted(object sender, DragCompletedEventArgs e)
	{
		if (m_components == null)
		{
			return;
		}
		if (m_dragX != 0.0 || m_dragY != 0.0)
		{
			m_handler.OnGaugeComponentsResizingComplete(m_components, m_preResizeProps, TakeSnapshot(m_components));
		}
		m_components = null;
	}

	/// <summary>
	/// The property values of each component, in the order of the list.
	/// </summary>
	private static IList<IList<PropertyGroup>> TakeSnapshot(IList<Component> components)
	{
		List<IList<PropertyGroup>> snapshot = new List<IList<PropertyGroup>>();
		foreach (Component component in components)
		{
			snapshot.Add(PropertyGroup.Snapshot(component));
		}
		return snapshot;
	}

	protected override int VisualChildrenCount
	{
		get { return m_children.Count; }
	}

	protected override Visual GetVisualChild(int index)
	{
		return m_children[index];
	}

	protected override Size MeasureOverride(Size constraint)
	{
		m_handle.Measure(constraint);
		return AdornedElement.RenderSize;
	}

	/// <summary>
	/// The handle is centred on the box's bottom right corner.
	/// </summary>
	protected override Size ArrangeOverride(Size finalSize)
	{
		Size box = AdornedElement.RenderSize;
		m_handle.Arrange(new Rect(box.Width - m_handle.Width / 2.0, box.Height - m_handle.Height / 2.0, m_handle.Width, m_handle.Height));
		return finalSize;
	}
}
