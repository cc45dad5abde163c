/*
 * Shows a list of strings that the user can reorder by dragging. The constructor wraps each string
 * in an Item inside an observable collection that becomes the data context, while the drag
 * manager, drag handlers and column sizing are attached in the Loaded handler.
 */
using AGATHA_Resources;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_AnalysisSetup
{
	/// <summary>
	/// Interaction logic for ListOrderConfigControl.xaml
	/// </summary>
	public partial class ListOrderConfigControl : UserControl
	{
		private ListViewDragDropManager<Item> dragMgr;

		private void OnLoadedEvent(object sender, RoutedEventArgs e)
		{
			// The drag manager is created per Loaded event and works on the ListView's items of
			// type Item.
			this.dragMgr = new ListViewDragDropManager<Item>(this.listView);

			// set the drag adorner's opacity
			this.dragMgr.DragAdornerOpacity = 0.5;

			this.listView.DragEnter += OnListViewDragEnter;
			this.listView.Drop += OnListViewDrop;

			this.listView.SizeChanged += OnListView_SizeChanged;
			// Called once by hand with null arguments, which the handler ignores, so the single
			// column fits the list before any resize occurs.
			OnListView_SizeChanged(this.listView, null);
		}

		void OnListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var lstv = sender as ListView;
			var gv = lstv.View as GridView;
			// For example, a 300-pixel-wide list gives the first column 290 pixels.
			var workingWidth = lstv.ActualWidth - 10; // take into account vertical scrollbar
			gv.Columns[0].Width = workingWidth;
		}

		public ObservableCollection<Item> OrderItList { get; set; }

		private void OnListViewDragEnter(object sender, DragEventArgs e)
		{
			// Every drag entering the list is offered as a move, not a copy.
			e.Effects = DragDropEffects.Move;
		}

		private void OnListViewDrop(object sender, DragEventArgs e)
		{
			if (e.Effects == DragDropEffects.None)
				return;
		}

		public ListOrderConfigControl(IEnumerable<string> items)
		{
			InitializeComponent();

			this.Loaded += OnLoadedEvent;

			this.OrderItList = new ObservableCollection<Item>();

			foreach (string i in items)
			{
				// Only leading spaces are removed, so " B" becomes "B" while trailing spaces stay.
				this.OrderItList.Add(new Item(i.TrimStart(new char[] { ' '})));
			}

			DataContext = this.OrderItList;
		}

		public class Item
		{
			public Item(string name)
			{
				this.Name = name;
			}

			public string Name { get; set; }
		}
	}
}
