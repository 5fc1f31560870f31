using System.Collections.Generic;
using System.IO;

namespace FireFormPDF
{
	/// <summary>
	/// A print class: fills forms into its template, as a PDF or on the printer.
	/// </summary>
	public interface IPrint
	{
		Stream PrintToPDF(List<object> forms, PrintParameters parameters);

		void Print(List<object> forms, PrintParameters parameters);
	}
}
