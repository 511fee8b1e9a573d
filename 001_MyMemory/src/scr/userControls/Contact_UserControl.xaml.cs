/*
 * A WPF control that edits one note whose data holds a list of contacts. Load fetches the note by
 * NoteId through NoteModel, ContactEngine.ExtractData turns Note.Data into contactObjects, and
 * VisualItemInListBox builds one list row per contact. Choosing a row fills the detail fields
 * through OpenContact, and edits are copied back into SelectContact in memory by SaveContact.
 * SaveNote converts contactObjects back with ContactEngine.ConvertToData, uploads it, then calls
 * Load again. The flags isClearFieldsNow and isUpdateContactList mute the change handlers while
 * the code itself is rewriting fields or the list.
 */
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory.Engine;
using MyMemory.Engine.Engines;
using MyMemory.Engine.Objects;
using MyMemory_win.NET.scr.utils;
using MyMemory_win.scr.windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TextBox = System.Windows.Controls.TextBox;

namespace MyMemory_win.scr.userControls
{
    public partial class Contact_UserControl : UserControl
    {
        /// <summary>
        /// Row model for the contact list box. Each setter raises PropertyChanged, even when the
        /// value is unchanged, so bound text and visibility refresh.
        /// </summary>
        public class ContactItem : System.ComponentModel.INotifyPropertyChanged
        {
            private string _fullName;
            private bool _isVisible;

            public string FullName
            {
                get => _fullName;
                set
                {
                    _fullName = value;
                    OnPropertyChanged(nameof(FullName));
                }
            }

            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


        private ContentControl Parent;
        private NoteObject Note;
        private int NoteId;
        /// <summary>
        /// Working copies of the selected contact's phones and emails. OpenContact binds them as
        /// ItemsSource, and SaveContact writes copies back, so the contact never shares these list
        /// instances.
        /// </summary>
        private List<string> numberPhones = new List<string>();
        private List<string> emails = new List<string>();

        /// <summary>
        /// Row order in listBox_data_note matches this list, because every contact gets a row and
        /// hidden ones are only made invisible. That lets SelectedIndex be used directly as an
        /// index here.
        /// </summary>
        private List<ContactObject> contactObjects = new List<ContactObject>();
        private ContactObject SelectContact;

        private bool IsSaveChangeText = false;
        /// <summary>
        /// True while ClearFields or OpenContact write the text boxes, so the TextChanged handlers
        /// do not save half-filled fields into SelectContact.
        /// </summary>
        private bool isClearFieldsNow = false;
        /// <summary>
        /// True while the list's ItemsSource is replaced and its selection restored. This keeps
        /// SelectionChanged from clearing and reopening the contact in the middle of a rebuild.
        /// </summary>
        private bool isUpdateContactList = false;

        public Contact_UserControl(int noteId, ContentControl parent)
        {
            InitializeComponent();
            NoteId = noteId;
            Parent = parent;
        }

        #region ==> Events <==

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await Load();
            // Runs after Load, so the editor column starts hidden with the select-item hint
            // showing.
            ClearFields(false);
        }

        #endregion

        /// <summary>
        /// Rebuilds every row on each call, including after each field edit, so the displayed names
        /// follow the fields. The search text is lower-cased and passed to ContainsData to decide
        /// IsVisible.
        /// </summary>
        private void VisualItemInListBox()
        {
            isUpdateContactList  = true;
            List<ContactItem> listBoxData = new List<ContactItem>();
            string searchData = textBox_search_note_data.Text.ToLower();

            foreach (var item in contactObjects)
            {
                ContactItem data = new ContactItem();
                data.IsVisible = item.ContainsData(searchData);
                data.FullName = $"{item.LName} {item.FName} {item.PName}";
                // When LName, FName and PName are all null or empty, the interpolation yields only
                // two spaces. That counts as whitespace, so the localized m_contact resource is
                // shown instead.
                if (string.IsNullOrWhiteSpace(data.FullName))
                {
                    data.FullName = (string)TryFindResource("m_contact");
                }
                listBoxData.Add(data);
            }

            listBox_data_note.ItemsSource = listBoxData;
            // If SelectContact is null or not in contactObjects, IndexOf returns -1 and the
            // selection is cleared.
            listBox_data_note.SelectedIndex = contactObjects.IndexOf(SelectContact);

            isUpdateContactList = false;
        }

        /// <summary>
        /// Without a loaded note there is nothing to send, so only the connection error is shown.
        /// </summary>
        public async Task SaveNote()
        {
            if (Note == null)
            {
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return;
            }

            Note.Name = textBox_noteName.Text;
            Note.Data = ContactEngine.ConvertToData(contactObjects);

            ShowLoadingAnimation();
            try
            {
                await NoteModel.UpdateNoteAsync(NoteId, Note.UserId, Note.Name, Note.Data, null, MyMemory.API.ApiClient.Token);
            }
            catch (Exception ex)
            {
                await ErrorConnectMessage.ShowErrorConnectMessage();
            }
            // The overlay is hidden and Load runs whether the upload succeeded or not, so
            // contactObjects is always replaced by what the server returns.
            HideLoadingAnimation();
            await Load();
        }
        /// <summary>
        /// Fetches the note for the current user. On an exception the overlay is hidden before the
        /// error dialog, and the method returns with the previous Note left in place.
        /// </summary>
        private async Task Load()
        {
            ShowLoadingAnimation();
            try
            {
                Note = await NoteModel.GetNoteByIdAsync(NoteId, MyMemory.API.ApiClient.ThisUser.Id, MyMemory.API.ApiClient.Token);
            }
            catch (Exception ex)
            {
                HideLoadingAnimation();
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return;
            }
            HideLoadingAnimation();
            if (Note == null)
            {
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return;
            }

            // ExtractData produces new objects, so SelectContact is picked again by the list's
            // current index. The bounds check covers a list that came back shorter.
            contactObjects = ContactEngine.ExtractData(Note.Data);
            if (listBox_data_note.SelectedIndex != -1 && listBox_data_note.SelectedIndex < contactObjects.Count)
                SelectContact = contactObjects[listBox_data_note.SelectedIndex];

            textBlock_dateCreate.Text = $"{TryFindResource("m_date_create")}: {Note.DateCreate.ToString("g")}";
            textBlock_dateEdit.Text = $"{TryFindResource("m_date_edit")}: {Note.DateEdit.ToString("g")}";
            textBox_noteName.Text = Note.Name;

            // Only textBox_noteName_TextChanged reads this flag.
            IsSaveChangeText = true;

            VisualItemInListBox();
        }

        #region ==> Events <==

        private void textBox_search_notes_TextChanged(object sender, TextChangedEventArgs e)
        {
            VisualItemInListBox();
        }

        private async void textBox_noteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsSaveChangeText == false)
                return;
        }

        /// <summary>
        /// Appends an empty contact, selects it and opens it for editing. VisualItemInListBox then
        /// selects its row while isUpdateContactList is set, so SelectionChanged does not reopen
        /// it. The new contact stays in memory until SaveNote.
        /// </summary>
        private void button_note_data_create_Click(object sender, RoutedEventArgs e)
        {
            ClearFields(true);

            contactObjects.Add(new ContactObject());
            SelectContact = contactObjects[contactObjects.Count - 1];
            OpenContact();
            VisualItemInListBox();
        }

        #endregion


        #region ==> Methods <==

        /// <summary>
        /// Sets the visibility of each direct child of Grid that sits in the given column.
        /// Rectangles and GridSplitters are skipped, so dividers stay visible while the column's
        /// content toggles.
        /// </summary>
        private void DisableColumnElements(int column, Visibility visibility)
        {
            foreach (var child in Grid.Children)
            {
                if (child is UIElement element)
                {
                    if (Grid.GetColumn(element) == column)
                    {
                        if (element is System.Windows.Shapes.Rectangle || element is GridSplitter)
                        {
                            continue;
                        }
                        element.Visibility = visibility;
                    }
                }
            }
        }

        /// <summary>
        /// With isEnable true, column 1 and its inputs are shown and enabled. With false, they are
        /// hidden and the hint is shown. The flag is set across the text resets so the blanked
        /// fields are not saved into SelectContact.
        /// </summary>
        private void ClearFields(bool isEnable)
        {
            isClearFieldsNow = true;

            DisableColumnElements(1, isEnable ? Visibility.Visible : Visibility.Collapsed);
            textBlock_selectItem.Visibility = !isEnable ? Visibility.Visible : Visibility.Collapsed;


            button_note_data_email_add.IsEnabled = isEnable;
            button_note_data_numberPhone_add.IsEnabled = isEnable;
            textBox_contact_data_address.IsEnabled = isEnable;
            textBox_contact_data_birth_date.IsEnabled = isEnable;
            textBox_contact_data_company.IsEnabled = isEnable;
            textBox_contact_data_email.IsEnabled = isEnable;
            textBox_contact_data_fname.IsEnabled = isEnable;
            textBox_contact_data_lname.IsEnabled = isEnable;
            textBox_contact_data_notes.IsEnabled = isEnable;
            textBox_contact_data_numberPhone.IsEnabled = isEnable;
            textBox_contact_data_pname.IsEnabled = isEnable;

            textBox_contact_data_address.Text = String.Empty;
            textBox_contact_data_birth_date.Text = String.Empty;
            textBox_contact_data_company.Text = String.Empty;
            textBox_contact_data_email.Text = String.Empty;
            textBox_contact_data_fname.Text = String.Empty;
            textBox_contact_data_lname.Text = String.Empty;
            textBox_contact_data_notes.Text = String.Empty;
            textBox_contact_data_numberPhone.Text = String.Empty;
            textBox_contact_data_pname.Text = String.Empty;
            // Only the working copies are cleared; the contact keeps its own lists, which
            // OpenContact copied out.
            numberPhones.Clear();
            emails.Clear();

            listBox_contact_email.Items.Refresh();
            listBox_contact_numberPhone.Items.Refresh();

            isClearFieldsNow = false;
        }
        /// <summary>
        /// Requires a non-null SelectContact. Null phone or email lists become empty lists, so add
        /// and remove can work on them.
        /// </summary>
        private void OpenContact()
        {
            isClearFieldsNow = true;

            textBox_contact_data_address.Text = SelectContact.Address;
            textBox_contact_data_birth_date.Text = SelectContact.BirthDate.ToString();
            textBox_contact_data_company.Text = SelectContact.Company;
            textBox_contact_data_fname.Text = SelectContact.FName;
            textBox_contact_data_lname.Text = SelectContact.LName;
            textBox_contact_data_pname.Text = SelectContact.PName;
            textBox_contact_data_notes.Text = SelectContact.Notes;
            numberPhones = SelectContact.NumberPhone?.ToList() ?? new List<string>();
            emails = SelectContact.Email?.ToList() ?? new List<string>();
            listBox_contact_numberPhone.ItemsSource = numberPhones;
            listBox_contact_email.ItemsSource = emails;
            
            isClearFieldsNow = false;
        }
        /// <summary>
        /// Copies every detail field and both working lists into SelectContact. This changes memory
        /// only; nothing reaches the server until SaveNote.
        /// </summary>
        private void SaveContact()
        {
            if (isClearFieldsNow)
                return;

            SelectContact.Address = textBox_contact_data_address.Text;
            // An unparsable birth date, such as "abc", leaves the previous BirthDate unchanged
            // instead of clearing it.
            if (DateTime.TryParse(textBox_contact_data_birth_date.Text, out DateTime birthDate))
                SelectContact.BirthDate = birthDate;
            SelectContact.Company = textBox_contact_data_company.Text;
            SelectContact.FName = textBox_contact_data_fname.Text;
            SelectContact.LName = textBox_contact_data_lname.Text;
            SelectContact.PName = textBox_contact_data_pname.Text;
            SelectContact.Notes = textBox_contact_data_notes.Text;
            SelectContact.NumberPhone = numberPhones.ToList();
            SelectContact.Email = emails.ToList();
            VisualItemInListBox();
        }
        /// <summary>
        /// The button's Tag carries the number. List.Remove drops only the first equal entry, so a
        /// duplicated number is removed one click at a time.
        /// </summary>
        private void Button_remove_list_numberPhone_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is string number)
                {
                    numberPhones.Remove(number);
                    listBox_contact_numberPhone.Items.Refresh();
                    SaveContact();
                }
            }
        }
        private void Button_remove_list_email_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is string email)
                {
                    emails.Remove(email);
                    listBox_contact_email.Items.Refresh();
                    SaveContact();
                }
            }
        }

        #endregion

        #region ==> Events ==>

        /// <summary>
        /// Shared TextChanged handler for the detail text boxes. Each keystroke is pushed into
        /// SelectContact unless the fields are being filled by code.
        /// </summary>
        private void textBox_contact_data_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isClearFieldsNow)
                return;
            SaveContact();
        }

        private void listBox_contact_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // SaveNote is started without await, so this handler returns before the upload and
            // reload finish.
            SaveNote();
        }

        /// <summary>
        /// The remove button follows the selection even during a list rebuild. The reopen logic
        /// below is skipped while isUpdateContactList is set.
        /// </summary>
        private void listBox_data_note_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            button_note_data_remove.IsEnabled = !(listBox_data_note.SelectedIndex == -1);

            if (isUpdateContactList)
                return;
            if (listBox_data_note.SelectedIndex == -1)
            {
                ClearFields(false);
                return;
            }

            // The fields are cleared and enabled first, then refilled from the contact at the
            // selected index.
            ClearFields(true);
            SelectContact = contactObjects[listBox_data_note.SelectedIndex];
            OpenContact();
        }
        #endregion


        /// <summary>
        /// Shows the overlay and spins SpinnerRotate from 0 to 360 degrees once per second,
        /// repeating until HideLoadingAnimation removes the animation by passing null.
        /// </summary>
        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;
            var rotateAnimation = new DoubleAnimation
            {
                From = 0,       // начальный угол
                To = 360,       // конечный угол
                Duration = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever
            };

            SpinnerRotate.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, rotateAnimation);
        }

        private void HideLoadingAnimation()
        {
            // Остановить анимацию
            SpinnerRotate.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);

            // Скрыть весь Overlay
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The dialog is modal, so the static ConfirmationWindow.Result is read only after it
        /// closes.
        /// </summary>
        private async void button_note_data_remove_Click(object sender, RoutedEventArgs e)
        {
            if (listBox_data_note.SelectedIndex == -1)
                return;

            
            ConfirmationWindow confirmationWindow = new ConfirmationWindow((string)TryFindResource("m_confirmation_remove_contact"), (string)TryFindResource("m_confirmation_button_remove"),
               (string)TryFindResource("m_confirmation_button_cancel"));
            confirmationWindow.ShowDialog();

            if (ConfirmationWindow.Result == ConfirmationWindow.EResult.Button_1)
            {
                // SelectContact still refers to the removed object, so VisualItemInListBox finds
                // no match and leaves the list unselected. SaveNote then uploads the shortened
                // list right away.
                contactObjects.RemoveAt(listBox_data_note.SelectedIndex);

                ClearFields(false);
                VisualItemInListBox();
                await SaveNote();
            }
        }

        /// <summary>
        /// Blank input is ignored. Otherwise the text is added exactly as typed and is left in the
        /// box, then SaveContact copies the list into the contact.
        /// </summary>
        private void button_note_data_numberPhone_add_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(textBox_contact_data_numberPhone.Text))
                return;

            numberPhones.Add(textBox_contact_data_numberPhone.Text);
            listBox_contact_numberPhone.Items.Refresh();
            SaveContact();
        }

        /// <summary>
        /// Same flow as the phone add: blank text is ignored, the typed email is appended as is,
        /// and SaveContact stores it on the selected contact.
        /// </summary>
        private void button_note_data_email_add_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(textBox_contact_data_email.Text))
                return;

            emails.Add(textBox_contact_data_email.Text);
            listBox_contact_email.Items.Refresh();
            SaveContact();
        }

        private async void button_note_data_save_Click(object sender, RoutedEventArgs e)
        {
            await SaveNote();
        }

        private async void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Reacts only when Control is the sole modifier, so Ctrl+Shift+S does not save.
            // Handled stops the key from being processed further.
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                await SaveNote();
            }
        }
    }
}
