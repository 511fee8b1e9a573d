namespace MyMemory.API.Objects
{
    public class NoteTypeObject
    {
        public int Id { get; set; } // ID типа заметки
        public string Name { get; set; } // Название типа заметки
        public string Description { get; set; } // Описание типа заметки
        /// <summary>
        /// Matched by the tests to find a type, such as "dictionary" or "contact".
        /// </summary>
        public string TechName { get; set; }
    }
}
