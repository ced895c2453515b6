/*
 * Declares the records of CelikApi.dll and its entry points, and each read call takes a pointer to
 * one record, which it fills in place. The records are laid out field by field in declared order,
 * so every buffer size and position must match the DLL exactly, or every later field is read at
 * the wrong offset.
 */
using System.Runtime.InteropServices;

namespace CelikNET
{
	// Structs that the middleware fills: each field is a buffer of UTF-8 bytes, with no
	// terminator, followed by the count of bytes used
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct tagEID_DOCUMENT_DATA
	{
		/// <summary>
		/// Buffer sizes count bytes, not characters: a Cyrillic letter takes two bytes in UTF-8, so
		/// a 100-byte field holds at most 50 such letters.
		/// </summary>
		public fixed sbyte docRegNo[9];
		public int docRegNo_len;
		public fixed sbyte issuingDate[10];
		public int issuingDate_len;
		public fixed sbyte expiryDate[10];
		public int expiryDate_len;
		public fixed sbyte issuingAuthority[100];
		public int issuingAuthority_len;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct tagEID_FIXED_PERSONAL_DATA
	{
		public fixed sbyte personalNumber[13];
		public int personalNumber_len;
		public fixed sbyte surname[200];
		public int surname_len;
		public fixed sbyte givenName[200];
		public int givenName_len;
		public fixed sbyte parentGivenName[200];
		public int parentGivenName_len;
		/// <summary>
		/// Two bytes hold exactly one Cyrillic letter, such as М.
		/// </summary>
		public fixed sbyte sex[2];
		public int sex_len;
		public fixed sbyte placeOfBirth[200];
		public int placeOfBirth_len;
		public fixed sbyte stateOfBirth[200];
		public int stateOfBirth_len;
		/// <summary>
		/// Ten bytes fit a date written as 01.01.1990.
		/// </summary>
		public fixed sbyte dateOfBirth[10];
		public int dateOfBirth_len;
		public fixed sbyte communityOfBirth[200];
		public int communityOfBirth_len;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct tagEID_VARIABLE_PERSONAL_DATA
	{
		public fixed sbyte state[100];
		public int state_len;
		public fixed sbyte community[200];
		public int community_len;
		public fixed sbyte place[200];
		public int place_len;
		public fixed sbyte street[200];
		public int street_len;
		public fixed sbyte houseNumber[20];
		public int houseNumber_len;
		public fixed sbyte houseLetter[8];
		public int houseLetter_len;
		public fixed sbyte entrance[10];
		public int entrance_len;
		public fixed sbyte floor[6];
		public int floor_len;
		public fixed sbyte apartmentNumber[12];
		public int apartmentNumber_len;
	}

	// The image must stay the first field: ReadProfileImage copies it from the struct's address
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct tagEID_PORTRAIT
	{
		/// <summary>
		/// The length after the buffer tells how many of the 20480 bytes belong to the image.
		/// </summary>
		public fixed byte portrait[20480];
		public int portrait_len;
	}

	// Calls into the card middleware; 0 is success, a negative value a code of CelikException
	internal static unsafe class CelikApi
	{
		[DllImport("CelikApi.dll")]
		public static extern int EidStartup(int nApiVersion);

		[DllImport("CelikApi.dll")]
		public static extern int EidCleanup();

		/// <summary>
		/// CharSet.Ansi passes the reader name as a single-byte string, unlike the UTF-8 text that
		/// the records hold.
		/// </summary>
		[DllImport("CelikApi.dll", CharSet = CharSet.Ansi)]
		public static extern int EidBeginRead(string szReader);

		[DllImport("CelikApi.dll")]
		public static extern int EidEndRead();

		/// <summary>
		/// The record must not move while the call runs, so the caller passes the address of a
		/// local or pinned struct.
		/// </summary>
		[DllImport("CelikApi.dll")]
		public static extern int EidReadDocumentData(tagEID_DOCUMENT_DATA* pData);

		[DllImport("CelikApi.dll")]
		public static extern int EidReadFixedPersonalData(tagEID_FIXED_PERSONAL_DATA* pData);

		[DllImport("CelikApi.dll")]
		public static extern int EidReadVariablePersonalData(tagEID_VARIABLE_PERSONAL_DATA* pData);

		[DllImport("CelikApi.dll")]
		public static extern int EidReadPortrait(tagEID_PORTRAIT* pData);
	}
}
