using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Returns the foreground window.
	/// </summary>
	public class ForegroundWindow : IWin32Window
	{
		/// <summary>
		/// Declaration for Get Foreground window win32 API.
		/// </summary>
		/// <returns>handle of the foreground window</returns>
		[DllImport("user32.dll")]
		static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// A private constructor keeps Instance as the only way to get one.
		/// </summary>
		private ForegroundWindow() { }

		static ForegroundWindow _window = new ForegroundWindow();

		/// <summary>
		/// Returns an instance of ForegroundWindow.
		/// </summary>
		public static IWin32Window Instance {
			get {
				return _window;
			}
		}

		/// <summary>
		/// Read anew on each access, so a dialog gets whichever window is in front when it asks,
		/// not when Instance was first taken.
		/// </summary>
		IntPtr IWin32Window.Handle {
			get {
				return GetForegroundWindow();
			}
		}
	}
}
