using System.IO;
using PdfSharp.Fonts;

namespace FireFormCode
{
	/// <summary>
	/// Answers every font family with DejaVu Sans, which PDFsharp needs to draw text on Linux.
	/// </summary>
	public class FontResolver : IFontResolver
	{
		public const string FONT_FILE = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			return new FontResolverInfo("DejaVuSans");
		}

		public byte[] GetFont(string faceName)
		{
			return File.ReadAllBytes(FONT_FILE);
		}
	}
}
