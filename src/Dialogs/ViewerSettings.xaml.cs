/*
 * Code-behind for a borderless settings window with three tabs: an open password, an administrator
 * password and a system option. Save_Click uses Tab.SelectedIndex to pick a save method (0
 * administrator, 1 open password, 2 system), and each returns true on error. Only when that method
 * reports no error are the Properties.Settings.Default values persisted and the window closed.
 * Each password tab has old, new and confirmation boxes, checked by three shared verification
 * methods that return an error flag and paint the box through SetBorderBrush. Focus and LostFocus
 * handlers re-run those checks on the current tab, and selecting either password tab clears the
 * other tab's boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static EvraDex.Extensions.ReactiveExtensions;

namespace EvraDex.Dialogs
{
    public partial class ViewerSettings : Window
    {
        /// <summary>
        /// Set only when an old password is wrong. Save_Click clears it before each save and shows
        /// it in preference to the generic messages.
        /// </summary>
        private string error_message = string.Empty;
        public ViewerSettings()
        {
            InitializeComponent();
            Init();
            // Lets the window be dragged by its top bar.
            TopBar.MouseDown += new MouseButtonEventHandler(PnMouseDown);
        }
        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so dragging starts only on a plain
            // left press.
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                DragMove();
            }
        }
        public void Init()
        {
            // Both password initialisers call Focus, so the administrator one runs second and
            // makes the last focus request.
            InitOpenPasswordSettings();
            InitAdministratorSettings();
            InitSystemSettings();
        }
        private void InitOpenPasswordSettings()
        {
            // While SelectedIndex is -1, Save_Click matches no case and reports an error.
            Tab.SelectedIndex = -1;
            // With no stored open password there is no old password to check, so the old-password
            // box is disabled and input starts at the new-password box.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.OpenPasswordSetting_PasswordBox))
            {
                PasswordBox1.IsEnabled = true;
                PasswordBox1.Focus();
            }
            else
            {
                PasswordBox1.IsEnabled = false;
                PasswordBox2.Focus();
            }
        }
        private void InitAdministratorSettings()
        {
            // Same rule for the administrator tab: box 4 holds the old password, box 5 the new
            // one.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.AdministratorSetting_PasswordBox))
            {
                PasswordBox4.IsEnabled = true;
                PasswordBox4.Focus();
            }
            else
            {
                PasswordBox4.IsEnabled = false;
                PasswordBox5.Focus();
            }
        }
        private void InitSystemSettings()
        {
            // Shows the stored system value as the combo box's selection.
            SystemSettings_ComboBoxItem1.SelectedValue = Properties.Settings.Default.SystemSetting_ComboBoxItem1;
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Starts true, so an index outside 0 to 2 counts as an error and nothing is saved.
            bool hasError = true;
            error_message = string.Empty;
            try
            {
                switch (Tab.SelectedIndex)
                {
                    case 1:
                        hasError = SaveOpenPasswordSettings();
                        break;
                    case 0:
                        hasError = SaveAdministratorSettings();
                        break;
                    case 2:
                        hasError = SaveSystemSettings();
                        break;
                }
                if (hasError)
                {
                    if (!string.IsNullOrEmpty(error_message))
                    {
                        MessageBox.Show(error_message);
                    }
                    else if ((PasswordBox3Verification(PasswordBox3, PasswordBox2) || PasswordBox3Verification(PasswordBox6, PasswordBox5)))
                    {
                        // Reached when no old-password message was set. A confirmation mismatch on
                        // either tab takes priority over the generic field alarm.
                        MessageBox.Show(FindResource("PasswordDiffError")?.ToString());
                    }
                    else
                    {
                        MessageBox.Show(FindResource("AlarmCheckField")?.ToString());
                    }
                    return;
                }

                // The save methods change only the in-memory settings; they are written here,
                // after the chosen tab passed its checks.
                Properties.Settings.Default.Save();
                MessageBox.Show(Properties.Resources.Success);
                Close();
            }
            catch (Exception ex)
            {
                // Any exception, such as int.Parse failing in SaveSystemSettings, is only written
                // to the console. The window stays open and Save is not called.
                Console.WriteLine(ex.Message);
            }
        }
        private bool SaveOpenPasswordSettings()
        {
            bool hasError = false;
            // All three checks run before branching, so each box's border shows its own state.
            // Focus then goes to the first failing box, in old, new, confirm order.
            bool oldPasswordWrong = PasswordBox1Verification(PasswordBox1,0);
            bool newPasswordInvalid = PasswordBox2Verification(PasswordBox2);
            bool confirmationDiffers = PasswordBox3Verification(PasswordBox3, PasswordBox2);
            if (oldPasswordWrong | newPasswordInvalid | confirmationDiffers)
            {
                if (oldPasswordWrong)
                {
                    PasswordBox1.Focus();
                    // Only the old-password failure gets a specific message; the others fall
                    // through to Save_Click's generic messages.
                    error_message = FindResource("OldPasswordIncorrect")?.ToString();
                }
                else if (newPasswordInvalid)
                {
                    PasswordBox2.Focus();
                }
                else
                {
                    PasswordBox3.Focus();
                }
                hasError = true;
            }
            else
            {
                // Stores the PasswordDecode form of the new password, which is the form
                // PasswordBox1Verification later compares the old entry against.
                Properties.Settings.Default.OpenPasswordSetting_PasswordBox = PasswordBox2.Password.PasswordDecode();
                // Clears all three boxes after a successful change so the entries are not left in
                // the form.
                PasswordBox1.Password = null;
                PasswordBox2.Password = null;
                PasswordBox3.Password = null;
            }
            return hasError;
        }
        private bool SaveAdministratorSettings()
        {
            bool hasError = false;
            // A tabIndex other than 0 makes PasswordBox1Verification compare against the
            // administrator password.
            bool oldPasswordWrong = PasswordBox1Verification(PasswordBox4, 1);
            bool newPasswordInvalid = PasswordBox2Verification(PasswordBox5);
            bool confirmationDiffers = PasswordBox3Verification(PasswordBox6, PasswordBox5);
            if ((oldPasswordWrong | newPasswordInvalid | confirmationDiffers))
            {
                if (oldPasswordWrong)
                {
                    PasswordBox4.Focus();
                    error_message = FindResource("OldPasswordIncorrect")?.ToString();
                }
                else if (newPasswordInvalid)
                {
                    PasswordBox5.Focus();
                }
                else
                {
                    PasswordBox6.Focus();
                }
                hasError = true;
            }
            else
            {
                Properties.Settings.Default.AdministratorSetting_PasswordBox = PasswordBox5.Password.PasswordDecode();
                PasswordBox4.Password = null;
                PasswordBox5.Password = null;
                PasswordBox6.Password = null;
            }
            return hasError;
        }
        private bool SaveSystemSettings()
        {
            // Throws if nothing is selected or the value is not an integer; Save_Click catches the
            // exception.
            Properties.Settings.Default.SystemSetting_ComboBoxItem1 = int.Parse(SystemSettings_ComboBoxItem1.SelectedValue.ToString());
            return false;
        }
        private void PasswordBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ignores which box lost focus and checks the old-password box of the current tab.
            switch (Tab.SelectedIndex)
            {
                case 0:
                    PasswordBox1Verification(PasswordBox4, 1);
                    break;
                case 1:
                    PasswordBox1Verification(PasswordBox1, 0);
                    break;
            }
        }
        /// <summary>
        /// Returns true when a password is stored and the entry is empty or its PasswordDecode form
        /// differs. Only a wrong non-empty entry turns the border red; an empty entry fails without
        /// marking. With nothing stored the check always passes.
        /// </summary>
        private bool PasswordBox1Verification(PasswordBox box, int tabIndex)
        {
            bool hasError = false;
            // Resets the box first, so a corrected entry clears an earlier error.
            SetBorderBrush(box);
            // tabIndex 0 selects the open password; any other value selects the administrator
            // password.
            string storedPassword = ((tabIndex == 0) ? Properties.Settings.Default.OpenPasswordSetting_PasswordBox : Properties.Settings.Default.AdministratorSetting_PasswordBox);
            if (!string.IsNullOrEmpty(box.Password) && !string.IsNullOrEmpty(storedPassword) && box.Password.PasswordDecode() != storedPassword)
            {
                hasError = true;
                SetBorderBrush(box, false);
            }
            if (string.IsNullOrEmpty(box.Password) && !string.IsNullOrEmpty(storedPassword))
            {
                hasError = true;
            }
            return hasError;
        }
        private void PasswordBox2_LostFocus(object sender, RoutedEventArgs e)
        {
            switch (Tab.SelectedIndex)
            {
                case 0:
                    PasswordBox2Verification(PasswordBox5);
                    break;
                case 1:
                    PasswordBox2Verification(PasswordBox2);
                    break;
            }
        }
        private bool PasswordBox2Verification(PasswordBox box)
        {
            bool hasError = false;
            SetBorderBrush(box);
            // An empty new password passes this check. Otherwise it must be 8 to 16 characters,
            // all letters or digits. For example, "abc123" fails on length and "abcd-1234" fails
            // on the '-'. char.IsLetter also accepts non-ASCII letters.
            if (!string.IsNullOrEmpty(box.Password))
            {
                if (box.Password.Length < 8 || box.Password.Length > 16)
                {
                    hasError = true;
                    SetBorderBrush(box, false);
                }
                else
                {
                    foreach (char c in box.Password)
                    {
                        if (!char.IsDigit(c) && !char.IsLetter(c))
                        {
                            hasError = true;
                            SetBorderBrush(box, false);
                            break;
                        }
                    }
                }
            }
            return hasError;
        }
        private void PasswordBox3_LostFocus(object sender, RoutedEventArgs e)
        {
            switch (Tab.SelectedIndex)
            {
                case 0:
                    PasswordBox3Verification(PasswordBox6, PasswordBox5);
                    break;
                case 1:
                    PasswordBox3Verification(PasswordBox3, PasswordBox2);
                    break;
            }
        }
        /// <summary>
        /// Here box is the confirmation and box1 the new password. If both are filled and differ,
        /// it returns an error and marks the box red. Otherwise the border is reset, but an error
        /// is still returned when exactly one is empty, e.g. new "abcd1234" with an empty
        /// confirmation.
        /// </summary>
        private bool PasswordBox3Verification(PasswordBox box, PasswordBox box1)
        {
            bool hasError = false;
            if (!string.IsNullOrEmpty(box1.Password) && !string.IsNullOrEmpty(box.Password) && box1.Password != box.Password)
            {
                hasError = true;
                SetBorderBrush(box, false);
            }
            else
            {
                if (box.Password != box1.Password)
                {
                    hasError = true;
                }
                SetBorderBrush(box);
            }
            return hasError;
        }
        private void PasswordBox_Focus(object sender, RoutedEventArgs e)
        {
            // Entering one box re-validates the other two boxes of the current tab. The LostFocus
            // handlers go by Tab.SelectedIndex, not by the sender.
            switch (((PasswordBox)sender).Name)
            {
                case "PasswordBox1":
                case "PasswordBox4":
                    PasswordBox2_LostFocus(sender, e);
                    PasswordBox3_LostFocus(sender, e);
                    break;
                case "PasswordBox2":
                case "PasswordBox5":
                    PasswordBox1_LostFocus(sender, e);
                    PasswordBox3_LostFocus(sender, e);
                    break;
                case "PasswordBox3":
                case "PasswordBox6":
                    PasswordBox1_LostFocus(sender, e);
                    PasswordBox2_LostFocus(sender, e);
                    break;
            }
            ((Border)((DockPanel)((PasswordBox)sender).Parent).Parent).BorderBrush = Brushes.White;
        }
        private void PasswordBox_Changed(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            switch (box.Name)
            {
                case "PasswordBox2":
                    // The confirmation box is enabled only while the new password is non-empty.
                    PasswordBox3.IsEnabled = !string.IsNullOrEmpty(box.Password);
                    break;
                case "PasswordBox5":
                    PasswordBox6.IsEnabled = !string.IsNullOrEmpty(box.Password);
                    break;
            }
        }
        /// <summary>
        /// Marks the box as normal (isValid true) or in error. Its button and message share the
        /// box's number, so PasswordBox4 pairs with PasswordErrorButton4 and PasswordErrorMessage4.
        /// </summary>
        private void SetBorderBrush(PasswordBox sender, bool isValid = true)
        {
            // Expects each box to sit in a DockPanel whose parent is a Border; any other layout
            // makes these casts throw.
            DependencyObject border = ((DockPanel)sender.Parent).Parent;
            // Relies on the name starting with "PasswordBox"; for PasswordBox4 the number is "4".
            string number = sender.Name.Substring("PasswordBox".Length);
            Button errorButton = (Button)FindName("PasswordErrorButton" + number);
            Label errorMessage = (Label)FindName("PasswordErrorMessage" + number);
            if (isValid)
            {
                ((Border)border).BorderBrush = Brushes.White;
                errorButton.Visibility = Visibility.Hidden;
                errorMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                ((Border)border).BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCE4949"));
                errorButton.Visibility = Visibility.Visible;
                errorMessage.Visibility = Visibility.Visible;
            }
        }
        private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting one password tab clears and resets the other tab's boxes so entries don't
            // carry over. Index 0 clears the open-password boxes, index 1 the administrator boxes,
            // and index 2 leaves both.
            switch (((TabControl)sender).SelectedIndex)
            {
                case 0:
                    PasswordBox1.Password = null;
                    SetBorderBrush(PasswordBox1);
                    PasswordBox2.Password = null;
                    SetBorderBrush(PasswordBox2);
                    PasswordBox3.Password = null;
                    SetBorderBrush(PasswordBox3);
                    ((Border)((DockPanel)(PasswordBox1.IsFocused ? PasswordBox1 : PasswordBox2).Parent).Parent).BorderBrush = Brushes.White;
                    break;
                case 1:
                    PasswordBox4.Password = null;
                    SetBorderBrush(PasswordBox4);
                    PasswordBox5.Password = null;
                    SetBorderBrush(PasswordBox5);
                    PasswordBox6.Password = null;
                    SetBorderBrush(PasswordBox6);
                    break;
            }
        }
    }
}
