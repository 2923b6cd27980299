/*
 * Holds one routing point for data binding, with an Open flag that can be toggled and a baseline
 * to compare it against. One constructor takes every value directly; the other takes only Open and
 * IsFavourite from an XmlRoutingPoint and fills the rest from the engine's default point with the
 * same Id. Changing Open raises change events for Open and for the State and IsDefault properties
 * that derive from it.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Zalvedor.Core.Geo;

using PortToPort.Services;

namespace PortToPort.Model
{
public class RoutingPoint : INotifyPropertyChanged
{
  private bool         _open;
  private readonly bool _defaultValue;

  public RoutingPoint(int id, string shortCode, string name, bool open, string hint, string category, string group,
                      string geoCat, GeoPoint position, bool defaultValue)
  {
    Id            = id;
    ShortCode     = shortCode;
    Name          = name;
    _open         = open;
    _defaultValue = defaultValue;
    Hint          = hint;
    Category      = category;
    GroupType     = group;
    GeoCat        = geoCat;
    Position      = position;
  }

  public RoutingPoint(XmlRoutingPoint xRp)
  {
    // Single throws unless exactly one default routing point has this Id.
    var point = EngineService.GetDefaultRoutingPoints().Single(x => x.Id == xRp.Id);

    _open         = xRp.Open;
    // The loaded Open value becomes the baseline, so a point read from XML shows as unchanged
    // until it is toggled.
    _defaultValue = xRp.Open;
    IsFavourite   = xRp.IsFavourite;
    Id            = point.Id;
    ShortCode     = point.ShortCode;
    Name          = point.Name;
    Hint          = point.Hint;
    Category      = point.Category;
    GroupType     = point.GroupType;
    GeoCat        = point.GeoCat;
    Position      = point.Position;
  }

  private void NotifyPropertyChanged(string info)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
  }

  #region Properties

  public string Name { get; set; }

  public bool Open
  {
    get => _open;
    set
    {
      _open = value;
      // State and IsDefault are computed from Open, so without their notifications bound views
      // would keep showing the old text and font weight.
      NotifyPropertyChanged(nameof(Open));
      NotifyPropertyChanged(nameof(State));
      NotifyPropertyChanged(nameof(IsDefault));
    }
  }

  /// <summary>
  /// Check the value if it not is the same as at creation.
  /// </summary>
  public FontWeight IsDefault => Open != _defaultValue ? FontWeights.Bold : FontWeights.Normal;

  /// <summary>
  /// Always enabled, but then defaultvalue should be false, but then an enabled pointed could never be used,
  /// since the window have now automatically selecting of that points that are enabled.
  /// </summary>
  public bool IsEnabled => true;

  public GeoPoint Position { get; set; }

  #endregion

  /// <summary>
  /// Passes _defaultValue, so the copy keeps the original baseline: default false with Open true
  /// still shows bold.
  /// </summary>
  public RoutingPoint Copy() => new RoutingPoint(Id, ShortCode, Name, Open, Hint, Category, GroupType, GeoCat, Position, _defaultValue);

  public event PropertyChangedEventHandler PropertyChanged;

  public string FilterName => Name;

  public string ShortCode { get; }

  public string State => Open ? "Open" : "Closed";

  public string Category { get; }

  public string GroupType { get; }

  public string GeoCat { get; }

  public string Hint { get; }

  public bool IsFavourite { get; set; }

  public int Id { get; set; }
}
}
