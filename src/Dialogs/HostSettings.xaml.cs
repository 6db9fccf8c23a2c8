/*
 * Edits two settings files in a chosen folder through this window: SETUP.ini, made of key=value
 * lines, and TIMESET.ini, which holds a single date-time line. The constructor stores the folder,
 * and Init then fills the controls. Each file is read when it exists; otherwise the controls fall
 * back to Properties.Settings.Default. InitTextSettings parses SETUP.ini into setup_value and maps
 * each key to a checkbox, combo box, radio button or text box. SaveTextSettings maps the controls
 * back and rewrites the whole file in a fixed key order. Save_Click picks which file to write from
 * the selected tab, and the remaining handlers restrict what can be typed or pasted into the
 * numeric and ID fields.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvraDex.Dialogs
{
    /// <summary>
    /// HostSettings.xaml 的互動邏輯
    /// </summary>
    public partial class HostSettings : Window
    {
        /// <summary>
        /// Key-to-value pairs from SETUP.ini, filled once by InitTextSettings and only read while
        /// the controls are set up; saving reads the controls, not this dictionary.
        /// </summary>
        Dictionary<string, string> setup_value = new Dictionary<string, string>();

        /// <summary>
        /// Folder that holds SETUP.ini and TIMESET.ini; each file path is built by appending
        /// "/SETUP.ini" or "/TIMESET.ini" to it.
        /// </summary>
        private string _directory_path;
        private const int TOTAL_SETUP_ROWS = 12;
        /// <summary>
        /// InitializeComponent must run first so the controls exist. The folder must be stored
        /// before Init runs, because both loaders build their file paths from it.
        /// </summary>
        public HostSettings(string directory_path)
        {

            InitializeComponent();
            this._directory_path = directory_path;
            Init();
        }

        /// <summary>
        /// Lets the window be dragged by its top bar. DragMove throws unless the left button is
        /// down, so the check guards it, and a held right button prevents the drag.
        /// </summary>
        private void PnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Loads the text-setting and date-time controls, then wires the drag handler and cancels
        /// paste on the three typed fields. Pasted text does not pass through the PreviewTextInput
        /// filters below, so without this it could bring in non-digits or out-of-range numbers.
        /// </summary>
        public void Init()
        {
            InitTextSettings();
            InitDateTimeSettings();
            TopBar.MouseDown += new MouseButtonEventHandler(PnMouseDown);
            DataObject.AddPastingHandler(TextSetting_ComboBoxItem5, OnPaste);
            DataObject.AddPastingHandler(OperationSetting_TextBox1, OnPaste);
            DataObject.AddPastingHandler(OperationSetting_TextBox2, OnPaste);
        }

        /// <summary>
        /// Cancels every paste into the fields registered in Init, whatever the pasted content.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }

        /// <summary>
        /// Fills the controls from SETUP.ini when it exists, else from saved application settings.
        /// A limit counts as enabled only if its key is present, non-empty and not the all-zero off
        /// marker ("000" for three-digit limits, "0000" for four-digit ones). An enabled limit
        /// ticks its checkbox and selects the parsed value.
        /// </summary>
        private void InitTextSettings()
        {
            if (File.Exists(this._directory_path + "/SETUP.ini"))
            {
                String line;
                using (StreamReader reader = new StreamReader(this._directory_path + "/SETUP.ini"))
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each line must contain '='. The text before the first '=' is the key and
                        // the text up to the next '=' is the value, so "A=B=C" stores B. A line
                        // with no '=' or a repeated key throws, and the exception leaves the
                        // constructor.
                        setup_value.Add(line.Split('=')[0], line.Split('=')[1]);
                    }
                }

                if (setup_value.ContainsKey("BRAKE_LIMIT") && !string.IsNullOrEmpty(setup_value["BRAKE_LIMIT"]) && setup_value["BRAKE_LIMIT"] != "000")
                {
                    // Parsing drops the zero padding written by SaveTextSettings, so "005" selects
                    // the int value 5.
                    this.TextSetting_ComboBoxItem1.SelectedValue = int.Parse(setup_value["BRAKE_LIMIT"]);
                    this.TextSetting_CheckBox1.IsChecked = true;
                }

                if (setup_value.ContainsKey("ACCEL_LIMIT") && !string.IsNullOrEmpty(setup_value["ACCEL_LIMIT"]) && setup_value["ACCEL_LIMIT"] != "000")
                {
                    this.TextSetting_ComboBoxItem2.SelectedValue = int.Parse(setup_value["ACCEL_LIMIT"]);
                    this.TextSetting_CheckBox2.IsChecked = true;
                }

                if (setup_value.ContainsKey("STEERING_LIMIT") && !string.IsNullOrEmpty(setup_value["STEERING_LIMIT"]) && setup_value["STEERING_LIMIT"] != "000")
                {
                    this.TextSetting_ComboBoxItem3.SelectedValue = int.Parse(setup_value["STEERING_LIMIT"]);
                    this.TextSetting_CheckBox3.IsChecked = true;
                }

                if (setup_value.ContainsKey("SPEED_LIMIT") && !string.IsNullOrEmpty(setup_value["SPEED_LIMIT"]) && setup_value["SPEED_LIMIT"] != "0000")
                {
                    // Speed is padded to four digits on save; "0120" becomes 120 and is selected
                    // as the string "120", unlike the three limits above, which are selected as
                    // ints.
                    int speedlimit = Convert.ToInt32(setup_value["SPEED_LIMIT"]);
                    this.TextSetting_ComboBoxItem4.SelectedValue = speedlimit.ToString();
                    this.TextSetting_CheckBox4.IsChecked = true;
                }
                if (setup_value.ContainsKey("IDLING_LIMIT") && !string.IsNullOrEmpty(setup_value["IDLING_LIMIT"]) && setup_value["IDLING_LIMIT"] != "0000")
                {
                    // The idling value goes into the combo box's editable text with its padding
                    // removed: "0015" shows as "15".
                    this.TextSetting_ComboBoxItem5.Text = int.Parse(setup_value["IDLING_LIMIT"]).ToString();
                    this.TextSetting_CheckBox5.IsChecked = true;
                }

                // Stored codes map in reverse order: "2" checks RadioButton1, "1" checks
                // RadioButton2 and "0" checks RadioButton3. Any other code, or a missing key,
                // falls back to RadioButton3. SaveTextSettings writes the same mapping back.
                if (setup_value.ContainsKey("VIDEO_QSEL"))
                {
                    switch (setup_value["VIDEO_QSEL"])
                    {
                        case "0":
                            this.OperationSetting_RadioButton3.IsChecked = true;
                            break;
                        case "1":
                            this.OperationSetting_RadioButton2.IsChecked = true;
                            break;
                        case "2":
                            this.OperationSetting_RadioButton1.IsChecked = true;
                            break;
                        default:
                            this.OperationSetting_RadioButton3.IsChecked = true;
                            break;
                    }
                }
                else
                {
                    this.OperationSetting_RadioButton3.IsChecked = true;
                }
                // Choices for the stop timer. Tag is the number in each label and is what gets
                // saved, while ItemEx.ToString makes the label the displayed text. The same list
                // is built again in the fallback branch.
                var timeOptions = new List<ItemEx>()
                    {
                        new ItemEx(1, "1分"),
                        new ItemEx(2, "2分"),
                        new ItemEx(3, "3分"),
                        new ItemEx(4, "4分"),
                        new ItemEx(5, "5分"),
                        new ItemEx(10, "10分"),
                        new ItemEx(15, "15分"),
                        new ItemEx(20, "20分"),
                        new ItemEx(30, "30分"),
                        new ItemEx(45, "45分"),
                        new ItemEx(60, "60分"),
                        new ItemEx(90, "90分"),
                        new ItemEx(120, "120分"),
                        new ItemEx(150, "150分"),
                        new ItemEx(180, "180分"),
                    };


                foreach (var item in timeOptions)
                {
                    OperationSetting_ComboBoxItem2.Items.Add(item);
                }
                // A nonzero timer sets ComboBoxItem1 to 0, the value that goes with a visible
                // list, and selects the entry whose Tag equals the stored number. Example: "0030"
                // parses to 30, and the scan stops at the ninth entry, so index 8 is selected. The
                // items are added just above, so the index refers to a filled list.
                if (setup_value.ContainsKey("REC_STOP_TIMER") && !string.IsNullOrEmpty(setup_value["REC_STOP_TIMER"]) && setup_value["REC_STOP_TIMER"] != "0000")
                {
                    int indexToSelect = 0;
                    foreach (var item in timeOptions)
                    {
                        if (int.Parse(setup_value["REC_STOP_TIMER"]) == item.Tag)
                            break;

                        indexToSelect++;
                    }
                    this.OperationSetting_ComboBoxItem1.SelectedValue = 0;
                    this.OperationSetting_ComboBoxItem2.SelectedIndex = indexToSelect;

                }
                else
                {
                    // No timer, or "0000": ComboBoxItem1 takes 1 and the timer list is disabled
                    // and hidden, the same state OperationSetting_ComboBoxItem1_SelectionChanged
                    // gives for nonzero values.
                    this.OperationSetting_ComboBoxItem1.SelectedValue = 1;
                    this.OperationSetting_ComboBoxItem2.IsEnabled = false;
                    this.OperationSetting_ComboBoxItem2.Visibility = Visibility.Hidden;
                }

                // Only the exact value "1" checks RadioButton5; anything else, including a missing
                // key, checks RadioButton4. DRIVE_ALERT below follows the same rule with
                // RadioButton9 and RadioButton8.
                if (setup_value.ContainsKey("AUDIO_REC") && !string.IsNullOrEmpty(setup_value["AUDIO_REC"]) && setup_value["AUDIO_REC"] == "1")
                {
                    this.OperationSetting_RadioButton5.IsChecked = true;
                }
                else
                {
                    this.OperationSetting_RadioButton4.IsChecked = true;
                }

                if (setup_value.ContainsKey("DRIVE_ALERT") && !string.IsNullOrEmpty(setup_value["DRIVE_ALERT"]) && setup_value["DRIVE_ALERT"] == "1")
                {
                    this.OperationSetting_RadioButton9.IsChecked = true;
                }
                else
                {
                    this.OperationSetting_RadioButton8.IsChecked = true;
                }

                // ID2 is shown as stored, zero padding included. ID3 is parsed, so "00000007"
                // shows as "7", and a missing key or any text that is not an int shows "0".
                this.OperationSetting_TextBox1.Text = setup_value.ContainsKey("ID2") ? setup_value["ID2"] : "" ;
                try
                {
                    this.OperationSetting_TextBox2.Text = setup_value.ContainsKey("ID3") ? int.Parse(setup_value["ID3"]).ToString() : "0";
                }
                catch
                {
                    this.OperationSetting_TextBox2.Text = "0";
                }
            }
            else
            {
                // Without SETUP.ini, each control takes the value kept in application settings,
                // and each limit combo box is disabled when its checkbox setting is off.
                this.TextSetting_CheckBox1.IsChecked = Properties.Settings.Default.TextSetting_CheckBox1;
                this.TextSetting_CheckBox2.IsChecked = Properties.Settings.Default.TextSetting_CheckBox2;
                this.TextSetting_CheckBox3.IsChecked = Properties.Settings.Default.TextSetting_CheckBox3;
                this.TextSetting_CheckBox4.IsChecked = Properties.Settings.Default.TextSetting_CheckBox4;
                this.TextSetting_CheckBox5.IsChecked = Properties.Settings.Default.TextSetting_CheckBox5;

                this.TextSetting_ComboBoxItem1.SelectedValue = Properties.Settings.Default.TextSetting_ComboBoxItem1;
                this.TextSetting_ComboBoxItem2.SelectedValue = Properties.Settings.Default.TextSetting_ComboBoxItem2;
                this.TextSetting_ComboBoxItem3.SelectedValue = Properties.Settings.Default.TextSetting_ComboBoxItem3;
                this.TextSetting_ComboBoxItem5.Text = Properties.Settings.Default.TextSetting_ComboBoxItem5.ToString();

                if (!Properties.Settings.Default.TextSetting_CheckBox1)
                {
                    this.TextSetting_ComboBoxItem1.IsEnabled = false;
                }

                if (!Properties.Settings.Default.TextSetting_CheckBox2)
                {
                    this.TextSetting_ComboBoxItem2.IsEnabled = false;
                }

                if (!Properties.Settings.Default.TextSetting_CheckBox3)
                {
                    this.TextSetting_ComboBoxItem3.IsEnabled = false;
                }

                if (!Properties.Settings.Default.TextSetting_CheckBox4)
                {
                    this.TextSetting_ComboBoxItem4.IsEnabled = false;
                }

                if (!Properties.Settings.Default.TextSetting_CheckBox5)
                {
                    this.TextSetting_ComboBoxItem5.IsEnabled = false;
                }

                // The saved letter maps L, M and H to RadioButton1, 2 and 3. Any other value
                // checks RadioButton3, the same default as the file branch.
                switch (Properties.Settings.Default.OperationSetting_RadioButton1)
                {
                    case "L":
                        this.OperationSetting_RadioButton1.IsChecked = true;
                        break;
                    case "M":
                        this.OperationSetting_RadioButton2.IsChecked = true;
                        break;
                    case "H":
                        this.OperationSetting_RadioButton3.IsChecked = true;
                        break;
                    default:
                        this.OperationSetting_RadioButton3.IsChecked = true;
                        break;
                }

                if (Properties.Settings.Default.OperationSetting_RadioButton2)
                {
                    this.OperationSetting_RadioButton5.IsChecked = true;
                }
                else
                {
                    this.OperationSetting_RadioButton4.IsChecked = true;
                }

                if (Properties.Settings.Default.OperationSetting_RadioButton4)
                {
                    this.OperationSetting_RadioButton9.IsChecked = true;
                }
                else
                {
                    this.OperationSetting_RadioButton8.IsChecked = true;
                }

                this.OperationSetting_ComboBoxItem1.SelectedValue = 1;
                this.OperationSetting_TextBox1.Text = Properties.Settings.Default.OperationSetting_TextBox1;

                this.OperationSetting_TextBox2.Text = Properties.Settings.Default.OperationSetting_TextBox2;
                var timeOptions = new List<ItemEx>()
                    {
                        new ItemEx(1, "1分"),
                        new ItemEx(2, "2分"),
                        new ItemEx(3, "3分"),
                        new ItemEx(4, "4分"),
                        new ItemEx(5, "5分"),
                        new ItemEx(10, "10分"),
                        new ItemEx(15, "15分"),
                        new ItemEx(20, "20分"),
                        new ItemEx(30, "30分"),
                        new ItemEx(45, "45分"),
                        new ItemEx(60, "60分"),
                        new ItemEx(90, "90分"),
                        new ItemEx(120, "120分"),
                        new ItemEx(150, "150分"),
                        new ItemEx(180, "180分"),
                    };


                foreach (var item in timeOptions)
                {
                    OperationSetting_ComboBoxItem2.Items.Add(item);
                }
                // In this branch the timer always starts off, whatever was saved: the first list
                // entry is preselected, ComboBoxItem1 is 1 and the list is disabled and hidden.
                this.OperationSetting_ComboBoxItem2.SelectedIndex = 0;

                this.OperationSetting_ComboBoxItem1.SelectedValue = 1;
                this.OperationSetting_ComboBoxItem2.IsEnabled = false;
                this.OperationSetting_ComboBoxItem2.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// TIMESET.ini's first line is parsed with the current culture; an empty file yields a null
        /// line, which DateTime.Parse rejects with an exception. Without the file, a never-set
        /// saved value (default DateTime) is replaced by the current time.
        /// </summary>
        private void InitDateTimeSettings()
        {
            if (File.Exists(this._directory_path + "/TIMESET.ini"))
            {
                using (StreamReader reader = new StreamReader(this._directory_path + "/TIMESET.ini"))
                {
                    DateTimeSetting_DateTimePicker1.Value = DateTime.Parse(reader.ReadLine());
                }
            }
            else
            {
                var savedTime = Properties.Settings.Default.DateTimeSetting_DateTimePicker1;
                DateTimeSetting_DateTimePicker1.Value = savedTime == default(DateTime) ? DateTime.Now : savedTime;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Saves only the active tab: index 2 writes TIMESET.ini, and any other tab writes
        /// SETUP.ini. A false result means the file write failed and shows SaveFail. An exception
        /// thrown while reading the controls, before any file is opened, lands in the catch and
        /// shows AlarmCheckField. Only a successful save closes the window.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool saved = false;
            try
            {
                if (tabAction.SelectedIndex == 2)
                {
                    saved = SaveDateTimeSettings();
                }
                else
                {
                    saved = SaveTextSettings();
                }

                if (saved)
                {
                    MessageBox.Show(Properties.Resources.Success);
                    this.Close();
                }
                else
                {
                    MessageBox.Show(FindResource("SaveFail").ToString());
                }
            }
            catch (Exception)
            {
                MessageBox.Show(FindResource("AlarmCheckField").ToString());
            }
        }

        /// <summary>
        /// Reads each control into its SETUP.ini value, then rewrites the whole file.
        /// IsChecked.Value throws if a radio button or checkbox is in the indeterminate state, and
        /// that exception reaches Save_Click's catch.
        /// </summary>
        private bool SaveTextSettings()
        {
            string videoquality = string.Empty;
            bool audiorec = false;
            bool drivealert = false;

            // If none of the three quality buttons is checked, VIDEO_QSEL is written empty, which
            // the loader maps to its default, RadioButton3.
            if (this.OperationSetting_RadioButton1.IsChecked.Value)
            {
                videoquality = "2";
            }
            else if (this.OperationSetting_RadioButton2.IsChecked.Value)
            {
                videoquality = "1";
            }
            else if (this.OperationSetting_RadioButton3.IsChecked.Value)
            {
                videoquality = "0";
            }

            if (this.OperationSetting_RadioButton5.IsChecked.Value)
            {
                audiorec = true;
            }
            if (this.OperationSetting_RadioButton9.IsChecked.Value)
            {
                drivealert = true;
            }
            Int32.Parse(this.OperationSetting_ComboBoxItem1.SelectedValue.ToString());
            // A checked limit is padded to three digits, so 5 becomes "005". An unchecked limit
            // writes "000", which the loader reads as disabled. A checked box with no selection
            // throws here, before SETUP.ini is opened, and Save_Click reports it.
            string steeringLimit = this.TextSetting_CheckBox3.IsChecked.Value ? this.TextSetting_ComboBoxItem3.SelectedValue.ToString().PadLeft(3, '0') : "000";
            string brakeLimit = this.TextSetting_CheckBox1.IsChecked.Value ? this.TextSetting_ComboBoxItem1.SelectedValue.ToString().PadLeft(3, '0') : "000";
            string accelLimit = this.TextSetting_CheckBox2.IsChecked.Value ? this.TextSetting_ComboBoxItem2.SelectedValue.ToString().PadLeft(3, '0') : "000";
            string speedLimit = this.TextSetting_CheckBox4.IsChecked.Value ? this.TextSetting_ComboBoxItem4.SelectedValue.ToString().PadLeft(4, '0') : "0000";

            try
            {
                // StreamWriter without append replaces the file, so any key not written here is
                // dropped. An I/O failure returns false instead of throwing.
                using (StreamWriter writer = new StreamWriter(this._directory_path + "/SETUP.ini"))
                {
                    writer.WriteLine("VIDEO_QSEL=" + videoquality);
                    writer.WriteLine("AUDIO_REC=" + (audiorec ? "1" : "0"));
                    // A timer is written only when ComboBoxItem1's value is "0" and an entry is
                    // selected. The entry's Tag is padded to four digits, so 30 becomes "0030".
                    // Otherwise "0000" is written, which the loader reads as no timer.
                    writer.WriteLine("REC_STOP_TIMER=" + (OperationSetting_ComboBoxItem1.SelectedValue != null && OperationSetting_ComboBoxItem1.SelectedValue.ToString().Equals("0") && (OperationSetting_ComboBoxItem2.SelectedItem != null) ? (((ItemEx)OperationSetting_ComboBoxItem2.SelectedItem).Tag.ToString().PadLeft(4, '0')) : "0000"));
                    writer.WriteLine("STEERING_LIMIT=" + steeringLimit);
                    writer.WriteLine("BRAKE_LIMIT=" + brakeLimit);
                    writer.WriteLine("ACCEL_LIMIT=" + accelLimit);
                    writer.WriteLine("SPEED_LIMIT=" + speedLimit);
                    // Idling text is padded to four digits, so "15" becomes "0015"; an unchecked
                    // box writes "0000".
                    writer.WriteLine("IDLING_LIMIT=" + (this.TextSetting_CheckBox5.IsChecked.Value ? this.TextSetting_ComboBoxItem5.Text.PadLeft(4, '0') : "0000"));
                    writer.WriteLine("DRIVE_ALERT=" + (drivealert ? "1" : "0"));
                    // Both IDs are left-padded with '0' to eight characters: "AB12" becomes
                    // "0000AB12" and "7" becomes "00000007". Longer text is written unchanged,
                    // since PadLeft never truncates.
                    writer.WriteLine("ID2=" + this.OperationSetting_TextBox1.Text.PadLeft(8, '0'));//駕駛員編碼
                    writer.WriteLine("ID3=" + this.OperationSetting_TextBox2.Text.PadLeft(8, '0'));//車輛編碼
                    // These two keys are written with fixed values on every save; no control feeds
                    // them and the loader does not read them.
                    writer.WriteLine("PULSE_MODULATION=000");
                    writer.WriteLine("LOGIC=1");
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The picker's text must match "yyyy-MM-dd HH:mm:ss" exactly; otherwise ParseExact throws
        /// outside the try and Save_Click shows AlarmCheckField. The parsed value is assigned to
        /// the application setting before the write, so it is set even if the write fails. The
        /// "yyyy/MM/dd HH:mm" output format drops the seconds.
        /// </summary>
        private bool SaveDateTimeSettings()
        {
            var culture = new CultureInfo("zh-TW", true);
            DateTime dateT = DateTime.ParseExact(DateTimeSetting_DateTimePicker1.Text, "yyyy-MM-dd HH:mm:ss", culture);
            Properties.Settings.Default.DateTimeSetting_DateTimePicker1 = dateT;
 
            try
            {
                using (StreamWriter writer = new StreamWriter(this._directory_path + "/TIMESET.ini"))
                {
                    writer.WriteLine(dateT.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture));
                }
                return true;

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Recomputes all five enabled states from their checkboxes instead of using the sender, so
        /// one handler serves any of the five boxes.
        /// </summary>
        private void TextSetting_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.TextSetting_ComboBoxItem1.IsEnabled = this.TextSetting_CheckBox1.IsChecked.Value;
            this.TextSetting_ComboBoxItem2.IsEnabled = this.TextSetting_CheckBox2.IsChecked.Value;
            this.TextSetting_ComboBoxItem3.IsEnabled = this.TextSetting_CheckBox3.IsChecked.Value;
            this.TextSetting_ComboBoxItem4.IsEnabled = this.TextSetting_CheckBox4.IsChecked.Value;
            this.TextSetting_ComboBoxItem5.IsEnabled = this.TextSetting_CheckBox5.IsChecked.Value;
        }


        /// <summary>
        /// Value 0 means the timer is on: the list is shown and enabled, and it gets its first
        /// entry if nothing is selected, so a save has a Tag to write. Any other value hides and
        /// disables the list. A null value is ignored, and a non-numeric value makes int.Parse
        /// throw.
        /// </summary>
        private void OperationSetting_ComboBoxItem1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OperationSetting_ComboBoxItem1.SelectedValue != null)
            {
                if (int.Parse(OperationSetting_ComboBoxItem1.SelectedValue.ToString()) == 0)
                {
                    OperationSetting_ComboBoxItem2.IsEnabled = true;
                    OperationSetting_ComboBoxItem2.Visibility = Visibility.Visible;
                    if (OperationSetting_ComboBoxItem2.SelectedItem == null)
                    {
                        OperationSetting_ComboBoxItem2.SelectedIndex = 0;
                    }
                }
                else
                {
                    OperationSetting_ComboBoxItem2.IsEnabled = false;
                    OperationSetting_ComboBoxItem2.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Marks every key except top-row digits, keypad digits, Delete, Backspace, Tab and Enter
        /// as handled, so the combo box ignores them.
        /// </summary>
        private void TextSetting_ComboBoxItem5_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(e.Key >= Key.D0 && e.Key <= Key.D9) && !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) && e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Enter)
            {
                // 禁用其他按鍵
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rejects non-digits, then checks the value the text would have with the new input
        /// appended at the end, keeping it within 1 to 99. Example: "9" plus "5" gives 95 and is
        /// accepted; "10" plus "0" gives 100 and is rejected; an empty box plus "0" gives 0 and is
        /// rejected. When int.Parse fails on non-digit input, the exception is swallowed and the
        /// regex result stands.
        /// </summary>
        private void TextSetting_ComboBoxItem5_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Non-numeric value
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
            try
            {
                if ((int.Parse(this.TextSetting_ComboBoxItem5.Text + e.Text) < 1))
                {
                    e.Handled = true;
                }

                if ((int.Parse(this.TextSetting_ComboBoxItem5.Text + e.Text) > 99))
                {
                    e.Handled = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Applies the same key filter as TextSetting_ComboBoxItem5_KeyDown, then converts
        /// full-width characters already in the box to their narrow forms and moves the caret to
        /// the end. The conversion runs before the pressed key's text arrives, so a new character
        /// is converted on the next key press.
        /// </summary>
        public void OperationSetting_TextBox2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(e.Key >= Key.D0 && e.Key <= Key.D9) && !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) && e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Enter)
            {
                // 禁用其他按鍵
                e.Handled = true;
            }
            OperationSetting_TextBox2.Text = Microsoft.VisualBasic.Strings.StrConv(OperationSetting_TextBox2.Text, Microsoft.VisualBasic.VbStrConv.Narrow);
            OperationSetting_TextBox2.CaretIndex = OperationSetting_TextBox2.Text.Length;
        }
        /// <summary>
        /// Performs the same narrow-width conversion and caret move as
        /// OperationSetting_TextBox2_PreviewKeyDown, but with no key filter;
        /// OperationSetting_TextBox1_PreviewTextInput limits the characters instead.
        /// </summary>
        public void OperationSetting_TextBox1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            OperationSetting_TextBox1.Text = Microsoft.VisualBasic.Strings.StrConv(OperationSetting_TextBox1.Text, Microsoft.VisualBasic.VbStrConv.Narrow);
            OperationSetting_TextBox1.CaretIndex = OperationSetting_TextBox1.Text.Length;
        }
        /// <summary>
        /// '/' is always refused, and '-' is let through without the regex. Any other input is
        /// accepted only when it contains an ASCII letter, digit or space.
        /// </summary>
        private void OperationSetting_TextBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Equals("/"))
            {
                e.Handled = true;
                return;
            }
            if (!e.Text.Equals("-"))
            {
                var regex = new Regex("[A-Za-z0-9/-/ ]");
                e.Handled = !regex.IsMatch(e.Text);
            }
        }

        /// <summary>
        /// Accepts input only if it holds a digit, then limits the appended value to 99 and refuses
        /// a second leading zero. Example: "12" plus "3" gives 123 and is rejected; "0" plus "0" is
        /// rejected, while "0" plus "5" is accepted and leaves "05". Parse failures are swallowed,
        /// leaving the regex result.
        /// </summary>
        private void OperationSetting_TextBox2_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            // 禁用非数字输入
            var regex = new Regex("[0-9]");
            e.Handled = !regex.IsMatch(e.Text);
            try
            {
                if ((int.Parse(this.OperationSetting_TextBox2.Text + e.Text) < 0))
                {
                    e.Handled = true;
                }
                else if ((int.Parse(this.OperationSetting_TextBox2.Text + e.Text) > 99))
                {
                    e.Handled = true;
                }
                else if (this.OperationSetting_TextBox2.Text == "0" && e.Text == "0")
                {
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Timer list entry. Tag holds the number saved to REC_STOP_TIMER and matched on load, and
        /// Text is the label the combo box shows through ToString.
        /// </summary>
        private struct ItemEx
        {
            public int Tag;
            public string Text;
            public ItemEx(int tag, string text) { Tag = tag; Text = text; }
            public override string ToString() => Text;
        }
    }

}
