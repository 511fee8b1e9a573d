/*
 * Client-side file record; FileModel's ToFileObject fills its dates in local time with whole
 * seconds.
 */
using System;

namespace MyMemory.API.Objects
{
    public class FileObject
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
        public DateTime DateCreate { get; set; }
        public DateTime DateEdit { get; set; }
    }
}
