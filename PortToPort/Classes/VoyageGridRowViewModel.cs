using System.ComponentModel;
using PortToPort.Model;

namespace PortToPort.Classes
{
    /// <summary>
    /// One row of the voyage grid: the whole voyage or one leg. The grid makes a column of each
    /// public property, headed by its display name; the two internal ones are for the code only.
    /// </summary>
    public class VoyageGridRowViewModel
    {
        private const string DatePattern = "dd-MMM-yyyy HH:mm";
        private readonly VoyageDurationItem _item;

        public VoyageGridRowViewModel(VoyageDurationItem item)
        {
            _item = item;
        }

        internal bool IsWholeVoyage => _item.IsWholeVoyage;

        internal VoyageLeg VoyageLeg => _item.VoyageLeg;

        public string From => _item.FromPortName;

        public string To => _item.ToPortName;

        public string Arrival => _item.FromPortArrival.DateTime.ToString(DatePattern);

        [DisplayName("In Port")]
        public string InPort => _item.DisplayDelay;

        public string Etd => _item.Etd.DateTime.ToString(DatePattern);

        public string Distance => _item.DisplayDistance;

        public string Speed => _item.Speed.ToString("N2");

        public string SteamingTime => _item.SteamingTime;

        public string Eta => _item.Eta.DateTime.ToString(DatePattern);
    }
}
