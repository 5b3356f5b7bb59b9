using System;

namespace IFOInfo
{
	/// <summary>
	/// The offsets in the comments are byte positions inside one cell playback record on disc. The
	/// last field starts at 0x14, which puts the record at 0x18 bytes.
	/// </summary>
	public struct CellPlaybackInfo 
	{
		public short iCategory;				//  0x00  U16    
		public byte  bStillTime;			//  0x02  U08    
		public byte	 bCommand;				//  0x03  U08    
		/// <summary>
		/// This uses the same time encoding as PGC.iPlaybackTime.
		/// </summary>
		public int	 iPlaybackTime;			//  0x04  Time
		public int	 iEntryPointSector;		//  0x08  U32
		public int	 iFirstILVU_VOBU_End;	//  0x0C  U32
		public int	 iLastVOBU_Start;		//  0x10  U32
		public int   iThisCellLastSector;	//  0x14  U32
	}
	//__________________________________________________________________________________
	public struct CellPositionInfo 
	{
		public short iVOBID;				//  0x00  U16    
		public byte	 bCellID;				//  0x02  U08    
	}
	//__________________________________________________________________________________
	/// <summary>
	/// PGC.iPlaybackTime same format as Cell_Playback_Info->Playback_Time
	/// </summary>
	public struct PGC
	{
		/// <summary>
		/// The numbering starts at 0x02, so these offsets are relative to the start of the program
		/// chain record, and the first two bytes have no field here.
		/// </summary>
		public byte bNumPrograms;			//	0x02  U08
		public byte bNumCells;				//	0x03  U08
		public int	iPlaybackTime;			//	0x04  Time
		public int  iPUOP;					//	0x08  Flags

		// 8 Audio streams.
		public short[] iaAudioStreamStatus;	//  U16_2 each: 0x0c, 0x0e, 0x10, 0x12, 0x14, 
											//              0x16, 0x18, 0x1a

		// 32 Sub picture streams.
		// Each 32 bits is a group of one stream control.
		public int[] iaSubPictureStreamStatus; // 0x1c ... 0x98

		public short iNextPGC;			//  0x9c  U16
		public short iPrevPGC;			//  0x9e  U16
		public short iUpPGC;			//  0xa0  U16
		public byte  bStillTime;		//  0xa2  U08 PGC only
		public byte	 bPGPlaybackMode;	//  0xa3  U08 PGC only

		// Color table.
		public int[] iaColorYCrCB;		//  U32 16x: 0xa4, 0xa8, 0xac, ... 0xe0 Colors 0-15 YCrCb

		/// <summary>
		/// These four start fields are offsets counted from the start of this program chain, and
		/// they locate the tables that follow.
		/// </summary>
		public short				    iCommandTable_Start;   //  0xe4  U16
		public short                    iProgramMap_Start;	   //  0xe6  U16
		public short                    iCellPlaybackIT_Start; //  0xe8  U16
		public short                    iCellPositionIT_Start; //  0xea  U16
		public PGCCommandTable          pgcCommandTable;
		public byte[]     baPGCProgramMap;
		public CellPlaybackInfo[]       cellPlaybackIT;
		public CellPositionInfo[]       cellPositionIT;
	}
	//__________________________________________________________________________________
	public struct PGCCommandTable 
	{
		public short     iNumPreCommands;
		public short     iNumPostCommands;
		public short     iNumCellCommands;
		public long[] laPreCommands;
		public long[] laPostCommands;
		public long[] laCellCommands;
	}
	//__________________________________________________________________________________
	public struct PGCI_SRP 
	{
		public byte  bCatMenuMask;
		public byte  bCategory;
		public short iCatParentalMask;
		/// <summary>
		/// This is the byte offset of the program chain record that this search pointer refers to.
		/// </summary>
		public int	 iPGCI_Start;			//  0x18  Byte Offset 4008
		public PGC pgc;
	}
	//__________________________________________________________________________________
	public enum ChapterFormat 
	{
		HMS,
		Frames
	}
	//__________________________________________________________________________________
	public struct PTT 
	{
		public short PGCN;
		public short PGN;
	} // Actually specified as 4 bytes.
	//__________________________________________________________________________________
	public struct TTU 
	{
		public PTT[] ptt;
	}
	//__________________________________________________________________________________
	public struct PTT_SRPTI 
	{
		public short   iNum_TUSP_TTU;
		public int	   iPTT_SRPT_End;
		public int[]   iaTTU_Offsets;
		public TTU[]   arrayTTU;
	}
	//__________________________________________________________________________________
	public struct VTSM_LU 
	{
		public short    iNumPGCI_SRP;
		public int	    iVTSM_LU_EA_End;
		public	PGCI_SRP[]   arrayPGCI_SRP;
	}
	//__________________________________________________________________________________
	public struct VTSM_PGCI_LU 
	{ 
		public short    iVTSMLC;
		public byte		bVTSMEM;
		public int		VTSM_LU_Start;
		public  VTSM_LU	vtsm_lu;
	}
	//__________________________________________________________________________________
	public struct M_PGCI_UT 
	{
		public short    iNum_VTSM_PGCI_LU;
		public int	    iVTSM_PGCI_End;
		public     VTSM_PGCI_LU[]  arrayPGCILU;
	}
	//__________________________________________________________________________________
	public struct VTS_PGCIT 
	{
		public short	iNum_PGCI_SRP;
		public int	    iVTS_PGCI_End;
		public PGCI_SRP[]	arrayPGCI_SRP;
	}
	//__________________________________________________________________________________
	public struct CellAddress 
	{
		public short iVOBID;			//  0x00  U16
		public byte  bCellID;			//  0x02  U08
		public int	iStartSector;		//  0x04  U32 (of Unit 1 of the VOB)
		public int	iEndSector;			//  0x08  U32 Sector Location
	}
	//__________________________________________________________________________________
	public struct C_ADT 
	{
		public short iNumVOBs;			// Count of how many VOBS the following list represents.
		/// <summary>
		/// Following its own comment, this holds the table size minus one, so the byte count is
		/// iCADT_End + 1.
		/// </summary>
		public int	iCADT_End;			//	0x04  U32 (sizeof(C_ADT) - 1)   
		public CellAddress[] cellAddressTable;
	}
	//__________________________________________________________________________________
	public struct VOBU_ADMAP 
	{
		public int iVOBU_ADMAP_End;		//  0x04  U32 (sizeof(VOBU_ADMAP) - 1)   
		/// <summary>
		/// The entry count comes from the end field divided by 4, since each entry is a 32-bit
		/// start sector. Indexing starts at 0.
		/// </summary>
		public int  [] iaVOBU_Start;	// [iVOBU_ADMAP_End / 4] U32 (index from zero)
	}
	//__________________________________________________________________________________
	public struct TMAPT 
	{
		public short iNumTMAPS;		// = 11:0
		public int	iTMAPS_End;		// = 7:0
		public int[] iaTimeMap_Start;
		public TimeMap[] timeMap;
	}
	//__________________________________________________________________________________
	public struct TimeMap 
	{
		public byte bTimeUnit;		//  0x00  U08   
		public short iNumMapEntries;	//  0x02  U08
		public int[] iaMap;
	}
	//__________________________________________________________________________________
	public struct I_MAT 
	{

		/// <summary>
		/// Offsets here are relative to the start of the file. The field order does not always
		/// follow the offsets.
		/// </summary>
		public string	   sVMGIdentifier;					//  0x00  12 chars = strcpy(Hdr->VMGIdentifier, "DVDVIDEO-VMG");
		public int		iLastSectorVTS;					//  0x0C  U32
		public int		iLastSectorVTSI;				//  0x1C  U32
		public byte		bSpecificationVersion;			//  0x20  U08 (high byte) Typically 16 or 17
		public int		iVTSCategory;					//  0x22  U32 Not Reliable
		public short	iVMGNumVolumes;					//  0x26  U16
		public short	iVMGThisVolume;					//  0x28  U16
		public byte		bDiscSide;						//  0x2A  U08 (high byte)
		public short	iVMGNumTitleSets;				//  0x3E  U16
		public byte[]	baProviderID;					//  0x40  12 chars - ascii
		public byte[]	baPOSCode;						//  0x60  12 chars
		public int		iVTSI_MAT_End;					//  0x80  U32 (sizeof(I_MAT) - 1)
		/// <summary>
		/// Its comment gives offset 0xC8, which is the same offset listed for iVTS_PTT_SRPT_Start
		/// below.
		/// </summary>
		public int		iFirstPGC_Start;				//  0xC8  U32 (Skip ahead to Program Chains)

		public int		iVTSM_VOBS_Start;				//  0xC0  U32
		public int  iVTSTT_VOBS_Start;				//  0xC4  U32
		public int  iVTS_PTT_SRPT_Start;				//  0xC8  U32
		public int  iVTSM_PGCI_UT_Start;				//  0xD0  U32
		public int  iVTS_PGCIT_Start;					//  0xD4  U32
		public int  iVTS_ATRT_Start;					//  0xD8  U32
		public int  iVTS_TMAPT_Start;					//  0xE0  U32
		public int  iVTSM_C_ADT_Start;					//  0xE8  U32
		public int  iVTSM_VOBU_ADMAP_Start;				//  0xEC  U32
		public int  iVTS_C_ADT_Start;					//  0xF0  U32
		public int  iVTS_VOBU_ADMAP_Start;				//  0xF4  U32

		public short	iVTSM_VOBS_VideoAttr;			//	0x100 U16
		public byte		bVTSMNumAudio;					//	0x102 U08
		/// <summary>
		/// The expected shape is [8, 8]: 8 audio streams with 8 bytes each.
		/// </summary>
		public byte[,]	baVTSMAudioAttr;				//	0x104 U08[8][8]
		public byte		bVTSMNumSBStreams;				//  0x154 U08
		/// <summary>
		/// The expected shape is [32, 6]: 32 sub-picture streams with 6 bytes each.
		/// </summary>
		public byte[,]	baVTSMSubAttr;					//	0x156 U08[32][6]

		public short	iVTSTT_VOBSVidAttr;				//  0x200 U16
		public byte		bVTSTT_VOBSNumAudio;			//  0x202 U08
		public byte[,]	baVTSTT_VOBSAudAttr;			//  0x204 U08[8][8]

		public byte		bVTSTT_VOBSNumSub;				//  0x254 U08
		public byte[,]	baVTSTT_VOBSSubAttr;			//  0x256 U08[32][6]
	}
}
