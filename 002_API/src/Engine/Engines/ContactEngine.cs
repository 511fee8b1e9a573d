/*
 * Turns a contact list into the JSON text stored as a note's Data and back, and wraps that text in
 * a NoteObject with the given name, note id, type and owner.
 */
using MyMemory.API.Objects;
using MyMemory.Engine.Objects;
using Newtonsoft.Json;
namespace MyMemory.Engine.Engines
{
    public static class ContactEngine
    {
        public static NoteObject ToNoteObject(List<ContactObject> contacts, string name, int id, int type_id, int user_id)
        {
            return new NoteObject()
            {
                Data = ConvertToData(contacts),
                Name = name,
                Id = id,
                TypeId = type_id,
                UserId = user_id
            };
        }

        public static string ConvertToData(List<ContactObject> contacts)
        {
            return JsonConvert.SerializeObject(contacts);
        }

        /// <summary>
        /// JSON text of null yields null here, so callers must handle a missing list.
        /// </summary>
        public static List<ContactObject>? ExtractData(string data)
        {
            return JsonConvert.DeserializeObject<List<ContactObject>>(data);
        }
    }
}
