/*
 * Lets the user pick or drop a file and uploads it to the server, reporting the new file's id
 * through the static FileId. On load it asks TariffModel whether the user may upload a file, and
 * if not, shows a message and closes. A dropped file (only the first one) or a file chosen in a
 * dialog goes to UploadFile. UploadFile reads the tariff's size limit in megabytes, rejects larger
 * files, converts the file content to a string and uploads it. A result of -1 shows an error; any
 * other result is stored in FileId and the window closes.
 */
using Microsoft.Win32;
using MyMemory.API;
using MyMemory.API.Models;
using MyMemory_win.NET.scr.utils;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MyMemory_win.scr.windows
{
    /// <summary>
    /// Логика взаимодействия для UploadFileWindow.xaml
    /// </summary>
    public partial class UploadFileWindow : Window
    {
        /// <summary>
        /// Reset to null in each constructor, so null after the window closes means nothing was
        /// uploaded.
        /// </summary>
        public static int? FileId;
        public UploadFileWindow()
        {
            InitializeComponent();
            UploadFileWindow.FileId = null;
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
            this.Close();
        }

        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;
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
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowLoadingAnimation();
            // If the action is not allowed, the message is shown and the window closes before any
            // file can be picked.
            if (!await TariffModel.CheckActionAllowedAsync(ApiClient.ThisUser.Id, TariffModel.Action.upload_file, ApiClient.Token, 1))
            {
                HideLoadingAnimation();
                new MessageWindow((string)this.TryFindResource("m_create_file_error")).ShowDialog();
                this.Close_Click(sender, e);
            }
            HideLoadingAnimation();
        }

        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            // Highlights the drop zone only when the drag carries files; the Copy effect gives the
            // copy cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                (sender as Border).Background = new SolidColorBrush(Colors.LightBlue);
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                (sender as Border).Background = (SolidColorBrush)this.TryFindResource("TopWindowBackground");
                e.Effects = DragDropEffects.None;
            }
        }

        private async void Border_Drop(object sender, DragEventArgs e)
        {
            (sender as Border).Background = (SolidColorBrush)this.TryFindResource("TopWindowBackground");
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // When several files are dropped, only the first one is uploaded.
                if (files.Length == 0) return;
                await UploadFile(files[0]);
            }
        }

        private async Task UploadFile(string path)
        {
            ShowLoadingAnimation();
            var tariff = await TariffModel.GetTariffByUserIdAsync(ApiClient.ThisUser.Id, ApiClient.Token);
            // A null tariff is treated as a connection error, and the upload stops.
            if (tariff == null)
            {
                HideLoadingAnimation();
                await ErrorConnectMessage.ShowErrorConnectMessage();
                return;
            }

            int maxFileSize = tariff.MaxFileSize;
            var file = new FileInfo(path);
            // The limit is converted from megabytes to bytes. For example, a limit of 10 gives
            // 10485760 bytes, so a 10485761-byte file is rejected.
            if(file.Length > maxFileSize * 1024*1024)
            {
                new MessageWindow((string)this.TryFindResource("m_create_file_error_size") + $" {maxFileSize} Mb").ShowDialog();
                HideLoadingAnimation();
                return;
            }


            string fileName = Path.GetFileName(path);
            // The whole file is read into one string before any network call is made.
            string content = FileModel.ConvertFileToString(path);
            int result = await FileModel.UploadFileAsync(ApiClient.ThisUser.Id, fileName, content, ApiClient.Token);
            HideLoadingAnimation();
            // -1 is the failure value from UploadFileAsync; any other value is taken as the new
            // file id.
            if (result == -1)
            {
                new MessageWindow((string)this.TryFindResource("m_upload_file_error")).ShowDialog();
                return;
            }
            UploadFileWindow.FileId = result;
            // Close_Click ignores its arguments, so passing nulls is enough to close the window.
            this.Close_Click(null, null);
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            // Cancelling the dialog returns without uploading.
            if (!(bool)openFileDialog.ShowDialog()) 
                return;
            await UploadFile(openFileDialog.FileName);
        }
    }
}
