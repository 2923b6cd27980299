// Stand-in for Telerik UI for WPF (RadContextMenu and its items): the vendor's packages are not served.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs()
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// ContextMenu attached to an element through RadContextMenu.ContextMenu. It opens on the owner's
    /// routed event named by EventName (right mouse button up when none), shares the owner's
    /// DataContext, remembers the element the opening event came from (GetClickedElement) and raises
    /// ItemClick for every RadMenuItem clicked.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static new readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(null, OnContextMenuChanged));

        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        private UIElement _owner;
        private RoutedEvent _openingEvent;
        private DependencyObject _clicked;
        private string _eventName;

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(MenuItemClick));
        }

        public event RadRoutedEventHandler ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }

        public string EventName
        {
            get { return _eventName; }
            set
            {
                _eventName = value;
                if (_owner != null)
                    Attach(_owner);
            }
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        /// <summary>
        /// The element of type T at or above the element the menu was opened from, up to the owner; null if none.
        /// </summary>
        public T GetClickedElement<T>() where T : FrameworkElement
        {
            for (DependencyObject element = _clicked; element != null; element = element == _owner ? null : ParentOfTypeExtensions.GetParent(element))
            {
                if (element is T found)
                    return found;
            }
            return null;
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as RadContextMenu)?.Detach();
            (e.NewValue as RadContextMenu)?.Attach((UIElement)d);
        }

        private void Attach(UIElement owner)
        {
            Detach();
            _owner = owner;
            SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = owner });
            string name = string.IsNullOrEmpty(_eventName) ? "MouseRightButtonUp" : _eventName;
            for (System.Type type = owner.GetType(); type != null && _openingEvent == null; type = type.BaseType)
                _openingEvent = EventManager.GetRoutedEventsForOwner(type)?.FirstOrDefault(r => r.Name == name);
            if (_openingEvent != null)
                owner.AddHandler(_openingEvent, new RoutedEventHandler(OwnerOpeningEvent), true);
        }

        private void Detach()
        {
            if (_openingEvent != null)
                _owner.RemoveHandler(_openingEvent, new RoutedEventHandler(OwnerOpeningEvent));
            _openingEvent = null;
            _owner = null;
        }

        private void OwnerOpeningEvent(object sender, RoutedEventArgs e)
        {
            _clicked = e.OriginalSource as DependencyObject;
            PlacementTarget = _owner;
            IsOpen = true;
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is RadMenuItem item)
                RaiseEvent(new RadRoutedEventArgs(ItemClickEvent, item));
        }
    }

    public class RadMenuItem : MenuItem
    {
    }

    public class RadMenuSeparatorItem : Separator
    {
    }
}
