// Stand-in for ActiveSync's Application Manager, CEAPPMGR.EXE. There is no device here, so it only
// reads the .ini install file it is started with and prints each CAB file it would send to the device.
using System;
using System.Collections.Generic;
using System.IO;

namespace CEAPPMGR
{
	public class ApplicationManager
	{
		public static int Main(string[] args)
		{
			// Values of the .ini file by "Section/Key", for example "CEAppManager/Component".
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string strIniFile, strSection = "", strComponent, strCabFiles;
			try
			{
				strIniFile = Path.GetFullPath(args[0]);
				foreach(string strLine in File.ReadAllLines(strIniFile))
				{
					string strText = strLine.Trim();
					int nEquals = strText.IndexOf('=');
					if(strText.StartsWith("[") && strText.EndsWith("]"))
						strSection = strText.Substring(1, strText.Length - 2).Trim();
					else if(nEquals > 0)
						values[strSection + "/" + strText.Substring(0, nEquals).Trim()] = strText.Substring(nEquals + 1).Trim();
				}
			}
			catch(Exception ex)
			{
				Console.Error.WriteLine("CEAPPMGR: cannot read the install file: " + ex.Message);
				return 1;
			}

			// The component named in [CEAppManager] lists its CAB files, which lie beside the .ini file.
			if(!values.TryGetValue("CEAppManager/Component", out strComponent) ||
				!values.TryGetValue(strComponent + "/CabFiles", out strCabFiles))
			{
				Console.Error.WriteLine("CEAPPMGR: " + strIniFile + " names no component with CAB files.");
				return 1;
			}
			foreach(string strCab in strCabFiles.Split(','))
			{
				string strCabPath = Path.Combine(Path.GetDirectoryName(strIniFile), strCab.Trim());
				Console.WriteLine("{0} from {1}: {2}{3}", strComponent, strIniFile, strCabPath,
					File.Exists(strCabPath) ? "" : " (missing)");
			}
			return 0;
		}
	}
}
