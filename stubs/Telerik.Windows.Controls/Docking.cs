// Stand-in for Telerik UI for WPF (RadDocking, its split containers, pane groups and panes): the vendor's packages are not served.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml.Linq;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Lays the split containers, in the order given, along the left or bottom edge named by their
    /// InitialPosition (as a DockPanel does), each with a splitter, and the document host in the rest. A container
    /// whose panes are all hidden gives its room back. The layout saved and loaded is which named
    /// panes are hidden.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class RadDocking : ContentControl
    {
        public static readonly DependencyProperty ExcludedFromLayoutSaveProperty =
            DependencyProperty.RegisterAttached("ExcludedFromLayoutSave", typeof(bool), typeof(RadDocking), new PropertyMetadata(false));

        private readonly List<DockSlot> _slots = new List<DockSlot>();

        public RadDocking()
        {
            Focusable = false;
        }

        public event EventHandler<StateChangeEventArgs> Close;

        public event EventHandler<ActivePangeChangedEventArgs> ActivePaneChanged;

        public object DocumentHost { get; set; }

        public ObservableCollection<RadSplitContainer> Items { get; } = new ObservableCollection<RadSplitContainer>();

        public static void SetExcludedFromLayoutSave(DependencyObject element, bool value)
        {
            element.SetValue(ExcludedFromLayoutSaveProperty, value);
        }

        /// <summary>
        /// Writes only the Name and IsHidden of each named pane not excluded from layout save,
        /// while Telerik's SaveLayout writes the whole layout, with its split containers, groups
        /// and sizes.
        /// </summary>
        public void SaveLayout(Stream destination)
        {
            new XElement("RadDocking",
                Panes().Where(p => p.Name.Length > 0 && !(bool)p.GetValue(ExcludedFromLayoutSaveProperty))
                    .Select(p => new XElement("RadPane", new XAttribute("Name", p.Name), new XAttribute("IsHidden", p.IsHidden))))
                .Save(destination);
        }

        /// <summary>
        /// Only sets IsHidden on existing panes whose Name matches a saved entry and rebuilds
        /// nothing; entries without a match are skipped, whereas Telerik's LoadLayout recreates the
        /// saved layout.
        /// </summary>
        public void LoadLayout(Stream source)
        {
            foreach (XElement saved in XElement.Load(source).Elements("RadPane"))
            {
                RadPane pane = Panes().FirstOrDefault(p => p.Name == (string)saved.Attribute("Name"));
                if (pane != null)
                    pane.IsHidden = (bool)saved.Attribute("IsHidden");
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Content = Build(0);
            UpdatePanes();
        }

        internal void UpdatePanes()
        {
            foreach (DockSlot slot in _slots)
            {
                bool shown = false;
                foreach (RadPaneGroup group in slot.Container.Children.OfType<RadPaneGroup>())
                {
                    List<RadPane> visible = group.Items.OfType<RadPane>().Where(p => !p.IsHidden).ToList();
                    group.Visibility = visible.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    if (visible.Count > 0 && !visible.Contains(group.SelectedItem as RadPane))
                        group.SelectedItem = visible[0];
                    shown |= visible.Count > 0;
                }
                if (shown == (slot.Container.Visibility == Visibility.Visible))
                    continue;
                slot.Container.Visibility = slot.Splitter.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
                if (!shown)
                    slot.Saved = slot.Size;
                slot.Size = shown ? slot.Saved : new GridLength(0);
            }
        }

        internal void RaiseClose(RadPane pane)
        {
            Close?.Invoke(this, new StateChangeEventArgs(new[] { pane }));
        }

        internal void RaiseActivePaneChanged()
        {
            ActivePaneChanged?.Invoke(this, new ActivePangeChangedEventArgs());
        }

        private IEnumerable<RadPane> Panes()
        {
            return Items.SelectMany(c => c.Children.OfType<RadPaneGroup>()).SelectMany(g => g.Items.OfType<RadPane>());
        }

        private UIElement Build(int index)
        {
            if (index == Items.Count)
                return new ContentControl { Content = DocumentHost, Focusable = false };
            RadSplitContainer container = Items[index];
            // A left container stacks its groups and comes before the rest; a bottom one after it.
            bool vertical = container.InitialPosition == DockState.DockedLeft;
            // The UniformGrid gives each group an equal share with no splitter between groups,
            // unlike Telerik's split container, which puts resizable splitters between its
            // children.
            container.Columns = vertical ? 1 : 0;
            container.Rows = vertical ? 0 : 1;
            var splitter = new GridSplitter
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                ResizeDirection = vertical ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                ResizeBehavior = GridResizeBehavior.PreviousAndNext
            };
            UIElement rest = Build(index + 1);
            UIElement[] parts = vertical ? new[] { container, splitter, rest } : new[] { rest, splitter, container };
            var grid = new Grid();
            var slot = new DockSlot { Container = container, Splitter = splitter };
            for (int i = 0; i < parts.Length; i++)
            {
                GridLength size = parts[i] == rest ? new GridLength(1, GridUnitType.Star) : new GridLength(parts[i] == splitter ? 5 : vertical ? 280 : 200);
                DefinitionBase definition;
                if (vertical)
                {
                    definition = new ColumnDefinition { Width = size };
                    grid.ColumnDefinitions.Add((ColumnDefinition)definition);
                    Grid.SetColumn(parts[i], i);
                }
                else
                {
                    definition = new RowDefinition { Height = size };
                    grid.RowDefinitions.Add((RowDefinition)definition);
                    Grid.SetRow(parts[i], i);
                }
                if (parts[i] == container)
                    slot.Definition = definition;
                grid.Children.Add(parts[i]);
            }
            _slots.Add(slot);
            return grid;
        }

        private class DockSlot
        {
            public RadSplitContainer Container;
            public GridSplitter Splitter;
            public DefinitionBase Definition;
            public GridLength Saved;

            public GridLength Size
            {
                get { return Definition is ColumnDefinition column ? column.Width : ((RowDefinition)Definition).Height; }
                set
                {
                    if (Definition is ColumnDefinition column)
                        column.Width = value;
                    else
                        ((RowDefinition)Definition).Height = value;
                }
            }
        }
    }

    /// <summary>
    /// Holds pane groups along one edge: stacked for the left edge, side by side for the bottom.
    /// </summary>
    public class RadSplitContainer : UniformGrid
    {
        public DockState InitialPosition { get; set; }
    }

    /// <summary>
    /// Tabs of panes; a change of the selected pane is the docking's ActivePaneChanged.
    /// </summary>
    public class RadPaneGroup : TabControl
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            this.ParentOfType<RadDocking>()?.RaiseActivePaneChanged();
        }
    }

    /// <summary>
    /// A tab whose header carries a close button while CanUserClose is set. Closing hides the pane
    /// (IsHidden) and raises the docking's Close.
    /// </summary>
    public class RadPane : TabItem
    {
        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.Register(nameof(IsHidden), typeof(bool), typeof(RadPane),
                new PropertyMetadata(false, (d, e) => ((RadPane)d).OnIsHiddenChanged()));

        public static readonly DependencyProperty CanUserCloseProperty =
            DependencyProperty.Register(nameof(CanUserClose), typeof(bool), typeof(RadPane), new PropertyMetadata(true));

        private static readonly DataTemplate HeaderWithClose = MakeHeaderTemplate();

        public RadPane()
        {
            HeaderTemplate = HeaderWithClose;
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public bool CanUserClose
        {
            get { return (bool)GetValue(CanUserCloseProperty); }
            set { SetValue(CanUserCloseProperty, value); }
        }

        public string Title { get; set; }

        private void OnIsHiddenChanged()
        {
            Visibility = IsHidden ? Visibility.Collapsed : Visibility.Visible;
            this.ParentOfType<RadDocking>()?.UpdatePanes();
        }

        private static void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            RadPane pane = ((DependencyObject)sender).ParentOfType<RadPane>();
            pane.IsHidden = true;
            pane.ParentOfType<RadDocking>()?.RaiseClose(pane);
        }

        private static DataTemplate MakeHeaderTemplate()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "\u00D7");
            close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(CanUserClose))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RadPane), 1),
                Converter = new BooleanToVisibilityConverter()
            });
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CloseButtonClick));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(header);
            panel.AppendChild(close);
            return new DataTemplate { VisualTree = panel };
        }
    }

    public class RadDocumentPane : RadPane
    {
    }
}

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>
    /// Only two of Telerik's DockState values exist in this stub; Telerik also has DockedRight,
    /// DockedTop and Floating.
    /// </summary>
    public enum DockState
    {
        DockedLeft,
        DockedBottom
    }

    public class StateChangeEventArgs : RadRoutedEventArgs
    {
        public StateChangeEventArgs(IEnumerable<RadPane> panes)
        {
            Panes = panes;
        }

        public IEnumerable<RadPane> Panes { get; }
    }

    /// <summary>
    /// Carries no panes in this stub, unlike Telerik's, which gives the OldPane and NewPane.
    /// </summary>
    public class ActivePangeChangedEventArgs : RadRoutedEventArgs
    {
    }
}
