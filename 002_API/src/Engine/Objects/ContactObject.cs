/*
 * Contact record that ContactEngine serializes as JSON into a note, with a search helper.
 */
namespace MyMemory.Engine.Objects
{
    [Serializable]
    public class ContactObject
    {
        public string? FName { get; set; } = string.Empty;
        public string? LName { get; set; } = string.Empty;
        public string? PName { get; set; } = string.Empty;
        public string? Company { get; set; } = string.Empty;
        public List<string>? Email { get; set; } = [];
        public string? Address { get; set; } = string.Empty;
        public List<string>? NumberPhone { get; set; } = [];
        /// <summary>
        /// Defaults to the moment the object is created rather than to an empty date.
        /// </summary>
        public DateTime BirthDate { get; set; } = DateTime.Now;
        public string? Notes { get; set; } = string.Empty;

        /// <summary>
        /// Case-insensitive substring search over FName, LName, PName, Company, every email and
        /// every phone; Address, Notes and BirthDate are not searched. Null fields count as empty,
        /// and an empty query matches every contact. For example "IVA" matches FName "Ivan".
        /// </summary>
        public bool ContainsData(string data)
        {
            data = data.ToLower();

            bool containsData = (LName ?? "").ToLower().Contains(data) || (FName ?? "").ToLower().Contains(data) || (PName ?? "").ToLower().Contains(data) || (Company ?? "").ToLower().Contains(data);

            foreach (string email in Email ?? [])
            {
                if (email.ToLower().Contains(data))
                    containsData = true;
            }

            foreach (string np in NumberPhone ?? [])
            {
                if (np.ToLower().Contains(data))
                    containsData = true;
            }

            return containsData;
        }
    }
}
