using Newtonsoft.Json;

namespace TouchPoint.DBModels
{
    /// <summary>
    /// An education item. Type is "meds", "admi" or "cond". Two items are equal when their
    /// content is, so a second sign-in does not store the same item twice.
    /// </summary>
    public class VucaData
    {
        [JsonIgnore]
        public int Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string NDC9Formatted { get; set; }
        public int VucaVideoID { get; set; }

        public override bool Equals(object obj)
        {
            return obj is VucaData other && Type == other.Type && Name == other.Name
                && NDC9Formatted == other.NDC9Formatted && VucaVideoID == other.VucaVideoID;
        }

        public override int GetHashCode()
        {
            return (Type + "|" + Name + "|" + NDC9Formatted + "|" + VucaVideoID).GetHashCode();
        }
    }
}
