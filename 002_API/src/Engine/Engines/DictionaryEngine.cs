/*
 * JSON round-trip for the Dictionary class from MyMemory.Engine.Objects, not the collection type;
 * JSON text of null gives null.
 */
using Newtonsoft.Json;
using MyMemory.Engine.Objects;

namespace MyMemory.Engine.Engines
{
    public class DictionaryEngine
    {
        public static string ConvertToData(Dictionary dictionary)
        {
            return JsonConvert.SerializeObject(dictionary);
        }

        public static Dictionary? ExtractData(string data)
        {
            return JsonConvert.DeserializeObject<Dictionary>(data);
        }
    }
}
