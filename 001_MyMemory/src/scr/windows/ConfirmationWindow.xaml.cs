/*
 * Shows a confirmation dialog with a message and two button captions given to the constructor, and
 * records which button closed it. The choice lives in a static Result, so all instances share it.
 * Each constructor resets it to Cancel, a button click sets it before closing, and any other close
 * leaves Cancel, so it must be read after the window closes and before another instance is made.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MyMemory_win.scr.windows
{
    /// <summary>
    /// ConfirmationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        /// <summary>
        /// Static, so the value outlives the closed window.
        /// </summary>
        public static EResult Result { get; private set; }

        public enum EResult
        {
            Cancel,  //Windowで×ボタンなどで閉じられた場合。
            Button_1,
            Button_2
        }

        public ConfirmationWindow()
        {
            InitializeComponent();

            Result = EResult.Cancel;
        }

        public ConfirmationWindow(string Text, string TextButton_1, string TextButton_2)
        {
            InitializeComponent();

            Result = EResult.Cancel;

            textBlock.Text = Convert(Text);
            button_1.Content = Convert(TextButton_1);
            button_2.Content = Convert(TextButton_2);
        }

        string Convert(string str)
        {
            // Turns the two characters backslash and n into a real line break, so "Yes\nNo" typed
            // literally shows on two lines.
            return str.Replace("\\n", "\n");
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A button click has already stored its choice before calling Close, so only other
            // kinds of close reach the Cancel line.
            if (Result is EResult.Button_1) return;
            if (Result is EResult.Button_2) return;

            Result = EResult.Cancel;
        }

        private void button_2_Click(object sender, RoutedEventArgs e)
        {
            Result = EResult.Button_2;
            this.Close();
        }

        private void button_1_Click(object sender, RoutedEventArgs e)
        {
            Result = EResult.Button_1;
            this.Close();
        }
    }
}
