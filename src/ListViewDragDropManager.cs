using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Lets the user reorder the rows of a ListView by dragging them. The ListView's ItemsSource
    /// is an ObservableCollection of ItemType; a drop on a row, or below the last one, moves the
    /// dragged item there.
    /// </summary>
    public class ListViewDragDropManager<ItemType> where ItemType : class
    {
        #region Fields

        private readonly ListView _listView;
        /// <summary>
        /// The row the left button was pressed on, until a drag starts from it; null otherwise.
        /// </summary>
        private ListViewItem _pressedRow;
        private Point _pressedPoint;
        /// <summary>
        /// Where the row was grabbed, from its top-left corner, so the adorner keeps that point
        /// under the mouse.
        /// </summary>
        private Vector _grabOffset;
        private DragAdorner _dragAdorner;

        #endregion

        #region Constructor

        /// <summary>
        /// Makes the rows of the ListView draggable.
        /// </summary>
        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            _listView.AllowDrop = true;
            _listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _listView.PreviewMouseMove += OnPreviewMouseMove;
            _listView.DragOver += OnDragOver;
            _listView.Drop += OnDrop;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets the opacity, from 0 to 1, of the image of the row that follows the mouse.
        /// </summary>
        public double DragAdornerOpacity { get; set; }

        /// <summary>
        /// Raised on a drop that moves an item; the handler moves it. Without a handler the
        /// manager moves the item itself.
        /// </summary>
        public event EventHandler<ProcessDropEventArgs<ItemType>> ProcessDrop;

        #endregion

        #region Event Handlers

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pressedRow = _listView.ContainerFromElement((DependencyObject)e.OriginalSource) as ListViewItem;
            _pressedPoint = e.GetPosition(_listView);
            if (_pressedRow != null)
                _grabOffset = (Vector)e.GetPosition(_pressedRow);
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_pressedRow == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            var moved = e.GetPosition(_listView) - _pressedPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            var row = _pressedRow;
            _pressedRow = null;
            var item = _listView.ItemContainerGenerator.ItemFromContainer(row) as ItemType;

            var adornerLayer = AdornerLayer.GetAdornerLayer(_listView);
            _dragAdorner = new DragAdorner(_listView, row, DragAdornerOpacity);
            UpdateAdornerPosition();
            adornerLayer.Add(_dragAdorner);
            try
            {
                // Returns when the item is dropped or the drag is cancelled.
                DragDrop.DoDragDrop(_listView, new DataObject(typeof(ItemType), item), DragDropEffects.Move);
            }
            finally
            {
                adornerLayer.Remove(_dragAdorner);
                _dragAdorner = null;
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (_dragAdorner != null)
                UpdateAdornerPosition();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var items = (ObservableCollection<ItemType>)_listView.ItemsSource;
            var item = e.Data.GetData(typeof(ItemType)) as ItemType;
            var oldIndex = items.IndexOf(item);
            // Anywhere that is not a row, such as the space below the last one, means the end.
            var row = _listView.ContainerFromElement((DependencyObject)e.OriginalSource) as ListViewItem;
            var newIndex = row == null ? items.Count - 1 : _listView.ItemContainerGenerator.IndexFromContainer(row);
            if (oldIndex < 0 || newIndex == oldIndex)
                return;

            if (ProcessDrop != null)
            {
                var args = new ProcessDropEventArgs<ItemType>(items, item, oldIndex, newIndex, e.AllowedEffects);
                ProcessDrop(this, args);
                e.Effects = args.Effects;
            }
            else
            {
                items.Move(oldIndex, newIndex);
                e.Effects = DragDropEffects.Move;
            }
        }

        #endregion

        #region Private

        private void UpdateAdornerPosition()
        {
            _dragAdorner.Position = MouseUtilities.GetMousePosition(_listView) - _grabOffset;
        }

        #endregion
    }

    /// <summary>
    /// Draws an image of a dragged row over the adorned element, at a position relative to it.
    /// </summary>
    internal class DragAdorner : Adorner
    {
        private readonly VisualBrush _brush;
        private readonly Size _size;
        private Point _position;

        /// <summary>
        /// Creates an adorner showing the row at the given opacity. It takes no mouse input, so
        /// drops reach the element under it.
        /// </summary>
        public DragAdorner(UIElement adornedElement, FrameworkElement row, double opacity)
            : base(adornedElement)
        {
            _brush = new VisualBrush(row) { Opacity = opacity };
            _size = row.RenderSize;
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Sets the top-left corner of the image, relative to the adorned element.
        /// </summary>
        public Point Position
        {
            set
            {
                _position = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_brush, null, new Rect(_position, _size));
        }
    }
}
