/*
 * Dictionary content model: a description plus titled entries, each searchable by case-insensitive
 * substring.
 */
namespace MyMemory.Engine.Objects
{
    [Serializable]
    public class DictionaryObject
    {
        public string Title { get; set; } = string.Empty;
        public string Data { get; set; } = string.Empty;

        /// <summary>
        /// Matches when the lower-cased query occurs in Title or Data, so "CAT" finds Title "Cats".
        /// </summary>
        public bool ContainsData(string data)
        {
            data = data.ToLower();
            return (Title ?? "").ToLower().Contains(data) || (Data ?? "").ToLower().Contains(data);
        }
    }

    [Serializable]
    public class Dictionary
    {
        public string Description { get; set; } = string.Empty;
        public List<DictionaryObject> Objects { get; set; } = new List<DictionaryObject>();
    }
}
