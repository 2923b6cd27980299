namespace Zalvedor.Core.Geo
{
    public interface IAreaVertexEnumerator<T> : System.Collections.Generic.IEnumerable<T>
    {
        /// <summary>
        /// Could this rectangle form the bounds of a polygon, 
        /// i.e. Left &lt; Right and Top &lt; Bottom? 
        /// </summary>
        bool CouldEncloseCylRect { get; }
    }
}
