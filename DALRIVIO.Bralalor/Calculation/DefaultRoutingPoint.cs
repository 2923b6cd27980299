namespace DALRIVIO.Bralalor.Calculation
{
    /// <summary>
    /// One row of a default routing point table: the engine routing point Id and whether it starts
    /// open. The name, code and description columns only document the row.
    /// </summary>
    public class DefaultRoutingPoint
    {
        public DefaultRoutingPoint(int id, string name, string code, bool isOpen, string description)
        {
            Id = id;
            IsOpen = isOpen;
        }

        public int Id { get; }

        public bool IsOpen { get; }
    }
}
