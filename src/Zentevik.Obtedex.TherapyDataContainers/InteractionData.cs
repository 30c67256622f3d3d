using System;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// An interaction of an import that is no device download.
    /// </summary>
    public class InteractionData
    {
        /// <summary>The interaction's GUID</summary>
        public string EntityId { get; set; }

        /// <summary>When the interaction took place</summary>
        public DateTime InteractionTime { get; set; }
    }

    /// <summary>
    /// The compliance figures a device phoned in.
    /// </summary>
    public class PhoneInComplianceInteractionData : InteractionData
    {
        public DateTime TherapyStartDate { get; set; }

        public double TotalTherapyHours { get; set; }

        public double TotalBlowerHours { get; set; }

        /// <summary>Number of compliance sessions of four hours or more</summary>
        public int TotalSessions4Hours { get; set; }

        public int Checksum { get; set; }

        public int HumidifierSetting { get; set; }
    }
}
