// Stand-in for ceTe DynamicPDF: the library is not served, so the drawing is handed on to PDFsharp.
using System;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace ceTe.DynamicPDF
{
	// Every family is drawn with the first sans-serif pair (regular, bold) found in the font folders.
	internal class SystemFontResolver : IFontResolver
	{
		private static readonly string[][] Candidates =
		{
			new[] { "arial.ttf", "arialbd.ttf" },
			new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf" },
			new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" }
		};

		private static readonly string[] Folders = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" };

		private readonly string[] _files;

		public SystemFontResolver()
		{
			_files = Candidates.Select(pair => pair.Select(FindFile).ToArray()).FirstOrDefault(files => files.All(file => file != null))
				?? throw new FileNotFoundException("No sans-serif TrueType font (Arial, Liberation Sans or DejaVu Sans) was found in the font folders.");
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			return new FontResolverInfo(isBold ? "bold" : "regular");
		}

		public byte[] GetFont(string faceName)
		{
			return File.ReadAllBytes(_files[faceName == "bold" ? 1 : 0]);
		}

		private static string FindFile(string fileName)
		{
			return Folders.Where(Directory.Exists).SelectMany(folder => Directory.EnumerateFiles(folder, fileName, new EnumerationOptions { RecurseSubdirectories = true })).FirstOrDefault();
		}
	}
}
