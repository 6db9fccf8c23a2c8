#pragma warning disable 1591

namespace EvraDex {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        internal System.Windows.Controls.Viewbox viewbox1;
        
        internal System.Windows.Controls.Grid TopBar;
        
        internal System.Windows.Controls.Button MinButton;
        
        internal System.Windows.Controls.Button MaxButton;
        
        internal System.Windows.Controls.Image imgMaxButton;
        
        internal System.Windows.Controls.Button CloseButton;
        
        internal System.Windows.Controls.StackPanel LeftGrid;
        
        internal System.Windows.Controls.Border Border_FishEye;
        
        internal System.Windows.Controls.Button BtnFishEye;
        
        internal System.Windows.Controls.Grid PlayerWindow;
        
        internal System.Windows.Controls.Grid MainPlayerWindow;
        
        internal Unosquare.FFME.MediaElement Media01;
        
        internal Unosquare.FFME.MediaElement Media02;
        
        internal Unosquare.FFME.MediaElement Media03;
        
        internal System.Windows.Shapes.Path BrakeLight;
        
        internal System.Windows.Shapes.Path TurnRightLight;
        
        internal System.Windows.Shapes.Path TurnLeftLight;
        
        internal System.Windows.Shapes.Path EventLight;
        
        internal EvraDex.Controls.SpeechChartControl SpeedChartImage;
        
        internal Microsoft.Web.WebView2.Wpf.WebView2 webGoogleMap;
        
        internal System.Windows.Controls.Button btnOpenDirectory;
        
        internal System.Windows.Controls.Button btnCopy;
        
        internal System.Windows.Controls.Button btnViedo;
        
        internal System.Windows.Controls.Button btnTrash;
        
        internal System.Windows.Controls.Button btnSelectDate;
        
        internal Xceed.Wpf.Toolkit.DateTimePicker dtpStartDT;
        
        internal Xceed.Wpf.Toolkit.DateTimeUpDown dtpStartTime;
        
        internal Xceed.Wpf.Toolkit.DateTimePicker dtpEndDT;
        
        internal Xceed.Wpf.Toolkit.DateTimeUpDown dtpEndTime;
        
        internal System.Windows.Controls.ListView lstSelectedFile;
        
        internal System.Windows.Controls.CheckBox selectAll;
        
        internal System.Windows.Controls.Image SortIcon;
        
        internal System.Windows.Controls.Image SortIcon2;
        
        internal System.Windows.Controls.Slider VolumeSlider;
        
        internal System.Windows.Controls.Label VersionCode;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SimpleViewerIV;component/home.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 8 "..\..\MainWindow.xaml"
            ((EvraDex.MainWindow)(target)).StateChanged += new System.EventHandler(this.Window_StateChanged);
            
            #line default
            #line hidden
            
            #line 8 "..\..\MainWindow.xaml"
            ((EvraDex.MainWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            
            #line default
            #line hidden
            return;
            case 2:
            this.viewbox1 = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 3:
            this.TopBar = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.MinButton = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.MaxButton = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.imgMaxButton = ((System.Windows.Controls.Image)(target));
            return;
            case 7:
            this.CloseButton = ((System.Windows.Controls.Button)(target));
            return;
            case 8:
            this.LeftGrid = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 9:
            
            #line 118 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.DrivingDiagnosis_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            
            #line 133 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.KYTReport_Click);
            
            #line default
            #line hidden
            return;
            case 11:
            
            #line 148 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ViewerSettings_Click);
            
            #line default
            #line hidden
            return;
            case 12:
            
            #line 161 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.HostSettings_Click);
            
            #line default
            #line hidden
            return;
            case 13:
            this.Border_FishEye = ((System.Windows.Controls.Border)(target));
            return;
            case 14:
            this.BtnFishEye = ((System.Windows.Controls.Button)(target));
            
            #line 177 "..\..\MainWindow.xaml"
            this.BtnFishEye.Click += new System.Windows.RoutedEventHandler(this.BtnFishEye_Click);
            
            #line default
            #line hidden
            return;
            case 15:
            this.PlayerWindow = ((System.Windows.Controls.Grid)(target));
            return;
            case 16:
            this.MainPlayerWindow = ((System.Windows.Controls.Grid)(target));
            return;
            case 17:
            this.Media01 = ((Unosquare.FFME.MediaElement)(target));
            return;
            case 18:
            this.Media02 = ((Unosquare.FFME.MediaElement)(target));
            return;
            case 19:
            this.Media03 = ((Unosquare.FFME.MediaElement)(target));
            return;
            case 20:
            this.BrakeLight = ((System.Windows.Shapes.Path)(target));
            return;
            case 21:
            this.TurnRightLight = ((System.Windows.Shapes.Path)(target));
            return;
            case 22:
            this.TurnLeftLight = ((System.Windows.Shapes.Path)(target));
            return;
            case 23:
            this.EventLight = ((System.Windows.Shapes.Path)(target));
            return;
            case 24:
            this.SpeedChartImage = ((EvraDex.Controls.SpeechChartControl)(target));
            return;
            case 25:
            this.webGoogleMap = ((Microsoft.Web.WebView2.Wpf.WebView2)(target));
            return;
            case 26:
            this.btnOpenDirectory = ((System.Windows.Controls.Button)(target));
            return;
            case 27:
            this.btnCopy = ((System.Windows.Controls.Button)(target));
            return;
            case 28:
            this.btnViedo = ((System.Windows.Controls.Button)(target));
            return;
            case 29:
            this.btnTrash = ((System.Windows.Controls.Button)(target));
            return;
            case 30:
            this.btnSelectDate = ((System.Windows.Controls.Button)(target));
            return;
            case 31:
            this.dtpStartDT = ((Xceed.Wpf.Toolkit.DateTimePicker)(target));
            return;
            case 32:
            this.dtpStartTime = ((Xceed.Wpf.Toolkit.DateTimeUpDown)(target));
            return;
            case 33:
            this.dtpEndDT = ((Xceed.Wpf.Toolkit.DateTimePicker)(target));
            return;
            case 34:
            this.dtpEndTime = ((Xceed.Wpf.Toolkit.DateTimeUpDown)(target));
            return;
            case 35:
            this.lstSelectedFile = ((System.Windows.Controls.ListView)(target));
            return;
            case 38:
            this.selectAll = ((System.Windows.Controls.CheckBox)(target));
            
            #line 445 "..\..\MainWindow.xaml"
            this.selectAll.Checked += new System.Windows.RoutedEventHandler(this.SelectAll_Checked);
            
            #line default
            #line hidden
            
            #line 446 "..\..\MainWindow.xaml"
            this.selectAll.Unchecked += new System.Windows.RoutedEventHandler(this.SelectAll_Unchecked);
            
            #line default
            #line hidden
            return;
            case 39:
            
            #line 454 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click_1);
            
            #line default
            #line hidden
            return;
            case 40:
            this.SortIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 41:
            
            #line 461 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
            
            #line default
            #line hidden
            return;
            case 42:
            this.SortIcon2 = ((System.Windows.Controls.Image)(target));
            return;
            case 43:
            this.VolumeSlider = ((System.Windows.Controls.Slider)(target));
            return;
            case 44:
            this.VersionCode = ((System.Windows.Controls.Label)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 36:
            System.Windows.EventSetter eventSetter = new System.Windows.EventSetter();
            eventSetter.Event = System.Windows.Controls.Control.PreviewMouseDoubleClickEvent;
            
            #line 443 "..\..\MainWindow.xaml"
            eventSetter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.lstSelectedFile_PreviewMouseLeftButtonUp);
            
            #line default
            #line hidden
            ((System.Windows.Style)(target)).Setters.Add(eventSetter);
            break;
            case 37:
            
            #line 430 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.CheckBox)(target)).Checked += new System.Windows.RoutedEventHandler(this.CheckBox_Checked);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
