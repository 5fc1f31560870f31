using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;

namespace FireFormPDF
{
	/// <summary>
	/// Builds a document of filled copies of a PDF template's pages. The values are drawn as page
	/// content at their fields' places, so the copies keep no interactive fields.
	/// </summary>
	public class Generate
	{
		private readonly XPdfForm form;
		private readonly bool isDraft;
		private readonly bool prePrinted;
		/// <summary>
		/// Per template page: its size, and each field's rectangle measured from the top-left corner.
		/// </summary>
		private readonly List<XSize> pageSizes = new List<XSize>();
		private readonly List<Dictionary<string, XRect>> pageFields = new List<Dictionary<string, XRect>>();
		private readonly PdfDocument document = new PdfDocument();

		static Generate()
		{
			// PDFsharp draws text only through a font resolver; it must be set before the first font.
			GlobalFontSettings.FontResolver = new FireFormCode.FontResolver();
		}

		/// <param name="template">The template PDF, read whole.</param>
		/// <param name="isDraft">Writes DRAFT across every page.</param>
		/// <param name="prePrinted">Leaves the template out, for paper that has the form printed on it.</param>
		public Generate(Stream template, bool isDraft, bool prePrinted)
		{
			MemoryStream bytes = new MemoryStream();
			template.CopyTo(bytes);
			this.isDraft = isDraft;
			this.prePrinted = prePrinted;
			bytes.Position = 0;
			using (PdfDocument reader = PdfReader.Open(bytes, PdfDocumentOpenMode.Import))
			{
				foreach (PdfPage page in reader.Pages)
				{
					double height = page.Height.Point;
					var fields = new Dictionary<string, XRect>();
					foreach (PdfAnnotation widget in page.Annotations)
					{
						string name = widget.Elements.GetString("/T");
						PdfRectangle rect = widget.Rectangle;
						if (name != "")
						{
							fields[name] = new XRect(rect.X1, height - rect.Y2, rect.Width, rect.Height);
						}
					}
					pageSizes.Add(new XSize(page.Width.Point, height));
					pageFields.Add(fields);
				}
			}
			bytes.Position = 0;
			form = XPdfForm.FromStream(bytes);
		}

		/// <summary>
		/// Appends one copy of each template page. A field takes the first non-empty value whose
		/// name equals its own; names that match no field are skipped.
		/// </summary>
		public void ApplyDataToPage(List<FieldData> data)
		{
			for (int i = 0; i < pageSizes.Count; i++)
			{
				XSize size = pageSizes[i];
				PdfPage page = document.AddPage();
				page.Width = XUnit.FromPoint(size.Width);
				page.Height = XUnit.FromPoint(size.Height);
				using (XGraphics gfx = XGraphics.FromPdfPage(page))
				{
					if (!prePrinted)
					{
						form.PageNumber = i + 1;
						gfx.DrawImage(form, 0, 0, size.Width, size.Height);
					}
					foreach (KeyValuePair<string, XRect> field in pageFields[i])
					{
						FieldData value = data.FirstOrDefault(q => q.Name == field.Key && !string.IsNullOrEmpty(q.Value));
						if (value != null)
						{
							// At most 10 points, smaller where the value would not fit the field.
							double emSize = Math.Min(10, field.Value.Height * 0.75);
							double width = gfx.MeasureString(value.Value, new XFont("DejaVu Sans", emSize)).Width;
							XFont font = new XFont("DejaVu Sans", width > field.Value.Width ? emSize * field.Value.Width / width : emSize);
							gfx.DrawString(value.Value, font, XBrushes.Black, field.Value, XStringFormats.CenterLeft);
						}
					}
					if (isDraft)
					{
						gfx.RotateAtTransform(-45, new XPoint(size.Width / 2, size.Height / 2));
						gfx.DrawString("DRAFT", new XFont("DejaVu Sans", 150), new XSolidBrush(XColor.FromArgb(60, 128, 128, 128)), new XRect(0, 0, size.Width, size.Height), XStringFormats.Center);
					}
				}
			}
		}

		public void Save(string path)
		{
			document.Save(path);
		}

		/// <summary>
		/// Writes each page as a PDF of its own in a new temporary file; the paths are in page order.
		/// </summary>
		public List<string> SaveToFiles()
		{
			MemoryStream saved = new MemoryStream();
			document.Save(saved, false);
			List<string> files = new List<string>();
			using (PdfDocument pages = PdfReader.Open(saved, PdfDocumentOpenMode.Import))
			{
				foreach (PdfPage page in pages.Pages)
				{
					using (PdfDocument single = new PdfDocument())
					{
						single.AddPage(page);
						string file = Path.GetTempFileName();
						single.Save(file);
						files.Add(file);
					}
				}
			}
			return files;
		}
	}
}
