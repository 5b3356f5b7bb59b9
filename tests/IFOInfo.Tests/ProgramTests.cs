using System;
using System.IO;
using IFOInfo;
using Xunit;

// The runs swap Console.Out and the current folder, so they must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IFOInfo.Tests
{
	/// <summary>
	/// Runs the program through its own entry point on a small title-set file and reads what it
	/// prints.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		private readonly string m_sDir;
		private readonly string m_sFile;

		public ProgramTests()
		{
			m_sDir = Directory.CreateTempSubdirectory("ifoinfo").FullName;
			// Relative, since an argument that begins with "/" is read as a switch.
			m_sFile = Path.GetRelativePath(Environment.CurrentDirectory, Path.Combine(m_sDir, "VTS_01_0.IFO"));
			File.WriteAllBytes(m_sFile, MakeIFO());
		}

		public void Dispose()
		{
			Directory.Delete(m_sDir, true);
		}

		/// <summary>
		/// Writes a header sector whose PGCIT start (0xCC) points at sector 1, where four program
		/// chains stand. Cell times are BCD hh mm ss ff; a negative time marks a cell whose
		/// category is negative (a later angle of a block).
		/// </summary>
		private static byte[] MakeIFO()
		{
			byte[] data = new byte[2 * 2048];
			Put(data, 0xCC, 1, 4);
			int iTable = 2048;
			int[][] maps = { new[] { 1, 2, 3 }, new[] { 1, 3, 4, 5 }, new[] { 1, 2 }, new[] { 1, 2, 3, 4 } };
			int[][] times =
			{
				new[] { 0x00000100, 0x00000100, 0x00000100 },				// 1 s cells
				new[] { 0x000100D5, -0x00003000, 0x00200050, 0x00020000, 0x00000300 },
				new[] { 0x00050000, 0x00050000 },
				new[] { 0x00020000, 0x00020000, 0x00020000, 0x00020000 }	// no command table
			};
			Put(data, iTable, maps.Length, 2);
			int iPos = 8 + 8 * maps.Length;
			for (int i = 0; i < maps.Length; i++)
			{
				Put(data, iTable + 8 + 8 * i + 4, iPos, 4);
				int iPGC = iTable + iPos;
				data[iPGC + 2] = (byte) maps[i].Length;
				data[iPGC + 3] = (byte) times[i].Length;
				int iAt = 0xEC;
				if (i != 3)
				{
					// A command table with one pre-command on chain 2 and none elsewhere.
					Put(data, iPGC + 0xE4, iAt, 2);
					Put(data, iPGC + iAt, i == 2 ? 1 : 0, 2);
					iAt += i == 2 ? 16 : 8;
				}
				Put(data, iPGC + 0xE6, iAt, 2);
				foreach (int iCell in maps[i]) data[iPGC + iAt++] = (byte) iCell;
				Put(data, iPGC + 0xE8, iAt, 2);
				foreach (int iTime in times[i])
				{
					if (iTime < 0) Put(data, iPGC + iAt, 0x8000, 2);
					Put(data, iPGC + iAt + 4, Math.Abs(iTime), 4);
					iAt += 24;
				}
				Put(data, iPGC + 0xEA, iAt, 2);
				for (int j = 0; j < times[i].Length; j++)
					data[iPGC + iAt + 4 * j + 3] = (byte) (j + 1);
				iPos += iAt + 4 * times[i].Length;
			}
			return data;
		}

		/// <summary>
		/// Writes iValue big-endian in iSize bytes.
		/// </summary>
		private static void Put(byte[] data, int iAt, int iValue, int iSize)
		{
			for (int i = iSize - 1; i >= 0; i--, iValue >>= 8)
				data[iAt + i] = (byte) iValue;
		}

		private static string Run(params string[] args)
		{
			TextWriter stdout = Console.Out;
			StringWriter sw = new StringWriter();
			Console.SetOut(sw);
			try
			{
				typeof(IFOFile).Assembly.EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				Console.SetOut(stdout);
			}
			return sw.ToString();
		}

		private const string sChain1 = "[Chapters]\n1=0 Chapter 1\n2=1451 Chapter 2\n3=30231 Chapter 3\n";
		private const string sChain3 = "[Chapters]\n1=0 Chapter 1\n2=2877 Chapter 2\n3=5754 Chapter 3\n4=8631 Chapter 4\n";
		private const string sDefaultRun = "[Program Chain 1]\n" + sChain1 + "\n[Program Chain 3]\n" + sChain3 + "\n";

		[Fact]
		public void NoArgumentsPrintsUsage()
		{
			string[] lines = Run().Split('\n');
			Assert.Equal("IFOInfo, version 1.0.0", lines[0]);
			Assert.StartsWith("Usage:    " + Environment.GetCommandLineArgs()[0] + " [-chl]", lines[2]);
		}

		[Fact]
		public void DefaultRunListsChainsWithThreeChaptersInFrames()
		{
			Assert.Equal(sDefaultRun, Run(m_sFile));
		}

		[Fact]
		public void FrameRateAndHMS()
		{
			Assert.Equal("[Chapters]\n1=0 Chapter 1\n2=3000 Chapter 2\n3=6000 Chapter 3\n4=9000 Chapter 4\n",
				Run("-f", "25", "-p", "3", m_sFile));
			Assert.Equal("[Chapters]\n1=00:00:00.000 Chapter 1\n2=00:02:00.000 Chapter 2\n" +
				"3=00:04:00.000 Chapter 3\n4=00:06:00.000 Chapter 4\n", Run("-h", "-p", "3", m_sFile));
		}

		[Fact]
		public void MinimumAndAlwaysShowChain()
		{
			Assert.Equal(sChain3 + "\n", Run("-m", "4", m_sFile));
			Assert.Equal("[Program Chain 3]\n" + sChain3 + "\n", Run("-dm", "4", m_sFile));
		}

		[Fact]
		public void OneProgramChain()
		{
			Assert.Equal("[Chapters]\n1=0 Chapter 1\n2=7193 Chapter 2\n", Run("-p", "2", m_sFile));
			Assert.Equal("Error:  Could not locate program chain 7\n", Run("-p", "7", m_sFile));

			// A program map start of 0 means the chain has no program map, so no chapters.
			byte[] data = File.ReadAllBytes(m_sFile);
			int iPGC = 2048 + (data[2048 + 8 + 24 + 6] << 8 | data[2048 + 8 + 24 + 7]);
			data[iPGC + 0xE6] = data[iPGC + 0xE7] = 0;
			File.WriteAllBytes(m_sFile, data);
			Assert.Equal("[Chapters]\n", Run("-p", "3", m_sFile));
		}

		[Fact]
		public void LongestCellChain()
		{
			Assert.Equal(sChain1, Run("-l", m_sFile));
		}

		[Fact]
		public void NoFileReadsVTS_01_0InCurrentFolder()
		{
			string sOld = Environment.CurrentDirectory;
			Environment.CurrentDirectory = m_sDir;
			try
			{
				Assert.Equal(sChain3, Run("-p", "3"));
			}
			finally
			{
				Environment.CurrentDirectory = sOld;
			}
		}

		[Fact]
		public void Errors()
		{
			string sMissing = Path.ChangeExtension(m_sFile, "BUP");
			Assert.StartsWith("The file \"" + sMissing + "\" could not be opened for reading [", Run(sMissing));

			File.WriteAllBytes(sMissing, new byte[0]);
			Assert.StartsWith("Invalid I_MAT format [", Run(sMissing));
			File.WriteAllBytes(sMissing, File.ReadAllBytes(m_sFile)[..2100]);
			Assert.StartsWith("Invalid VTS PGCIT format [", Run(sMissing));

			Assert.Equal("Warning: Unknown option: -x\nWarning: Ignoring extra command line arguments\n" +
				sDefaultRun, Run("-x", m_sFile, "extra"));
		}

		/// <summary>
		/// Chain 1: its first cell is 1 min and 15 frames at 30 per second; its second cell has a
		/// negative category and adds no time; its third is 20 min and 10 frames at 25 per
		/// second; its last chapter is a 3 s cell and is left out.
		/// Chain 0 has only 1 s cells, under 1280 ms, and so no chapter text.
		/// </summary>
		[Fact]
		public void ChapterRules()
		{
			Assert.Equal("[Chapters]\n1=00:00:00.000 Chapter 1\n2=00:01:00.500 Chapter 2\n3=00:21:00.900 Chapter 3\n",
				Run("-h", "-p", "1", m_sFile));
			Assert.Equal("", Run("-p", "0", m_sFile));
		}
	}
}
