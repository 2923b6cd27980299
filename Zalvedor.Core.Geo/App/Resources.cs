// GeoPoint.cs and PositionFormat.cs import this namespace; nothing in it is used.
namespace App.Resources
{
}
