/*
 * Fills an embedded 2023 1099-DIV template that holds two form slots per page, returning a PDF
 * stream or sending the pages to a printer. Input is filtered to I_1099_DIV items, each is
 * converted to a FieldData list, and FillFormsData arranges those lists into pages. In recipient
 * mode each page shows one record twice; in any other mode consecutive records share a page in
 * pairs. Each page list is applied in order to a Generate instance over the template resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace FireFormPDF.Forms2023
{
    [FireFormInterfaces.FormType("1099-DIV")]
    [FireFormInterfaces.FormYear(2023)]
    [FireFormInterfaces.Print("5132_LDC-1099DIV-2023_CopyC_Copy1_Copy2.pdf")]
    public class Print_5132_LDC_1099DIV_2023_CopyC_Copy1_Copy2 : IPrint
    {
    	/// <summary>
    	/// Manifest resource name of the embedded two-slot template.
    	/// </summary>
    	public const string RESOURCE_NAME = "ce6e70be-017f-416c-8aef-2a590390fefd";
		/// <summary>
		/// Two slots per page. It sets the copy count in recipient mode and the page size when
		/// packing records.
		/// </summary>
		public const int FORMS_PER_PAGE = 2;
		/// <summary>
		/// Keeps only objects whose runtime type implements I_1099_DIV, in input order, and drops
		/// the rest without error.
		/// </summary>
		public List<FireFormInterfaces.Forms2023.I_1099_DIV> ExtractOperableItems(List<object> objects)
		{
			return objects.Where(q => typeof(FireFormInterfaces.Forms2023.I_1099_DIV).IsAssignableFrom(q.GetType())).Select(q=>(FireFormInterfaces.Forms2023.I_1099_DIV)q).ToList();
		}
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2023.I_1099_DIV> frms = ExtractOperableItems(forms);
			// No 1099-DIV items means an exception before the template is opened.
			if(frms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> data = new List<List<FieldData>>();
			foreach(var itm in frms)
			{
				// Each item has to be the concrete FireFormData _1099_DIV, since ToFieldData is
				// called on the as-cast result.
				var frm = itm as FireFormData.Forms2023._1099_DIV;
				List<FieldData> form = frm.ToFieldData();
				data.Add(form);
			}

			// Recipient output duplicates a record into both slots. Other kinds place two
			// different records per page.
			List<List<FieldData>> parametrizedData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream str = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate gen = new Generate(str, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.TEST);
			foreach (var form in parametrizedData)
			{
				gen.ApplyDataToPage(form);
			}
			// The PDF is saved to a temp file, loaded into a memory stream, and the file is
			// removed. The stream is handed back at position 0.
			string file = Path.GetTempFileName();
			gen.Save(file);
            var ret = new MemoryStream(File.ReadAllBytes(file));
            ret.Position = 0;
            File.Delete(file);
            return ret;
		}

		public void Print(List<object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2023.I_1099_DIV> frms = ExtractOperableItems(forms);
			if(frms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> data = new List<List<FieldData>>();
			foreach(var itm in frms)
			{
				var frm = itm as FireFormData.Forms2023._1099_DIV;
				List<FieldData> form = frm.ToFieldData();
				data.Add(form);
			}

			List<List<FieldData>> parametrizedData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream str = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate gen = new Generate(str, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.TEST);

			foreach (var form in parametrizedData)
			{
				gen.ApplyDataToPage(form);
			}
			// Printing saves each page to its own file and renders them with the pre-printed stock
			// offsets.
			List<string> pageFiles = gen.SaveToFiles();
			Render render = new Render(pageFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}
		/// <summary>
		/// Returns one FieldData list per page. Names containing '#' are suffixed with the slot
		/// number, so "A#" becomes "A#1" in the top slot and "A#2" in the second.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			List<List<FieldData>> filledForms = new List<List<FieldData>>();
			if(sameRecipientPerPage)
			{
				// Recipient mode: each record yields one page with two clones, suffixed 1 and 2.
				// The full defaultData list, not cloned, is appended after each clone, so it
				// appears twice per page.
				foreach(var form in data)
				{
					List<FieldData> cloned = new List<FieldData>();
					for(int i = 1; i <= numberOfFormsPerPage; i++)
					{
						foreach(var dat in form)
						{
							var clonedItm = dat.Clone();
							if(clonedItm.Name.Contains("#"))
							{
								clonedItm.Name = $"{clonedItm.Name}{i}";
							}
							cloned.Add(clonedItm);
						}
                        if(defaultData.Count > 0)
						{
							cloned.AddRange(defaultData);
						}
					}
					filledForms.Add(cloned);
				}
			}
			else
			{
				// formNo runs 1, 2 and then resets. Three records give a page with slots 1 and 2,
				// then a page holding only record three in slot 1.
				int formNo = 1;
				var lst = new List<FieldData>();
				foreach (var form in data)
				{
					var cloned = new List<FieldData>();
					foreach (var dat in form)
					{
						var clonedItm = dat.Clone();
						if (clonedItm.Name.Contains("#"))
						{
							clonedItm.Name = $"{clonedItm.Name}{formNo}";
						}
						cloned.Add(clonedItm);
					}
					lst.AddRange(cloned);
					if(defaultData.Count>0)
					{
						// Adds only the default entries whose names end with the current slot
						// number, for example a trailing "2" for the second slot.
						lst.AddRange(defaultData.Where(q => q.Name.EndsWith(formNo.ToString())));
					}
					if (formNo >= numberOfFormsPerPage)
					{
						filledForms.Add(lst);
						formNo = 0;
						lst = new List<FieldData>();
					}
					formNo += 1;
				}
				// Emits the half-filled last page left by an odd number of records.
				if (lst.Count > 0)
				{
					filledForms.Add(lst);
				}
			}
			return filledForms;
		}
	}
}
