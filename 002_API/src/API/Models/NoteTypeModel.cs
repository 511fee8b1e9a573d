/*
 * Fetches note types from the server and keeps the full list in a static cache for five minutes.
 * GetAllNoteTypesAsync replaces the cache and its timestamp after each successful fetch;
 * GetNoteTypeByIdAsync only reads the cache and otherwise makes a single-type request that leaves
 * the cache as it was. Passing notLocal as true forces a server request in both.
 */
using MyMemory.API.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MyMemory.API.Models
{
    public static class NoteTypeModel
    {
        /// <summary>
        /// GetAllNoteTypesAsync hands this same list instance to callers, so any change they make
        /// to it alters what later calls see.
        /// </summary>
        private static List<NoteTypeObject> _localData_noteType = new List<NoteTypeObject>();
        /// <summary>
        /// MinValue makes the cache look stale on the first call, so that call always goes to the
        /// server.
        /// </summary>
        private static DateTime _lastUpdate_localData = DateTime.MinValue;

        struct _noteType
        {
            public int note_type_id;
            public string note_type_name;
            public string note_type_description;
            public string note_type_tehname;

            public NoteTypeObject ToNoteType()
            {
                return new NoteTypeObject()
                {
                    Id = note_type_id,
                    Name = note_type_name,
                    Description = note_type_description,
                    TechName = note_type_tehname
                };
            }
        }
        /// <summary>
        /// Получает все типы заметок с сервера.
        /// </summary>
        public static async Task<List<NoteTypeObject>> GetAllNoteTypesAsync(string token, bool notLocal = false)
        {
            // Fresh means under five minutes since the last successful load: a check 4.9 minutes
            // after loading returns the cache, one at 5.0 minutes refetches. A failed fetch
            // returns null and leaves the old cache and timestamp untouched.
            if ((DateTime.Now - _lastUpdate_localData).TotalMinutes < 5 && !notLocal)
            {
                return _localData_noteType;
            }

            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                var response = await ApiClient.Client.GetAsync("note-types");
                response.EnsureSuccessStatusCode();

                var deserializeNoteTypes = JsonConvert.DeserializeObject<List<_noteType>>(await response.Content.ReadAsStringAsync());
                var noteTypes = new List<NoteTypeObject>();

                foreach (_noteType noteType in deserializeNoteTypes)
                {
                    noteTypes.Add(noteType.ToNoteType());
                }


                _lastUpdate_localData = DateTime.Now;
                _localData_noteType = noteTypes;

                return noteTypes;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Получает тип заметки по ID с сервера.
        /// </summary>
        public static async Task<NoteTypeObject> GetNoteTypeByIdAsync(int typeId, string token, bool notLocal = false)
        {
            if ((DateTime.Now - _lastUpdate_localData).TotalMinutes < 5 && !notLocal)
            {
                // An id missing from a fresh cache is not an error; control falls through to the
                // server request below.
                foreach (var noteType in _localData_noteType)
                {
                    if (noteType.Id == typeId)
                    {
                        return noteType;
                    }
                }
            }

            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                var response = await ApiClient.Client.GetAsync($"note-types/{typeId}");
                response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<_noteType>(await response.Content.ReadAsStringAsync()).ToNoteType();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }
    }
}
