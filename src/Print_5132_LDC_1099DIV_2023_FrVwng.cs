/*
 * Produces filled 1099-DIV pages from an embedded one-form-per-page PDF template, either as an
 * in-memory PDF stream or as a print job. Input objects pass through ExtractOperableItems, each
 * remaining form yields its field list, and FillFormsData turns those lists into page lists with
 * slot-numbered field names and default values. Generate applies each page list in order;
 * PrintToPDF then saves and reads back one file, while Print saves with SaveToFiles and passes the
 * result to Render for printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Data;
using FireFormCode;
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormInterfaces.Forms2023;

namespace FireFormPDF.Forms2023 {
	/// <summary>
	/// Prints the Forms of type:
	/// 1099-DIV
	/// for tax year:
	/// 2023
	/// using PDF template:
	/// 5132_LDC-1099DIV-2023-FrVwng.pdf
	/// </summary>
	[FormType("1099-DIV")]
	[FormYear(2023)]
	[Print("5132_LDC-1099DIV-2023-FrVwng.pdf")]	
	public class Print_5132_LDC_1099DIV_2023_FrVwng : IPrint {		
		/// <summary>
		/// Embedded resource name of the PDF template, used verbatim with
		/// GetManifestResourceStream.
		/// </summary>
		public const string RESOURCE_NAME = "1d648daa-e223-4819-acd8-ba578c414e03";
		/// <summary>
		/// Page capacity in forms; with 1, FillFormsData emits exactly one page per input form in
		/// either mode.
		/// </summary>
		public const Int32 FORMS_PER_PAGE = 1;

		/// <summary>
		/// Selects the objects whose runtime type implements I_1099_DIV and casts them, keeping
		/// input order; other objects are ignored.
		/// </summary>
		public List<I_1099_DIV> ExtractOperableItems(List<object> objects) {
			Type type = typeof(I_1099_DIV);
			return objects
						.Where( q => type.IsAssignableFrom(q.GetType()) )
						.Select( q => (I_1099_DIV)q).ToList();
		}
		/// <summary>
		/// Returns the complete PDF in a MemoryStream at position 0, or throws when filtering
		/// yields no forms.
		/// </summary>
		public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters) {
			List<I_1099_DIV> operableForms = this.ExtractOperableItems(forms);
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}		
            
			List<List<FieldData>> allData = new List<List<FieldData>>();
			foreach (I_1099_DIV form in operableForms) {
				// Field lists come from the concrete _1099_DIV class, one list per form, collected
				// in input order.
				_1099_DIV f1099 = form as _1099_DIV;
				List<FieldData> currentRecord = f1099.ToFieldData();
				allData.Add(currentRecord);
            }

			// Both FillFormsData branches give one page per form here; the FormKind setting only
			// changes whether all defaults or just those ending in 1 are added.
			List<List<FieldData>> data = this.FillFormsData(
				allData, 
				FORMS_PER_PAGE, 
				parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage,
				parameters.DefaultData
			);
			Assembly asm = Assembly.GetExecutingAssembly();
			Stream resource = asm.GetManifestResourceStream(RESOURCE_NAME);
			// Generate gets the template together with the draft and separate-files settings
			// before any page is filled.
			Generate pdf = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrintToSeparateFiles);
			foreach (List<FieldData> currentRecord in data) {
				pdf.ApplyDataToPage(currentRecord);
			}			
			// Saving goes through a temp file that is read into memory and deleted right after.
			String tempFile = System.IO.Path.GetTempFileName();			
			pdf.Save(tempFile);
			MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempFile));
			ms.Position = 0;
			File.Delete(tempFile);
			return ms;
		}		
		/// <summary>
		/// Prepares pages like PrintToPDF, then saves with SaveToFiles and prints the returned list
		/// with the pre-printed position and size offsets.
		/// </summary>
		public void Print(List<object> forms, PrintParameters parameters)
		{
			List<I_1099_DIV> operableForms = this.ExtractOperableItems(forms);
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}		
            
			List<List<FieldData>> allData = new List<List<FieldData>>();
			foreach (I_1099_DIV form in operableForms) {
				_1099_DIV f1099 = form as _1099_DIV;
				List<FieldData> currentRecord = f1099.ToFieldData();
				allData.Add(currentRecord);
            }

			List<List<FieldData>> data = this.FillFormsData(
				allData, 
				FORMS_PER_PAGE, 
				parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage,
				parameters.DefaultData
			);
			Assembly asm = Assembly.GetExecutingAssembly();
			Stream resource = asm.GetManifestResourceStream(RESOURCE_NAME);
			Generate pdf = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrintToSeparateFiles);
			foreach (List<FieldData> currentRecord in data) {
				pdf.ApplyDataToPage(currentRecord);
			}			
			List<String> result = pdf.SaveToFiles();
			Render printer = new Render(result, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            printer.PrintPdf();
		}
		
		/// <summary>
		/// Maps per-form field lists onto pages: same-recipient mode puts copies of one form in
		/// every slot of a page, and the other mode fills slots with successive forms. Fields are
		/// cloned first, so renaming leaves the caller's lists unchanged.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, Int32 numberOfFormsPerPage, Boolean sameRecipientPerPage, List<FieldData> defaultData) {
			List<List<FieldData>> ret = new List<List<FieldData>>();
			if (sameRecipientPerPage) {
				foreach (var currentRecord in data) {
					var newList = new List<FieldData>();
					for (var formNo = 1; formNo <= numberOfFormsPerPage; formNo++) {
						// Add the form-specific data to the new list:
						foreach(var field in currentRecord) {
							var newField = field.Clone();
							// Slot-specific fields are the ones with # in their name; e.g. X#
							// becomes X#1 in slot 1.
							if (newField.Name.Contains("#")) {
								newField.Name = newField.Name + formNo;
							}
							newList.Add(newField);						
						}
						// Add the default data to the new list:
						if (defaultData.Count > 0) {
							// The whole default list is appended after each slot's copy, without
							// filtering by slot.
							newList.AddRange(defaultData);
						}
					}
					ret.Add(newList);
				}
			} else {
				// formNo tracks the slot being filled, which stays 1 with one slot per page; only
				// defaults whose names end in it are added.
				var formNo = 1;
				var newList = new List<FieldData>();
				foreach (var currentRecord in data) {
					// Add the form-specific data to the new list:
					foreach(var field in currentRecord) {
						FieldData newField = field.Clone();
						if (newField.Name.Contains("#")) {
							newField.Name = newField.Name + formNo;
						}
						newList.Add(newField);						
					}
					// Add the default data to the new list:
					if (defaultData.Count > 0) {
						// Only add the default data for the currently mapped recipient:
						newList.AddRange(defaultData.Where(q => q.Name.EndsWith(formNo.ToString())));
					}
					// Start a new page?
					if (formNo >= numberOfFormsPerPage) {
						// Reaching the page size closes the current page; formNo goes to 0 so the
						// increment restarts it at 1.
						ret.Add(newList);
						formNo = 0;
						newList = new List<FieldData>();
					}
					formNo++;
				}
				// Emits a partly filled last page if any fields remain; with a single slot every
				// form has already closed its page.
				if (newList.Count > 0) {
					ret.Add(newList);
				}
			}
			return ret;
		}
	}
}
