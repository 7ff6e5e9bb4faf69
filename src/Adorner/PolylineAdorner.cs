/*
 * Places a small draggable square handle on each vertex of the polyline view model in the data
 * context, and moves that vertex when its handle is dragged. Handles are built anew on each data
 * context that is a PolyLineMapItemViewModel, and each is tagged with its vertex index. A
 * drag shifts the vertex, clamps it to the enclosing adorner layer, writes it back through
 * UpdatePoint and re-arranges the handles at once. Ending the drag refreshes the enclosing
 * SmartAdorner's layout and calls TriggerUpdate. The handles live in a private VisualCollection
 * that is exposed through VisualChildrenCount and GetVisualChild, so this control arranges them
 * itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Adorner
{
    /// <summary>
    /// Adorner for handling the editing/inspection of a polyline.
    /// </summary>
    public class PolylineAdorner : ContentControl
    {
        /// <summary>
        /// Holds one handle per vertex; each handle's Tag is the index of its vertex in the view
        /// model's Points.
        /// </summary>
        private readonly List<Thumb> _thumbs;
        private readonly VisualCollection _visualChildren;
        private PolyLineMapItemViewModel _viewModel;
        private SmartAdorner _smartAdorner;
        /// <summary>
        /// Captured once, on the first time the control becomes visible, from the enclosing
        /// SmartAdorner.
        /// </summary>
        private UIElement _adornedElement;

        public PolylineAdorner()
        {
            _visualChildren = new VisualCollection(this);
            _thumbs = new List<Thumb>();
            IsVisibleChanged += PolylineAdorner_IsVisibleChanged;
            DataContextChanged += PolylineAdorner_DataContextChanged;
        }
        
        /// <summary>
        /// We must know which UIElement is being adorned in case the control needs to be
        /// resized during a move operation.
        /// </summary>
        private void PolylineAdorner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Ancestors can only be found once the control is in the visual tree, so a change to
            // hidden is ignored.
            if (!(bool) e.NewValue)
            {
                return;
            }

            _smartAdorner = this.FindAncestor<SmartAdorner>();
            _adornedElement = _smartAdorner?.AdornedElement;

            // Unsubscribing makes the ancestor lookup happen only on the first time the control
            // becomes visible.
            IsVisibleChanged -= PolylineAdorner_IsVisibleChanged;
        }

        private void PolylineAdorner_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _viewModel = e.NewValue as PolyLineMapItemViewModel;
            // The old handles go, so none keeps an index of another view model's vertices.
            _thumbs.Clear();
            _visualChildren.Clear();
            if (_viewModel is null)
            {
                return;
            }

            for (var i = 0; i < _viewModel.Points.Count; i++)
            {
                var thumb = new Thumb
                {
                    Tag = i,
                    Opacity = 0.5,
                    Background = new SolidColorBrush(Colors.Red),
                    Cursor = Cursors.Hand
                };
                thumb.DragStarted += Thumb_DragStarted;
                thumb.DragDelta += Thumb_DragDelta;
                thumb.DragCompleted += Thumb_DragCompleted;
                _thumbs.Add(thumb);
                _visualChildren.Add(thumb);
            }
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_viewModel is null)
            {
                return;
            }

            var points = _viewModel.Points;
            if (sender is Thumb thumb && points.Count > 0)
            {
                if (thumb.Tag == null)
                {
                    return;
                }

                // Tag always holds the int index set when the handle was created.
                var index = (int)thumb.Tag;
                var currentPoint = points[index];
                currentPoint.X += e.HorizontalChange;
                currentPoint.Y += e.VerticalChange;
                // Example: a vertex at (100,50) dragged by (+30,-70) becomes (130,-20), which is
                // clamped to (130,0) on an 800 by 600 layer.
                LimitToAdornerLayerBoundaries(ref currentPoint);

                _viewModel.UpdatePoint(index, currentPoint);

                // Called directly so the handles follow the moved vertex during the drag, using
                // the current size.
                ArrangeOverride(new Size(ActualWidth, ActualHeight));
            }
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var parentAdorner = this.FindAncestor<SmartAdorner>();
            parentAdorner?.UpdateLayout();
            _viewModel.TriggerUpdate();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            foreach (var thumb in _thumbs)
            {
                if (thumb.Tag is null)
                {
                    continue;
                }

                var index = (int)thumb.Tag;
                var point = _viewModel.Points[index];
                // The handle is a 10 by 10 square centred on the vertex: a vertex at (130,0) gives
                // the rect (125,-5,10,10).
                var thumbSize = 10;
                var thumbRect = new Rect(
                    point.X - (thumbSize / 2),
                    point.Y - (thumbSize / 2),
                    thumbSize,
                    thumbSize
                );
                thumb.Arrange(thumbRect);
            }

            return finalSize;
        }

        protected override int VisualChildrenCount => _visualChildren.Count;

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _visualChildren.Count)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            return _visualChildren[index];
        }

        /// <summary>
        /// Limits the thumb position to never be dragged outside the adorner layer size.
        /// </summary>
        private void LimitToAdornerLayerBoundaries(ref Point posOnImage)
        {
            var adornerLayer = this.FindAncestor<AdornerLayer>();
            if (adornerLayer is null)
            {
                return;
            }
            // Keeps each coordinate between 0 and the layer's actual width or height. If no
            // adorner layer is found, the point is left unclamped.
            double limitX = System.Math.Min(posOnImage.X, adornerLayer.ActualWidth);
            double limitY = System.Math.Min(posOnImage.Y, adornerLayer.ActualHeight);
            limitX = System.Math.Max(limitX, 0);
            limitY = System.Math.Max(limitY, 0);
            posOnImage = new Point(limitX, limitY);
        }
    }
}
