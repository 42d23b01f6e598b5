using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// What every stored reading has in common. DateTime is the moment the reading was created.
    /// </summary>
    public abstract class DeviceReading : IDeviceReading
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; } = DateTime.Now;
        public ReadingInputType ReadingInputType { get; set; }
        public bool UserValidated { get; set; }
        public bool SyncedToServer { get; set; }

        [NotMapped]
        public string LocalDate => DateTime.ToString("MM/dd/yyyy");

        [NotMapped]
        public string LocalTime => DateTime.ToString("h:mm tt");

        /// <summary>
        /// The sentence spoken when the reading is shown.
        /// </summary>
        [NotMapped]
        public abstract string PhonicOutput { get; }
    }
}
