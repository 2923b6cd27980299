/*
 * Carries one route between two ports, identified by id and name, with its distance, encoded route
 * data and completion details.
 */
using System;

namespace PortToPort.Services.WebService
{
    // This is intended to replace the DALRIVIO.Navvie.Route class
    public class RouteDto
    {
        public int Id { get; set; }
        public int FromPortId { get; set; }
        public string FromPortName { get; set; }
        public int ToPortId { get; set; }
        public string ToPortName { get; set; }
        /// <summary>
        /// Held as a short, so the distance ranges from -32768 to 32767.
        /// </summary>
        public short Distance { get; set; }
        public string RouteAsBase64 { get; set; }
        public string QaRemarks { get; set; }
        public string CreatedBy { get; set; }
        public string CompletedBy { get; set; }
        public DateTime? DateCompleted { get; set; }
        public string Description { get; set; }
    }

}
