/*
 * Yields line items through an enumerator for one rectangle.
 */
namespace Zalvedor.Core.Geo
{
    public interface IVectorChartLine<T>
    {
        System.Collections.Generic.IEnumerator<T> GetLine(CylRect cr);
    }
}
