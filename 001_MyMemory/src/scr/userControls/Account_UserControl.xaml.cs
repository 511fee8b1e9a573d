/*
 * Builds the signed-in user's account page. On load it shows a spinner and fetches the user, the
 * tariff, the files, the notes and the tariff finish date from the API one after another. It then
 * fills text blocks and progress bars with usage against the tariff limits and binds a list of
 * file rows. A null result or an exception shows a connection error and ends loading, and the
 * spinner is hidden in every case. Deleting a file asks for confirmation, calls the API and then
 * reruns the whole load.
 */
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory_win.NET.scr.utils;
using MyMemory_win.scr.windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MyMemory_win.scr.userControls
{
    public partial class Account_UserControl : UserControl
    {
        /// <summary>
        /// Kept from the constructor only so it can be handed on to the tariffs page.
        /// </summary>
        private ContentControl Parent;
        /// <summary>
        /// Null until Load succeeds, and replaced on every reload.
        /// </summary>
        private TariffObject Tariff;
        /// <summary>
        /// Backing list for the file list box, rebuilt on every Load.
        /// </summary>
        private List<FileItem> _files = new();

        public Account_UserControl(ContentControl parent)
        {
            InitializeComponent();
            Parent = parent;
        }


        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded each time the control enters the visual tree, so the data is
            // fetched again then.
            await Load();
        }

        private async Task Load()
        {
            ShowLoadingAnimation();

            try
            {
                // Refreshes the cached user from the server. The later requests use its Id and the
                // labels show its current values.
                UserObject? user = await UserModel.GetUserByIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
                // The early return still runs the finally block, so the spinner is hidden.
                if (user is null) { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }

                ApiClient.ThisUser = user;

                Tariff = await TariffModel.GetTariffByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
                if (Tariff is null) { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }

                List<FileObject>? files = await FileModel.GetFilesByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
                if (files is null) { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }
                int countFiles = files.Count;

                List<NoteObject>? notes = await NoteModel.GetNotesByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
                if (notes is null) { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }
                int countNotes = notes.Count;

                // Not checked for null, because a missing date is a normal case handled below.
                DateTime? finishDate = await TariffModel.GetTariffFinishDateAsync(ApiClient.Token);


                textBlock_name.Text = ApiClient.ThisUser.Name ?? "";
                textBlock_email.Text = ApiClient.ThisUser.Email ?? "";
                textBlock_phoneNumber.Text = ApiClient.ThisUser.NumberPhone ?? "";
                textBlock_regDate.Text = $"{TryFindResource("m_RegistrationDate")}: {ApiClient.ThisUser.RegistrationDate}";

                textBlock_tariff.Text = TryFindResource("m_YouTariff") + ": " + Tariff.Name;
                textBlock_tariff_cost.Text = $"{TryFindResource("m_cost")}: {Tariff.Cost} {TryFindResource("m_rub")}";
                // A free tariff (cost 0) hides the cost line.
                textBlock_tariff_cost.Visibility = Tariff.Cost == 0 ? Visibility.Hidden : Visibility.Visible;

                // The "d" format gives a short date in the current culture. The "0" text only
                // appears while the line is hidden.
                string date = finishDate is null ? "0" : ((DateTime)finishDate).ToString("d");

                textBlock_tariff_dateFinish.Text = TryFindResource("m_date_finishedTariff") + ": " + date;
                // Shown only for a paid tariff with a known finish date.
                textBlock_tariff_dateFinish.Visibility = finishDate is null || Tariff.Cost == 0 ? Visibility.Hidden : Visibility.Visible;

                textBlock_tariff_file_size.Text = $"{TryFindResource("m_fileMaxSize")}: {Tariff.MaxFileSize} Mb";

                textBlock_tariff_count_file.Text = $"{TryFindResource("m_fileCount")}: {countFiles}";
                textBlock_tariff_count_note.Text = $"{TryFindResource("m_noteCount")}: {countNotes}";

                textBlock_tariff_limit_file.Text = $"Max: {Tariff.MaxFileCount}";
                textBlock_tariff_limit_note.Text = $"Max: {Tariff.MaxNotesCount}";

                // The limit becomes the bar's maximum. For example, 3 files against MaxFileCount
                // 10 fills the bar to 30%.
                progressBar_tariff_count_file.Maximum = Tariff.MaxFileCount;
                progressBar_tariff_count_file.Value = countFiles;

                progressBar_tariff_count_note.Maximum = Tariff.MaxNotesCount;
                progressBar_tariff_count_note.Value = countNotes;

                // Cleared first, so a user with no files ends up bound to an empty list.
                _files.Clear();
                if (files.Count != 0)
                {
                    List<int> fileIds = new();
                    foreach (FileObject file in files) { fileIds.Add(file.Id); }

                    // One batched request returns the note names keyed by file Id.
                    Dictionary<int, string>? recordNames = await FileModel.GetNoteNamesByFileIdsAsync(fileIds, ApiClient.Token);
                    if (recordNames is null) { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }


                    // A new instance means ItemsSource below gets a different reference than on
                    // the previous load.
                    _files = new();
                    foreach (FileObject file in files)
                    {
                        try
                        {
                            // GetValueOrDefault gives null for a file without an entry, so the
                            // label ends after the colon. Any file whose row throws is skipped by
                            // the empty catch.
                            _files.Add(new()
                            {
                                Id = file.Id,
                                FileName = file.Name,
                                DateModified = $"{file.DateEdit:g}",
                                RecordName = TryFindResource("m_note") + ": " + recordNames.GetValueOrDefault(file.Id),
                            });
                        }
                        catch { }
                    }
                }
                listBox_files.ItemsSource = _files;
            }
            catch { await ErrorConnectMessage.ShowErrorConnectMessage(); return; }
            finally { HideLoadingAnimation(); }
        }

        private async void DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            // Clicks whose CommandParameter isn't a FileItem are ignored.
            if (sender is Button btn && btn.CommandParameter is FileItem item)
            {
                ConfirmationWindow confirm = new(
                    TryFindResource("m_confirmation_remove_file") as string,
                    TryFindResource("m_confirmation_button_remove") as string,
                    TryFindResource("m_confirmation_button_cancel") as string);

                confirm.ShowDialog();
                // The answer is read from the static Result after the modal dialog closes.
                // Button_1 is the first button text passed, the remove label.
                if (ConfirmationWindow.Result == ConfirmationWindow.EResult.Button_1)
                {
                    await FileModel.DeleteFileAsync(item.Id, ApiClient.ThisUser.Id, ApiClient.Token);
                    // Reloading makes the list, counters and bars show what the server now holds.
                    await Load();
                }
            }
        }

        /// <summary>
        /// One row of the file list, built in Load from a FileObject plus its note name.
        /// </summary>
        public class FileItem : INotifyPropertyChanged
        {
            public int Id { get; set; }
            public string FileName { get; set; }
            public string RecordName { get; set; }
            public string DateModified { get; set; }

            public event PropertyChangedEventHandler? PropertyChanged;
            protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;

            // One full turn per second, repeated until HideLoadingAnimation stops it.
            DoubleAnimation spin = new()
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever,
            };

            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, spin);
        }

        private void HideLoadingAnimation()
        {
            // Passing null removes the running animation from the Angle property.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }

        private async void button_view_tarifs_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the main window content with the tariffs page and passes on the stored
            // parent.
            await MainWindow.Instance.SetContentControl(new Tariffs_UserControl(Parent), true);
        }
    }
}
