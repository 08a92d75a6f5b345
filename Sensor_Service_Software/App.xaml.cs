/*
 * Loads Branding.json from the executable's folder into the shared Branding field, shows a splash
 * screen built from it and starts multicore JIT profiling, all from the App constructor. The
 * Startup handler then picks a MainWindowView constructor by argument count: none, one string, or
 * a string plus a byte. Any exception from building the window is shown in an error box. The
 * static Messenger is shared so views can broadcast events such as the main window's Loaded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Security.Cryptography;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using MvvmFoundation.Wpf;
using Newtonsoft.Json;

namespace Sensor_Service_Software
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		internal static Messenger Messenger => _messenger;
		private static readonly Messenger _messenger = new Messenger();
		/// <summary>
		/// Started in the constructor before the splash screen, so it times from App construction
		/// onward.
		/// </summary>
		internal static Stopwatch StartUpStopWatch = new Stopwatch();
		/// <summary>
		/// The Branding.json read at start, for the main window.
		/// </summary>
		internal static Sensor.Branding Branding;

		public App()
		{
			StartUpStopWatch.Start();
			ShowSplashScreen();
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			try
			{
				if (e.Args.Length == 0)
				{
					var view = new View.MainWindowView();
					view.Show();
				}
				else if (e.Args.Length == 1)
				{
					if (!string.IsNullOrEmpty(e.Args[0]))
					{
						var view = new View.MainWindowView(e.Args[0]);
						view.Show();
					}
					else
						throw new Exception("Invalid argument: " + e.Args[0]);
				}
				else if (e.Args.Length == 2)
				{
					if (!string.IsNullOrEmpty(e.Args[0]) && !string.IsNullOrEmpty(e.Args[1]))
					{
						// Convert.ToByte throws for values outside 0–255 or non-numeric text, e.g.
						// "300" gives an OverflowException, which the catch below shows.
						var view = new View.MainWindowView(e.Args[0], Convert.ToByte(e.Args[1]));
						view.Show();
					}
					else
						throw new Exception("Invalid argument: " + e.Args[0]);
				}
				else
					throw new Exception("Unrecognized command line argument");
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ShowSplashScreen()
		{
			// This runs with no try block, so a missing or malformed Branding.json throws out of
			// the App constructor.
			var branding = Branding = JsonConvert.DeserializeObject<Sensor.Branding>(File.ReadAllText(
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Branding.json"));

			var viewModel = new DXSplashScreenViewModel
			{
				Logo = new Uri($"/Branding/{branding.Name}/logo.png", UriKind.Relative),
				Title = branding.AppHeader,
				Copyright = branding.Copyright,
				Status = "Loading...",
				IsIndeterminate = true
			};

			var splashScreen = SplashScreenManager.CreateFluent(viewModel);
			splashScreen.ShowOnStartup();

			// The root is %LocalAppData%\QualaNo\ followed by the entry assembly name, the same
			// base folder that ProgramSettings.FileName uses.
			string rootPath = Environment.GetEnvironmentVariable("LocalAppData") + @"\QualaNo\" + Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);

			LoadStartProfile(rootPath, viewModel);
		}

		private void LoadStartProfile(string rootPath, DXSplashScreenViewModel viewModel)
		{
			viewModel.Status = "Loading startup profile";
			// SetProfileRoot must come before StartProfile. The profile records which methods were
			// JIT-compiled, so that later starts can compile them in the background.
			ProfileOptimization.SetProfileRoot(rootPath);
			ProfileOptimization.StartProfile("Startup.Profile");
		}

		private void CompileAssembliesAtTheFirstApplicationStartup(string rootPath, DXSplashScreenViewModel viewModel)
		{
			string hash = string.Empty;
			string location = Assembly.GetEntryAssembly().Location;
			viewModel.Status = "Loading...";

			string fileName = Path.Combine(rootPath, "hash.txt");
			if (!File.Exists(fileName))
				File.Create(fileName).Dispose();
			else
				hash = File.ReadAllText(fileName);

			// SHA-1 of the entry assembly's bytes as lowercase hex, e.g. byte 0x0A becomes "0a".
			var assemblyHash = string.Concat(SHA1.Create().ComputeHash(File.ReadAllBytes(location)).Select(x => x.ToString("x2")));
			if (!assemblyHash.Equals(hash))
			{
				viewModel.Status = "Compiling assemblies at the first application startup";
				string runtime = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
				string ngenPath = Path.Combine(runtime, "ngen.exe");
				Process process = new Process();
				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.FileName = ngenPath;
				// The path is wrapped in double quotes so spaces in it reach ngen as one argument.
				startInfo.Arguments = "install " + '\u0022' + location + '\u0022';
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				// UseShellExecute must be true for the "runas" verb to request elevation.
				startInfo.UseShellExecute = true;
				startInfo.Verb = "runas";
				process.StartInfo = startInfo;
				try
				{
					process.Start();
					process.WaitForExit();
					// The hash is stored only after ngen exits, so a failed or declined start
					// leaves the old value and the next run tries again.
					File.WriteAllText(fileName, assemblyHash);
				}
				catch { }
			}
		}
	}
}
