/*
 * Builds the main window of a notes client. It loads the user's notes and note types through the
 * API models and shows them as list rows that can be sorted by title or date, or filtered by type,
 * with a title search on top. The selected note opens in a content area. Opening a note, showing
 * the account or settings view, and clearing the area all go through SetContentControl, which
 * first saves an open dictionary or contact control. DataRefresh loads note types before notes so
 * the sort-mode handler sees a filled type list. Create, remove, import and export show a spinner
 * overlay during server calls and reload the list afterwards, and an update check can close the
 * window when a critical update exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Engine.Engines;
using MyMemory.Engine.Objects;
using MyMemory_win.scr.userControls;
using MyMemory_win.NET.scr.utils;

namespace MyMemory_win.scr.windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Points to the first MainWindow constructed; later instances leave it unchanged, so
        /// static callers always reach that first window.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        public MainWindow()
        {
            InitializeComponent();

            if (Instance == null)
            {
                Instance = this;                
            }

            // Starts with the loading overlay collapsed and no spin animation; the loading paths
            // show it again while they wait on the server.
            HideLoadingAnimation();
        }

        /// <summary>
        /// Элемент списка заметок
        /// </summary>
        public class NoteListBoxItem : INotifyPropertyChanged
        {
            //Переменные фильтра
            private bool _isVisible = true;
            /// <summary>
            /// Row data for one note; ImagePath stays null for a note type the switch in
            /// LoadData_Notes_ListBox does not know.
            /// </summary>
            public int Id { get; set; }
            public string ImagePath { get; set; }
            public string TypeTechName { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Date { get; set; }
            /// <summary>
            /// Filtering hides rows through this flag instead of removing them, so hidden rows stay
            /// in ItemsSource and can still be selected by index; listBox_notes_SelectionChanged
            /// undoes such selections.
            /// </summary>
            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }

            private bool _IsFileImageVisible = false;
            /// <summary>
            /// True when the note had at least one attached file at load time.
            /// </summary>
            public bool IsFileImageVisible
            {
                get { return _IsFileImageVisible; }
                set 
                {
                    _IsFileImageVisible = value;
                    OnPropertyChanged(nameof(IsFileImageVisible));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged so bindings on IsVisible or IsFileImageVisible refresh
            /// without rebuilding the list.
            /// </summary>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Сортировка Типов заметок
        /// </summary>
        public class SortingType
        {
            public int Id { get; set; }
            public string TechName { get; set; }
            public string Title { get; set; }
            /// <summary>
            /// The type combo box shows each entry by this title, while filtering compares
            /// TechName.
            /// </summary>
            public override string ToString()
            {
                return Title;
            }
        }

        /// <summary>
        /// Обыный лист в "listBox"
        /// </summary>
        private async Task LoadData_Notes_ListBox()
        {
            // Loads every note of the current user, then fetches each note's type and attached
            // files, so a list of n notes costs 1 + 2n requests awaited one after another.
            ShowLoadingAnimation();

            List<NoteListBoxItem> items = new List<NoteListBoxItem>();
            try
            {
                // The user id and token come from the static ApiClient state, so a user must be
                // logged in before this runs.
                List<NoteObject> notes = await NoteModel.GetNotesByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
                // A null list means the request failed; the content area is cleared and the method
                // leaves before the list is touched.
                if (notes == null)
                {
                    new MessageWindow(this.TryFindResource("m_server_communication_error") as string).ShowDialog();
                    SetContentControl(null);
                    HideLoadingAnimation();
                    return;
                }

                foreach (NoteObject note in notes)
                {
                    // Date is kept as text in the current culture's general pattern ("g"), and
                    // date sorting later parses it back with DateTime.Parse.
                    NoteListBoxItem item = new NoteListBoxItem
                    {
                        Id = note.Id,
                        Title = note.Name,
                        Date = note.DateEdit.ToString("g")
                    };

                    // The type is fetched again for every note, even when several notes share one
                    // type.
                    NoteTypeObject noteType = await NoteTypeModel.GetNoteTypeByIdAsync(note.TypeId, ApiClient.Token, false);

                    item.Description = noteType.Description;
                    // TypeTechName decides both the icon below and which control OpenNote builds.
                    item.TypeTechName = noteType.TechName;
                    //Установка изображения заметки
                    switch (noteType.TechName)
                    {
                        case "note":
                            item.ImagePath = "/resources/image/notes-icon.png";
                            break;
                        case "dictionary":
                            item.ImagePath = "/resources/image/dictionary-icon.png";
                            break;
                        case "contact":
                            item.ImagePath = "/resources/image/contact-icon.png";
                            break;
                        case "list":
                            item.ImagePath = "/resources/image/list_obj-icon.png";
                            break;
                    }

                    //Установка наличия файла   
                    item.IsFileImageVisible = (await FileModel.GetAttachedFileDataByNoteIdAsync(note.Id, ApiClient.ThisUser.Id, ApiClient.Token))?.Count > 0;

                    // For a failed file query the null-conditional Count above yields null, and
                    // null > 0 is false, so such a note shows no file icon.
                    items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // An exception only shows its message; the rows built so far are still bound
                // below, so a failure midway leaves a partial list.
                MessageBox.Show(ex.Message);
            }
            // Binding a new list resets the view; the sort below reapplies the current mode and
            // search text.
            listBox_notes.ItemsSource = items;

            UpdateTextBlock_selectItem();
            SortingNotesListBox();

            HideLoadingAnimation();
        }

        /// <summary>
        /// Обновления NoteBlock в зависимости отконтента
        /// </summary>
        private void UpdateTextBlock_selectItem()
        {
            // Shows the "select an item" text only while the content area is empty.
            textBlock_selectItem.Visibility =
                contentControl.Content == null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Сортировка Заметок
        /// </summary>
        private void SortingNotesListBox()
        {
            //Если нет заметок
            if (listBox_notes.ItemsSource == null)
            {
                // Before the first load ItemsSource is null, so search and sort events do nothing.
                return;
            }

            // Selection is cleared first because rows are reordered or hidden below and the old
            // index would point at another note.
            listBox_notes.SelectedIndex = -1;
            // Null outside type mode, since the sort-mode handler sets the type combo index to -1
            // there.
            SortingType selectedType = comboBox_sorting_type_notes.SelectedItem as SortingType;
            string searchTitle = textBox_search_notes.Text.ToLower();

            // Mode 1 filters by type: a row stays visible only if its type matches the chosen type
            // and its title contains the search text; the order is unchanged, and with no type
            // chosen every row is hidden.
            if (comboBox_sorting_notes.SelectedIndex == 1)
            {
                foreach (NoteListBoxItem item in listBox_notes.ItemsSource)
                {
                    bool filterType = selectedType != null && item.TypeTechName == selectedType.TechName;
                    bool filterTitle = string.IsNullOrWhiteSpace(searchTitle) || item.Title.ToLower().Contains(searchTitle);
                    item.IsVisible = filterType && filterTitle;
                }
                return;
            }

            // The cast relies on ItemsSource always being the List built in LoadData_Notes_ListBox
            // or by this method.
            List<NoteListBoxItem> dataItems = (List<NoteListBoxItem>)listBox_notes.ItemsSource;
            if (comboBox_sorting_notes.SelectedIndex == 0)
            {
                // Mode 0 orders by title with the default string comparer.
                dataItems = dataItems.OrderBy(item => item.Title).ToList();
            }
            if (comboBox_sorting_notes.SelectedIndex == 2)
            {
                // Mode 2 orders by parsed edit date, oldest first.
                dataItems = dataItems.OrderBy(item => DateTime.Parse(item.Date)).ToList();
            }

            //Сортировка в обратнов порядке
            if (!checkBox_sorting_notes.IsChecked.Value)
            {
                // OrderBy is ascending, so an unchecked box flips the result: titles "B", "A", "C"
                // sort to A, B, C and become C, B, A.
                dataItems.Reverse();
            }

            //Поиск по названию
            foreach (NoteListBoxItem t in dataItems)
            {
                // Search text is lowered once and compared with each lowered title; an empty or
                // whitespace search shows every row.
                t.IsVisible = string.IsNullOrWhiteSpace(searchTitle) || t.Title.ToLower().Contains(searchTitle);
            }
            // Assigning the reordered list makes the ListBox redraw in the new order.
            listBox_notes.ItemsSource = dataItems;
        }

        /// <summary>
        /// Подгрузка типов заметок в comboBox_sorting_type_notes
        /// </summary>
        private async Task LoadNoteTypes()
        {
            // Turns every note type from the API into a SortingType for the type filter combo.
            List<NoteTypeObject> noteTypes = await NoteTypeModel.GetAllNoteTypesAsync(ApiClient.Token, false);
            List<SortingType> items = new List<SortingType>();
            foreach (NoteTypeObject noteType in noteTypes)
            {
                SortingType item = new SortingType
                {
                    Id = noteType.Id,
                    Title = noteType.Name,
                    TechName = noteType.TechName,
                };
                items.Add(item);
            }

            // Replacing ItemsSource drops the earlier type entries, so a refresh does not
            // duplicate them.
            comboBox_sorting_type_notes.ItemsSource = items;
            // Clears the text of the sort-mode combo; DataRefresh sets its index afterwards.
            comboBox_sorting_notes.Text = string.Empty;
        }

        /// <summary>
        /// Открыть заметку в зависимости от ТИПА
        /// </summary>
        private async Task OpenNote(int noteId, string noteTypeTechname)
        {
            // Only dictionary and contact notes have an editor control; "note", "list" and unknown
            // types leave the content area as it was.
            switch (noteTypeTechname)
            {
                case "dictionary":
                    await SetContentControl(new Dictionary_UserControl(noteId, this.contentControl));
                    break;
                case "contact":
                    await SetContentControl(new Contact_UserControl(noteId, this.contentControl));
                    break;
                case "note":
                    break;
                case "list":
                    break;
            }

            return;
        }

        #region [Переключение окон]

        // Обработчик для перетаскивания окна
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so the check keeps the call within a
            // press.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();  // Разрешаем перетаскивание окна с помощью Border
            }
        }

        // Кнопка закрытия окна
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Кнопка минимизации окна
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        // Кнопка развертывания окна
        private void Maximized_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal and updates the toolbar icon by changing stroke
            // widths and showing or hiding its second rectangle.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                this.rect_toolBarMaximized_1.StrokeThickness = 2.5;
                this.rect_toolBarMaximized_2.Visibility = Visibility.Hidden;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
                this.rect_toolBarMaximized_1.StrokeThickness = 1.5;
                this.rect_toolBarMaximized_2.StrokeThickness = 1.5;
                this.rect_toolBarMaximized_2.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region [Анимации]

        // Анимация вращения
        private void ShowLoadingAnimation()
        {
            //Включение загрузки
            LoadingOverlay.Visibility = Visibility.Visible;

            // Включение анимации вращения
            DoubleAnimation rotateAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // One full turn per second, repeated until HideLoadingAnimation removes it.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
        }
        /// <summary>
        /// Passing null to BeginAnimation removes the running rotation so the angle returns to its
        /// base value; then the overlay is collapsed.
        /// </summary>
        private void HideLoadingAnimation()
        {
            //Выключение анимации вращения
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            //Выключение загрузки
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
        #endregion  

        /// <summary>
        /// Сменить контент
        /// </summary>
        public async Task SetContentControl(object userControl, bool isSave = true)
        {
            // Forces a full garbage collection on every content change, before the old control is
            // saved.
            GC.Collect();

            //Сохранить контент
            if (contentControl.Content != null)
            {
                // With isSave true an open dictionary or contact control writes its note back
                // before it is replaced; isSave false skips the save.
                if (isSave)
                {
                    if (contentControl.Content is Dictionary_UserControl dictionaryUserControl)
                    {
                        await dictionaryUserControl.SaveNote();
                    }
                    if (contentControl.Content is Contact_UserControl contactUserControl)
                    {
                        await contactUserControl.SaveNote();
                    }
                }
            }

            //Установить новый котент
            contentControl.Content = userControl;

            // Clearing the content with null brings the placeholder text back.
            UpdateTextBlock_selectItem();
        }

        private async Task DataRefresh()
        {
            // Types go first because comboBox_sorting_notes_SelectionChanged ignores changes until
            // the type combo holds at least two items.
            await LoadNoteTypes();

            await LoadData_Notes_ListBox();

            // Selecting title sort fires the sort-mode handler only if the index changes;
            // LoadData_Notes_ListBox has already sorted once in case it does not.
            comboBox_sorting_notes.SelectedIndex = 0;

            await CheckUpdateSoftware();
        }

        private async Task CheckUpdateSoftware()
        {
            bool? isUpdateAvailable = await UpdateApp_Util.CheckUpdateAsync();
            // Null means the check could not be made; the update button keeps its current
            // visibility.
            if (isUpdateAvailable == null)
            {
                return;
            }

            button_updateSoftware.Visibility = (bool)isUpdateAvailable ? Visibility.Visible : Visibility.Collapsed;

            if ((bool)isUpdateAvailable)
            {
                MyMemory.API.Objects.Installer.UpdateObject update = await UpdateApp_Util.GetLatestUpdateAsync();
                if (update == null)
                {
                    return;
                }

                // A critical update shows a notice, opens the updater and closes this window; a
                // non-critical one only shows the update button.
                if (update.IsCritical)
                {
                    new MessageWindow(this.TryFindResource("m_AnUpdateIsAvailableCrit") as string).ShowDialog();

                    new UpdateWindow().Show();

                    Close();
                }
            }

        }

        #region [Функции элементов окна]

        //Обновить информацию
        private async void button_refresh_notes_Click(object sender, RoutedEventArgs e)
        {
            // Reloads types, notes, sort mode and update status.
            await DataRefresh();
        }

        //Первичная загрузка
        private async void window_Loaded(object sender, RoutedEventArgs e)
        {
            await DataRefresh();
        }

        //Фильтрация по введёному тексту(Название)
        private void textBox_search_notes_TextChanged(object sender, TextChangedEventArgs e)
        {
            SortingNotesListBox();
        }

        //Перемена порятка сортировки (В алфавитном порядке заметок)
        private void checkBox_sorting_notes_Checked(object sender, RoutedEventArgs e)
        {
            //Allow Sorting
            if (checkBox_sorting_notes.IsChecked.Value)
            {
                // A checked box means ascending order, since SortingNotesListBox reverses only
                // when it is unchecked.
                BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/resources/image/sorting_2-icon.png"));
                image_checkBox_sorting_notes.Source = bitmap;
            }
            else
            {
                BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/resources/image/sorting_1-icon.png"));
                image_checkBox_sorting_notes.Source = bitmap;
            }

            SortingNotesListBox();
        }

        //Поменять способ сортировки
        private void comboBox_sorting_notes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while the type combo field is not yet set, which can happen when the handler
            // fires during window setup.
            if (comboBox_sorting_type_notes == null)
            {
                return;
            }
            // Also returns until at least two note types are loaded, so early selection changes do
            // nothing.
            if (comboBox_sorting_type_notes.Items.Count < 2)
            {
                return;
            }

            // Type mode ignores direction, so the direction box is disabled and the type combo
            // enabled only in mode 1.
            checkBox_sorting_notes.IsEnabled = !(comboBox_sorting_notes.SelectedIndex == 1);
            comboBox_sorting_type_notes.IsEnabled = comboBox_sorting_notes.SelectedIndex == 1;

            // Entering mode 1 picks the first type; leaving it clears the type choice.
            comboBox_sorting_type_notes.SelectedIndex = comboBox_sorting_notes.SelectedIndex == 1 ? 0 : -1;

            SortingNotesListBox();
        }

        //Поменять способ сортировки (при выборе типа заметок)
        private void comboBox_sorting_type_notes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SortingNotesListBox();
        }

        //Выбрать заметку (Сменить контент)
        private async void listBox_notes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Если пытаемся выбрать скрытый элемент списка
            if (listBox_notes.SelectedIndex != -1)
            {
                // Hidden rows still sit in the list, so picking one, for example by keyboard, is
                // undone; the reset fires this handler again with index -1.
                if (!((NoteListBoxItem)listBox_notes.SelectedItem).IsVisible)
                {
                    listBox_notes.SelectedIndex = -1;
                }
            }

            // Remove and export need a selected note.
            button_notes_remove.IsEnabled = !(listBox_notes.SelectedIndex == -1);
            button_notes_export.IsEnabled = !(listBox_notes.SelectedIndex == -1);

            //Если элемент выбран
            if (listBox_notes.SelectedIndex != -1)
            {                
                NoteListBoxItem noteListBoxItem = (NoteListBoxItem)listBox_notes.SelectedItem;
                if (noteListBoxItem == null)
                {
                    return;
                }

                // Opening goes through SetContentControl, which saves the note currently shown
                // before switching.
                await OpenNote(noteListBoxItem.Id, noteListBoxItem.TypeTechName);
            }
        }

        //Удалить выделенную заметку
        private async void button_notes_remove_Click(object sender, RoutedEventArgs e)
        {
            if (listBox_notes.SelectedIndex == -1)
            {
                return;
            }

            // The spinner is shown before the confirmation dialog and stays up behind it.
            ShowLoadingAnimation();

            try
            {
                // The note id is read before the dialog, while the selection still points at it.
                int noteId = ((NoteListBoxItem)listBox_notes.SelectedItem).Id;

                new ConfirmationWindow(
                    this.TryFindResource("m_confirmation_remove_note") as string,
                    this.TryFindResource("m_confirmation_button_remove") as string,
                    this.TryFindResource("m_confirmation_button_cancel") as string).ShowDialog();

                // ConfirmationWindow keeps the pressed button in a static Result; Button_1 is the
                // first button, given the remove text.
                if (ConfirmationWindow.Result == ConfirmationWindow.EResult.Button_1)
                {
                    //Удаление прикреплённых файлов.
                    List<FileObject> files = await FileModel.GetAttachedFileDataByNoteIdAsync(
                        noteId,
                        ApiClient.ThisUser.Id,
                        ApiClient.Token);

                    // A failed file query stops the removal before the note or any file is
                    // deleted.
                    if (files == null)
                    {
                        new MessageWindow(this.TryFindResource("m_server_communication_error") as string).ShowDialog();
                        SetContentControl(null);
                        HideLoadingAnimation();
                        return;
                    }

                    // Attached files are deleted one by one before the note itself.
                    foreach (FileObject file in files)
                    {
                        await FileModel.DeleteFileAsync(
                            file.Id,
                            ApiClient.ThisUser.Id,
                            ApiClient.Token);
                    }

                    //Удаление заметки
                    await NoteModel.DeleteNoteAsync(
                        noteId,
                        ApiClient.ThisUser.Id,
                        ApiClient.Token);

                    SetContentControl(null);
                }

                // The list is reloaded whether or not removal was confirmed.
                await LoadData_Notes_ListBox();
            }
            catch
            {
                // Any exception in the steps above ends in one generic error message.
                new MessageWindow(this.TryFindResource("m_reg_error_1") as string).ShowDialog();
            }
            SortingNotesListBox();
            HideLoadingAnimation();
        }

        //Создать заметку
        private async void button_notes_create_Click(object sender, RoutedEventArgs e)
        {
            // The tariff check asks the server whether this user may create one more note.
            ShowLoadingAnimation();

            //Проверка тарифа
            if (!await TariffModel.CheckActionAllowedAsync(ApiClient.ThisUser.Id, TariffModel.Action.create_note, ApiClient.Token, 1))
            {
                new MessageWindow(this.TryFindResource("m_create_note_error_tariff") as string).ShowDialog();
                HideLoadingAnimation();
                return;
            }

            //Создать
            SelectNoteType_CreateNoteWindow win = new SelectNoteType_CreateNoteWindow();
            // The dialog reports through static TypeId and NoteName; a null TypeId means it was
            // closed without a choice.
            win.ShowDialog();

            try
            {
                //Если окно закрыли
                if (SelectNoteType_CreateNoteWindow.TypeId == null)
                {
                    HideLoadingAnimation();
                    return;
                }
                //Если не вернули название
                if (SelectNoteType_CreateNoteWindow.NoteName == null)
                {
                    HideLoadingAnimation();
                    return;
                }

                //Создание заметки
                string noteData = null;
                // Empty starting data is built per type with the engine converters; "note" and
                // "list" get none, so their creation stops at the check below.
                NoteTypeObject noteType = await NoteTypeModel.GetNoteTypeByIdAsync(SelectNoteType_CreateNoteWindow.TypeId.Value, ApiClient.Token, false);
                switch (noteType.TechName)
                {
                    case "dictionary":
                        noteData = DictionaryEngine.ConvertToData(new Dictionary());
                        break;
                    case "contact":
                        noteData = ContactEngine.ConvertToData(new List<ContactObject>());
                        break;
                    case "note":
                        break;
                    case "list":
                        break;
                }

                //Проверка
                if (noteData == null)
                {
                    HideLoadingAnimation();
                    MessageBox.Show("данные пусты\n MainWindow.xaml.cs\nprivate async void button_notes_create_Click(object sender, RoutedEventArgs e)");
                    return;
                }

                // CreateNoteAsync returns the new id, which opens the note once the list is
                // reloaded.
                int noteId = await NoteModel.CreateNoteAsync(
                    SelectNoteType_CreateNoteWindow.TypeId.Value,
                    ApiClient.ThisUser.Id,
                    SelectNoteType_CreateNoteWindow.NoteName,
                    noteData,
                    ApiClient.Token);

                //Обновить данные
                await LoadData_Notes_ListBox();

                //Открытие заметки
                await OpenNote(noteId, noteType.TechName);
            }
            catch
            {
                new MessageWindow(this.TryFindResource("m_reg_error_1") as string).ShowDialog();
            }

            // Reapplies the current order and filter after creation or failure.
            SortingNotesListBox();

            HideLoadingAnimation();
        }

        //Экспорт заметки
        private async void button_notes_export_Click(object sender, RoutedEventArgs e)
        {
            if (listBox_notes.SelectedIndex == -1)
            {
                return;
            }

            try
            {
                // The full note is fetched by id to get its name and content for export.
                int noteId = ((NoteListBoxItem)listBox_notes.SelectedItem).Id;

                ShowLoadingAnimation();

                NoteObject noteObject = await NoteModel.GetNoteByIdAsync(noteId,
                    ApiClient.ThisUser.Id,
                    ApiClient.Token);

                // A null note means the request failed; nothing is written.
                if (noteObject == null)
                {
                    new MessageWindow(this.TryFindResource("m_server_communication_error") as string).ShowDialog();
                    SetContentControl(null);
                    HideLoadingAnimation();
                    return;
                }

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = noteObject.Name + ".mmen",
                    Filter = "My Memory Export Note|*.mmen"
                };
                // ShowDialog returns false on cancel; the suggested file name is the note name
                // plus ".mmen".
                if (saveFileDialog.ShowDialog() == false)
                {
                    HideLoadingAnimation();
                    return;
                }

                //Получаем содержимое файла
                string data = await NoteModel.ExportNote(noteObject, ApiClient.ThisUser.Id, ApiClient.Token, true);

                // The export file holds the exported text as UTF-8 bytes encoded in Base64; import
                // reverses these steps.
                File.WriteAllText(saveFileDialog.FileName, Convert.ToBase64String(Encoding.UTF8.GetBytes(data)));
            }
            catch
            {
                HideLoadingAnimation();
                new MessageWindow(this.TryFindResource("m_reg_error_1") as string).ShowDialog();
            }
            HideLoadingAnimation();
        }

        //Импорт заметки
        private async void button_notes_import_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "My Memory Export Note|*.mmen"
            };
            if (openFileDialog.ShowDialog() == false)
            {
                return;
            }

            try
            {
                //Получаем содержимое файла
                string data = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(openFileDialog.FileName)));

                // Decoding happens before the spinner; a file that is not valid Base64 throws into
                // the catch below.
                ShowLoadingAnimation();

                //Проверка тарифа
                if (!await TariffModel.CheckActionAllowedAsync(ApiClient.ThisUser.Id, TariffModel.Action.create_note, ApiClient.Token, 1))
                {
                    // Import counts as creating a note, so it needs the same tariff allowance as
                    // the create button.
                    new MessageWindow(this.TryFindResource("m_create_note_error_tariff") as string).ShowDialog();
                    HideLoadingAnimation();
                    return;
                }

                //Проверка
                if (!await NoteModel.CheckImportNoteFile(data, ApiClient.ThisUser.Id, ApiClient.Token))
                {
                    // CheckImportNoteFile validates the decoded content before anything is
                    // created.
                    new MessageWindow(this.TryFindResource("m_create_file_error") as string).ShowDialog();
                    HideLoadingAnimation();
                    return;
                }

                //Загрузка
                await NoteModel.ImportNote(data, ApiClient.ThisUser.Id, ApiClient.Token);

                // DataRefresh reloads types and notes so the imported note appears.
                await DataRefresh();
            }
            catch
            {
                HideLoadingAnimation();
                new MessageWindow(this.TryFindResource("m_reg_error_1") as string).ShowDialog();
            }
            HideLoadingAnimation();
        }


        //Открыть аккаунт
        private void button_account_Click(object sender, RoutedEventArgs e)
        {
            // Showing the account view saves any open note first; clearing the list selection then
            // disables remove and export.
            SetContentControl(new Account_UserControl(this.contentControl));
            this.UpdateTextBlock_selectItem();
            this.listBox_notes.SelectedIndex = -1;

        }

        //Обновления
        private void button_updateSoftware_Click(object sender, RoutedEventArgs e)
        {
            // Opens the updater modally; unlike the critical-update path, this window stays open.
            new UpdateWindow().ShowDialog();
        }

        //Открыть настройки
        private void button_settings_Click(object sender , RoutedEventArgs e)
        {
            // Same steps as the account button, with the settings control in the content area.
            SetContentControl(new Settings_UserControl(this.contentControl));
            this.UpdateTextBlock_selectItem();
            this.listBox_notes.SelectedIndex = -1;
        }

        #endregion
    }
}
