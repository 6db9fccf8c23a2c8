/*
 * Plain data holder for a driving diagnosis report: three scores, four event counts, trip and time
 * texts, and a diagram kept both as an image and as a string.
 */
using System;

namespace EvraDex.ViewModels
{
    /// <summary>
    /// Setters raise no change notification, so a bound view does not refresh when values change
    /// after binding.
    /// </summary>
    public class DrivingDiagnosisViewModel
    {
        public TimeSpan total { get; set; }
        public TimeSpan totalIdle { get; set; }
        public string SelectedDate { get; set; }
        public string FactoryNo { get; set; }
        public string CarNo { get; set; }
        public string UserName { get; set; }
        public int Score1 { get; set; }
        public int Score2 { get; set; }
        public int Score3 { get; set; }
        public string RecordTime { get; set; }
        public string Trip { get; set; }
        public string Maxsp { get; set; }
        public int EVENT1 { get; set; }
        public int EVENT2 { get; set; }
        public int EVENT3 { get; set; }
        public int EVENT4 { get; set; }
        public string IdleTime { get; set; }
        public string Memo { get; set; }

        public System.Windows.Media.Imaging.BitmapImage DiagramImage { get; set; }
        public string DiagramImageString { get; set; }

        public string TotalRecord { get; set; }
        public string SecurityRecord { get; set; }
        public string EchoRecord { get; set; }
    }
}
