using System;
using System.Diagnostics;

namespace IFOInfo
{
	/// <summary>
	/// Summary description for IIGlobal.
	/// </summary>
	public class IIGlobal
	{
		public IIGlobal()
		{
		}
		//____________________________________________________________________________
		// Convert an object to integer w/o causing exception.
		public static int ToInt(object ob)
		{
			try
			{
				return Convert.ToInt32(ob);
			}
			catch (System.Exception)
			{
			}
			return 0;
		}

		//____________________________________________________________________________
		// Convert an object to double w/o causing exception.
		public static double ToDouble(object ob)
		{
			try
			{
				return Convert.ToDouble(ob);
			}
			catch (System.Exception)
			{
			}			
			return 0.0;
		}
		/// <summary>
		/// Get the version of this program.
		/// </summary>
		public static string GetVersion () 
		{
			return FileVersionInfo.GetVersionInfo(typeof(IIGlobal).Assembly.Location).ProductVersion;
		}
	}
}
