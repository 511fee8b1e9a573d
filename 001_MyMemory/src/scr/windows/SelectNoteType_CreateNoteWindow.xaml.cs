/*
 * Lets the user pick a note type and enter a name for a new note, then hands the choice back
 * through static properties. On load it fetches the note types from the API, wraps each in a local
 * NoteType with an icon path chosen by its technical name, and binds the list as buttons. Clicking
 * a type button checks the name length, stores the type id and name in TypeId and NoteName, and
 * closes the window. Closing with the close button leaves both null. The caller reads these
 * properties after the window closes, and because they are static, only one selection is kept at a
 * time.
 */
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory_win.NET.scr.utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MyMemory_win.scr.windows
{
    /// <summary>
    /// Логика взаимодействия для SelectNoteType_CreateNoteWindow.xaml
    /// </summary>
    public partial class SelectNoteType_CreateNoteWindow : Window
    {
        /// <summary>
        /// Set only when a type button is clicked with a valid name; null means no choice was made.
        /// </summary>
        public static int? TypeId { get; private set; }
        public static string? NoteName { get; private set; }
        public SelectNoteType_CreateNoteWindow()
        {
            InitializeComponent();
            // Clears results left by an earlier instance, since static values outlive each window.
            SelectNoteType_CreateNoteWindow.TypeId = null;
            SelectNoteType_CreateNoteWindow.NoteName = null;
            label_error.Text = string.Empty;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Clearing here makes closing by this button read as a cancel to the caller.
            SelectNoteType_CreateNoteWindow.TypeId = null;
            SelectNoteType_CreateNoteWindow.NoteName = null;
            this.Close();
        }

        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;
            // One full turn per second, repeated until HideLoadingAnimation removes it.
            var spin = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever
            };
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, spin);
        }

        private void HideLoadingAnimation()
        {
            // Passing null removes the running animation from the angle property.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Exceptions from loading are caught inside LoadNoteTypesInUI, so none escape this async
        /// void handler.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e) => await LoadNoteTypesInUI();

        private async Task LoadNoteTypesInUI()
        {
            ShowLoadingAnimation();
            try
            {
                var ntypes = await NoteTypeModel.GetAllNoteTypesAsync(ApiClient.Token, false);
                var noteTypes = new List<NoteType>();
                foreach(var ntype in ntypes)
                {
                    NoteType noteType = new() { Id = ntype.Id, TypeName = ntype.Name, TechName = ntype.TechName };
                    // A technical name not listed here leaves ImagePath null for that type.
                    switch (ntype.TechName)
                    {
                        case "note":
                            noteType.ImagePath = "/resources/image/notes-icon.png";
                            break;
                        case "dictionary":
                            noteType.ImagePath = "/resources/image/dictionary-icon.png";
                            break;
                        case "contact":
                            noteType.ImagePath = "/resources/image/contact-icon.png";
                            break;
                        case "list":
                            noteType.ImagePath = "/resources/image/list_obj-icon.png";
                            break;
                    }
                    noteTypes.Add(noteType);
                }
                NoteTypeButtons.ItemsSource = noteTypes;
            }
            catch(Exception) { await ErrorConnectMessage.ShowErrorConnectMessage(); }
            // Reached after success and after the error message alike, so the overlay is hidden in
            // both cases.
            HideLoadingAnimation();
        }

        /// <summary>
        /// Item bound to each type button; NoteTypeButton_Click reads it back from the button's
        /// DataContext.
        /// </summary>
        private class NoteType
        {
            public int Id { get; set; }
            public string TypeName { get; set; }
            public string TechName { get; set; }
            public string ImagePath { get; set; }
        }

        private void NoteTypeButton_Click(object sender, RoutedEventArgs e)
        {
            this.label_error.Text = string.Empty;
            // Names shorter than five characters are rejected, and spaces count toward the length.
            // For example, "Shop" (4) shows the error and stores nothing.
            if (this.textBox_noteName.Text.Length < 5)
            {
                this.label_error.Text = (string)this.TryFindResource("m_reg_error_2");
                return;
            }
            // The clicked button's DataContext is the NoteType item it was generated from.
            if (sender is Button button && button.DataContext is NoteType noteType)
            {
                SelectNoteType_CreateNoteWindow.TypeId = noteType.Id;
                SelectNoteType_CreateNoteWindow.NoteName = this.textBox_noteName.Text;
                this.Close();
            }
        }
    }
}
