namespace Zalvedor.Core.Geo
{
    public interface IVector<T>
    {
        /// <summary>
        /// A fresh array on every read: distance metrics write into the arrays they get.
        /// </summary>
        T[] Components { get; }
    }
}
