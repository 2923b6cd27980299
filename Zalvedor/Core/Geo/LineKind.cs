/*
 * Names the two ways a line between two points may follow.
 */
namespace Zalvedor.Core.Geo
{
    public enum LineKind
    {
        RhumbLine,
        GreatCircle
    }
}
