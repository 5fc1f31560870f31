using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FireFormPDF
{
	/// <summary>
	/// Sends page files to the printer through the system's "lp" command, each shifted and grown
	/// to line up with pre-printed paper.
	/// </summary>
	public class Render
	{
		private readonly List<string> pageFiles;
		private readonly PointF offset;
		private readonly SizeF sizeOffset;

		/// <param name="pageFiles">One-page PDFs, in order; each is deleted once printed.</param>
		/// <param name="offset">Shift from the top-left corner, in points.</param>
		/// <param name="sizeOffset">Growth of the page's width and height, in points.</param>
		public Render(List<string> pageFiles, PointF offset, SizeF sizeOffset)
		{
			this.pageFiles = pageFiles;
			this.offset = offset;
			this.sizeOffset = sizeOffset;
		}

		public void PrintPdf()
		{
			foreach (string pageFile in pageFiles)
			{
				string shifted = Path.GetTempFileName();
				using (XPdfForm page = XPdfForm.FromStream(new MemoryStream(File.ReadAllBytes(pageFile))))
				using (PdfDocument document = new PdfDocument())
				{
					PdfPage target = document.AddPage();
					target.Width = XUnit.FromPoint(page.PointWidth);
					target.Height = XUnit.FromPoint(page.PointHeight);
					using (XGraphics gfx = XGraphics.FromPdfPage(target))
					{
						gfx.DrawImage(page, offset.X, offset.Y, page.PointWidth + sizeOffset.Width, page.PointHeight + sizeOffset.Height);
					}
					document.Save(shifted);
				}
				ProcessStartInfo lp = new ProcessStartInfo("lp");
				lp.ArgumentList.Add(shifted);
				using (Process process = Process.Start(lp))
				{
					process.WaitForExit();
					File.Delete(pageFile);
					File.Delete(shifted);
					if (process.ExitCode != 0)
					{
						throw new Exception($"lp failed with exit code {process.ExitCode}");
					}
				}
			}
		}
	}
}
