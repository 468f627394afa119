/*
 * Provides UI-tree, file-name and substring helpers, and on startup runs a command-line export:
 * arguments that parse into ExportOptions go to a ScriptExporter, and then the application shuts
 * down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using CommandLine;

namespace Voicehandler
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>

	public partial class App : Application
	{
		/// <summary>
		/// Matches the exact runtime type, not subclasses. It returns null at the root or at a
		/// parent that is not a FrameworkElement.
		/// </summary>
		public static object GetFirstParentOfType( FrameworkElement apElement, Type apType )
		{
			if (apElement.Parent == null)
				return null;
			if (apElement.Parent.GetType() == apType)
				return apElement.Parent;
			if (apElement.Parent is FrameworkElement)
				return GetFirstParentOfType(apElement.Parent as FrameworkElement, apType);
			return null;
		}
	
		/// <summary>
		/// For example, ("Intro", "Door", 5, "Bob", 12) gives "intro_door_005_bob_012".
		/// </summary>
		public static string GenerateFileName(string sScene, string sSubject, int nVoice, string sChar, int nSound)
		{
			string szNumberPortion = ZeroPadded(nVoice, 3);
			string szSoundPortion = ZeroPadded(nSound, 3);
            return (sScene + "_" + sSubject + "_" + szNumberPortion + "_" + sChar + "_" + szSoundPortion).ToLower();
		}

		private static string ZeroPadded(int alNum, int alPadding)
		{
			string sNumberString = "";
			// Adds one zero per power of ten below 10^alPadding that exceeds alNum: 7 with padding
			// 3 gets two ("007"), 42 gets one ("042"), and wider numbers get none and are not cut.
			for(int i=10;i < Math.Pow(10, alPadding);i*=10)
			{
			    if (alNum < i)
				{
					sNumberString += "0";
				}
			}
			sNumberString += alNum.ToString();
			return sNumberString;
		}	
		
		
		public static int CountSubstrings(string sText, string sSubString) 
		{
			int nCount = 0;
			if (sSubString != "")
			{
				// Stepping past each match counts non-overlapping hits, so "aa" is found twice in
				// "aaaa". Without the empty check above, IndexOf would keep matching "" at the
				// same position and the loop would never end.
				for (int pos = 0; (pos = sText.IndexOf(sSubString, pos, StringComparison.InvariantCulture)) != -1; pos += sSubString.Length) 
				{
					++nCount;
				}
			}
			return nCount;
		}
			
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // WithParsed runs only when the arguments parse into ExportOptions, so a failed parse
            // skips the export and the shutdown.
            Parser.Default.ParseArguments<ExportOptions>(e.Args)
                .WithParsed( opts => 
                    {
                        CommandLineExport(opts);
                    });
        }
        
        private void CommandLineExport(ExportOptions opts)
        {
            var exporter = new ScriptExporter();
            exporter.CommandLineExport(opts);
            
			Application.Current.Shutdown();
            return;
        }
    }
		
}
