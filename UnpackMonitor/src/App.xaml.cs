/*
 * Shows a splash image while the App object initializes, then starts the application.
 */
using System;
using System.Windows;

namespace UnpackMonitor {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App {
		[STAThread]
		public static void Main() {
			var splash = new SplashScreen("um.png");
			// Passing false keeps the splash open until the Close call below fades it out over one
			// second.
			splash.Show(false);

			var app = new App();
			app.InitializeComponent();

			splash.Close(new TimeSpan(0, 0, 1));

			app.Run();
		}
	}
}
