/*
 * Shows one option, whether the login is remembered, drawn as an image-based checkbox. Load reads
 * the stored IsUserEmailAuth setting into the checkbox and picks the matching image; the checkbox
 * handler writes a change back to the settings and saves it. The loading overlay wraps Load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System;

namespace MyMemory_win.scr.userControls
{
    public partial class Settings_UserControl
    {
        private ContentControl Parent;

        public Settings_UserControl(ContentControl parent)
        {
            InitializeComponent();
            Parent = parent;
        }
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await Load();            
        }
        private async Task Load()
        {
            ShowLoadingAnimation();

            // The checkbox starts from the stored setting, and the image below is chosen to match
            // it.
            checkBox_saveLogin.IsChecked = NET.Properties.Settings.Default.IsUserEmailAuth;
            if(checkBox_saveLogin.IsChecked == true)
            {
                // Pack URIs load an image built into the application; the _act image marks the
                // checked state.
                var image = new BitmapImage(new Uri("pack://application:,,,/resources/image/checkBox_act.png"));
                image_checkBox_saveLogin.Source = image;
            }
            else
            {
                var image = new BitmapImage(new Uri("pack://application:,,,/resources/image/checkBox.png"));
                image_checkBox_saveLogin.Source = image;
            }

            HideLoadingAnimation();
        }
        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;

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
            // Passing null stops the spinner's rotation before the overlay is collapsed.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Reads IsChecked instead of assuming it is true, so it sets the image and setting for
        /// either state; Save writes the value so it is still there on the next start.
        /// </summary>
        private void checkBox_saveLogin_Checked(object sender, RoutedEventArgs e)
        {
            if (checkBox_saveLogin.IsChecked == true)
            {
                var image = new BitmapImage(new Uri("pack://application:,,,/resources/image/checkBox_act.png"));
                image_checkBox_saveLogin.Source = image;
                NET.Properties.Settings.Default.IsUserEmailAuth = true;
                NET.Properties.Settings.Default.Save();
            }
            else
            {
                var image = new BitmapImage(new Uri("pack://application:,,,/resources/image/checkBox.png"));
                image_checkBox_saveLogin.Source = image;
                NET.Properties.Settings.Default.IsUserEmailAuth = false;
                NET.Properties.Settings.Default.Save();
            }
        }
    }
}
