/*
 * Returns area vertices for containment, unmargined and margined rectangles.
 */
using Zalvedor.Core.Geo;

namespace Zalvedor.Core.Geo
{
    public interface IVectorChartArea<T>
    {
        IAreaVertexEnumerator<T> GetArea(CylRect crForContainment, CylRect crWithoutMargin, CylRect crWithMargin);
    }
}
