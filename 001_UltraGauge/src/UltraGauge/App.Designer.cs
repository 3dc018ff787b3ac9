namespace UltraGauge {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.Application_DispatcherUnhandledException);
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            System.Uri resourceLocater = new System.Uri("/DashWare;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            UltraGauge.App app = new UltraGauge.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
