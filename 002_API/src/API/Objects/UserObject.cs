using System;

namespace MyMemory.API.Objects
{
    /// <summary>
    /// ApiClient.ThisUser holds the signed-in user, and its Id drives the tariff check in
    /// CheckImportNoteFile.
    /// </summary>
    public class UserObject
    {
        public int Id { get; set; } // ID пользователя
        public string Name { get; set; } // Имя пользователя
        public string Email { get; set; } // Email пользователя
        public string NumberPhone { get; set; } // Номер телефона пользователя
        public DateTime RegistrationDate { get; set; } // Дата регистрации пользователя
        public bool IsBlocked { get; set; } // Статус блокировки пользователя
    }
}
