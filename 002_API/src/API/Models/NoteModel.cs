/*
 * Client for the server's note endpoints, plus export and import of a note with its files as one
 * JSON string. Like FileModel, each network call sets the bearer token on the shared client, maps
 * snake_case _note records to NoteObject, and turns HTTP failures into -1, null or false after
 * printing them. ExportNote gathers the note's linked files and their data through FileModel and
 * serializes a trimmed _ExportNoteObj. ImportNote reverses this by creating a new note, uploading
 * each file and linking the new file ids. CheckImportNoteFile tests an export string against the
 * tariff upload limit without creating anything.
 */
using MyMemory.API.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MyMemory.API.Models
{
    public static class NoteModel
    {
        /// <summary>
        /// Server note record; Newtonsoft matches these properties to the JSON by their snake_case
        /// names, with both dates as Unix milliseconds.
        /// </summary>
        struct _note
        {
            public int note_id { get; set; }
            public int note_type { get; set; }
            public int note_account { get; set; }
            public string note_name { get; set; }
            public string note_data { get; set; }
            public long note_date_create { get; set; }
            public long note_date_edit { get; set; }

            public NoteObject ToNoteObject()
            {
                var noteObject = new NoteObject()
                {
                    Id = note_id,
                    TypeId = note_type,
                };

                // Same conversion as in FileModel: Unix milliseconds to local time through a
                // string round-trip that keeps only whole seconds. Files is not set here and stays
                // null.
                var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(note_date_create);
                dateTimeOffset = dateTimeOffset.ToLocalTime();
                noteObject.DateCreate = DateTime.Parse(dateTimeOffset.ToString());

                dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(note_date_edit);
                dateTimeOffset = dateTimeOffset.ToLocalTime();
                noteObject.DateEdit = DateTime.Parse(dateTimeOffset.ToString());

                noteObject.Data = note_data;
                noteObject.Name = note_name;
                noteObject.UserId = note_account;

                return noteObject;
            }

        }
        /// <summary>
        /// Создает новую заметку на сервере и возвращает её ID.
        /// </summary>
        public static async Task<int?> CreateNoteAsync(NoteObject noteObject, int userId, string token)
        {

            // A null note, or one with empty Data or Name, returns null before any request is
            // made; TypeId is passed on unchecked.
            if (noteObject == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(noteObject.Data))
            {
                return null;
            }
            if (string.IsNullOrEmpty(noteObject.Name))
            {
                return null;
            }

            int noteId = await CreateNoteAsync(noteObject.TypeId, userId, noteObject.Name, noteObject.Data, token);

            // Maps the overload's -1 failure value to null, so callers get either a real id or
            // null.
            return noteId == -1 ? null : noteId;
        }

        /// <summary>
        /// Создает новую заметку на сервере и возвращает её ID.
        /// </summary>
        public static async Task<int> CreateNoteAsync(int noteType, int userId, string noteName, string noteData, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            // The creation stamp goes as local-time text yyyy-MM-dd HH-mm; the response is read as
            // a note record and only note_id is kept.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                type_id = noteType,
                user_id = userId,
                note_name = noteName,
                note_data = noteData,
                note_date_create = DateTime.Now.ToString("yyyy-MM-dd HH-mm")
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PostAsync("notes", content);
                response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<_note>(await response.Content.ReadAsStringAsync()).note_id;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Обновляет существующую заметку на сервере.
        /// </summary>
        public static async Task<bool> UpdateNoteAsync(int noteId, int userId, string noteName, string noteData, List<int> fileIds, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            // The note fields are sent first, and file links are touched only after that succeeds
            // and only when fileIds has entries; a null or empty list sends no link request and
            // the result is true.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId,
                note_name = noteName,
                note_data = noteData,
                note_date_edit = DateTime.Now.ToString("yyyy-MM-dd HH-mm")
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PutAsync($"notes/{noteId}", content);
                response.EnsureSuccessStatusCode();

                if (fileIds != null && fileIds.Count > 0)
                {
                    // The overall result becomes the link call's result, so false here can mean
                    // the note text was updated but the links were not.
                    return await UpdateNoteFilesLinkAsync(noteId, userId, fileIds, token);
                }

                return true;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Удаляет заметку по ID.
        /// </summary>
        public static async Task<bool> DeleteNoteAsync(int noteId, int userId, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                // This DELETE carries no JSON body, so the user id is sent as the userId query
                // parameter.
                var response = await ApiClient.Client.DeleteAsync($"notes/{noteId}?userId={userId}");
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Получает заметку по ID.
        /// </summary>
        public static async Task<NoteObject> GetNoteByIdAsync(int noteId, int userId, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId
            }), Encoding.UTF8, "application/json");

            try
            {
                // Fetching one note is a POST to notes/{noteId} with the user id in the body; an
                // HTTP failure gives null, which makes the id-based ExportNote throw.
                var response = await ApiClient.Client.PostAsync($"notes/{noteId}", content);
                response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<_note>(await response.Content.ReadAsStringAsync()).ToNoteObject();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Получает заметку по ID пользователя.
        /// </summary>
        public static async Task<List<NoteObject>> GetNotesByUserIdAsync(int userId, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                // A GET by user; each returned record is mapped in order, so an empty array gives
                // an empty list.
                var response = await ApiClient.Client.GetAsync($"notes/user/{userId}");
                response.EnsureSuccessStatusCode();

                var notes = JsonConvert.DeserializeObject<List<_note>>(await response.Content.ReadAsStringAsync());
                var result = new List<NoteObject>();

                foreach (var item in notes)
                {
                    result.Add(item.ToNoteObject());
                }

                return result;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Обновляет список прикрепленных файлов для заметки.
        /// </summary>
        public static async Task<bool> UpdateNoteFilesLinkAsync(int noteId, int userId, List<int> fileIds, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            // Sends the complete list of file ids for the note in one PUT; both UpdateNoteAsync
            // and ImportNote link files through here.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId,
                file_ids = fileIds
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PutAsync($"notes/{noteId}/files", content);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Portable export shape holding only type, name, data and the files' names and data, so
        /// ids, owner and dates are dropped and an import gets new ones. Newtonsoft uses the
        /// parameterless constructor when reading it back.
        /// </summary>
        private class _ExportNoteObj
        {
            public int TypeId { get; set; }
            public string Name { get; set; }
            public string Data { get; set; }
            public List<_ExportFileObj>? Files { get; set; }

            public _ExportNoteObj(NoteObject note)
            {
                TypeId = note.TypeId;
                Name = note.Name;
                Data = note.Data;
            }


            /// <summary>
            /// Copies each file's name and data in list order; fileObjects must not be null, since
            /// the loop reads it directly.
            /// </summary>
            public _ExportNoteObj(NoteObject note, List<FileObject> fileObjects)
            {
                TypeId = note.TypeId;
                Name = note.Name;
                Data = note.Data;

                var expFiles = new List<_ExportFileObj>();

                foreach(var f in fileObjects)
                {
                    expFiles.Add(new _ExportFileObj(f));
                }

                Files = expFiles;
            }

            public _ExportNoteObj()
            {

            }
        }

        /// <summary>
        /// Export form of one file: its name and its data string only.
        /// </summary>
        private class _ExportFileObj
        {
            public string Name { get; set; }
            public string Data { get; set; }

            public _ExportFileObj(FileObject fileObject)
            {
                Name = fileObject.Name;
                Data = fileObject.Data;
            }

            public _ExportFileObj()
            {

            }
        }

        /// <summary>
        /// Without files, a note with TypeId 2, Name "a" and Data "b" serializes to
        /// {"TypeId":2,"Name":"a","Data":"b","Files":null}. With files, note.Files on the caller's
        /// object is replaced by the server's attached list, and each entry's Data is filled by a
        /// separate download.
        /// </summary>
        public static async Task<string> ExportNote(NoteObject note, int userId, string token, bool isExportFiles = true)
        {
            if (note == null)
            {
                throw new Exception("The Note object is incomplete [NOTE]");
            }

            if (note.Data == null)
            {
                throw new Exception("The Note object is incomplete [NOTE]");
            }

            if (isExportFiles)
            {
                note.Files = await FileModel.GetAttachedFileDataByNoteIdAsync(note.Id, userId, token);

                foreach (FileObject file in note.Files)
                {
                    var rfile = await FileModel.DownloadFileAsync(file.Id, userId, token);
                    file.Data = rfile.Data;
                }
            }

            // Any attached file whose data is null, empty or whitespace aborts the export with an
            // exception instead of exporting that file without its data.
            if (isExportFiles && note.Files != null && note.Files.Count > 0)
            {
                foreach (FileObject file in note.Files)
                {
                    if (file.Data == null)
                    {
                        throw new Exception("The Note object is incomplete [FILE]");
                    }

                    if (string.IsNullOrWhiteSpace(file.Data))
                    {
                        throw new Exception("The Note object is incomplete [FILE]");
                    }
                }
            }

            _ExportNoteObj expNote;

            if (isExportFiles)
            {
                expNote = new _ExportNoteObj(note, note.Files);
            }
            else
            {
                expNote = new _ExportNoteObj(note);
            }

            return JsonConvert.SerializeObject(expNote);
        }

        public static async Task<string> ExportNote(int note_id, int userId, string token, bool isExportFiles = true)
        {
            // Loads the note first; if that fetch fails it yields null and the overload above
            // throws the [NOTE] exception.
            return await ExportNote(await GetNoteByIdAsync(note_id, userId, token), userId, token, isExportFiles);
        }

        public static async Task ImportNote(string str, int userId, string token)
        {
            // A JSON text of null deserializes to null and is rejected here; malformed JSON throws
            // from Newtonsoft instead.
            _ExportNoteObj? exNote = JsonConvert.DeserializeObject<_ExportNoteObj>(str);

            if (exNote == null)
            {
                throw new Exception("The Note object is incomplete [NOTE]");
            }

            // The new note is created under userId whatever its exported owner was, since the
            // export carries no owner.
            int noteId = await CreateNoteAsync(exNote.TypeId, userId, exNote.Name, exNote.Data, token);

            if (noteId == -1)
            {
                throw new Exception("The Note was not created [NOTE]");
            }

            if (exNote.Files != null && exNote.Files.Count > 0)
            {
                List<int> fileIds = new List<int>();

                // Files upload in their exported order, and each returned id, including -1 from a
                // failed upload, goes into the list that is then linked. If linking fails, the
                // exception is thrown while the created note and the uploaded files remain on the
                // server.
                foreach (_ExportFileObj file in exNote.Files)
                {
                    fileIds.Add(await FileModel.UploadFileAsync(userId, file.Name, file.Data, token));
                }

                if (!await UpdateNoteFilesLinkAsync(noteId, userId, fileIds, token))
                {
                    throw new Exception("The files were not linked to the Note [FILE]");
                }
            }
        }

        public static async Task<bool> CheckImportNoteFile(string str, int userId, string token)
        {
            _ExportNoteObj? exNote = JsonConvert.DeserializeObject<_ExportNoteObj>(str);

            if (exNote == null)
                return false;

            if (exNote.Files == null)
                return true;

            if (exNote.Files.Count == 0)
                return true;

            // With files present, asks TariffModel.CheckActionAllowedAsync about upload_file for
            // that many files. This reads ApiClient.ThisUser.Id and ApiClient.Token instead of the
            // userId and token arguments, so both must be set before the call.
            if (!await TariffModel.CheckActionAllowedAsync(ApiClient.ThisUser.Id, TariffModel.Action.upload_file, ApiClient.Token, exNote.Files.Count))
                return false;

            return true;
        }
    }
}
