/*
 * Shows the current app version, checks for a newer release, and can download and start its
 * installer. On load it writes the current version and then runs CheckUpdate. CheckUpdate asks
 * UpdateApp_Util whether an update exists and, unless the answer is null, fetches the latest
 * update's details. FillFields then shows the status text in red or green, enables or disables the
 * update button, and fills in the version, platform, importance, description and release date,
 * using dashes when there are no details. The update button fetches the latest update again,
 * downloads its installer into an updates folder under the roaming application data folder, and
 * runs it.
 */
using MyMemory.API;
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
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Points to the most recently constructed window; it is never cleared here.
        /// </summary>
        public static UpdateWindow? Instance { get; private set; }
        public UpdateWindow()
        {
            InitializeComponent();
            UpdateWindow.Instance = this;
        }

        private async Task Load()
        {
            textBlock_thisVersion.Text = (string)this.TryFindResource("m_this_version") + ": " + UpdateApp_Util.GetApplicationVersion();
            await CheckUpdate();
        }
        /// <summary>
        /// The spinner is shown around each awaited call separately, not across the whole check.
        /// </summary>
        private async Task CheckUpdate()
        {
            ShowLoadingAnimation();
            bool? check = await UpdateApp_Util.CheckUpdateAsync();
            HideLoadingAnimation();
            // A null answer shows the up-to-date message with the update button disabled, and no
            // update details are fetched.
            if (check == null)
            {
                FillFields(null, false);
                return;
            }
            ShowLoadingAnimation();
            var update = await UpdateApp_Util.GetLatestUpdateAsync();
            HideLoadingAnimation();
            // check is known to be non-null here, so the cast cannot fail.
            FillFields(update, (bool)check);
        }

        private void FillFields(MyMemory.API.Objects.Installer.UpdateObject? update, bool check)
        {
            // The status text and button depend only on check, while the detail fields depend only
            // on update. So check true with a null update shows the update-available message with
            // dashes.
            if (check)
            {
                this.textBlock_message.Text = (string)this.TryFindResource("m_AnUpdateIsAvailable");
                this.textBlock_message.Foreground = new SolidColorBrush(Colors.Red);
                this.button_update.IsEnabled = true;
            }
            else
            {
                this.textBlock_message.Text = (string)this.TryFindResource("m_YouHaveUpToDateVersion");
                this.textBlock_message.Foreground = new SolidColorBrush(Colors.Green);
                this.button_update.IsEnabled = false;
            }

            if (update == null)
            {
                this.textBlock_newVersion.Text = (string)this.TryFindResource("m_new_version") + ": -";
                this.textBlock_platform.Text =(string)this.TryFindResource("m_platform") + ": -";
                this.textBlock_platform.Text = (string)this.TryFindResource("m_platform") + ": Windows";
                this.textBlock_importance.Text = (string)this.TryFindResource("m_importance") + ": -";
                this.textBlock_description.Text = "-";
                this.textBlock_dateRelease.Text = (string)this.TryFindResource("m_dateRelease") + ": -";
            }
            else
            {
                this.textBlock_newVersion.Text = (string)this.TryFindResource("m_new_version") + ": " + update.Version;
                this.textBlock_platform.Text = (string)this.TryFindResource("m_platform") + ": " + update.Platform;
                // Both labels come from window resources, so the text follows the loaded language.
                string critically = update.IsCritical ? (string)this.TryFindResource("m_crucially") : (string)this.TryFindResource("m_notCrucially");
                this.textBlock_importance.Text = (string)this.TryFindResource("m_importance") + ": " + critically;
                this.textBlock_description.Text = update.Description ?? "";
                // The "d" format is the current culture's short date pattern.
                this.textBlock_dateRelease.Text = (string)this.TryFindResource("m_dateRelease") + ": " + update.ReleaseDate.ToString("d");
            }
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

        private async void Window_Loaded(object sender, RoutedEventArgs e) => await Load();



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

        /// <summary>
        /// Re-runs only the check; the current-version line written by Load is not refreshed.
        /// </summary>
        private async void button_checkUpdate_Click(object sender, RoutedEventArgs e) => await CheckUpdate();

        private async void button_update_Click(object sender, RoutedEventArgs e)
        {
            ShowLoadingAnimation();
            var update = await UpdateApp_Util.GetLatestUpdateAsync();
            // A null result means no update details were returned, so there is nothing to
            // download.
            if(update == null)
            {
                HideLoadingAnimation();
                new MessageWindow((string)this.TryFindResource("m_updateError_4")).ShowDialog();
                return;
            }
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MyMemory", "updates");
            Directory.CreateDirectory(folder);

            string? download = await UpdateApp_Util.DownloadInstallerAsync(update, folder);
            // A null or empty path is treated as a failed download.
            if (string.IsNullOrEmpty(download))
            {
                HideLoadingAnimation();
                new MessageWindow((string)this.TryFindResource("m_updateError_5")).ShowDialog();
                return;
            }
            // The message dialog is modal, so the installer starts only after the user dismisses
            // it.
            new MessageWindow((string)this.TryFindResource("m_updateError_6")).ShowDialog();
            UpdateApp_Util.RunInstaller(download);
        }
    }
}
