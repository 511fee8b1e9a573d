/*
 * Shows a message in a draggable dialog: the constructor puts the given text into the text block,
 * and the close button shuts the window.
 */
using System.Windows;
using System.Windows.Input;

namespace MyMemory_win.scr.windows
{
    /// <summary>
    /// Логика взаимодействия для MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow(string Text)
        {

            InitializeComponent();
            this.textBlock_error.Text = Convert(Text);
        }

        private string Convert(string str)
        {
            // Turns each literal backslash-n pair into a real line break, so a stored "a\nb" shows
            // on two lines.
            return str.Replace("\\n", "\n");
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
    }
}
