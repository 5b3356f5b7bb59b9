using System;
using System.IO;
namespace IFOInfo
{
	/// <summary>
	/// Entry point for the command-line tool. It reads one title-set information file and prints
	/// chapter lists for its program chains, picked by the options.
	/// </summary>
	class Program
	{
		[STAThread]
		static private void Main(string[] args)
		{
			// With no arguments, only the usage text is printed.
			if (args.Length < 1)
			{
				Usage();
				return;
			}

			// Any parse errors are written before the validity check, so the user sees why the run
			// stops.
			IICommandLine cl = new IICommandLine(args);
			Console.Write(cl.Errors);
			if (!cl.Valid) return;

			// The file is read and parsed in the constructor. A failure shows only through Valid
			// and Errors, not an exception.
			IFOFile ifo = new IFOFile(cl.IFOFile);
			if (!ifo.Valid)
			{
				Console.WriteLine(ifo.Errors);
				return;
			}

			// Enforce parameters from command line
			ifo.Format = ChapterFormat.Frames;
			// The format and frame rate must be set before GetChapterList, because they are
			// applied while the chapter strings are built.
			if (cl.UseHMS) ifo.Format = ChapterFormat.HMS;
			ifo.FPS = cl.FPS;

			IFOFile.ChapterList[] chapterList = ifo.GetChapterList();

			// Handle the -l option
			if (cl.UseLongestPGC)
			{
				// Only a strictly longer cell replaces the current pick, so on a tie the first
				// chain in file order wins. If no chain has a positive time, an empty string is
				// printed.
				int iTime = 0;
				string longestList = "";
				foreach (IFOFile.ChapterList cList in chapterList)
				{
					if (cList.iMaxTime > iTime)
					{
						iTime = cList.iMaxTime;
						longestList = cList.Chapters;
					}
				}

				Console.Write(longestList);
				return;
			}

			// Handle the -p option
			if (cl.PGC >= 0)
			{
				// Every chain whose number matches is printed, but numbers come from array
				// positions, so at most one matches.
				bool bFoundPGC = false;
				foreach (IFOFile.ChapterList cList in chapterList)
				{
					if (cl.PGC == cList.ProgramChain)
					{
						bFoundPGC = true;
						Console.Write(cList.Chapters);
					}
				}

				if (!bFoundPGC)
				{
					Console.WriteLine("Error:  Could not locate program chain {0}", cl.PGC);
				}

				return;
			}

			// Default to all program chains
			{
				// Let's see if we have more than one list that meets the criteria
				int iCount = 0;
				// This first pass counts the lists that pass the minimum, so the header can be
				// left out when only one would print.
				foreach (IFOFile.ChapterList cList in chapterList)
					if (cList.iNumChapters >= cl.ChapterMinimum) iCount++;

				foreach (IFOFile.ChapterList cList in chapterList)
				{
					if (cList.iNumChapters < cl.ChapterMinimum) continue;

					// Display the program chain number if we have an option to
					// or if there is more than one program chain meeting the criteria
					if (cl.AlwaysDisplayPGC || iCount > 1)
						Console.WriteLine("[Program Chain {0}]", cList.ProgramChain);

					Console.WriteLine(cList.Chapters);
				}

				return;
			}
		}

		/// <summary>
		/// The version and the program path are filled into the text at run time.
		/// </summary>
		static private void Usage()
		{
			Console.WriteLine(
				"IFOInfo, version {0}\n\n" +
				"Usage:    {1} [-chl] [-p pgc] [-f FPS] [-m min] <IFO File>\n\n" +
				"Options:  -f   Set assumed framerate to FPS (default: 23.976)\n"+
				"          -c   Dump the chapter list (default)\n" +
				"          -p   Dump program chain number \"pgc\" (default: all)\n" +
				"          -l   Dump only the PGC with the most entries (overrides -p)\n" +
				"          -h   Use hh:mm:ss:fff format (default: frames)\n" +
				"          -m   Display only lists with at least \"min\" entries (default: 3)\n" +
				"          -d   Display the PGC number even if there is only one list\n",
				IIGlobal.GetVersion(),
				System.Environment.GetCommandLineArgs()[0]);
		}
	}
}
