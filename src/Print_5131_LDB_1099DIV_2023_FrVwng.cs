/*
 * Fills the embedded 2023 1099-DIV front template with record data and delivers the pages either
 * as a PDF stream or to a printer. The input is narrowed to I_1099_DIV items, each is turned into
 * a FieldData list, and FillFormsData groups those lists into pages. Each page is then applied to
 * a Generate instance opened over the template resource. The template has a single slot per page,
 * so each record produces one page.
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
    [FireFormInterfaces.Print("5131_LDB-1099DIV-2023_FrVwng.pdf")]
    public class Print_5131_LDB_1099DIV_2023_FrVwng : IPrint
    {
    	/// <summary>
    	/// Manifest resource name under which the template PDF is embedded in this assembly.
    	/// </summary>
    	public const string RESOURCE_NAME = "0770cd5d-b8d9-4906-b0da-c21d87880b44";
		/// <summary>
		/// How many form slots a template page holds. It drives both copy counting and slot
		/// numbering in FillFormsData.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Filters the input down to objects whose runtime type implements I_1099_DIV, keeping
		/// their order. Other objects are silently discarded.
		/// </summary>
		public List<FireFormInterfaces.Forms2023.I_1099_DIV> ExtractOperableItems(List<object> objects)
		{
			return objects.Where(q => typeof(FireFormInterfaces.Forms2023.I_1099_DIV).IsAssignableFrom(q.GetType())).Select(q=>(FireFormInterfaces.Forms2023.I_1099_DIV)q).ToList();
		}
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2023.I_1099_DIV> frms = ExtractOperableItems(forms);
			// An input with no 1099-DIV records raises an exception here, before any template work
			// is done.
			if(frms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> data = new List<List<FieldData>>();
			foreach(var itm in frms)
			{
				// Each record must actually be FireFormData's _1099_DIV, because ToFieldData is
				// called on the as-cast result without a check.
				var frm = itm as FireFormData.Forms2023._1099_DIV;
				List<FieldData> form = frm.ToFieldData();
				data.Add(form);
			}

			// For recipient output, all slots of a page carry the same record. Otherwise records
			// fill slots in order.
			List<List<FieldData>> parametrizedData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream str = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate gen = new Generate(str, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.TEST);
			foreach (var form in parametrizedData)
			{
				gen.ApplyDataToPage(form);
			}
			// Generate only saves to a path, so the file is written to a temp location, copied
			// into memory, and deleted. The returned stream starts at position 0.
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
			// For printing, the pages are saved as separate files and rendered with the
			// pre-printed position and size offsets.
			List<string> pageFiles = gen.SaveToFiles();
			Render render = new Render(pageFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}
		/// <summary>
		/// Produces one FieldData list per page. A name containing '#' is suffixed with its slot
		/// number, so for slot 1 "A#" becomes "A#1".
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			List<List<FieldData>> filledForms = new List<List<FieldData>>();
			if(sameRecipientPerPage)
			{
				// Recipient mode: each record becomes a page of numberOfFormsPerPage clones. The
				// whole defaultData list follows each clone, added without copying.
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
				// Tracks the current 1-based slot. When formNo reaches numberOfFormsPerPage the
				// page is stored and counting restarts, so with one slot N records yield N pages.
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
						// Includes only the default entries whose name ends with the slot number,
						// such as a trailing "1" on slot 1.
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
				// Stores an incomplete final page. With one slot per page, lst is always empty at
				// this point.
				if (lst.Count > 0)
				{
					filledForms.Add(lst);
				}
			}
			return filledForms;
		}
	}
}
