/*
 * Carries the details of a drop in a list bound to an ObservableCollection. These are the target
 * collection, the dragged item, its old and new positions and the effects the drag allowed.
 * Everything is fixed at construction except Effects, which a handler sets to report the outcome
 * back to the code that raised the event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Defines a new class to be used as EventArgs for the ProcessDrop event.
    /// </summary>
    public class ProcessDropEventArgs<ItemType> : EventArgs where ItemType : class
    {
        #region Fields

        private readonly ObservableCollection<ItemType> _itemsSource;
        private readonly ItemType _dataItem;
        private readonly int _oldIndex;
        private readonly int _newIndex;
        private readonly DragDropEffects _allowedEffects;
        private DragDropEffects _effects;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of ProcessDropEventArgs.
        /// </summary>
        internal ProcessDropEventArgs(ObservableCollection<ItemType> itemsSource, ItemType dataItem, int oldIndex,
            int newIndex, DragDropEffects allowedEffects)
        {
            _itemsSource = itemsSource;
            _dataItem = dataItem;
            _oldIndex = oldIndex;
            _newIndex = newIndex;
            _allowedEffects = allowedEffects;
        }

        #endregion

        #region Public Properties

        public ObservableCollection<ItemType> ItemsSource { get { return _itemsSource; } }
        public ItemType DataItem { get { return _dataItem; } }
        public int OldIndex { get { return _oldIndex; } }
        public int NewIndex { get { return _newIndex; } }
        public DragDropEffects AllowedEffects { get { return _allowedEffects; } }

        /// <summary>
        /// The only writable member, left for the ProcessDrop handler to fill with the effect it
        /// actually applied.
        /// </summary>
        public DragDropEffects Effects { get { return _effects; } set { _effects = value; } }

        #endregion
    }
}
