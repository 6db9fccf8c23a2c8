using EvraDex.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvraDex
{
    /// <summary>
    /// Asked at startup when an open password is stored. App.OnStartup keeps the main window
    /// hidden until the entry matches; any other way out of this window ends the application.
    /// </summary>
    public partial class StartPassword : Window
    {
        public StartPassword()
        {
            InitializeComponent();
            PasswordBox.Focus();
            TopBar.MouseDown += PnMouseDown;
        }

        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                this.DragMove();
            }
        }

        /// <summary>true => normal, false => error (red border, ✕ button and message)</summary>
        private void SetBorderBrush(bool isValid)
        {
            // The layout is Border > DockPanel > PasswordBox, as in AdminPassword.
            var border = (Border)((DockPanel)PasswordBox.Parent).Parent;
            border.BorderBrush = isValid ? Brushes.White : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCE4949"));
            PasswordErrorButton.Visibility = isValid ? Visibility.Hidden : Visibility.Visible;
            PasswordErrorMessage.Visibility = isValid ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Same entry rules as AdminPassword: 8 to 16 characters, letters and digits only. An
        /// invalid entry and a wrong one show the same error state.
        /// </summary>
        private void CheckPassword()
        {
            string password = PasswordBox.Password;
            bool valid = password.Length >= 8 && password.Length <= 16 && password.All(c => char.IsDigit(c) || char.IsLetter(c));
            if (!valid || password.PasswordDecode() != Properties.Settings.Default.OpenPasswordSetting_PasswordBox)
            {
                SetBorderBrush(false);
                return;
            }

            App.Current.IsPassword = true;
            App.Current.MainWindow.Show();
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            CheckPassword();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The hidden main window would keep the application running, so leaving without a match
        /// shuts it down.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (!App.Current.IsPassword)
            {
                Application.Current.Shutdown();
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits the same way as OK, and Escape cancels.
            if (e.Key == Key.Return)
            {
                CheckPassword();
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void PasswordErrorButton_Click(object sender, RoutedEventArgs e)
        {
            // Dismissing the error also clears the entry so the user starts over.
            SetBorderBrush(true);
            PasswordBox.Password = "";
        }
    }
}
