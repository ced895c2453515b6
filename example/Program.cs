using System;
using System.Drawing;
using System.Drawing.Imaging;
using CelikNET;

namespace Example
{
	// Reads the card in the first reader; the portrait is saved as PNG to the path in the first argument
	internal static class Program
	{
		private static int Main(string[] args)
		{
			// The card's text is Cyrillic, whatever the terminal's locale
			Console.OutputEncoding = new System.Text.UTF8Encoding(false);
			try
			{
				using (CelikInterop celik = new CelikInterop())
				{
					Print(celik.ReadFixedPersonalData());
					Print(celik.ReadVariablePersonalData());
					Print(celik.ReadDocumentData());

					using (Bitmap portrait = celik.ReadProfileImage())
					{
						portrait.Save(args[0], ImageFormat.Png);
						Console.WriteLine("portrait: {0}x{1}", portrait.Width, portrait.Height);
					}
				}
				return 0;
			}
			catch (CelikException e)
			{
				Console.WriteLine("{0}: {1} / {2}", e.EIDErrorCode, e.EIDErrorDescriptionEn, e.EIDErrorDescriptionSr);
				return 1;
			}
			finally
			{
				// BEST PRACTICE: call Cleanup directly on app closing
				CelikInterop.Cleanup();
			}
		}

		// One "name: value" line for each field
		private static void Print(object data)
		{
			foreach (System.Reflection.FieldInfo field in data.GetType().GetFields())
			{
				Console.WriteLine("{0}: {1}", field.Name, field.GetValue(data));
			}
		}
	}
}
