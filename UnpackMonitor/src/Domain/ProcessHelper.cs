using System;
using System.Diagnostics;
using System.Linq;

namespace UnpackMonitor.Domain {
	public class ProcessHelper {
		/// <summary>
		/// Kills all processes with the specified name, except the current process
		/// </summary>
		/// <param name="name">Name of proccess to kill</param>
		public static void KillProccessIfRunning(string name) {

			// Any exception, such as access denied on one process, ends the loop silently, so
			// later matches keep running.
			try {
				var procceses = Process.GetProcesses();
				var myProcessId = Process.GetCurrentProcess().Id;
				// Exact, case-sensitive name match, skipping this process so the caller never
				// kills itself.
				bool CheckForProccessName(Process process) { return process.ProcessName.Equals(name) && process.Id != myProcessId; }

				foreach (var process in procceses.Where(CheckForProccessName)) {
					process.Kill();
				}
			} catch (Exception) {
				// Surpressed
			}

		}
	}
}
