/*
 * Keeps the app's local SQLite store through Entity Framework Core. It has one table per reading
 * type, plus paired devices, touch points, video chats and education items. Each new context takes
 * its file path from the platform service and makes the schema if needed. Its helpers read all
 * touch points, gather all readings or wipe the patient's rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TouchPoint.Services;
using Xamarin.Forms;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// The phone's own database: SQLite at the platform's ISQLite path, created on first use.
    /// </summary>
    public class LocalDbContext : DbContext
    {
        public DbSet<PairedDevice> PairedDevices { get; set; }
        public DbSet<TouchPointInstance> TouchPoints { get; set; }
        public DbSet<VideoChat> VideoChats { get; set; }
        public DbSet<VucaData> VucaEducation { get; set; }
        public DbSet<PulseOxReading> PulseOxReadings { get; set; }
        public DbSet<WeightScaleReading> WeightScaleReadings { get; set; }
        public DbSet<BloodPressureReading> BloodPRessureReadings { get; set; }
        public DbSet<BloodGlucoseReading> BloodGlucoseReadings { get; set; }
        public DbSet<TemperatureReading> TemperatureReadings { get; set; }

        public LocalDbContext()
        {
            // EnsureCreated builds the schema only when the database does not exist yet. On an
            // existing file it changes nothing, so tables or columns added to the model later are
            // not created.
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Filename=" + DependencyService.Get<ISQLite>().GetDBPath());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Touch point ids come from the server.
            modelBuilder.Entity<TouchPointInstance>().Property(t => t.ID).ValueGeneratedNever();
        }

        public async Task<List<TouchPointInstance>> GetAllUserTasks()
        {
            return await TouchPoints.ToListAsync();
        }

        /// <summary>
        /// Awaits the five tables one after another, since one context cannot run two queries at
        /// once. Results come grouped by type in this order, not sorted by date.
        /// </summary>
        public async Task<List<IDeviceReading>> GetAllDeviceReadings()
        {
            var readings = new List<IDeviceReading>();
            readings.AddRange(await PulseOxReadings.ToListAsync());
            readings.AddRange(await WeightScaleReadings.ToListAsync());
            readings.AddRange(await BloodPRessureReadings.ToListAsync());
            readings.AddRange(await BloodGlucoseReadings.ToListAsync());
            readings.AddRange(await TemperatureReadings.ToListAsync());
            return readings;
        }

        /// <summary>
        /// Removes what belongs to the signed-in patient. Paired devices belong to the phone and
        /// stay.
        /// </summary>
        public async Task RemoveUserData()
        {
            // Each Clear loads the table's rows and marks them deleted; all eight tables are
            // removed in the single SaveChangesAsync below.
            TouchPoints.Clear();
            VideoChats.Clear();
            VucaEducation.Clear();
            PulseOxReadings.Clear();
            WeightScaleReadings.Clear();
            BloodPRessureReadings.Clear();
            BloodGlucoseReadings.Clear();
            TemperatureReadings.Clear();
            await SaveChangesAsync();
        }
    }
}
