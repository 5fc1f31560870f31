/*
 * Fills an embedded 2023 1099-DIV PDF template with record data and either returns the result as
 * an in-memory stream or prints it. Both public methods take the same path: keep the I_1099_DIV
 * inputs, turn each into a FieldData list, group the lists into pages with FillFormsData, then
 * apply each page to a Generate instance built over the template resource. The template has one
 * form slot per page, so every record ends up on its own page in either grouping mode.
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
    [FireFormInterfaces.Print("L1099DIV-Copy1-FrVwng-2023.pdf")]
    public class PrintL1099DIV_Copy1_FrVwng_2023 : IPrint
    {
    	/// <summary>
    	/// Manifest resource name of the embedded PDF template that both output methods load.
    	/// </summary>
    	public const string RESOURCE_NAME = "40a2be4b-8e7b-4062-91ec-f6bc4e29a4d1";
		/// <summary>
		/// Number of form slots on one template page. FillFormsData uses it as the copy count and
		/// as the upper bound for the slot suffix.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;
		/// <summary>
		/// Keeps, in input order, only objects whose runtime type implements I_1099_DIV. Any other
		/// object is dropped without error.
		/// </summary>
		public List<FireFormInterfaces.Forms2023.I_1099_DIV> ExtractOperableItems(List<object> objects)
		{
			return objects.Where(q => typeof(FireFormInterfaces.Forms2023.I_1099_DIV).IsAssignableFrom(q.GetType())).Select(q=>(FireFormInterfaces.Forms2023.I_1099_DIV)q).ToList();
		}
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			List<FireFormInterfaces.Forms2023.I_1099_DIV> frms = ExtractOperableItems(forms);
			// Input with no 1099-DIV items stops here, before the template is opened.
			if(frms.Count == 0)
			{
				throw new Exception("No printable forms found");
			}
			List<List<FieldData>> data = new List<List<FieldData>>();
			foreach(var itm in frms)
			{
				// Each item must be the concrete FireFormData _1099_DIV type, because ToFieldData
				// is called on the result of the as-cast.
				var frm = itm as FireFormData.Forms2023._1099_DIV;
				List<FieldData> form = frm.ToFieldData();
				data.Add(form);
			}

			// Recipient output repeats one record across every slot of its page. Any other form
			// kind packs consecutive records into slots.
			List<List<FieldData>> parametrizedData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient, parameters.DefaultData);
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream str = assembly.GetManifestResourceStream(RESOURCE_NAME);
			Generate gen = new Generate(str, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.TEST);
			foreach (var form in parametrizedData)
			{
				gen.ApplyDataToPage(form);
			}
			// Generate saves to a path, so the PDF is written to a temp file, read fully into
			// memory, and the file is deleted before returning. The caller gets a stream
			// positioned at its start.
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
			// Each page is saved to its own file, and those files are rendered to the printer with
			// the pre-printed stock offsets from parameters.
			List<string> pageFiles = gen.SaveToFiles();
			Render render = new Render(pageFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}
		/// <summary>
		/// Returns one FieldData list per output page. Names containing '#' get the slot number
		/// appended, so with one slot a name "A#" becomes "A#1".
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
		{
			List<List<FieldData>> filledForms = new List<List<FieldData>>();
			if(sameRecipientPerPage)
			{
				// In recipient mode each record gives one page of numberOfFormsPerPage clones.
				// After each clone the whole defaultData list is added as is, without cloning.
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
				// formNo is the 1-based slot on the current page. When it reaches
				// numberOfFormsPerPage the page is closed and numbering restarts at 1, so with one
				// slot three records give three pages, each using slot 1.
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
						// Only default entries whose name ends with the current slot number are
						// added, for example names ending in "1" for slot 1.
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
				// A partly filled last page is still emitted. With one slot per page, lst is
				// always empty by this point.
				if (lst.Count > 0)
				{
					filledForms.Add(lst);
				}
			}
			return filledForms;
		}
	}
}
