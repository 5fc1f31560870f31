/*
 * Generates 1099-DIV pages from caller-supplied objects and either returns them as a memory stream
 * or prints them. The flow is the same in both public methods: filter with ExtractOperableItems,
 * convert each form via ToFieldData, group the lists into pages with FillFormsData, then let
 * Generate apply each page to the manifest resource RESOURCE_NAME. PrintToPDF round-trips through
 * a temporary file and deletes it afterwards, while Print gives SaveToFiles output to Render. The
 * constants are the only shared values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2021;
using FireFormInterfaces.Forms2023;

namespace FireFormPDF.Forms2023
{
	/// <summary>
	/// Code to generate a PDF with a set of forms and metadata
	/// </summary>
	[FormYear(2023)]
	[FormType("1099-DIV")]
	[Print("5132_LDC-1099DIV-2023-Backer.pdf")]
	public class Print_5132_LDC_1099DIV_2023_Backer : IPrint
	{
		/// <summary>
		/// Must equal the manifest name of a resource embedded in this assembly; on a mismatch the
		/// resource stream comes back null.
		/// </summary>
		public const string RESOURCE_NAME = "61e260ba-7ddc-4a8a-a097-0b889b06670f";
		/// <summary>
		/// At 0, same-recipient mode gives one empty field list per form, and sequential mode puts
		/// each form alone on a page with suffix 1.
		/// </summary>
		public const int   FORMS_PER_PAGE = 0;

		public List<I_1099_DIV> ExtractOperableItems(List<object> objects)
		{
			Type resultType = typeof(I_1099_DIV);
			// The cast in Select cannot fail, because Where has already kept only types assignable
			// to I_1099_DIV.
			return objects.Where(q => resultType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_DIV)q).ToList();
		}

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var operableForms = ExtractOperableItems(forms);
			// Throws before the resource is read when nothing printable remains.
			if (operableForms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> formsData = new List<List<FieldData>>();
			foreach (I_1099_DIV form in operableForms)
			{
				// A null result here, from any other implementation of I_1099_DIV, would fail on
				// ToFieldData; the concrete data class is required.
				FireFormData.Forms2023._1099_DIV specificForm = form as FireFormData.Forms2023._1099_DIV;
				List<FieldData> pdfData = specificForm.ToFieldData();
				formsData.Add(pdfData);
			}
			List<List<FieldData>> filledData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

			Assembly assembly = Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			// Draft mode comes from IsDraft, and the last argument is true only for
			// PrintTypeEnum.Print.
			var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Print);

			foreach (var form in filledData)
			{
                generate.ApplyDataToPage(form);
			}

			string tempFileName = Path.GetTempFileName();
            // Save needs a file path, so an empty temp file is created first and overwritten.
            generate.Save(tempFileName);

			MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFileName));
			ms.Position = 0;

            // The bytes are already in the MemoryStream, so the file can be deleted before
            // returning.
            File.Delete(tempFileName);

			return ms;
		}

		public void Print(List<object> forms, PrintParameters parameters)
		{
			var operableForms = ExtractOperableItems(forms);
			if (operableForms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}

			List<List<FieldData>> formsData = new List<List<FieldData>>();
			foreach (I_1099_DIV form in operableForms)
			{
				FireFormData.Forms2023._1099_DIV specificForm = form as FireFormData.Forms2023._1099_DIV;
				List<FieldData> pdfData = specificForm.ToFieldData();
				formsData.Add(pdfData);
			}

			List<List<FieldData>> filledData = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage, parameters.DefaultData);

			Assembly assembly = Assembly.GetExecutingAssembly();
			var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
			var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Print);

			foreach (var form in filledData)
			{
                generate.ApplyDataToPage(form);
			}

			// The generated files go to Render together with the pre-printed offsets, and PrintPdf
			// sends them to the printer.
			var tempFiles = generate.SaveToFiles();
			Render printer = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			printer.PrintPdf();
		}

		/// <summary>
		/// Fill data in the form of a list, variable names are the same as for Actual Forms
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			List<List<FieldData>> sortedData = new List<List<FieldData>>();

			if (sameRecipientPerPage)
			{
				foreach (List<FieldData> fd in data)
				{
					// A fresh list per form means same-recipient pages never mix forms.
					List<FieldData> dataForOnePage = new List<FieldData>();

					// The loop bound is 0 for this class, so no fields or defaults are added and
					// each page list stays empty.
					for (int i = 1; i <= numberOfFormsPerPage; i++)
					{
						foreach (var fie in fd)
						{
							var cloned = fie.Clone();
							if (cloned.Name.Contains("#"))
							{
								cloned.Name = cloned.Name + i;
							}
							dataForOnePage.Add(cloned);
						}
						if (defaultData.Count > 0)
						{
							dataForOnePage.AddRange(defaultData);
						}
					}
					sortedData.Add(dataForOnePage);
				}
			}
			else
			{
				// formNo tracks the slot being filled, from 1 up to numberOfFormsPerPage.
				int formNo = 1;
				List<FieldData> dataForOnePage = new List<FieldData>();
				foreach (List<FieldData> fd in data)
				{
					foreach (var fie in fd)
					{
						var cloned = fie.Clone();
						if (cloned.Name.Contains("#"))
						{
							// A field 'Rate#' in slot 1 becomes 'Rate#1'; the input field keeps
							// 'Rate#' because only the clone is renamed.
							cloned.Name = cloned.Name + formNo;
						}
						dataForOnePage.Add(cloned);
					}
					if (defaultData.Count > 0)
					{
						dataForOnePage.AddRange(defaultData.Where(q => q.Name.EndsWith(formNo.ToString())));
					}

					// Closes the page once the slot number reaches the limit; with a limit of 0
					// that happens after the first form every time.
					if (formNo >= numberOfFormsPerPage)
					{
						sortedData.Add(dataForOnePage);
						formNo = 0;
						dataForOnePage = new List<FieldData>();
					}

					formNo++;
				}

				// Adds a trailing page that is still open when the input runs out.
				if (dataForOnePage.Count > 0)
				{
					sortedData.Add(dataForOnePage);
				}
			}

			return sortedData;
		}
	}
}
