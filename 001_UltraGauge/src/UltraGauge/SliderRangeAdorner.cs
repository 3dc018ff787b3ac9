using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace UltraGauge
{
    /// <summary>
    /// Two thumbs over the video slider that mark the part of the video to render (the trim).
    /// SelectionStart and SelectionEnd are in the slider's units (milliseconds) and are copied to
    /// the slider's selection; a finished drag stores the trim in the project through the window.
    /// The thumbs move only while the slider is enabled (a video is loaded).
    /// </summary>
    public class SliderRangeAdorner : Adorner
    {
        public static readonly DependencyProperty SelectionStartProperty =
            DependencyProperty.Register("SelectionStart", typeof(double), typeof(SliderRangeAdorner), new PropertyMetadata(0.0, OnSelectionChanged));

        public static readonly DependencyProperty SelectionEndProperty =
            DependencyProperty.Register("SelectionEnd", typeof(double), typeof(SliderRangeAdorner), new PropertyMetadata(0.0, OnSelectionChanged));

        private UltraGaugeWindow m_window;
        private Slider m_slider;
        private Thumb m_startThumb;
        private Thumb m_endThumb;
        private VisualCollection m_children;

        public SliderRangeAdorner(UltraGaugeWindow window, Slider slider, Style startThumbStyle, Style endThumbStyle)
            : base(slider)
        {
            m_window = window;
            m_slider = slider;
            m_children = new VisualCollection(this);

            m_startThumb = new Thumb();
            m_startThumb.Style = startThumbStyle;
            m_startThumb.DragDelta += OnStartThumbDragDelta;
            m_startThumb.DragCompleted += OnStartThumbDragCompleted;
            m_children.Add(m_startThumb);

            m_endThumb = new Thumb();
            m_endThumb.Style = endThumbStyle;
            m_endThumb.DragDelta += OnEndThumbDragDelta;
            m_endThumb.DragCompleted += OnEndThumbDragCompleted;
            m_children.Add(m_endThumb);

            SelectionStart = slider.SelectionStart;
            SelectionEnd = slider.SelectionEnd;
        }

        public double SelectionStart
        {
            get { return (double)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public double SelectionEnd
        {
            get { return (double)GetValue(SelectionEndProperty); }
            set { SetValue(SelectionEndProperty, value); }
        }

        public Thumb StartThumb
        {
            get { return m_startThumb; }
        }

        public Thumb EndThumb
        {
            get { return m_endThumb; }
        }

        /// <summary>
        /// Takes the selection from the slider (after its range or selection was set directly)
        /// and places the thumbs again.
        /// </summary>
        public void ArrangeAdorners()
        {
            SelectionStart = m_slider.SelectionStart;
            SelectionEnd = m_slider.SelectionEnd;
            InvalidateArrange();
        }

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderRangeAdorner adorner = (SliderRangeAdorner)d;
            if (e.Property == SelectionStartProperty)
            {
                adorner.m_slider.SelectionStart = (double)e.NewValue;
            }
            else
            {
                adorner.m_slider.SelectionEnd = (double)e.NewValue;
            }
            adorner.InvalidateArrange();
        }

        /// <summary>
        /// Width of the slider's track that a thumb travels along, in pixels.
        /// </summary>
        private double TrackWidth
        {
            get { return Math.Max(1.0, AdornedElement.RenderSize.Width - m_startThumb.Width); }
        }

        /// <summary>
        /// Slider units per pixel of thumb travel.
        /// </summary>
        private double UnitsPerPixel
        {
            get { return (m_slider.Maximum - m_slider.Minimum) / TrackWidth; }
        }

        private double ToPixels(double value)
        {
            if (m_slider.Maximum <= m_slider.Minimum)
            {
                return 0.0;
            }
            return (value - m_slider.Minimum) / (m_slider.Maximum - m_slider.Minimum) * TrackWidth;
        }

        private void OnStartThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!m_slider.IsEnabled)
            {
                return;
            }
            SelectionStart = Math.Max(m_slider.Minimum, Math.Min(SelectionEnd, SelectionStart + e.HorizontalChange * UnitsPerPixel));
        }

        private void OnEndThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!m_slider.IsEnabled)
            {
                return;
            }
            SelectionEnd = Math.Min(m_slider.Maximum, Math.Max(SelectionStart, SelectionEnd + e.HorizontalChange * UnitsPerPixel));
        }

        private void OnStartThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!m_slider.IsEnabled)
            {
                return;
            }
            m_window.SetVideoTrim(true, SelectionStart);
        }

        private void OnEndThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!m_slider.IsEnabled)
            {
                return;
            }
            m_window.SetVideoTrim(false, SelectionEnd);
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
            m_startThumb.Measure(constraint);
            m_endThumb.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        /// <summary>
        /// The start thumb's right edge and the end thumb's left edge sit at the selection's ends;
        /// both hang below the slider's track.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double top = AdornedElement.RenderSize.Height - m_startThumb.Height;
            double half = m_startThumb.Width / 2.0;
            m_startThumb.Arrange(new Rect(ToPixels(SelectionStart) + half - m_startThumb.Width, top, m_startThumb.Width, m_startThumb.Height));
            m_endThumb.Arrange(new Rect(ToPixels(SelectionEnd) + half, top, m_endThumb.Width, m_endThumb.Height));
            return finalSize;
        }
    }
}
