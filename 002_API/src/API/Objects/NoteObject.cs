using System;
using System.Collections.Generic;

namespace MyMemory.API.Objects
{
    public class NoteObject
    {
        public int Id { get; set; } // ID заметки
        public int TypeId { get; set; } // ID типа заметки
        public int UserId { get; set; } // ID пользователя
        public string Name { get; set; } // Имя заметки
        public string Data { get; set; } // Содержимое заметки
        public DateTime DateCreate { get; set; } // Дата создания заметки
        public DateTime DateEdit { get; set; } // Дата изменения заметки
        /// <summary>
        /// Null unless ExportNote fills it, since conversions from server records never set it.
        /// </summary>
        public List<FileObject> Files { get; set; }
    }
}
