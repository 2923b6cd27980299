namespace PortToPort.Model;

/// <summary>
/// A routing point as saved in the application defaults.
/// </summary>
public class XmlRoutingPoint
{
    public int Id { get; set; }

    public string Name { get; set; }

    public bool Open { get; set; }

    public bool IsFavourite { get; set; }
}
