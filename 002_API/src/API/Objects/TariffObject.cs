/*
 * A tariff plan with its name, description and cost, and its limits on file size, file count and
 * note count.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace MyMemory.API.Objects
{
    public class TariffObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public float Cost { get; set; }
        public int MaxFileSize { get; set; }
        public int MaxFileCount { get; set; }
        public int MaxNotesCount { get; set; }
    }
}
