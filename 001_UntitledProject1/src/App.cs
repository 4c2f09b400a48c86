/*
 * Main creates the WPF App, sets Window1.xaml as its startup window, then runs the message loop on
 * a single-threaded apartment thread.
 */
using System;
using System.Windows;

namespace UntitledProject1
{
    public class App : Application
    {
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent() 
        {                      
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);            
        }

        [System.Diagnostics.DebuggerNonUserCode]        
        [STAThread()] 
        public static void Main()
        {

            App app = new App(); 
            app.InitializeComponent();
            app.Run(); 
        }
    }
}
