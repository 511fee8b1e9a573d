/*
 * Wraps the server's file endpoints and two local helpers. Each network call puts the given token
 * on the shared HttpClient, sends a JSON body built with Newtonsoft where one is needed, and maps
 * the server's snake_case _file records to FileObject. An HttpRequestException, including a
 * non-success status raised by EnsureSuccessStatusCode, is printed to the console and becomes -1,
 * null or false. Other exceptions reach the caller, except in GetNoteNamesByFileIdsAsync, which
 * catches all of them. ConvertFileToString and ConvertStringToFile turn local files into Base64
 * text and back.
 */
using MyMemory.API.Objects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace MyMemory.API.Models
{
    public static class FileModel
    {
        /// <summary>
        /// Wire shape of a file record as the server returns it; Newtonsoft fills these fields by
        /// their snake_case names, and both dates arrive as Unix milliseconds.
        /// </summary>
        private struct _file
        {
            public int file_id;
            public int file_account;
            public string file_name;
            public string file_data;
            public long file_date_create;
            public long file_date_edit;

            public FileObject ToFileObject()
            {
                var fileObject = new FileObject()
                {
                    Name = file_name,
                    Data = file_data,
                    UserId = file_account,
                };

                // Milliseconds since the Unix epoch become local time, then go through the
                // culture's default string form and back, which keeps only whole seconds: 1500 ms
                // yields 1 s past the epoch in local time, and the 500 ms is dropped.
                var dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(file_date_create);
                dateTimeOffset = dateTimeOffset.ToLocalTime();
                fileObject.DateCreate = DateTime.Parse(dateTimeOffset.ToString());

                dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(file_date_edit);
                dateTimeOffset = dateTimeOffset.ToLocalTime();
                fileObject.DateEdit = DateTime.Parse(dateTimeOffset.ToString());

                fileObject.Id = file_id;

                return fileObject;
            }

        }
        /// <summary>
        /// Загружает файл на сервер.
        /// </summary>
        public static async Task<int> UploadFileAsync(int accountId, string fileName, string fileData, string token)
        {
            // The token goes into the shared client's default headers, so it stays in force for
            // every later request on that client until another call replaces it.
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            // The creation stamp is sent as local-time text in the pattern yyyy-MM-dd HH-mm, with
            // a hyphen between hours and minutes, while records come back with millisecond
            // numbers.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                account_id = accountId,
                file_name = fileName,
                file_data = fileData,
                file_date_create = DateTime.Now.ToString("yyyy-MM-dd HH-mm")
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PostAsync("files/upload", content);
                response.EnsureSuccessStatusCode();

                // Only file_id is taken from the returned record; a JSON error here is not caught
                // and reaches the caller, while an HTTP failure gives -1.
                return JsonConvert.DeserializeObject<_file>(await response.Content.ReadAsStringAsync()).file_id;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Скачивает файл с сервера.
        /// </summary>
        public static async Task<FileObject> DownloadFileAsync(int fileId, int userId, string token)
        {
            // Download is a POST carrying the user id in a JSON body; the returned record goes
            // through ToFileObject, so its dates come back local, and an HTTP failure gives null.
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PostAsync($"files/download/{fileId}", content);
                response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<_file>(await response.Content.ReadAsStringAsync()).ToFileObject();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Обновляет файл на сервере.
        /// </summary>
        public static async Task<bool> UpdateFileAsync(int fileId, int userId, string fileName, string fileData, string token)
        {
            // The PUT sends name, data and an edit stamp in the same yyyy-MM-dd HH-mm text form as
            // upload; true comes back only after a success status.
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId,
                file_name = fileName,
                file_data = fileData,
                file_date_edit = DateTime.Now.ToString("yyyy-MM-dd HH-mm")
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PutAsync($"files/update/{fileId}", content);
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
        /// Удаляет файл на сервере.
        /// </summary>
        public static async Task<bool> DeleteFileAsync(int fileId, int userId, string token)
        {
            // Deletion is a POST to files/delete/{fileId} with the user id in the body, not an
            // HTTP DELETE; an HTTP failure gives false.
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client
                    .PostAsync($"files/delete/{fileId}", content);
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
        /// Получает информацию о файле по ID пользователя.
        /// </summary>
        public static async Task<List<FileObject>> GetFilesByUserIdAsync(int userId, string token)
        {
            // A plain GET with no body; each record in the returned array is mapped in order, so
            // an empty array gives an empty list, while an HTTP failure gives null.
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            try
            {
                var response = await ApiClient.Client.GetAsync($"files/user/{userId}");
                response.EnsureSuccessStatusCode();

                var notes = JsonConvert.DeserializeObject<List<_file>>(await response.Content.ReadAsStringAsync());
                var result = new List<FileObject>();

                foreach (var item in notes)
                {
                    result.Add(item.ToFileObject());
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
        /// Получает информацию о файле по ID заметки.
        /// </summary>
        public static async Task<List<FileObject>> GetAttachedFileDataByNoteIdAsync(int noteId, int userId, string token)
        {
            // Lists the files linked to a note through a POST to notes/{noteId}/files; ExportNote
            // calls this and then fills each file's Data through DownloadFileAsync.
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                user_id = userId
            }), Encoding.UTF8, "application/json");

            try
            {
                var response = await ApiClient.Client.PostAsync($"notes/{noteId}/files", content);
                response.EnsureSuccessStatusCode();

                var notes = JsonConvert.DeserializeObject<List<_file>>(await response.Content.ReadAsStringAsync());
                var result = new List<FileObject>();

                foreach (var item in notes)
                {
                    result.Add(item.ToFileObject());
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
        /// The reply is read with System.Text.Json rather than Newtonsoft, as an int-keyed
        /// dictionary; the second catch also turns malformed JSON or any other error into null.
        /// </summary>
        public static async Task<Dictionary<int, string>> GetNoteNamesByFileIdsAsync(List<int> fileIds, string token)
        {
            ApiClient.Client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var content = new StringContent(
                JsonConvert.SerializeObject(new { file_ids = fileIds }),
                Encoding.UTF8,
                "application/json");

            try
            {
                var response = await ApiClient.Client
                    .PostAsync("files/get-note-names", content);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<Dictionary<int, string>>();
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("HTTP Error: " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the whole file into memory and returns it as Base64, where every 3 bytes become 4
        /// characters, so a 300-byte file gives 400 characters; a missing path throws a plain
        /// Exception with no message.
        /// </summary>
        public static string ConvertFileToString(string path)
        {
            if (!File.Exists(path))
            {
                throw new Exception();
            }

            byte[] data = File.ReadAllBytes(path);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Inverse of ConvertFileToString: text that is not valid Base64 throws FormatException
        /// before anything is written, otherwise the bytes replace any existing file at path.
        /// </summary>
        public static void ConvertStringToFile(string str, string path)
        {
            byte[] data = Convert.FromBase64String(str);
            File.WriteAllBytes(path, data);
        }
    }
}
