/*
 * Reads a DVD video title set IFO file whole into memory and, in the constructor, parses its
 * header at sector 0, whose fields give the sector numbers of the other tables that are then
 * parsed into the struct fields. Every read goes through small helpers that turn a sector number
 * and an in-sector offset into a position in the byte array and decode big-endian values.
 * GetChapterList then walks the parsed program chains, turns the BCD cell playback times into
 * milliseconds and builds one chapter text per chain in the form chosen by Format and FPS.
 * Failures are not thrown to the caller; they are appended to Errors and leave Valid false, so
 * callers should check Valid before asking for chapters.
 */
using System;
using System.IO;

namespace IFOInfo
{
	public class IFOFile
	{
		/// <summary>
		/// Every sector number read from the header is multiplied by this to reach a byte position
		/// in m_ifoData.
		/// </summary>
		private const int iSectorSize = 2048;

		private string m_sFileName;
		/// <summary>
		/// Newline-terminated messages, appended by AddError and exposed through Errors.
		/// </summary>
		private string m_sErrors;
		/// <summary>
		/// Set to true only when the file was read and every step of ParseSectors succeeded.
		/// </summary>
		private bool m_bValid = false;

		private I_MAT m_I_MAT;
		private PTT_SRPTI m_PTT_SRPTI;
		private M_PGCI_UT m_M_PGCI_UT;
		private TMAPT m_TMAPT;
		private C_ADT m_M_C_ADT;
		private VOBU_ADMAP m_M_VOBU_ADMAP;
		private C_ADT m_C_ADT;
		private VOBU_ADMAP m_VOBU_ADMAP;
		private VTS_PGCIT m_PGCIT;

		/// <summary>
		/// The whole file, indexed by sector * iSectorSize + offset; it stays null if the file
		/// could not be opened.
		/// </summary>
		private byte[] m_ifoData;

		/// <summary>
		/// Chooses between a frame count and an hh:mm:ss.fff time in GetChapterFormat; anything
		/// other than Frames gives the time form.
		/// </summary>
		public ChapterFormat Format;
		/// <summary>
		/// Used only for the Frames form, to turn milliseconds into a frame number.
		/// </summary>
		public double FPS;

		#region Data structures
		/// <summary>
		/// Structure to hold the parsed chapter list
		/// <param name="ProgramChain">
		/// The program chain number for this list</param>
		/// <param name="Chapters">
		/// The chapters themselves</param>
		/// <param name="iMaxTime">
		/// The longest cell in this program chain</param>
		/// <param name="iNumChapters">
		/// The number of chapters in this program chain</param>
		/// </summary>
		public struct ChapterList
		{
			/// <summary>
			/// Zero-based index into the VTS program chain table.
			/// </summary>
			public int ProgramChain;
			/// <summary>
			/// Left null when the longest cell in the chain is under 1280 ms; iNumChapters and
			/// iMaxTime are still filled in.
			/// </summary>
			public string Chapters;
			public int iMaxTime;
			public int iNumChapters;
		}
		#endregion
//-------------

		public IFOFile(string sFile)
		{
			m_sFileName = sFile;
			m_sErrors = "";
			m_bValid = false;

			// The StreamReader is used only for its underlying stream, which is read as raw bytes.
			StreamReader sr = null;
			try
			{ sr = new StreamReader(sFile); }
			catch (System.Exception ex)
			{
				// An unreadable file is reported through Errors and leaves Valid false, with no
				// data loaded.
				AddError("The file \"{0}\" could not be opened for reading [{1}]", sFile, ex.Message);
				return;
			}

			BinaryReader br = new BinaryReader(sr.BaseStream);

			// The whole file is loaded at once; its length is cast to int for ReadBytes.
			m_ifoData = br.ReadBytes((int) br.BaseStream.Length);
			br.Close();

			// Any table that fails to parse adds its own message in ParseSectors, and that result
			// becomes Valid.
			m_bValid = ParseSectors();
		}

		public ChapterList[] GetChapterList()
		{
			// One list per program chain search pointer in the VTS PGCIT, in table order, so the
			// list index equals the chain number.
			ChapterList [] lists = new ChapterList[m_PGCIT.arrayPGCI_SRP.Length];

			// Loop through all program chains
			for (int iPGCNum = 0; iPGCNum < m_PGCIT.arrayPGCI_SRP.Length; iPGCNum++)
			{
				lists[iPGCNum].ProgramChain = iPGCNum;
				lists[iPGCNum].iNumChapters = 0;
				string sList = "[Chapters]\n";

				PGC pgc = m_PGCIT.arrayPGCI_SRP[iPGCNum].pgc;
				int iTime = 0;	// Accumulates the playback time in MS
				int iMax = 0;	// Longest cell time

				// The program map gives the cells for each chapter,
				//   but we need to calculate the timing for each cell
				// This table will hold the times for each cell
				//   Thus if iCellIndex[4] == 10000, then the fourth
				//   cell starts at 10000ms
				byte [] programMap = pgc.baPGCProgramMap;
				// Start time of each cell in the chain, from adding the playback times of the
				// cells before it.
				int [] iCellIndex = new int[pgc.cellPlaybackIT.Length];
				for (int i = 0; i < iCellIndex.Length; i++)
				{
					int iTimeForCell = TimeInMS(pgc.cellPlaybackIT[i].iPlaybackTime);
					// The category is read as a signed 16-bit value, so a cell whose top bit is
					// set comes out negative: it adds no time, does not count toward iMax and
					// keeps a start time of 0.
					if (pgc.cellPlaybackIT[i].iCategory >= 0)
					{
						iCellIndex[i] = iTime;
						if (iTimeForCell > iMax) iMax = iTimeForCell;
						iTime += iTimeForCell;
					}
				}

				// Now loop through the program map, printing the chapter entries
				iTime = 0;
				// Each program map byte is the 1-based number of a chapter's first cell. For
				// example, a map of {1, 3} with cell times 60000, 30000 and 2000 ms puts chapter 1
				// at 0 and chapter 2 at the start of cell 3, which is 90000 ms.
				for (int i = 0; i < programMap.Length; i++)
				{
					int iCurrCellNum = programMap[i] - 1;
					int iCellTime = iCellIndex[iCurrCellNum];
					// Only the length of the chapter's first cell is checked below, not the length
					// of the whole chapter.
					int	iTimeForCell = TimeInMS(pgc.cellPlaybackIT[iCurrCellNum].iPlaybackTime);
					
					// Omit the last chapter if it is less than five seconds long
					if (i == programMap.Length - 1 && iTimeForCell < 5000) break;
	
					// Chapter numbers in the output start at 1.
					sList += GetChapterFormat(i + 1, iCellTime);
					lists[iPGCNum].iNumChapters++;
				}
				// 1280 ms is the smallest longest-cell time for which the text is kept; shorter
				// chains get a null Chapters.
				if (iMax >= 1280)
				{
					lists[iPGCNum].Chapters = sList;
				}
				lists[iPGCNum].iMaxTime = iMax;
			}

			return lists;
		}


		#region Conversion functions

		// convert a chapter to the required format
		private string GetChapterFormat(int iChapter, int iTime)
		{
			string sReturn;
			// Both forms write the chapter number twice, as the key and in the title.
			switch (Format)
			{
			case ChapterFormat.Frames:
				// Milliseconds become frames rounded half up; for example 90000 ms at 23.976 fps
				// gives 2157.84 + 0.5, truncated to 2158.
				sReturn = string.Format("{0}={1} Chapter {2}\n",
					iChapter, (int) (iTime * FPS / 1000.0 + 0.5), iChapter);
				break;
			default:
				sReturn = string.Format("{0}={1} Chapter {2}\n",
					iChapter, MSToHMS(iTime), iChapter);
				break;
			}
			return sReturn;
		}

		private int FromBCD(int iBCD)
		{
			// Each 4-bit nibble, from low to high, is one decimal digit; for example 0x45 gives 5
			// + 4 * 10 = 45. A value of zero or less returns 0.
			int iReturn = 0;

			int iPlace = 1;
			while (iBCD > 0)
			{
				iReturn += iPlace * (iBCD & 0x0F);
				iBCD >>= 4;
				iPlace *= 10;
			}

			return iReturn;
		}

		/// <summary>
		/// The input packs hours, minutes, seconds and frames as four BCD bytes, high to low. The
		/// low 6 bits of the frame byte are the frames; its top 2 bits are the rate, 01 for 25
		/// frames per second, else 30. For example, 0x01234515 gives 1 h, 23 min, 45 s and 15
		/// frames, which is 3600000 + 1380000 + 45000 + 500 = 5025500 ms.
		/// </summary>
		private int TimeInMS(int iTime)
		{
			int ms = FromBCD(iTime % 0x40) * 1000 / ((iTime & 0xC0) == 0x40 ? 25 : 30);
			ms += FromBCD((iTime / 0x100) % 0x100) * 1000;
			ms += FromBCD((iTime / 0x10000) % 0x100) * 60 * 1000;
			ms += FromBCD((iTime / 0x1000000)) * 3600 * 1000;

			return ms;
		}

		private string MSToHMS(int iMS)
		{
			// Hours do not wrap at 24; for example 5025500 ms gives "01:23:45.500".
			return(string.Format("{0:00}:{1:00}:{2:00}.{3:000}",
				iMS / 3600000,
				iMS / 60000 % 60,
				iMS / 1000 % 60,
				iMS % 1000));
		}
		#endregion	// End of conversion functions

		#region IFOFile functions

		// Sector/Offset from Table 3.1.2.3-1 in the specification
		private void Parse_I_MAT(int iSector)
		{
			// Offsets are bytes from the start of the given sector, and every multi-byte field is
			// big-endian.
			m_I_MAT.sVMGIdentifier			= StringAt(iSector, 0, 12);
			m_I_MAT.iLastSectorVTS			= IntAt(iSector, 12);
			m_I_MAT.iLastSectorVTSI			= IntAt(iSector, 28);
			m_I_MAT.bSpecificationVersion	= ByteAt(iSector, 33);
			m_I_MAT.iVTSCategory			= IntAt(iSector, 34);
			m_I_MAT.iVMGNumVolumes			= ShortAt(iSector, 38);
			m_I_MAT.iVMGThisVolume			= ShortAt(iSector, 40);
			m_I_MAT.bDiscSide				= ByteAt(iSector, 42);
			m_I_MAT.iVMGNumTitleSets		= ShortAt(iSector, 62);
			m_I_MAT.baProviderID			= BytesAt(iSector, 64, 32);
			m_I_MAT.baPOSCode				= BytesAt(iSector, 96, 8);
			m_I_MAT.iVTSI_MAT_End			= IntAt(iSector, 128);
			m_I_MAT.iFirstPGC_Start			= IntAt(iSector, 132);
			m_I_MAT.iVTSM_VOBS_Start		= IntAt(iSector, 192);
			m_I_MAT.iVTSTT_VOBS_Start		= IntAt(iSector, 196);
			m_I_MAT.iVTS_PTT_SRPT_Start		= IntAt(iSector, 200);
			m_I_MAT.iVTS_PGCIT_Start		= IntAt(iSector, 204);
			m_I_MAT.iVTSM_PGCI_UT_Start		= IntAt(iSector, 208);
			m_I_MAT.iVTS_TMAPT_Start		= IntAt(iSector, 212);
			m_I_MAT.iVTSM_C_ADT_Start		= IntAt(iSector, 216);
			m_I_MAT.iVTSM_VOBU_ADMAP_Start	= IntAt(iSector, 220);
			m_I_MAT.iVTS_C_ADT_Start		= IntAt(iSector, 224);
			m_I_MAT.iVTS_VOBU_ADMAP_Start	= IntAt(iSector, 228);
			m_I_MAT.iVTSM_VOBS_VideoAttr		= ShortAt(iSector, 256);
			m_I_MAT.bVTSMNumAudio			= ByteAt(iSector, 259);
			// Each attribute array is sized by the count byte read just before it, one row per
			// stream, with 8 bytes for audio and 6 for sub-pictures.
			m_I_MAT.baVTSMAudioAttr			= Bytes2DAt(iSector, 260, m_I_MAT.bVTSMNumAudio, 8);
			m_I_MAT.bVTSMNumSBStreams		= ByteAt(iSector, 341);
			m_I_MAT.baVTSMSubAttr			= Bytes2DAt(iSector, 342, m_I_MAT.bVTSMNumSBStreams, 6);
			m_I_MAT.iVTSTT_VOBSVidAttr		= ShortAt(iSector, 512);
			m_I_MAT.bVTSTT_VOBSNumAudio		= ByteAt(iSector, 515);
			m_I_MAT.baVTSTT_VOBSAudAttr		= Bytes2DAt(iSector, 516, m_I_MAT.bVTSTT_VOBSNumAudio, 8);
			m_I_MAT.bVTSTT_VOBSNumSub		= ByteAt(iSector, 597);
			m_I_MAT.baVTSTT_VOBSSubAttr		= Bytes2DAt(iSector, 598, m_I_MAT.bVTSTT_VOBSNumSub, 6);
		}

		private void AddError(string strFormat, params string[] arrStrings)
		{
			// arrStrings fills the placeholders in strFormat in order; each message ends with a
			// newline so several stack up in Errors.
			m_sErrors += String.Format(strFormat, arrStrings) + "\n";
		}

		#endregion

		#region Properties

		public bool Valid
		{ get { return m_bValid; } }

		public string Errors
		{ get { return m_sErrors; } }

		#endregion
		#region Data Access Functions

		private string StringAt(
			int iSector,	// Sector in IFO file
			int iStart,		// Offset in sector
			int iLength)	// Length of string to extract
		{
			string sRet = "";

			// The sector number is turned into a byte position before reading.
			iStart += iSector * iSectorSize;
			for (int i = iStart; i < iStart + iLength; i++)
				sRet += (char) m_ifoData[i];

			return sRet;
		}

		private int IntAt(
			int iSector,
			int iOffset)
		{
			iOffset += iSector * iSectorSize;

			// Big-endian: 00 00 01 02 gives 258. A first byte of 0x80 or more gives a negative
			// int.
			return ( m_ifoData[iOffset] << 24 |
					 m_ifoData[iOffset + 1] << 16 |
					 m_ifoData[iOffset + 2] << 8 |
					 m_ifoData[iOffset + 3] );
		}

		private byte[] BytesAt(
			int iSector,
			int iStart,
			int iLength)
		{
			// Copies iLength bytes starting at the sector-relative offset, with no check against
			// the file length.
			iStart += iSector * iSectorSize;
			byte[] bsRet = new byte[iLength];
			int j = 0;

			for (int i = iStart; i < iStart + iLength; i++)
			{
				bsRet[j] = m_ifoData[i];
				j++;
			}

			return bsRet;
		}

		private int[] IntsAt(
			int iSector,
			int iStart,
			int iCount)
		{
			int[] iRet = new int[iCount];
			// The offset stays sector-relative here, because IntAt adds the sector base itself.
			for (int i = iStart, j = 0; j < iCount; i += 4, j++)
			{
				iRet[j] = IntAt(iSector, i);
			}
			return iRet;
		}

		private short[] ShortsAt(
			int iSector,
			int iStart,
			int iCount)
		{
			short[] iRet = new short[iCount];
			// Reads iCount consecutive big-endian 16-bit values, 2 bytes apart.
			for (int i = iStart, j = 0; i < iStart + iCount * 2; i += 2, j++)
				iRet[j] = ShortAt(iSector, i);

			return iRet;
		}

		private long[] LongsAt(
			int iSector,
			int iStart,
			int iCount)
		{
			long[] laRet = new long[iCount];
			for (int i = iStart, j = 0; i < iStart + iCount * 8; i += 8, j++)
			{
				// The low half is cast to uint so that its sign is not extended over the high 32
				// bits in the OR.
				laRet[j] = ( (long) IntAt(iSector, i) << 32) |
						   (uint) IntAt(iSector, i+4);
			}
			return laRet;
		}

		// This is for reading an array of bytes, innerSize bytes wide
		private byte[,] Bytes2DAt(
			int iSector,
			int iStart,
			int iCount,
			int iInnerSize)
		{
			// Rows are laid out one after another, so row j starts iInnerSize * j bytes after
			// iStart.
			iStart += iSector * iSectorSize;
			byte[,] baRet = new byte[iCount, iInnerSize];
			for (int i = iStart, j = 0; j < iCount; i += iInnerSize, j++)
				for (int k = 0; k < iInnerSize; k++)
					baRet[j, k] = m_ifoData[i+k];
			return baRet;
		}

		private short ShortAt(
			int iSector,
			int iOffset)
		{
			iOffset += iSector * iSectorSize;

			// The cast to short makes values of 0x8000 and above negative; counts read this way
			// then size arrays.
			return (short) ( m_ifoData[iOffset] << 8 |
							 m_ifoData[iOffset + 1] );
		}

		private byte ByteAt(
			int iSector,
			int iOffset)
		{
			// Single byte at sector * 2048 + offset.
			return m_ifoData[iSector * iSectorSize + iOffset];
		}

		#endregion
//--------------

		#region File Parsing Functions

		private bool ParseSectors()
		{
			// Table 3.1.2.3-1
			// I_MAT
			// [M_VOB]
			// [TT_SRPT]
			// [M_PGCI_UT]
			// PGCIT
			// [MAPT]
			// [VTS_ATRT]
			// Backup I_MAT
			// [TXTDT_MGI]
			// [M_C_ADT]
			// [M_VOBU_ADMAP]
			// [C_ADT]
			// [VOBU_ADMAP]
			// [VTSM_C_ADT]
			// [VTSM_VOBU_ADMAP]
			// VTS_PTT_SRPT
	
			try
			{
				// The header goes first because every later call takes its start sector from
				// m_I_MAT.
				Parse_I_MAT(0);	// Header				
			}
			catch (System.Exception ex)
			{ AddError("Invalid I_MAT format [{0}]", ex.Message); return(false); }
			
			// Each table has its own try so the message names it; the first failure returns false,
			// and the tables after it stay unparsed.
			try
			{ Parse_M_VOB(m_I_MAT.iVTSM_VOBS_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid M_VOB format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_PTT_SRPTI(m_I_MAT.iVTS_PTT_SRPT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid PTT_SRPTI format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_M_PGCI_UT(m_I_MAT.iVTSM_PGCI_UT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid M_PGCI_UT format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_PGCIT(m_I_MAT.iVTS_PGCIT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid VTS PGCIT format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_TMAPT(m_I_MAT.iVTS_TMAPT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid MAPTI format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_VTS_ATRT(m_I_MAT.iVTS_ATRT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid VTS_ATRT format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_M_C_ADT(m_I_MAT.iVTSM_C_ADT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid M_C_ADT format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_M_VOBU_ADMAP(m_I_MAT.iVTSM_VOBU_ADMAP_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid M_VOBU_ADMAP format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_C_ADT(m_I_MAT.iVTS_C_ADT_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid M_C_ADT format [{0}]", ex.Message); return(false); }
			
			try
			{ Parse_VOBU_ADMAP(m_I_MAT.iVTS_VOBU_ADMAP_Start); }
			catch (System.Exception ex)
			{ AddError("Invalid M_VOBU_ADMAP format [{0}]", ex.Message); return(false); }

			return(true);
		}

		private void Parse_M_VOB(int iSector)
		{
			// A start sector of 0 means the table is absent.
			if (iSector == 0)
			{
				return;
			}
		}

		private void Parse_PTT_SRPTI(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			
			// All offsets below are bytes from the start of this table's sector.
			m_PTT_SRPTI.iNum_TUSP_TTU		= ShortAt(iSector, 0);
			m_PTT_SRPTI.iPTT_SRPT_End		= IntAt(iSector, 4);
			m_PTT_SRPTI.iaTTU_Offsets		= IntsAt(iSector, 8, m_PTT_SRPTI.iNum_TUSP_TTU);

			if (m_PTT_SRPTI.iaTTU_Offsets.Length < 1) return;
			m_PTT_SRPTI.arrayTTU = new TTU[m_PTT_SRPTI.iNum_TUSP_TTU];
			for (int i = 0; i < m_PTT_SRPTI.iNum_TUSP_TTU; i++)
			{
				int iStart = m_PTT_SRPTI.iaTTU_Offsets[i];
				int iEnd = m_PTT_SRPTI.iPTT_SRPT_End;
				if (m_PTT_SRPTI.iaTTU_Offsets.Length > i + 1)
					iEnd = m_PTT_SRPTI.iaTTU_Offsets[i+1];
				// Each title unit runs to the next unit's offset, or for the last unit to the
				// table's end address, which is its last byte. It is split into 4-byte entries;
				// for example offsets 12 and 20 with an end of 31 give (20 + 1 - 12) / 4 = 2 and
				// (31 + 1 - 20) / 4 = 3 entries.
				int iLength = (iEnd+1-iStart) / 4;
				m_PTT_SRPTI.arrayTTU[i].ptt= new PTT[iLength];

				int j = 0;
				int k = 0;
				while (j < iLength)
				{
					// Each 4-byte entry holds a 16-bit program chain number followed by a 16-bit
					// program number.
					m_PTT_SRPTI.arrayTTU[i].ptt[j].PGCN	= ShortAt(iSector, iStart + k);
					m_PTT_SRPTI.arrayTTU[i].ptt[j].PGN	= ShortAt(iSector, iStart + k + 2);
					j++;
					k += 4;
				}
			}
		}

		private void Parse_M_PGCI_UT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			
			m_M_PGCI_UT.iNum_VTSM_PGCI_LU	= ShortAt(iSector, 0);
			m_M_PGCI_UT.iVTSM_PGCI_End		= IntAt(iSector, 4);
			m_M_PGCI_UT.arrayPGCILU = new VTSM_PGCI_LU[m_M_PGCI_UT.iNum_VTSM_PGCI_LU];

			// Language unit entries are 8 bytes each and follow an 8-byte header.
			for (int i = 8, j = 0;
				 j < m_M_PGCI_UT.iNum_VTSM_PGCI_LU;
				 j++, i+=8)
			{
				m_M_PGCI_UT.arrayPGCILU[j].iVTSMLC				= ShortAt(iSector, i);
				m_M_PGCI_UT.arrayPGCILU[j].bVTSMEM				= ByteAt(iSector, i+3);
				m_M_PGCI_UT.arrayPGCILU[j].VTSM_LU_Start		= IntAt(iSector, i+4);
				// The unit's start offset is relative to this table's sector, so it is passed as
				// it stands with the same sector.
				m_M_PGCI_UT.arrayPGCILU[j].vtsm_lu = Parse_VTSM_LU(iSector,  m_M_PGCI_UT.arrayPGCILU[j].VTSM_LU_Start);
			}
		}

		private VTSM_LU Parse_VTSM_LU(int iSector, int iOffset)
		{
			VTSM_LU vtsm = new VTSM_LU();

			vtsm.iNumPGCI_SRP				= ShortAt(iSector, iOffset);
			vtsm.iVTSM_LU_EA_End			= ShortAt(iSector, iOffset + 4);
			// The search pointers start 8 bytes after the unit start, and their PGC offsets are
			// relative to iOffset, the unit start.
			vtsm.arrayPGCI_SRP = ParsePGCI_SRP(iSector, iOffset, vtsm.iNumPGCI_SRP);
			
			return vtsm;
		}

		private PGC ParsePGC(int iSector, int iOffset)
		{
			PGC pgc = new PGC();

			// All fields are at fixed offsets from the PGC start.
			pgc.bNumPrograms				= ByteAt(iSector, iOffset + 2);
			pgc.bNumCells					= ByteAt(iSector, iOffset + 3);
			pgc.iPlaybackTime				= IntAt(iSector, iOffset + 4);
			pgc.iPUOP						= IntAt(iSector, iOffset + 8);
			pgc.iaAudioStreamStatus			= ShortsAt(iSector, iOffset + 12, 8);
			pgc.iaSubPictureStreamStatus	= IntsAt(iSector, iOffset + 28, 32);
			pgc.iNextPGC					= ShortAt(iSector, iOffset + 156);
			pgc.iPrevPGC					= ShortAt(iSector, iOffset + 158);
			pgc.iUpPGC						= ShortAt(iSector, iOffset + 160);
			pgc.bStillTime					= ByteAt(iSector, iOffset + 162);
			pgc.bPGPlaybackMode				= ByteAt(iSector, iOffset + 163);
			pgc.iaColorYCrCB				= IntsAt(iSector, iOffset + 164, 16);
			pgc.iCommandTable_Start			= ShortAt(iSector, iOffset + 228);
			pgc.iProgramMap_Start			= ShortAt(iSector, iOffset + 230);
			pgc.iCellPlaybackIT_Start		= ShortAt(iSector, iOffset + 232);
			pgc.iCellPositionIT_Start		= ShortAt(iSector, iOffset + 234);

			// Sub-table starts are relative to the PGC start. A start of 0 is kept as 0, which
			// each parser below treats as an absent table and answers with an empty result.
			pgc.pgcCommandTable = ParseCommandTable(iSector, pgc.iCommandTable_Start == 0 ? 0 : pgc.iCommandTable_Start + iOffset);
			pgc.baPGCProgramMap = ParseProgramMap(iSector, pgc.iProgramMap_Start == 0 ? 0 : pgc.iProgramMap_Start + iOffset, pgc.bNumPrograms);
			pgc.cellPlaybackIT = ParseCellPlaybackIT(iSector, pgc.iCellPlaybackIT_Start == 0 ? 0 : pgc.iCellPlaybackIT_Start + iOffset, pgc.bNumCells);
			pgc.cellPositionIT = ParseCellPositionIT(iSector, pgc.iCellPositionIT_Start == 0 ? 0 : pgc.iCellPositionIT_Start + iOffset, pgc.bNumCells);
			
			return pgc;
		}

		private CellPositionInfo[] ParseCellPositionIT(int iSector, int iOffset, int iNum)
		{
			// No table gives an empty array rather than null.
			if (iOffset == 0) return new CellPositionInfo[0];

			CellPositionInfo[] cellPIT = new CellPositionInfo[iNum];

			// Format is 16-bit VOB ID, reserved byte, 8-bit Cell ID
			for (int i = iOffset, j = 0; i < iOffset + iNum * 4; i += 4, j++)
			{
				cellPIT[j].iVOBID			= ShortAt(iSector, i);
				cellPIT[j].bCellID			= ByteAt(iSector, i + 3);
			}

			return cellPIT;
		}

		private CellPlaybackInfo[] ParseCellPlaybackIT(int iSector, int iOffset, int iNum)
		{
			if (iOffset == 0) return  new CellPlaybackInfo[0];
			CellPlaybackInfo[] cellPIT = new CellPlaybackInfo[iNum];

			// Entries are 24 bytes each; iPlaybackTime is the BCD time that GetChapterList hands
			// to TimeInMS.
			for (int i = iOffset, j = 0; i < iOffset + iNum * 24; i += 24, j++)
			{
				cellPIT[j].iCategory			  = ShortAt(iSector, i);
				cellPIT[j].bStillTime			  = ByteAt(iSector, i + 2);
				cellPIT[j].bCommand				  = ByteAt(iSector, i + 3);
				cellPIT[j].iPlaybackTime		  = IntAt(iSector, i + 4);
				cellPIT[j].iEntryPointSector	  = IntAt(iSector, i + 8);
				cellPIT[j].iFirstILVU_VOBU_End	  = IntAt(iSector, i + 12);
				cellPIT[j].iLastVOBU_Start		  = IntAt(iSector, i + 16);
				cellPIT[j].iThisCellLastSector	  = IntAt(iSector, i + 20);
			}

			return cellPIT;
		}

		private byte[] ParseProgramMap(int iSector, int iOffset, int iNum)
		{
			if (iOffset == 0) return new byte[0];
			// One byte per program, each a 1-based cell number.
			byte[] pgmap = new byte[iNum];
			for (int i = 0; i < iNum; i++)
				pgmap[i] = ByteAt(iSector, iOffset + i);
			return pgmap;
		}

		/// <summary>
		/// Gives a table with zero counts and empty arrays, so an absent command table has no null
		/// arrays.
		/// </summary>
		private PGCCommandTable NullCommandTable
		{
			get
			{
				PGCCommandTable pct;

				pct.iNumPreCommands			= 0;
				pct.iNumPostCommands		= 0;
				pct.iNumCellCommands		= 0;
				pct.laCellCommands			= new long[0];
				pct.laPostCommands			= new long[0];
				pct.laPreCommands			= new long[0];

				return pct;
			}
		}

		private PGCCommandTable ParseCommandTable(int iSector, int iOffset)
		{
			if (iOffset == 0)
				return NullCommandTable;

			PGCCommandTable pgcCommandTable = new PGCCommandTable();

			// An 8-byte header holds the three counts at offsets 0, 2 and 4.
			pgcCommandTable.iNumPreCommands				= ShortAt(iSector, iOffset);
			pgcCommandTable.iNumPostCommands			= ShortAt(iSector, iOffset + 2);
			pgcCommandTable.iNumCellCommands			= ShortAt(iSector, iOffset + 4);

			pgcCommandTable.laPreCommands				= LongsAt(iSector, iOffset + 8, pgcCommandTable.iNumPreCommands);
			// The three lists of 8-byte commands are laid end to end; for example, 2 pre-commands
			// and 1 post-command put the post-commands at +24 and the cell commands at +32.
			pgcCommandTable.laPostCommands				= LongsAt(iSector, iOffset + 8 + ( 8 * pgcCommandTable.iNumPreCommands), pgcCommandTable.iNumPostCommands);
			pgcCommandTable.laCellCommands				= LongsAt(iSector, iOffset + 8 + ( 8 * pgcCommandTable.iNumPreCommands) + ( 8 * pgcCommandTable.iNumPostCommands ), pgcCommandTable.iNumCellCommands);

			return pgcCommandTable;
		}

		private PGCI_SRP[] ParsePGCI_SRP(int iSector, int iOffset, int iNum)
		{
			PGCI_SRP[] arrayPGCI_SRP = new PGCI_SRP[iNum];

			// Search pointers are 8 bytes each and start after the 8-byte header at iOffset.
			int iPos = iOffset + 8;
			for (int index = 0; index < iNum; index++)
			{
				arrayPGCI_SRP[index].bCatMenuMask		= ByteAt(iSector, iPos);
				arrayPGCI_SRP[index].bCategory			= ByteAt(iSector, iPos + 1);
				arrayPGCI_SRP[index].iCatParentalMask	= ShortAt(iSector, iPos + 2);
				arrayPGCI_SRP[index].iPGCI_Start		= IntAt(iSector, iPos + 4);

				// Now parse this PGC
				arrayPGCI_SRP[index].pgc = ParsePGC(iSector,
					arrayPGCI_SRP[index].iPGCI_Start + iOffset);

				iPos += 8;
			}

			return arrayPGCI_SRP;
		}

		// Table 3.1.2.3-8 on page 47 (VTS Program Chain Information Table)
		// This is the first table to explicitly include offsets to each program chain
		// The next table, VTS_PTT_SRPT (start 5.2.3.1.2), points to the start of each chapter
		private void Parse_PGCIT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			m_PGCIT.iNum_PGCI_SRP			= ShortAt(iSector, 0);
			m_PGCIT.iVTS_PGCI_End			= IntAt(iSector,  4);
			// Offset 0 makes every PGC start relative to this sector.
			m_PGCIT.arrayPGCI_SRP = ParsePGCI_SRP(iSector, 0, m_PGCIT.iNum_PGCI_SRP);
		}
		
		private void Parse_M_LUI(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
		}

		private void Parse_MAIT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
		}

		private void Parse_TMAPT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			m_TMAPT.iNumTMAPS				= ShortAt(iSector, 0);
			m_TMAPT.iTMAPS_End				= IntAt(iSector,  4);
			// One 4-byte start offset per map follows the 8-byte header; each is relative to this
			// table's sector.
			m_TMAPT.iaTimeMap_Start			= IntsAt(iSector, 8, m_TMAPT.iNumTMAPS);
			m_TMAPT.timeMap = new TimeMap[m_TMAPT.iNumTMAPS];

			for (int i = 0; i < m_TMAPT.iNumTMAPS; i++)
				m_TMAPT.timeMap[i] = ParseTimeMap(iSector, m_TMAPT.iaTimeMap_Start[i]);
		}

		private TimeMap ParseTimeMap(int iSector, int iOffset)
		{
			TimeMap tm = new TimeMap();
			// The time unit is in the first byte, the 16-bit entry count at +2 and the 4-byte
			// entries from +4.
			tm.bTimeUnit					= ByteAt(iSector, iOffset);
			tm.iNumMapEntries				= ShortAt(iSector, iOffset + 2);
			tm.iaMap						= IntsAt(iSector, iOffset + 4, tm.iNumMapEntries);
			return tm;
		}

		private void Parse_VTS_ATRT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
		}

		private void Parse_TXTDT_MGI(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
		}

		private void Parse_M_C_ADT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			m_M_C_ADT.iNumVOBs				= ShortAt(iSector, 0);
			m_M_C_ADT.iCADT_End				= IntAt(iSector, 4);
			// The entry count is worked out from the end address, the table's last byte. Entries
			// are 12 bytes after an 8-byte header, so an end value of 43 gives (43 - 7) / 12 = 3
			// entries.
			m_M_C_ADT.cellAddressTable		= ParseCellAddressTable(iSector, 8, (m_M_C_ADT.iCADT_End - 7)/ 12);
		}

		private CellAddress[] ParseCellAddressTable(int iSector, int iOffset, int iCount)
		{
			CellAddress[] rCellAddress = new CellAddress[iCount];
			// Entries are 12 bytes each: 16-bit VOB id, cell id byte, start sector and end sector;
			// byte 3 of each entry is not read.
			for (int i = iOffset, j = 0; j < iCount; i += 12, j++)
			{
				rCellAddress[j].iVOBID			= ShortAt(iSector, i);
				rCellAddress[j].bCellID			= ByteAt(iSector, i + 2);
				rCellAddress[j].iStartSector	= IntAt(iSector, i + 4);
				rCellAddress[j].iEndSector		= IntAt(iSector, i + 8);
			}
			return rCellAddress;
		}

		private void Parse_M_VOBU_ADMAP(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}

			m_M_VOBU_ADMAP.iVOBU_ADMAP_End	= IntAt(iSector, 0);
			// The start sectors run from byte 4 up to and including the end address, 4 bytes each.
			// For example, an end of 15 gives (15 - 3) / 4 = 3 entries.
			m_M_VOBU_ADMAP.iaVOBU_Start		= IntsAt(iSector, 4, (m_M_VOBU_ADMAP.iVOBU_ADMAP_End-3) / 4);
		}

		private void Parse_C_ADT(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			
			m_C_ADT.iNumVOBs				= ShortAt(iSector, 0);
			m_C_ADT.iCADT_End				= IntAt(iSector, 4);
			// Same layout and entry count rule as the menu cell address table.
			m_C_ADT.cellAddressTable		= ParseCellAddressTable(iSector, 8, (m_C_ADT.iCADT_End-7) / 12);
		}

		private void Parse_VOBU_ADMAP(int iSector)
		{
			if (iSector == 0)
			{
				return;
			}
			m_VOBU_ADMAP.iVOBU_ADMAP_End	= IntAt(iSector, 0);
			// Same layout as the menu map: the count comes from the end address, not from a stored
			// count.
			m_VOBU_ADMAP.iaVOBU_Start		= IntsAt(iSector, 4, (m_VOBU_ADMAP.iVOBU_ADMAP_End-3) / 4);
		}
		#endregion	// End of file functions
	}	// End of public class IFOFile
}
