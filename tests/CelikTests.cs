/*
 * Tests CelikInterop against cards described by text files of key=value lines, whose path each
 * test puts in the EID_CARD environment variable before constructing the reader. The reads are
 * checked field by field against the written values, including Cyrillic text and a portrait's
 * size. A missing card must fail with code -7. CelikException must give every code from -13 to 0
 * its own English and Serbian text and fall back to a shared text outside that range.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CelikNET;
using Xunit;

namespace CelikNET.Tests
{
	// EID_CARD is one for the whole process, so all tests that set it stay in this one class
	public class CardTests
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so each test gets its own random
		/// folder.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		// Writes a card file, puts it in the reader and begins the read
		private CelikInterop Insert(string card)
		{
			Directory.CreateDirectory(_dir);
			File.WriteAllText(Path.Combine(_dir, "card.txt"), card);
			// The variable is set only after the file is complete, so the constructor that follows
			// sees the finished card.
			Environment.SetEnvironmentVariable("EID_CARD", Path.Combine(_dir, "card.txt"));
			return new CelikInterop();
		}

		[Fact]
		public void FixedPersonalData()
		{
			using (CelikInterop celik = Insert("personalNumber=0101990710006\nsurname=Петровић\ngivenName=Марко\nsex=М\ndateOfBirth=01.01.1990\nplaceOfBirth=Крагујевац\n"))
			{
				FixedPersonalData data = celik.ReadFixedPersonalData();
				Assert.Equal("0101990710006", data.personalNumber);
				Assert.Equal("Петровић", data.surname);
				Assert.Equal("Марко", data.givenName);
				Assert.Equal("М", data.sex);
				Assert.Equal("01.01.1990", data.dateOfBirth);
				Assert.Equal("Крагујевац", data.placeOfBirth);
				// A field absent from the card file reads back as an empty string, not null.
				Assert.Equal("", data.parentGivenName);
			}
		}

		[Fact]
		public void VariablePersonalData()
		{
			using (CelikInterop celik = Insert("place=Београд\nstreet=Булевар Михајла Пупина\nhouseNumber=10\nhouseLetter=Б\napartmentNumber=15\n"))
			{
				VariablePersonalData data = celik.ReadVariablePersonalData();
				Assert.Equal("Београд", data.place);
				Assert.Equal("Булевар Михајла Пупина", data.street);
				Assert.Equal("10", data.houseNumber);
				Assert.Equal("Б", data.houseLetter);
				Assert.Equal("15", data.apartmentNumber);
			}
		}

		[Fact]
		public void DocumentData()
		{
			using (CelikInterop celik = Insert("docRegNo=012345678\nissuingDate=15.03.2020\nexpiryDate=15.03.2030\nissuingAuthority=ПУ за град Београд\n"))
			{
				DocumentData data = celik.ReadDocumentData();
				Assert.Equal("012345678", data.docRegNo);
				Assert.Equal("15.03.2020", data.issuingDate);
				Assert.Equal("15.03.2030", data.expiryDate);
				Assert.Equal("ПУ за град Београд", data.issuingAuthority);
			}
		}

		[Fact]
		public void Portrait()
		{
			// The folder must exist before face.png is saved, and the image sits beside card.txt,
			// whose portrait entry names it without a path.
			Directory.CreateDirectory(_dir);
			using (Bitmap face = new Bitmap(30, 40))
			{
				face.Save(Path.Combine(_dir, "face.png"), ImageFormat.Png);
			}
			using (CelikInterop celik = Insert("portrait=face.png\n"))
			using (Bitmap portrait = celik.ReadProfileImage())
			{
				Assert.Equal(30, portrait.Width);
				Assert.Equal(40, portrait.Height);
			}
		}

		[Fact]
		public void NoCard()
		{
			// With no card file named, the constructor itself throws, so no read is reached.
			Environment.SetEnvironmentVariable("EID_CARD", null);
			CelikException e = Assert.Throws<CelikException>(() => new CelikInterop());
			Assert.Equal(-7, e.EIDErrorCode);
			Assert.Equal("Card missing", e.EIDErrorDescriptionEn);
			Assert.Equal("Картица није присутна у читачу", e.EIDErrorDescriptionSr);
		}
	}

	public class CelikExceptionTests
	{
		[Fact]
		public void EachCodeHasItsOwnDescription()
		{
			string fallbackEn = new CelikException("", 1).EIDErrorDescriptionEn;
			string fallbackSr = new CelikException("", 1).EIDErrorDescriptionSr;
			System.Collections.Generic.HashSet<string> texts = new System.Collections.Generic.HashSet<string>();
			// Fourteen codes each add two texts, 28 in all, and HashSet.Add returns false on a
			// repeat, so any shared text fails the assert, even an English text that equals a
			// Serbian one.
			for (int code = -13; code <= 0; code++)
			{
				CelikException e = new CelikException("", code);
				Assert.True(texts.Add(e.EIDErrorDescriptionEn) && texts.Add(e.EIDErrorDescriptionSr));
			}
			Assert.DoesNotContain(fallbackEn, texts);
			Assert.DoesNotContain(fallbackSr, texts);
			Assert.Equal("Unknown error, consult documentation", fallbackEn);
			Assert.Equal("Непозната грешка, консултујте документацију", fallbackSr);
			// -14 lies just below the mapped range, so it gets the fallback text, as code 1 does
			// above it.
			Assert.Equal(fallbackEn, new CelikException("", -14).EIDErrorDescriptionEn);
			Assert.Equal(fallbackSr, new CelikException("", -14).EIDErrorDescriptionSr);
		}
	}
}
