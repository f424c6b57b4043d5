/*
 * Window for editing a list of filters, each with a match method, filter text, destination folder
 * and name. Selecting a list entry points the text boxes' DataContext at that filter and selects
 * its method in the drop-down. With nothing selected, the boxes hold a new entry that Add
 * validates and appends. The drop-down is filled on load with three method names and is mapped
 * back to the enum by string comparison.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Filters;

namespace UnpackMonitor.Windows {
	public partial class  FilterPage : Window {
		/// <summary>
		/// Holds the index of the most recent non-empty selection. Clearing the selection does not
		/// reset it.
		/// </summary>
		private int LastSelected = -1;
		/// <summary>
		/// The list binds to this instance on load, so callers must fill it before the window loads
		/// or read it afterwards, not replace it.
		/// </summary>
		public ObservableCollection<Filter> Filters = new ObservableCollection<Filter>();

		public FilterPage() {
			InitializeComponent();
		}

		private void FilterList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if(FilterList.SelectedIndex != -1) {
				LastSelected = FilterList.SelectedIndex;
				var filter = (Filter)FilterList.SelectedItem;

				this.NameTB.DataContext = filter;
				this.DestinationTB.DataContext = filter;
				this.FilterTB.DataContext = filter;

				var counter = 0;
				// This is a linear search over the drop-down names, ignoring case. If no name
				// matches, the drop-down keeps its previous selection.
				foreach(string method in FilterMethodDDL.Items) {
					if(filter.FilterMethodS.Equals(method, StringComparison.InvariantCultureIgnoreCase)) {
						// Setting the index also raises FilterMethodDDL_SelectionChanged, which
						// writes the same method back to the filter.
						FilterMethodDDL.SelectedIndex = counter;
						break;
					}

					counter++;
				}
			} else {
				NameTB.Text = "";
				DestinationTB.Text = "";
				FilterTB.Text = "";
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			FilterMethodDDL.Items.Add(Filter.Method.CONTAINS.ToString());
			FilterMethodDDL.Items.Add(Filter.Method.NOTCONTAINS.ToString());
			FilterMethodDDL.Items.Add(Filter.Method.STARTSWITH.ToString());

			this.FilterList.DataContext = this.Filters;
		}

		private void FilterMethodDDL_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if(FilterMethodDDL.SelectedIndex != -1 && FilterList.SelectedIndex != -1) {
				var filter = (Filter)FilterList.SelectedItem;
				filter.FilterMethod = GetFilterMethod((string)FilterMethodDDL.SelectedValue);
			}
		}

		/// <summary>
		/// Any string that does not match, null included, falls back to STARTSWITH.
		/// </summary>
		private Filter.Method GetFilterMethod(string method) {
			if(Filter.Method.CONTAINS.ToString().Equals(method)) {
				return Filter.Method.CONTAINS;
			}

			if(Filter.Method.NOTCONTAINS.ToString().Equals(method)) {
				return Filter.Method.NOTCONTAINS;
			}

			if(Filter.Method.STARTSWITH.ToString().Equals(method)) {
				return Filter.Method.STARTSWITH;
			}

			return Filter.Method.STARTSWITH;
		}

		private void Button_Click(object sender, RoutedEventArgs e) {
			var dialog = new System.Windows.Forms.FolderBrowserDialog();

			if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				var dr = dialog.SelectedPath;

				if(!string.IsNullOrEmpty(dr) && Directory.Exists(dr)) {
					// With an entry selected, the chosen folder goes straight into that filter.
					// Otherwise it fills the box for a new entry.
					if(FilterList.SelectedIndex != -1) {
						var filter = (Filter)FilterList.SelectedItem;
						filter.Destination = dr;
					} else {
						DestinationTB.Text = dr;
					}
				}
			}
		}


		private void AddButton_Click(object sender, RoutedEventArgs e) {
			if(FilterMethodDDL.SelectedIndex == -1) {
				MessageBox.Show("Please choose a filter method");
				return;
			}

			// The name is optional, but the method, destination and filter text are required.
			if(string.IsNullOrEmpty(DestinationTB.Text) || string.IsNullOrEmpty(FilterTB.Text)) {
				MessageBox.Show("Please make sure all fields are filled out");
				return;
			}

			Filters.Add(new Filter(GetFilterMethod((string)this.FilterMethodDDL.SelectedValue), this.FilterTB.Text, this.DestinationTB.Text, this.NameTB.Text));
			// This only raises SelectionChanged, which blanks the boxes, if an entry was selected
			// beforehand.
			this.FilterList.SelectedIndex = -1;
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e) {
			if(FilterList.SelectedIndex != -1) {
				Filters.RemoveAt(FilterList.SelectedIndex);
			}
		}

		private void FilterList_MouseDown(object sender, MouseButtonEventArgs e) {
			// A mouse-down while the last recorded entry is still selected clears the selection,
			// which turns the boxes back into a new entry.
			if(FilterList.SelectedIndex == LastSelected) {
				FilterList.SelectedIndex = -1;
			}
		}
	}
}
