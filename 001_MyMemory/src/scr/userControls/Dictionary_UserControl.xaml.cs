/*
 * Lets the user edit a note whose data is a list of titled text entries plus a description, and
 * manage files attached to that note. Load fetches the note, parses its data with
 * DictionaryEngine.ExtractData into the Dictionary field, fills the text boxes, fetches the
 * attached files and builds both list boxes. Typing in the entry boxes writes straight into the
 * selected DictionaryObject. SaveNote serializes the whole Dictionary back into Note.Data and
 * sends it with the current file ids. The flags isClearFieldsNow, isUpdateDictionaryList and
 * isUpdateDictionaryFileList mute event handlers while code itself changes controls, and the tab
 * index decides whether the create and remove buttons act on entries or files.
 */
using Microsoft.Win32;
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Engine.Engines;
using MyMemory.Engine.Objects;
using MyMemory_win.NET.scr.utils;
using MyMemory_win.scr.windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MyMemory_win.scr.userControls
{
    public partial class Dictionary_UserControl
    {
        private ContentControl Parent;
        private NoteObject? Note;
        private int NoteId;
        /// <summary>
        /// Load replaces this instance, so entry code reads it through dictionaryObjects rather
        /// than keeping its own reference.
        /// </summary>
        private Dictionary Dictionary = new Dictionary();
        private DictionaryObject SelectDictionary;
        /// <summary>
        /// Set to true only after Load has put the note name and description into their boxes.
        /// </summary>
        private bool IsSaveChangeText = false;
        /// <summary>
        /// True while ClearFields or OpenDictionary set the entry boxes, so the TextChanged handler
        /// does not copy those values back into SelectDictionary.
        /// </summary>
        private bool isClearFieldsNow = false;
        /// <summary>
        /// True while VisualItemInListBox swaps ItemsSource and restores the selection, so the
        /// SelectionChanged handler does not clear or reopen the editor.
        /// </summary>
        private bool isUpdateDictionaryList = false;
        private bool isUpdateDictionaryFileList = false;
        /// <summary>
        /// Row model for both list boxes; PropertyChanged lets bound rows update Title and
        /// IsVisible. Id is filled only for file rows, where it maps a row back to its file.
        /// </summary>
        public class DictionaryItem : INotifyPropertyChanged
        {
            public int Id;
            private string _title;
            private bool _isVisible;
            public string Title
            {
                get => _title;
                set { _title = value; OnPropertyChanged(nameof(Title)); }
            }
            public bool IsVisible
            {
                get => _isVisible;
                set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
            }
            public event PropertyChangedEventHandler? PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// List box indexes equal indexes here, because VisualItemInListBox adds one row per object
        /// in order and filtering only hides rows.
        /// </summary>
        private List<DictionaryObject> dictionaryObjects 
        { 
            get 
            {
                return Dictionary.Objects;
            } 
        }
        public Dictionary_UserControl(int noteId, ContentControl parent)
        {
            InitializeComponent();
            NoteId = noteId;
            Parent = parent;
        }
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await Load();
            // Runs after Load so the editor column starts collapsed with the selection prompt
            // shown.
            ClearFields(false);
        }
        /// <summary>
        /// Rebuilds every row from the current objects; rows that do not match the search are
        /// hidden, not dropped, which keeps row index equal to object index.
        /// </summary>
        private void VisualItemInListBox()
        {            
            isUpdateDictionaryList = true;
            List<DictionaryItem> items = new List<DictionaryItem>();

            string pattern = textBox_search_note_data.Text.ToLower();
            foreach (var item in dictionaryObjects)
            {
                DictionaryItem dictionaryItem = new DictionaryItem();                
                dictionaryItem.IsVisible = item.ContainsData(pattern);
                dictionaryItem.Title = item.Title;
                if(string.IsNullOrWhiteSpace(dictionaryItem.Title))
                {
                    // A blank title is shown as the resource text; the object itself keeps its
                    // empty title.
                    dictionaryItem.Title = (string)TryFindResource("m_dictionary_item");
                }
                items.Add(dictionaryItem);
            }
            listBox_data_note.ItemsSource = items;
            // IndexOf gives -1 when SelectDictionary is null or no longer in the list, which
            // leaves nothing selected.
            listBox_data_note.SelectedIndex = dictionaryObjects.IndexOf(SelectDictionary);
            isUpdateDictionaryList = false;
        }
        private void VisualItemInListBox_Files()
        {
            isUpdateDictionaryFileList = true;
            List<DictionaryItem> items = new List<DictionaryItem>();

            string pattern = textBox_search_note_file.Text.ToLower();
            if(Note.Files == null) { return; }
            foreach (var item in Note.Files)
            {
                DictionaryItem dictionaryItem = new DictionaryItem();
                // An empty search box matches every file, since any name contains the empty
                // string.
                dictionaryItem.IsVisible = item.Name.ToLower().Contains(pattern);
                dictionaryItem.Id = item.Id;
                dictionaryItem.Title = item.Name;
                if (string.IsNullOrWhiteSpace(dictionaryItem.Title))
                {
                    dictionaryItem.Title = (string)TryFindResource("m_dictionary_item");
                }
                items.Add(dictionaryItem);
            }
            listBox_data_note_file.ItemsSource = items;
            isUpdateDictionaryFileList = false;
        }
        /// <summary>
        /// With no loaded note it only shows the connection error. Otherwise it copies the name and
        /// description into the note, serializes the dictionary and sends it with the attached file
        /// ids, showing the overlay during the request.
        /// </summary>
        public async Task SaveNote()
        {
            if(Note == null) 
            {
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return; 
            }

            Note.Name = textBox_noteName.Text;
            Dictionary.Description = textBox_note_description.Text;
            // Runs after Description is set so the description is part of the serialized data.
            Note.Data = DictionaryEngine.ConvertToData(Dictionary);

            ShowLoadingAnimation();

            try
            {
                // Only ids are sent, so the note's attachments become exactly the files listed in
                // Note.Files at this moment.
                List<int> _fileIds = new List<int>();
                if(Note.Files == null)
                {
                    Note.Files = new List<FileObject>();
                }

                foreach (var item in Note.Files)
                {
                    _fileIds.Add(item.Id);
                }

                await NoteModel.UpdateNoteAsync(NoteId, Note.UserId, Note.Name, Note.Data, _fileIds, ApiClient.Token);
            }
            catch (Exception ex)
            {
                // The overlay is hidden before the error dialog, which would otherwise show over a
                // spinning overlay.
                HideLoadingAnimation();
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return;
            }
            HideLoadingAnimation();
        }
        private async Task Load()
        {
            ShowLoadingAnimation();
            try
            {
                Note = await NoteModel.GetNoteByIdAsync(NoteId, ApiClient.ThisUser.Id, ApiClient.Token);
            }
            catch(Exception ex)
            {
                HideLoadingAnimation();
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return;
            }
            HideLoadingAnimation();

            if(Note == null) 
            {
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return; 
            }
            // This creates new entry objects, so a SelectDictionary from before is re-picked by
            // list position; if entry 2 was selected, it becomes the new dictionaryObjects[2].
            Dictionary = DictionaryEngine.ExtractData(Note.Data);
            if (listBox_data_note.SelectedIndex != -1 && listBox_data_note.SelectedIndex < dictionaryObjects.Count)
                SelectDictionary = dictionaryObjects[listBox_data_note.SelectedIndex];

            textBlock_dateCreate.Text = (string)TryFindResource("m_date_create") + ": " + Note.DateCreate.ToString("g");
            textBlock_dateEdit.Text = (string)TryFindResource("m_date_edit") + ": " + Note.DateEdit.ToString("g");
            textBox_noteName.Text = Note.Name;
            textBox_note_description.Text = Dictionary.Description;
            // Set after the name box is filled, so that fill does not count as a user edit.
            IsSaveChangeText = true;

            // Files come from a separate request; the note's own Files value is replaced.
            Note.Files = await FileModel.GetAttachedFileDataByNoteIdAsync(NoteId, ApiClient.ThisUser.Id, ApiClient.Token);
            VisualItemInListBox_Files();
            VisualItemInListBox();
        }
        private void textBox_search_notes_TextChanged(object sender, TextChangedEventArgs e)
        {
            VisualItemInListBox();
        }
        private async void textBox_noteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!IsSaveChangeText) { return; }            
        }
        /// <summary>
        /// On the entries tab a new empty entry is appended, selected and opened; it reaches the
        /// server only on the next save. On the files tab a picked upload is attached, saved, then
        /// reloaded.
        /// </summary>
        private async void button_note_data_create_Click(object sender, RoutedEventArgs e)
        {   
            if(tabControl.SelectedIndex == 0)
            {
                ClearFields(true);
                dictionaryObjects.Add(new DictionaryObject());
                SelectDictionary = dictionaryObjects[^1];
                OpenDictionary();
                VisualItemInListBox();
            }
            else if(tabControl.SelectedIndex == 1)
            {                
                if (Note == null) { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }
                UploadFileWindow window = new UploadFileWindow();
                window.ShowDialog();

                // FileId is a static result of the upload window; null means nothing was uploaded.
                if (UploadFileWindow.FileId == null) { return; }
                if (Note.Files == null)
                {
                    Note.Files = new List<FileObject>();
                }
                // Only the id is known here; the Load after saving brings in the file's name.
                Note.Files.Add(new FileObject() { Id = UploadFileWindow.FileId.Value });

                await SaveNote();
                await Load();
            }
            
        }
        /// <summary>
        /// Leaves rectangles and splitters in place so the column frame stays while its content is
        /// shown or hidden.
        /// </summary>
        private void DisableColumnElements(int column, Visibility visibility)
        {
            foreach (UIElement element in Grid.Children)
            {
                if (Grid.GetColumn(element) == column && element is not Rectangle && element is not GridSplitter)
                {
                    element.Visibility = visibility;
                }
            }
        }
        /// <summary>
        /// true shows the editor column and enables the boxes, false collapses it and shows the
        /// selection prompt; in both cases the boxes are emptied under the isClearFieldsNow flag.
        /// </summary>
        private void ClearFields(bool isEnable)
        {
            isClearFieldsNow = true;
            DisableColumnElements(1, isEnable ? Visibility.Visible : Visibility.Collapsed);
            textBlock_selectItem.Visibility = !isEnable ? Visibility.Visible : Visibility.Collapsed;
            textBox_dictionary_data_data.IsEnabled = isEnable;
            textBox_dictionary_data_title.IsEnabled = isEnable;
            textBox_dictionary_data_data.Text = string.Empty;
            textBox_dictionary_data_title.Text = string.Empty;
            isClearFieldsNow = false;
        }
        /// <summary>
        /// Needs SelectDictionary to be set.
        /// </summary>
        private void OpenDictionary()
        {
            isClearFieldsNow = true;
            textBox_dictionary_data_title.Text = SelectDictionary.Title;
            textBox_dictionary_data_data.Text = SelectDictionary.Data;
            isClearFieldsNow = false;
        }
        /// <summary>
        /// The selected object lives inside Dictionary, so edits are kept in memory at once and the
        /// list is rebuilt to show a changed title; nothing is sent until SaveNote.
        /// </summary>
        private void SaveDictionaryObject()
        {
            if (isClearFieldsNow) {  return; }
            SelectDictionary.Title = textBox_dictionary_data_title.Text;
            SelectDictionary.Data = textBox_dictionary_data_data.Text;
            VisualItemInListBox();
        }
        private void textBox_dictionary_data_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isClearFieldsNow) { return; }
            SaveDictionaryObject();
        }
        private async void listBox_dictionary_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            await SaveNote();
        }
        private void listBox_data_note_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabControl.SelectedIndex != 0) {  return; }
            // Set before the isUpdateDictionaryList check so the button also follows a selection
            // restored during a rebuild.
            button_note_data_remove.IsEnabled = (listBox_data_note.SelectedIndex != -1);
            if (isUpdateDictionaryList) { return; }
            if(listBox_data_note.SelectedIndex == -1)
            {
                ClearFields(false);
                return;
            }
            ClearFields(true);
            // Row index is used directly as the object index.
            SelectDictionary = dictionaryObjects[listBox_data_note.SelectedIndex];
            OpenDictionary();
        }
        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;

            // One full turn per second, repeated until HideLoadingAnimation clears it.
            DoubleAnimation rotateAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever
            };

            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
        }
        private void HideLoadingAnimation()
        {
            // Passing null removes the running animation from the angle.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null); // останавливаем анимацию
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
        private async void button_note_data_remove_Click(object sender, RoutedEventArgs e)
        {
            if (tabControl.SelectedIndex == 0)
            {
                if (listBox_data_note.SelectedIndex == -1) { return; }                
                ConfirmationWindow confirmationWindow = new ConfirmationWindow((string)TryFindResource("m_confirmation_remove_dictionary_item")
                    , (string)TryFindResource("m_confirmation_button_remove"), (string)TryFindResource("m_confirmation_button_cancel"));
                confirmationWindow.ShowDialog();
                if (ConfirmationWindow.Result == ConfirmationWindow.EResult.Button_1)
                {
                    // Removes by row index; SelectDictionary still points at the removed object,
                    // so the rebuild below finds no selection, and the removal is saved at once.
                    dictionaryObjects.RemoveAt(listBox_data_note.SelectedIndex);
                    ClearFields(false);
                    VisualItemInListBox();
                    await SaveNote();
                }
            }
            else if(tabControl.SelectedIndex == 1)
            {
                if (listBox_data_note_file.SelectedIndex == -1) { return; }
                ConfirmationWindow confirmationWindow = new ConfirmationWindow((string)TryFindResource("m_confirmation_remove_file")
                    , (string)TryFindResource("m_confirmation_button_remove"), (string)TryFindResource("m_confirmation_button_cancel"));
                confirmationWindow.ShowDialog();                
                if (ConfirmationWindow.Result == ConfirmationWindow.EResult.Button_1)
                {
                    // The file is deleted on the server, then dropped from Note.Files so SaveNote
                    // no longer sends its id, and Load refreshes the list.
                    int fId = ((DictionaryItem)listBox_data_note_file.SelectedItem).Id;
                    await FileModel.DeleteFileAsync(fId, ApiClient.ThisUser.Id, ApiClient.Token);
                    if (Note.Files != null)
                    {
                        Note.Files.RemoveAll(item => item.Id == fId);
                    }
                    await SaveNote();
                    await Load();
                }
            }            
        }
        private async void button_note_data_save_Click(object sender, RoutedEventArgs e)
        {
            await SaveNote();
        }
        private void textBox_search_note_file_TextChanged(object sender, TextChangedEventArgs e)
        {
            VisualItemInListBox_Files();
        }
        /// <summary>
        /// Selecting a file on the files tab asks whether to download it, then offers a save dialog
        /// named after the server file and writes its data to the chosen path.
        /// </summary>
        private async void listBox_data_note_file_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            if (tabControl.SelectedIndex != 1) { return; }
            button_note_data_remove.IsEnabled = (listBox_data_note_file.SelectedIndex != -1);
            if (isUpdateDictionaryFileList) { return; }
            if (listBox_data_note_file.SelectedIndex == -1) { return; }
            ConfirmationWindow win = new ConfirmationWindow((string)TryFindResource("m_confirmation_download_file")
                , (string)TryFindResource("m_confirmation_button_download"), (string)TryFindResource("m_confirmation_button_cancel"));
            win.ShowDialog();
            if(ConfirmationWindow.Result == ConfirmationWindow.EResult.Button_1)
            {
                ShowLoadingAnimation();
                FileObject? file = await FileModel.DownloadFileAsync(((DictionaryItem)listBox_data_note_file.SelectedItem).Id, ApiClient.ThisUser.Id, ApiClient.Token);
                // A null result shows the error message and nothing is saved.
                if(file == null)
                {
                    HideLoadingAnimation();
                    MessageWindow win2 = new MessageWindow((string)TryFindResource("m_upload_file_error"));
                    win2.ShowDialog();
                    return;
                }
                HideLoadingAnimation();
                SaveFileDialog sd = new SaveFileDialog();
                sd.FileName = file.Name;
                // ShowDialog returns a nullable bool; cancelling gives false and nothing is
                // written.
                if (!sd.ShowDialog()!.Value) return;
                FileModel.ConvertStringToFile(file.Data, sd.FileName);
            }
        }
        private async void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+S does not save.
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Marked handled so the key press is not processed further.
                e.Handled = true;
                await SaveNote();
            }
        }
    }
}
