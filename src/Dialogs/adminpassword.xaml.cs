/*
 * Asks for an administrator password and closes with DialogResult true only when the entry passes
 * the format rules and PasswordDecode of it equals the saved administrator setting. The Save
 * button and the Enter key both run CheckPassword. CheckPassword first calls Verification, which
 * requires 8 to 16 letters or digits, and then makes the stored comparison. SetBorderBrush
 * switches the box's surrounding Border, the error button and the error message between the normal
 * look and the error look. The error button clears that look and the entry, and the Close button
 * or Escape closes the dialog without a result.
 */
using EvraDex.Extensions;
using EvraDex.Models;
using Xceed.Wpf.Toolkit.Primitives;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvraDex.Dialogs
{
    /// <summary>
    /// adminPassword.xaml 的互動邏輯
    /// </summary>
    public partial class AdminPassword : Window
    {
        public AdminPassword()
        {
            InitializeComponent();
            // Focus goes to the password box so the user can type as soon as the dialog opens.
            PasswordBox.Focus();
            // Only the top bar is wired for dragging, so pressing elsewhere in the window does not
            // move it.
            TopBar.MouseDown += pnMouseDown;
        }

        private void pnMouseDown(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is pressed, and the right-button check also
            // skips the drag while both buttons are held.
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// The casts expect the sender to sit in a DockPanel inside a Border, and any other nesting
        /// throws. Focus restores the white border but leaves the error button and message as they
        /// are.
        /// </summary>
        private void PasswordBox_Focus(object sender, RoutedEventArgs e)
        {
            ((Border)((DockPanel)((PasswordBox)sender).Parent).Parent).BorderBrush = Brushes.White;
        }

        private void PasswordBox_Changed(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>設定PasswordBox顯示的錯誤圖示</summary>
        /// <param name="sender">觸發者</param>
        /// <param name="isValid">true => normal,false => error</param>
        private void SetBorderBrush(PasswordBox sender, bool isValid = true)
        {
            // This uses the same PasswordBox → DockPanel → Border nesting, and the Border is what
            // carries the error colour.
            DependencyObject border = ((DockPanel)sender.Parent).Parent;
            if (isValid)
            {
                ((Border)border).BorderBrush = Brushes.White;
                PasswordErrorButton.Visibility = Visibility.Hidden;
                PasswordErrorMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                ((Border)border).BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFCE4949"));
                PasswordErrorButton.Visibility = Visibility.Visible;
                PasswordErrorMessage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns true when there is an error. An empty entry, a length outside 8 to 16, or a
        /// character that is neither a letter nor a digit counts as one. char.IsLetter also
        /// accepts non-Latin letters.
        /// </summary>
        private bool Verification()
        {
            bool isError = false;
            // Length is checked before characters, so a 20-character entry fails without a scan.
            // For example, "abc12345" passes, while "abc 1234" stops at the space.
            if (!string.IsNullOrEmpty(PasswordBox.Password))
            {
                if (PasswordBox.Password.Length < 8 || PasswordBox.Password.Length > 16)
                {
                    SetBorderBrush(PasswordBox, false);
                    isError = true;
                }
                else
                {
                    foreach (char c in PasswordBox.Password)
                    {
                        if (!char.IsDigit(c) && !char.IsLetter(c))
                        {
                            SetBorderBrush(PasswordBox, false);
                            isError = true;
                            break;
                        }
                    }
                    // The normal look comes back only when every character passed, which also
                    // clears an error left by an earlier attempt.
                    if (!isError)
                    {
                        SetBorderBrush(PasswordBox, true);
                    }
                }
            }
            else
            {
                isError = true;
                SetBorderBrush(PasswordBox, false);
            }
            return isError;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {

            CheckPassword();

        }

        private void CheckPassword()
        {
            try
            {
                // Only a well-formed entry reaches the stored comparison, because Verification has
                // already shown the error look for a malformed one.
                if (!Verification())
                {
                    // The typed text goes through PasswordDecode and must exactly equal the saved
                    // administrator setting. A mismatch shows the same error look as a format
                    // failure.
                    if (PasswordBox.Password.PasswordDecode() != Properties.Settings.Default.AdministratorSetting_PasswordBox)
                    {
                        this.SetBorderBrush(PasswordBox, false);
                    }
                    else
                    {
                        // Setting DialogResult works only on a window opened with ShowDialog and
                        // throws otherwise. The catch below absorbs that, and the window stays
                        // open.
                        Window.GetWindow(this).DialogResult = true;
                        Window.GetWindow(this).Close();

                    }
                }
            }
            catch(Exception)
            {
               
            }

        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same check as the Save button, and the return keeps it apart from the
            // Escape handling.
            if (e.Key == Key.Return)
            {
                CheckPassword();
                return;
            }

            // Escape and the Close button leave DialogResult unset, so ShowDialog reports false to
            // the caller.
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void PasswordErrorButton_Click(object sender, RoutedEventArgs e)
        {
            ((Border)((DockPanel)PasswordBox.Parent).Parent).BorderBrush = Brushes.White;
            PasswordErrorButton.Visibility = Visibility.Hidden;
            PasswordErrorMessage.Visibility = Visibility.Hidden;
            // Clearing the password lets the user start over after dismissing the error.
            PasswordBox.Password = "";
        }
    }
}
