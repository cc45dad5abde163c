/*
 * Lets the user tick several entries from a threshold's full check list: the constructor wraps
 * every entry and ticks those named in the comma-separated current value, and Update writes the
 * ticked names back into that value.
 */
using AGATHA_Resources;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_AnalysisSetup
{
	/// <summary>
	/// Interaction logic for CheckListDialog.xaml
	/// </summary>
	public partial class CheckListDialog : UserControl
	{
		private readonly CheckListThresholdVm _checkListVM;

		public List<CheckListItemVM> Items { get; private set; }

		public CheckListDialog(CheckListThresholdVm checkListVM)
		{
			_checkListVM = checkListVM;

			Items = _checkListVM.FullCheckList.Select(c => new CheckListItemVM(c)).ToList();

			if (!string.IsNullOrWhiteSpace(_checkListVM.CurrentValue))
			{
				var names = _checkListVM.CurrentValue.Split(new char[] { ','});

				foreach (string name in names)
				{
					var selectedValue = name.Trim();

					if (!string.IsNullOrEmpty(selectedValue))
					{
						// Each trimmed piece is matched by exact, case-sensitive name; empty
						// pieces and names absent from the full list are skipped, so "A, ,X" ticks
						// only A when X is unknown.
						var itemToSelect = Items.FirstOrDefault(i => i.Name.Equals(selectedValue));

						if (itemToSelect != null)
							itemToSelect.IsChecked = true;
					}
				}
			}

			InitializeComponent();

			DataContext = Items;
		}

		public void Update()
		{
			if (Items.Any(c => c.IsChecked))
			{
				// Names follow FullCheckList order, not click order; the ", " separator is undone
				// by the split and trim above.
				_checkListVM.CurrentValue = string.Join(", ", Items.Where(c => c.IsChecked).Select(c => c.Name));
			}
			else
			{
				_checkListVM.CurrentValue = string.Empty;
			}
		}
	}
}
