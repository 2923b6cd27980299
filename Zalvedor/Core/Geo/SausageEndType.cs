/*
 * Three choices for how an end is shaped: none, square, rounded.
 */
namespace Zalvedor.Core.Geo
{
    public enum SausageEndType
    {
        Capless,
        Square,
        Rounded
    }
}
