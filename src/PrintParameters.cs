using System.Collections.Generic;
using System.Drawing;

namespace FireFormPDF
{
	/// <summary>
	/// How a print class lays out and outputs its forms.
	/// </summary>
	public class PrintParameters
	{
		public enum FormKindEnum
		{
			/// <summary>Forms are packed into the slots of a page in order.</summary>
			Payer,
			/// <summary>Each form fills every slot of its own page.</summary>
			Recipient,
			SameRecipientPerPage = Recipient
		}

		public enum PrintTypeEnum
		{
			PDF,
			Print,
			PrintToSeparateFiles,
			TEST
		}

		public FormKindEnum FormKind { get; set; }

		public PrintTypeEnum PrintType { get; set; }

		public bool IsDraft { get; set; }

		/// <summary>
		/// Values used where a form leaves a field empty. Names carry the slot number, e.g. "PayerName#2".
		/// </summary>
		public List<FieldData> DefaultData { get; set; } = new List<FieldData>();

		/// <summary>
		/// Shift of the printed page from the top-left corner, in points.
		/// </summary>
		public PointF PrePrintedOffset { get; set; }

		/// <summary>
		/// Growth of the printed page's width and height, in points.
		/// </summary>
		public SizeF PrePrintedSizeOffset { get; set; }
	}
}
