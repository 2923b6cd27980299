/*
 * Wraps a RadComboBox that lists Port items and raises PortSelected when the user picks one.
 * Pressing Return always raises it, while a selection change or the closing of the drop-down
 * raises it only when the matching flag property is set. Assigning Ports swaps in a fresh item
 * collection and clears the selection, with the selection handler muted so no event fires. The
 * combo box's inner TextBox is found by a visual tree search and cached, and its caret is made
 * visible while read-only, both here and again on Loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PortToPort.Model;
using Telerik.Windows.Controls;

namespace PortToPort.UserControls {
	public partial class UcPortSelector : UserControl {
		#region Constructor and dependency stuff

		/// <summary>
		/// DataContext is set to the control itself so the XAML bindings resolve against these
		/// properties.
		/// </summary>
		public UcPortSelector() {
			DataContext = this;
			InitializeComponent();
			rcbPortName.IsSynchronizedWithCurrentItem = true;
			rcbPortName.IsReadOnly = true;
			// TextBox IsReadOnlyCaretVisible kann erst nach InitializeComponent gesetzt werden
			if (InnerEditBox != null) {
				InnerEditBox.IsReadOnlyCaretVisible = true;
			}
		}

		#endregion

		#region Fields

		private Ports _ports;
		private TextBox _textBox;
		/// <summary>
		/// Set only while the Ports setter resets the items and selection, so
		/// RcbPortNameSelectionChanged ignores those changes.
		/// </summary>
		private bool _ignoreSelectionChanged;

		#endregion

		#region Events

		public delegate void PortSelectedEventHandler(object sender, PortSelectedEventArgs e);

		public event PortSelectedEventHandler PortSelected;

		#endregion

		#region Properties

		/// <summary>
		/// Stays null until the combo box template has produced a TextBox, and the search is
		/// retried on each access while it is null.
		/// </summary>
		public TextBox InnerEditBox {
			get {
				if (_textBox == null) {
					_textBox = FindTextBoxDescendant(rcbPortName);
				}
				return _textBox;
			}
		}

		public Ports Ports {
			get { return _ports; }
			set {
				_ignoreSelectionChanged = true;
				try {
					_ports = value;
					// A null value throws in the ObservableCollection constructor, and the finally
					// block still clears the flag.
					rcbPortName.ItemsSource = new ObservableCollection<Port>(_ports);
					rcbPortName.SelectedItem = null;
				}
				finally {
					_ignoreSelectionChanged = false;
				}
			}
		}

		public RadComboBox Editor {
			get { return rcbPortName; }
		}

		public Port SelectedPort {
			get {
				if (rcbPortName.SelectedItem != null) {
					return (Port)rcbPortName.SelectedItem;
				}
				return null;
			}
		}

		public bool SelectionChangedSelectsPort { get; set; }

		public bool SelectOnDropDownClosed { get; set; }

		public bool ClearAfterSelect { get; set; }

		public bool UseRecentPortsContextMenu { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Depth-first search: a child's descendants are searched before its later siblings, and
		/// the first TextBox found wins.
		/// </summary>
		private TextBox FindTextBoxDescendant(DependencyObject depObj) {
			if (depObj != null) {
				for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
					var child = VisualTreeHelper.GetChild(depObj, i);
					if (child is TextBox) {
						return (TextBox)child;
					}
					var dObj = FindTextBoxDescendant(child);
					if (dObj != null) {
						return dObj;
					}
				}
			}
			return null;
		}

		public void ClearText() {
			rcbPortName.Text = string.Empty;
			rcbPortName.SelectedItem = null;
		}

		#endregion

		#region Event handler

		private void RcbPortNameKeyDown(object sender, KeyEventArgs e) {
			if (rcbPortName.ItemsSource == null) {
				return;
			}
			// Return raises PortSelected only for a selected Port, but it clears the selection
			// when ClearAfterSelect is set and is always marked handled.
			if (e.Key == Key.Return) {
				if (rcbPortName.SelectedItem != null && rcbPortName.SelectedItem is Port) {
					var args = new PortSelectedEventArgs { Port = rcbPortName.SelectedItem as Port };
					OnPortSelected(args);
				}
				if (ClearAfterSelect) {
					rcbPortName.SelectedItem = null;
				}
				e.Handled = true;
			}
			else {
				if (!rcbPortName.IsDropDownOpen) {
					// Only the letter keys open a closed drop-down; digits and other keys pass
					// through unchanged.
					if (e.Key >= Key.A && e.Key <= Key.Z) {
						rcbPortName.IsDropDownOpen = true;
					}
				}
				e.Handled = false;
			}
		}

		protected virtual void OnPortSelected(PortSelectedEventArgs e) {
			var handler = PortSelected;
			if (handler != null) {
				handler(this, e);
			}
		}

		private void RcbPortNameSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (rcbPortName.ItemsSource == null || _ignoreSelectionChanged) {
				e.Handled = true;
				return;
			}
			if (rcbPortName.SelectedItem != null) {
				if (SelectionChangedSelectsPort) {
					if (rcbPortName.SelectedItem is Port) {
						var args = new PortSelectedEventArgs { Port = rcbPortName.SelectedItem as Port };
						OnPortSelected(args);
					}
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// When SelectionChangedSelectsPort is also set, a single pick can reach OnPortSelected
		/// both here and from the selection handler.
		/// </summary>
		private void RcbPortNameDropDownClosed(object sender, EventArgs e) {
			if (SelectOnDropDownClosed) {
				if (rcbPortName.SelectedItem != null) {
					if (rcbPortName.SelectedItem is Port) {
						var args = new PortSelectedEventArgs { Port = rcbPortName.SelectedItem as Port };
						OnPortSelected(args);
					}
				}
			}
		}

		/// <summary>
		/// Repeats the search because the TextBox may not exist yet when the constructor runs.
		/// </summary>
		private void RcbPortNameLoaded(object sender, RoutedEventArgs e) {
			// Fix for Child Window Issue - Sometimes InnerEditBox is not found
			if (_textBox == null) {
				_textBox = FindTextBoxDescendant(rcbPortName);
			}
			if (InnerEditBox != null) {
				InnerEditBox.IsReadOnlyCaretVisible = true;
			}
		}

		#endregion
	}

	public class PortSelectedEventArgs : EventArgs {
		public Port Port { get; set; }
	}
}
