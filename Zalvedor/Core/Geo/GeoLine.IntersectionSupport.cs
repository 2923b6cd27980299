namespace Zalvedor.Core.Geo
{
  public abstract partial class GeoLine
  {
    /// <summary>
    /// A line supports intersection when it is valid and neither end lies within tolerance of a
    /// pole, where headings are undefined. The answer is kept, since the ends never change.
    /// </summary>
    private bool CheckSupportsIntersection(Distance tolerance)
    {
      if (intersectionSupport == null)
        intersectionSupport = IsValid &&
          Start.Distinct(NorthPole, tolerance) && Start.Distinct(SouthPole, tolerance) &&
          End.Distinct(NorthPole, tolerance) && End.Distinct(SouthPole, tolerance);
      return intersectionSupport.Value;
    }
  }
}
