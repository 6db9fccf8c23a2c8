/*
 * Collects a date range and a time range as text and prefills them with the last seven days and
 * 8:00 to 23:00. On Save it copies the four strings into selectDateTime, and the caller can read
 * them there after a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvraDex.Dialogs
{
    /// <summary>
    /// dateselector.xaml 的互動邏輯
    /// </summary>
    public partial class DateSelector : Window
    {
        /// <summary>
        /// Only Save writes these values, so closing any other way leaves whatever SelectDateTime's
        /// constructor set.
        /// </summary>
        public Models.SelectDateTime selectDateTime = new Models.SelectDateTime();
        public DateSelector()
        {
            InitializeComponent();
            dtStart.Text = DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd");
            dtEnd.Text = DateTime.Today.ToString("yyyy-MM-dd");
            tiStart.Text = "8:00";
            tiEnd.Text = "23:00";
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            selectDateTime.startDt = dtStart.Text;
            selectDateTime.endDT = dtEnd.Text;
            selectDateTime.startTi = tiStart.Text;
            selectDateTime.endTi = tiEnd.Text;
            this.DialogResult = true;
            this.Close();
        }
    }
}
