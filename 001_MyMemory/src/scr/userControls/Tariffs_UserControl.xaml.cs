/*
 * Shows the tariff list in a WPF list box. When the control loads, it shows a spinning overlay,
 * fetches all tariffs and turns each one into a row of display strings built from localized
 * resource labels. It then binds those rows to listBox_tariffs and hides the overlay. If the fetch
 * returns null, it is treated as a connection failure: the overlay is hidden first and then the
 * error message is awaited.
 */
using MyMemory.API.Models;
using MyMemory.API.Objects;
using MyMemory_win.NET.scr.utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MyMemory_win.scr.userControls
{
    public partial class Tariffs_UserControl : UserControl
    {
        private ContentControl Parent;

        public Tariffs_UserControl(ContentControl parent)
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

            List<TariffObject>? tariffs = await TariffModel.GetAllTariffsAsync();
            // The overlay is hidden before the error message is awaited, so the spinner does not
            // keep turning behind it. Returning here leaves whatever ItemsSource the list already
            // had.
            if (tariffs is null) { HideLoadingAnimation(); await ErrorConnectMessage.ShowErrorConnectMessage(); return; }

            List<TariffItem> items = new();
            foreach (TariffObject tariff in tariffs)
            {
                items.Add(new()
                {
                    Name = tariff.Name,
                    Description = tariff.Description,
                    Cost = $"{TryFindResource("m_cost")}: {tariff.Cost} {TryFindResource("m_rub")}",
                    FileMaxSize = $"{TryFindResource("m_fileMaxSize")}: {tariff.MaxFileSize} Mb",
                    FileCount = $"{TryFindResource("m_fileCount")}: {tariff.MaxFileCount}",
                    NoteCount = $"{TryFindResource("m_noteCount")}: {tariff.MaxNotesCount}",
                });
            }
            listBox_tariffs.ItemsSource = items;

            HideLoadingAnimation();
        }

        /// <summary>
        /// Holds only display-ready strings: the numeric tariff fields are already turned into
        /// labelled text by Load.
        /// </summary>
        public class TariffItem
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Cost { get; set; }
            public string FileMaxSize { get; set; }
            public string FileCount { get; set; }
            public string NoteCount { get; set; }
        }

        private void ShowLoadingAnimation()
        {
            LoadingOverlay.Visibility = Visibility.Visible;

            // One full turn per second, repeated until HideLoadingAnimation removes it.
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
            // Passing null to BeginAnimation removes the running animation from the angle
            // property, which stops the spinner before the overlay is collapsed.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
    }
}
