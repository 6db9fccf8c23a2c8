/*
 * Holds plain date and time strings for a range selection, plus a list-row model for a recorded
 * file. The row's visibility and selection flags raise change notifications through SetProperty,
 * while its display text is derived from raw date, time and event strings.
 */
using System;
using System.Windows;
using EvraDex.Helper;

namespace EvraDex.Models
{
    public class SelectDateTime
    {
        public string startDt { get; set; }
        public string endDT { get; set; }

        public string startTi { get; set; }

        public string endTi { get; set; }
    }

    public class SelectedFiles : ViewModelBase
    {
        private string _dt;
        private string _event;
        private bool _IsSelected = false;
        private bool _IsCheck = false;
        private Visibility _hasEvent = Visibility.Hidden;
        private Visibility _hasHandEvent = Visibility.Hidden;
        private Visibility _played = Visibility.Hidden;
        public int ID { get; set; }
        public string Name { get; set; }
        public string APath { get; set; }
        public string BPath { get; set; }
        public string CPath { get; set; }
        public DateTime FileCreationTime { get; set; }

        public string DT 
        { 
            // FileDate needs at least 8 characters, split 4/2/2 and joined with slashes, and
            // FileTime needs at least 6, split 2/2/2 and joined with colons. Shorter strings make
            // Substring throw ArgumentOutOfRangeException, and a null string throws
            // NullReferenceException.
            get { return string.Format("{0}/{1}/{2} {3}:{4}:{5}", FileDate.Substring(0, 4), FileDate.Substring(4, 2), FileDate.Substring(6, 2), FileTime.Substring(0, 2), FileTime.Substring(2, 2), FileTime.Substring(4, 2)); }
            set { _dt = value; }
        }
        public string StatusString { get; set; }
        public string FileDate { get; set; }
        public string FileTime { get; set; }
        public Visibility Played
        {
            get { return _played; }
            set { SetProperty(ref _played, value); }
        }
        public Visibility HasEvent
        {
            get { return _hasEvent; }
            set { SetProperty(ref _hasEvent, value); }
        }
        public Visibility HasHandEvent
        {
            get { return _hasHandEvent; }
            set { SetProperty(ref _hasHandEvent, value); }
        }
        /// <summary>
        /// Unlike Played and HasEvent, Playing and StatusString are plain auto-properties and raise
        /// no change notification.
        /// </summary>
        public Visibility Playing { get; set; } = Visibility.Hidden;
        public string Event
        {
            get { return _event; }
            set
            {
                _event = value;
                // The status text is an application resource whose key is "Status" plus the event
                // value. FindResource throws when no such key exists, and by then the event field
                // has already been assigned.
                StatusString = (string)System.Windows.Application.Current.FindResource("Status" + value);
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }
        public bool IsCheck
        {
            get { return _IsCheck; }
            set { SetProperty(ref _IsCheck, value); }
        }
    }
}
