/*
 * Starts the host from the command line: with fewer than two arguments it prints the usage and
 * exits, otherwise it opens the workspace folder, made absolute, on the given item and optional
 * action.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RendererHost
{
	static class Program
	{
		/// <summary>
		/// RendererHost.exe workspace-folder item-ID [action]
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: RendererHost.exe <workspace folder> <item ID> [action]");
				return;
			}
			Application.EnableVisualStyles();
			Application.Run(new HostForm(Path.GetFullPath(args[0]), args[1], args.Length > 2 ? args[2] : null));
		}
	}
}
