/*
 * Wraps a native ID card reading library in a managed class and returns card contents as plain
 * string holders and a bitmap. The type initializer calls EidStartup once. Each CelikInterop
 * instance opens a read session in its constructor and closes it with EidEndRead on Dispose. The
 * read methods lock on one shared singleton object, have the native library fill a stack struct
 * through a pointer, and copy its length-prefixed UTF-8 buffers into managed strings. The static
 * Cleanup, meant for application shutdown, disposes that singleton, which calls EidCleanup. Any
 * non-zero native return code becomes a CelikException carrying that code.
 */
using System;
using System.Runtime.InteropServices;

namespace CelikNET
{
	/// <summary>
	/// Holder filled by ReadDocumentData; each field is decoded from the native buffer of the same
	/// name.
	/// </summary>
	public class DocumentData
	{
		public string docRegNo;
		public string issuingDate;
		public string expiryDate;
		public string issuingAuthority;
	}

	/// <summary>
	/// Holder filled by ReadFixedPersonalData, one decoded string per native buffer.
	/// </summary>
	public class FixedPersonalData
	{
		public string personalNumber;
		public string surname;
		public string givenName;
		public string parentGivenName;
		public string sex;
		public string placeOfBirth;
		public string stateOfBirth;
		public string dateOfBirth;
		public string communityOfBirth;
	}

	/// <summary>
	/// Holder filled by ReadVariablePersonalData, one decoded string per native buffer.
	/// </summary>
	public class VariablePersonalData
	{
		public string state;
		public string community;
		public string place;
		public string street;
		public string houseNumber;
		public string houseLetter;
		public string entrance;
		public string floor;
		public string apartmentNumber;
	}

	/// <summary>
	/// One instance is one read session: construct it, call the Read methods, then Dispose it to
	/// end the session.
	/// </summary>
	public sealed class CelikInterop : IDisposable
	{
		/// <summary>
		/// Set by the type initializer only after startup succeeds; Cleanup disposes it.
		/// </summary>
		private static CelikInteropCleaner _cleaner;

		// CelikInteropCleaner ensures Startup is called once and gives a single
		// object that serializes access to the card and performs Cleanup
		private sealed class CelikInteropCleaner : IDisposable
		{
			// Prevent creation of instances outside singleton
			private CelikInteropCleaner() {}

			internal static CelikInteropCleaner singleton
			{
				get { return _instance; }
			}

			private void OnDispose()
			{
				Cleanup();
			}

			/// <summary>
			/// A non-zero result from EidCleanup surfaces as a CelikException from Dispose.
			/// </summary>
			private void Cleanup()
			{
				int retVal = CelikApi.EidCleanup();
				if (retVal != 0)
				{
					throw new CelikException("Cleanup nije izvrsen", retVal);
				}
			}

			private void Dispose(bool disposing)
			{
				if (disposing)
				{
					OnDispose();
				}
				else
				{
					Cleanup();
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			// Managed singleton instance
			internal static CelikInteropCleaner _instance = new CelikInteropCleaner();
		}

		/// <summary>
		/// Runs once per AppDomain before first use. If startup fails, the exception leaves the
		/// type initializer, and every later use of the type then throws
		/// TypeInitializationException.
		/// </summary>
		static CelikInterop()
		{
			// ... must call Startup (init) first
			int retVal = CelikApi.EidStartup(1);
			if (retVal != 0)
			{
				// Throw exception and don't continue
				throw new CelikException("Startup nije izvrsen", retVal);
			}

			_cleaner = CelikInteropCleaner.singleton;
		}

		// Begins the read with the card in the first reader; Dispose ends it
		public CelikInterop()
		{
			// Locking the shared singleton makes session starts and reads from different threads
			// or instances run one at a time against the card.
			lock (CelikInteropCleaner.singleton)
			{
				int retVal = CelikApi.EidBeginRead("");
				if (retVal != 0)
				{
					// Throw exception and don't continue
					throw new CelikException("BeginRead nije izvrsen", retVal);
				}
			}
		}

		// BEST PRACTICE: call Cleanup directly on app closing
		public static void Cleanup()
		{
			// Type initialization never runs again, so instances created after Cleanup get no new
			// startup call.
			if (_cleaner != null) _cleaner.Dispose();
		}

		private void OnDispose()
		{
			EndRead();
		}

		////////////////////////////////////////////////////////////////////////
		// Methods
		//
		public unsafe FixedPersonalData ReadFixedPersonalData()
		{
			lock (CelikInteropCleaner.singleton)
			{
				FixedPersonalData pFPD = null;

				// Lives on the stack; the native call writes into it through its address, which is
				// why the method is unsafe.
				tagEID_FIXED_PERSONAL_DATA personalData;
				// Get it and check for error
				int retVal = CelikApi.EidReadFixedPersonalData(&personalData);

				//check for error
				if (retVal != 0)
				{
					//Throw exception and don't continue
					throw new CelikException("ReadFixedPersonalData nije izvrsen", retVal);
				}

				pFPD = new FixedPersonalData();

				// Each field is decoded with its own _len companion, so unused bytes after the
				// length are ignored.
				pFPD.personalNumber =
					decodeUTF8Buffer(personalData.personalNumber, personalData.personalNumber_len);

				pFPD.surname =
					decodeUTF8Buffer(personalData.surname, personalData.surname_len);

				pFPD.givenName =
					decodeUTF8Buffer(personalData.givenName, personalData.givenName_len);

				pFPD.parentGivenName =
					decodeUTF8Buffer(personalData.parentGivenName, personalData.parentGivenName_len);

				pFPD.sex =
					decodeUTF8Buffer(personalData.sex, personalData.sex_len);

				pFPD.placeOfBirth =
					decodeUTF8Buffer(personalData.placeOfBirth, personalData.placeOfBirth_len);

				pFPD.stateOfBirth =
					decodeUTF8Buffer(personalData.stateOfBirth, personalData.stateOfBirth_len);

				pFPD.dateOfBirth =
					decodeUTF8Buffer(personalData.dateOfBirth, personalData.dateOfBirth_len);

				pFPD.communityOfBirth =
					decodeUTF8Buffer(personalData.communityOfBirth, personalData.communityOfBirth_len);

				return pFPD;
			}
		}

		public unsafe VariablePersonalData ReadVariablePersonalData()
		{
			lock (CelikInteropCleaner.singleton)
			{
				VariablePersonalData pVPD = null;

				tagEID_VARIABLE_PERSONAL_DATA personalData;
				// Get it and check for error
				int retVal = CelikApi.EidReadVariablePersonalData(&personalData);

				//check for error
				if (retVal != 0)
				{
					//Throw exception and don't continue
					throw new CelikException("ReadVariablePersonalData nije izvrsen", retVal);
				}

				// Same per-field decoding as the fixed data, using each field's _len value.
				pVPD = new VariablePersonalData();

				pVPD.state =
					decodeUTF8Buffer(personalData.state, personalData.state_len);

				pVPD.community =
					decodeUTF8Buffer(personalData.community, personalData.community_len);

				pVPD.place =
					decodeUTF8Buffer(personalData.place, personalData.place_len);

				pVPD.street =
					decodeUTF8Buffer(personalData.street, personalData.street_len);

				pVPD.houseNumber =
					decodeUTF8Buffer(personalData.houseNumber, personalData.houseNumber_len);

				pVPD.houseLetter =
					decodeUTF8Buffer(personalData.houseLetter, personalData.houseLetter_len);

				pVPD.entrance =
					decodeUTF8Buffer(personalData.entrance, personalData.entrance_len);

				pVPD.floor =
					decodeUTF8Buffer(personalData.floor, personalData.floor_len);

				pVPD.apartmentNumber =
					decodeUTF8Buffer(personalData.apartmentNumber, personalData.apartmentNumber_len);

				return pVPD;
			}
		}

		public unsafe DocumentData ReadDocumentData()
		{
			lock (CelikInteropCleaner.singleton)
			{
				DocumentData pDD = null;

				tagEID_DOCUMENT_DATA documentData;
				// Get it and check for error
				int retVal = CelikApi.EidReadDocumentData(&documentData);

				//check for error
				if (retVal != 0)
				{
					//Throw exception and don't continue
					throw new CelikException("ReadDocumentData nije izvrsen", retVal);
				}

				// Same per-field decoding, using each field's _len value.
				pDD = new DocumentData();

				pDD.docRegNo =
					decodeUTF8Buffer(documentData.docRegNo, documentData.docRegNo_len);

				pDD.issuingDate =
					decodeUTF8Buffer(documentData.issuingDate, documentData.issuingDate_len);

				pDD.expiryDate =
					decodeUTF8Buffer(documentData.expiryDate, documentData.expiryDate_len);

				pDD.issuingAuthority =
					decodeUTF8Buffer(documentData.issuingAuthority, documentData.issuingAuthority_len);

				return pDD;
			}
		}

		public unsafe System.Drawing.Bitmap ReadProfileImage()
		{
			lock (CelikInteropCleaner.singleton)
			{
				tagEID_PORTRAIT portraitData;
				// Get it and check for error
				int retVal = CelikApi.EidReadPortrait(&portraitData);

				//check for error
				if (retVal != 0)
				{
					//Throw exception and don't continue
					throw new CelikException("ReadPortrait nije izvrsen", retVal);
				}

				// The array is sized by portrait_len, and that many bytes are copied starting at
				// the struct's address.
				byte[] image = new byte[portraitData.portrait_len];
				Marshal.Copy((IntPtr)(&portraitData), image, 0, portraitData.portrait_len);

				// The stream is not disposed here; a Bitmap built from a stream reads from it over
				// its lifetime.
				System.IO.MemoryStream stream = new System.IO.MemoryStream(image);

				return new System.Drawing.Bitmap(stream);
			}
		}

		/// <summary>
		/// Copies exactly length bytes, so no terminator is needed. For example, bytes 0x41 0x42
		/// with length 2 give "AB", and a length of 0 gives an empty string. A negative length
		/// throws when the array is created.
		/// </summary>
		private unsafe string decodeUTF8Buffer(sbyte* buffer, int length)
		{
			byte[] data;

			data = new byte[length];

			Marshal.Copy((IntPtr)buffer, data, 0, length);

			return System.Text.Encoding.UTF8.GetString(data, 0, length);
		}

		private void EndRead()
		{
			// Not taken under the singleton lock, unlike the reads; a non-zero result propagates
			// out of Dispose.
			int retVal = CelikApi.EidEndRead();
			if (retVal != 0)
			{
				// Throw exception and don't continue
				throw new CelikException("EndRead nije izvrsen", retVal);
			}
		}

		/// <summary>
		/// Both branches end the session with EidEndRead.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnDispose();
			}
			else
			{
				EndRead();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
