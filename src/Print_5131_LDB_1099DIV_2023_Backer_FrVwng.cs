/*
 * Produces the 2023 1099-DIV backer page by filling an embedded PDF template with record data,
 * then either returns it as a stream or prints it. Each public method filters the input to
 * I_1099_DIV items, converts each to FieldData, and lets FillFormsData group the lists into pages.
 * Those pages are then applied one by one to a Generate instance over the template resource. With
 * one slot per page, each record gets its own page.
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
    [FireFormInterfaces.Print("5131_LDB-1099DIV-2023-Backer-FrVwng.pdf")]
    public class Print_5131_LDB_1099DIV_2023_Backer_FrVwng : IPrint
    {
    	/// <summary>
    	/// Manifest resource name of the embedded template PDF opened by PrintToPDF and Print.
    	/// </summary>
    	public const string RESOURCE_NAME = "26904ab0-b5b3-4979-9bd2-678195caca17";
		/// <summary>
		/// Slots per template page. It sets how many copies recipient mode makes and when the
		/// packing mode closes a page.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;
		/// <summary>
		/// Returns the inputs whose runtime type implements I_1099_DIV, in their original order.
		/// Other objects are skipped silently.
		/// </summary>
		public List<FireFormInterfaces.Forms2023.I_1099_DIV> ExtractOperableItems(List<object> objects)
		{
			return objects.Where(q => typeof(FireFormInterfaces.Forms2023.I_1099_DIV).IsAssignableFrom(q.GetType())).Select(q=>(FireFormInterfaces.Forms2023.I_1099_DIV)q).ToList();
		}
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2023.I_1099_DIV> frms = ExtractOperableItems(forms);
			// Throws when no 1099-DIV item is present, so an empty or unrelated list never reaches
			// the template.
			if(frms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> data = new List<List<FieldData>>();
			foreach(var itm in frms)
			{
				// Requires each item to be the concrete FireFormData _1099_DIV type, since
				// ToFieldData is called directly on the as-cast result.
				var frm = itm as FireFormData.Forms2023._1099_DIV;
				List<FieldData> form = frm.ToFieldData();
				data.Add(form);
			}

			// Passing true for recipient output fills every slot of a page with the same record.
			List<List<FieldData>> parametrizedData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream str = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate gen = new Generate(str, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.TEST);
			foreach (var form in parametrizedData)
			{
				gen.ApplyDataToPage(form);
			}
			// The generated PDF goes through a temp file, which is read into a memory stream and
			// deleted. The stream is returned positioned at its start.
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
			// Print saves one file per page and passes them to Render together with the
			// pre-printed offsets.
			List<string> pageFiles = gen.SaveToFiles();
			Render render = new Render(pageFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}
		/// <summary>
		/// Builds one FieldData list per page. Every name containing '#' gets the slot number
		/// appended, such as "A#" turning into "A#1" for slot 1.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			List<List<FieldData>> filledForms = new List<List<FieldData>>();
			if(sameRecipientPerPage)
			{
				// Recipient mode: one page per record, holding numberOfFormsPerPage clones of it.
				// The full defaultData list, not cloned, is appended after every clone.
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
				// Slot counter for the page being filled, starting at 1. Reaching
				// numberOfFormsPerPage closes the page and resets the counter, so with one slot
				// every record closes its own page.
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
						// Adds just the default entries whose name ends in the current slot
						// number, for example in "1" for slot 1.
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
				// Flushes an unfinished last page. With one slot per page, nothing is ever left
				// over here.
				if (lst.Count > 0)
				{
					filledForms.Add(lst);
				}
			}
			return filledForms;
		}
	}
}
