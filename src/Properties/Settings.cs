/*
 * A typed store for the viewer's user settings, built on ApplicationSettingsBase. Each property
 * reads and writes the base indexer under its own name and casts the stored object to its declared
 * type, so the setting's key, its type and the attribute's default text must agree. One shared
 * instance, Default, serves the whole program. DrivingDiagnosis reads SystemSetting_ComboBoxItem1
 * to choose how speed is computed, and IsDecodedVideo to choose how GNSS records are read.
 */
using System;
using System.Configuration;

namespace EvraDex.Properties
{
    /// <summary>
    /// The viewer's user settings. Each is user-scoped and kept in the user's configuration file
    /// by Save(); the attribute gives its value before the first save.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance it is given for locked access and returns that same
        /// object, which is why the cast to Settings holds.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// A string setting whose default text is "" starts as the empty string, not null.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string LastSelectFloderPath
        {
            // nameof ties the key to the property name, so renaming the property changes the key,
            // and a value saved under the old name is then no longer read.
            get => (string)this[nameof(LastSelectFloderPath)];
            set => this[nameof(LastSelectFloderPath)] = value;
        }

        /// <summary>
        /// The empty default is also what PasswordDecode returns for an empty password, so
        /// comparing a typed-in empty password with this setting matches before any save.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string OpenPasswordSetting_PasswordBox
        {
            get => (string)this[nameof(OpenPasswordSetting_PasswordBox)];
            set => this[nameof(OpenPasswordSetting_PasswordBox)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string AdministratorSetting_PasswordBox
        {
            get => (string)this[nameof(AdministratorSetting_PasswordBox)];
            set => this[nameof(AdministratorSetting_PasswordBox)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OperationSetting_TextBox1
        {
            get => (string)this[nameof(OperationSetting_TextBox1)];
            set => this[nameof(OperationSetting_TextBox1)] = value;
        }

        /// <summary>
        /// Kept as a string even though its default is "0"; callers get text back and must parse it
        /// themselves.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public string OperationSetting_TextBox2
        {
            get => (string)this[nameof(OperationSetting_TextBox2)];
            set => this[nameof(OperationSetting_TextBox2)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("H")]
        public string OperationSetting_RadioButton1
        {
            get => (string)this[nameof(OperationSetting_RadioButton1)];
            set => this[nameof(OperationSetting_RadioButton1)] = value;
        }

        /// <summary>
        /// The default text "False" is converted to the declared bool when the setting is first
        /// read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OperationSetting_RadioButton2
        {
            get => (bool)this[nameof(OperationSetting_RadioButton2)];
            set => this[nameof(OperationSetting_RadioButton2)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OperationSetting_RadioButton4
        {
            get => (bool)this[nameof(OperationSetting_RadioButton4)];
            set => this[nameof(OperationSetting_RadioButton4)] = value;
        }

        /// <summary>
        /// 0: speed from the speed pulse (SPCNT); any other value: speed from GNSS (RMC).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int SystemSetting_ComboBoxItem1
        {
            // The unboxing cast requires the stored object to be an int; an object of any other
            // type throws InvalidCastException.
            get => (int)this[nameof(SystemSetting_ComboBoxItem1)];
            set => this[nameof(SystemSetting_ComboBoxItem1)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int TextSetting_ComboBoxItem1
        {
            get => (int)this[nameof(TextSetting_ComboBoxItem1)];
            set => this[nameof(TextSetting_ComboBoxItem1)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int TextSetting_ComboBoxItem2
        {
            get => (int)this[nameof(TextSetting_ComboBoxItem2)];
            set => this[nameof(TextSetting_ComboBoxItem2)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int TextSetting_ComboBoxItem3
        {
            get => (int)this[nameof(TextSetting_ComboBoxItem3)];
            set => this[nameof(TextSetting_ComboBoxItem3)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int TextSetting_ComboBoxItem5
        {
            get => (int)this[nameof(TextSetting_ComboBoxItem5)];
            set => this[nameof(TextSetting_ComboBoxItem5)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TextSetting_CheckBox1
        {
            get => (bool)this[nameof(TextSetting_CheckBox1)];
            set => this[nameof(TextSetting_CheckBox1)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TextSetting_CheckBox2
        {
            get => (bool)this[nameof(TextSetting_CheckBox2)];
            set => this[nameof(TextSetting_CheckBox2)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TextSetting_CheckBox3
        {
            get => (bool)this[nameof(TextSetting_CheckBox3)];
            set => this[nameof(TextSetting_CheckBox3)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TextSetting_CheckBox4
        {
            get => (bool)this[nameof(TextSetting_CheckBox4)];
            set => this[nameof(TextSetting_CheckBox4)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TextSetting_CheckBox5
        {
            get => (bool)this[nameof(TextSetting_CheckBox5)];
            set => this[nameof(TextSetting_CheckBox5)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsFishEyeCali
        {
            get => (bool)this[nameof(IsFishEyeCali)];
            set => this[nameof(IsFishEyeCali)] = value;
        }

        /// <summary>
        /// True when the recorder writes encrypted recordings; they are then decrypted into tmp
        /// before playing.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsDecodedVideo
        {
            get => (bool)this[nameof(IsDecodedVideo)];
            set => this[nameof(IsDecodedVideo)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool chkSpd
        {
            get => (bool)this[nameof(chkSpd)];
            set => this[nameof(chkSpd)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool chkFBG
        {
            get => (bool)this[nameof(chkFBG)];
            set => this[nameof(chkFBG)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool chkLRG
        {
            get => (bool)this[nameof(chkLRG)];
            set => this[nameof(chkLRG)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool chkUDG
        {
            get => (bool)this[nameof(chkUDG)];
            set => this[nameof(chkUDG)] = value;
        }

        /// <summary>
        /// The default text "1" becomes the double 1.0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public double Volume
        {
            get => (double)this[nameof(Volume)];
            set => this[nameof(Volume)] = value;
        }

        /// <summary>
        /// The recorder clock last set; the default value means "now".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public DateTime DateTimeSetting_DateTimePicker1
        {
            get => (DateTime)this[nameof(DateTimeSetting_DateTimePicker1)];
            set => this[nameof(DateTimeSetting_DateTimePicker1)] = value;
        }
    }
}
