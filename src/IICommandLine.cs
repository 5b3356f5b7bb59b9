using System;

namespace IFOInfo
{
	/// <summary>
	/// Summary description for IICommandLine.
	/// </summary> 
	public class IICommandLine
	{
		private string m_sErrors;
		private bool m_bValid;

		/// <summary>
		/// The name of the IFO file we want to dump.
		/// Defaults to VTS_01_0.IFO.
		/// </summary>
		public string IFOFile;

		/// <summary>
		/// Whether chapter information should be dumped.
		/// Defauts to true.
		/// </summary>
		public bool DumpChapters;

		/// <summary>
		/// Wheter we should use HMS or Frames as the time
		/// format in the chapter list.
		/// Default to false, ie. Frames are used by default.
		/// </summary>
		public bool UseHMS;

		/// <summary>
		/// An optional program chain to dump.
		/// Default to -1, ie. dump all program chains.
		/// </summary>
		public int PGC;

		/// <summary>
		/// The frame rate we want to use when calculating display
		/// time for chapters.
		/// Defaults to 23.976
		/// </summary>
		public double FPS;

		/// <summary>
		/// Since most DVDs have one chapter program chain that is longest, what 
		/// this option does is assume that main movie to be in that longest 
		/// program chains, and as such, PGCs of lesser length are considered
		/// to be chapter menus.
		/// </summary>
		public bool UseLongestPGC;

		/// <summary>
		/// This gets around PGCs that are say roughly 10 secs long, which show up
		/// occasionally.
		/// </summary>
		public int ChapterMinimum;

		/// <summary>
		/// When UseLongestPGC is true, then this option indicates that we want chapter
		/// menu PGCs to be displayed.
		/// </summary>
		public bool AlwaysDisplayPGC;

		/// <summary>
		/// Parses switches and positional arguments in one pass. Validity starts true, and nothing
		/// in this constructor clears it, so only a later call to AddError marks the line as
		/// invalid.
		/// </summary>
		public IICommandLine(string[] args)
		{
			m_sErrors		= "";
			m_bValid		= true; // starting out

			// Set some defaults.
			DumpChapters	= true;
			UseHMS			= false;
			IFOFile			= "VTS_01_0.IFO";
			PGC				= -1;
			FPS				= 23.976;
			UseLongestPGC	= false;
			ChapterMinimum	= 3;
			AlwaysDisplayPGC= false;

			int iArg=0;
			System.Collections.ArrayList otherArgs = new System.Collections.ArrayList();

			// Holds which option is still waiting for its value, so that the next argument is
			// taken as that value instead of being parsed as a switch or a file name.
			NextArg nxtArg = NextArg.None;

			for (; iArg < args.Length; iArg++)
			{
				// Is the last option expecting a value?
				if (nxtArg != NextArg.None)
				{
					// The value is converted without raising an exception, so a bad number quietly
					// becomes 0. For example "-p x" sets PGC to 0, not to the default of -1.
					switch(nxtArg)
					{
						case NextArg.ProgramChain:
							PGC = IIGlobal.ToInt(args[iArg]);
							break;
						case NextArg.FPS:
							FPS = IIGlobal.ToDouble(args[iArg]);
							break;
						case NextArg.ChapterMinimum:
							ChapterMinimum = IIGlobal.ToInt(args[iArg]);
							break;
					}

					nxtArg = NextArg.None;
					// The value has been consumed, so it must not also fall through to switch
					// parsing or become the file name.
					continue;
				}

				// Make sure we have a legit option.
				string str = args[iArg].Length > 0 ? args[iArg].Substring(0, 1) : "";
				// An empty argument is not a switch. Both "-" and "/" start a switch.
				if ( "-" == str || "/" == str )
				{
					// Several letters can share one switch, as in "-chl". Only the last
					// value-taking letter in the group gets the following argument.
					nxtArg = this.ParseOptions(ref iArg, args[iArg].Substring(1));
					continue;
				}
				
				// Otherwise we assume it to be the filename.
				otherArgs.Add(args[iArg]);
			}

			// Filename or any additional argument default to VTS_01_0.IFO.
			if ( otherArgs.Count > 0 )
				IFOFile = (string) otherArgs[0];

			// Only the first non-switch argument is used as the file name. Any further ones just
			// produce a warning.
			if ( otherArgs.Count > 1 )
				AddWarning("Ignoring extra command line arguments");
		}
		//______________________________________________________________________
		// Parse one or more options.
		private NextArg ParseOptions(ref int i, string opts)
		{
			// If a group names more than one value-taking option, as in "-pf", the later one wins
			// and the earlier one gets no value.
			NextArg nxtArg = NextArg.None;

			for ( int j = 0; j < opts.Length; j++ )
			{
				switch( opts[j] )
				{
					case 'C':
					case 'c':
						DumpChapters = true;
						break;
					case 'H':
					case 'h':
						UseHMS = true;
						break;
					case 'P':
					case 'p':
						nxtArg = NextArg.ProgramChain;
						break;
					case 'F':
					case 'f':
						nxtArg = NextArg.FPS;
						break;
					case 'L':
					case 'l':
						this.UseLongestPGC = true;
						break;
					case 'M':
					case 'm':
						nxtArg = NextArg.ChapterMinimum;
						break;
					case 'D':
					case 'd':
						this.AlwaysDisplayPGC = true;
						break;

					default:
						// The "-" is always used when reporting an unknown letter, even if the
						// user typed "/".
						this.UnknownOptionWarning("-" + opts[j]);
						break;
				}
			}
	
			return nxtArg;
		}
		//______________________________________________________________________
		private enum NextArg	// Option of next argument.
		{
			None,
			ProgramChain,
			FPS,
			ChapterMinimum
		}

		public bool Valid { get { return m_bValid;} }

		/// <summary>
		/// Add an error and set validity to false.
		/// </summary>
		/// <param name="format">Text to add with placeholders in the format {0, 1, ...}, etc.</param>
		/// <param name="args">Parameters to substitute into the text.</param>
		public void AddError (string format, params string[] args) 
		{
			m_sErrors += "Error: " + String.Format(format, args) + "\n";
			m_bValid = false;
		}

		/// <summary>
		/// Add a warning message to the output
		/// </summary>
		public void AddWarning (string format, params string[] args) 
		{
			m_sErrors += "Warning: " + String.Format(format, args) + "\n";
		}

		/// <summary>
		/// Generate a warning that we are ignoring an unknown option.
		/// </summary>
		public void UnknownOptionWarning (string sOption)
		{
			AddWarning("Unknown option: {0}", sOption);
		}

		public string Errors { get { return m_sErrors;} }
	}
}
