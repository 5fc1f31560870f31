using System.Collections.Generic;
using System.Globalization;
using FireFormInterfaces.Forms2023;
using FireFormPDF;

namespace FireFormData.Forms2023
{
	/// <summary>
	/// The boxes of one 2023 Form 1099-DIV.
	/// </summary>
	public class _1099_DIV : I_1099_DIV
	{
		public bool Void { get; set; }
		public bool Corrected { get; set; }
		public string PayerName { get; set; }
		/// <summary>
		/// Street, city, state, ZIP and telephone on one line.
		/// </summary>
		public string PayerAddress { get; set; }
		public string PayerTIN { get; set; }
		public string RecipientTIN { get; set; }
		public string RecipientName { get; set; }
		public string RecipientStreet { get; set; }
		public string RecipientCity { get; set; }
		public string AccountNumber { get; set; }
		public bool SecondTINNotice { get; set; }
		/// <summary>Total ordinary dividends.</summary>
		public decimal Box1a { get; set; }
		/// <summary>Qualified dividends.</summary>
		public decimal Box1b { get; set; }
		/// <summary>Total capital gain distributions.</summary>
		public decimal Box2a { get; set; }
		/// <summary>Unrecaptured Section 1250 gain.</summary>
		public decimal Box2b { get; set; }
		/// <summary>Section 1202 gain.</summary>
		public decimal Box2c { get; set; }
		/// <summary>Collectibles (28%) gain.</summary>
		public decimal Box2d { get; set; }
		/// <summary>Section 897 ordinary dividends.</summary>
		public decimal Box2e { get; set; }
		/// <summary>Section 897 capital gain.</summary>
		public decimal Box2f { get; set; }
		/// <summary>Nondividend distributions.</summary>
		public decimal Box3 { get; set; }
		/// <summary>Federal income tax withheld.</summary>
		public decimal Box4 { get; set; }
		/// <summary>Section 199A dividends.</summary>
		public decimal Box5 { get; set; }
		/// <summary>Investment expenses.</summary>
		public decimal Box6 { get; set; }
		/// <summary>Foreign tax paid.</summary>
		public decimal Box7 { get; set; }
		/// <summary>Foreign country or U.S. possession.</summary>
		public string Box8 { get; set; }
		/// <summary>Cash liquidation distributions.</summary>
		public decimal Box9 { get; set; }
		/// <summary>Noncash liquidation distributions.</summary>
		public decimal Box10 { get; set; }
		/// <summary>FATCA filing requirement.</summary>
		public bool Box11 { get; set; }
		/// <summary>Exempt-interest dividends.</summary>
		public decimal Box12 { get; set; }
		/// <summary>Specified private activity bond interest dividends.</summary>
		public decimal Box13 { get; set; }
		/// <summary>State.</summary>
		public string Box14 { get; set; }
		/// <summary>State identification no.</summary>
		public string Box15 { get; set; }
		/// <summary>State tax withheld.</summary>
		public decimal Box16 { get; set; }

		/// <summary>
		/// One field per box. Each name ends in "#", to which the print classes append the slot number.
		/// </summary>
		public List<FieldData> ToFieldData()
		{
			return new List<FieldData>
			{
				Check("Void#", Void),
				Check("Corrected#", Corrected),
				Text("PayerName#", PayerName),
				Text("PayerAddress#", PayerAddress),
				Text("PayerTIN#", PayerTIN),
				Text("RecipientTIN#", RecipientTIN),
				Text("RecipientName#", RecipientName),
				Text("RecipientStreet#", RecipientStreet),
				Text("RecipientCity#", RecipientCity),
				Text("AccountNumber#", AccountNumber),
				Check("SecondTINNotice#", SecondTINNotice),
				Amount("Box1a#", Box1a),
				Amount("Box1b#", Box1b),
				Amount("Box2a#", Box2a),
				Amount("Box2b#", Box2b),
				Amount("Box2c#", Box2c),
				Amount("Box2d#", Box2d),
				Amount("Box2e#", Box2e),
				Amount("Box2f#", Box2f),
				Amount("Box3#", Box3),
				Amount("Box4#", Box4),
				Amount("Box5#", Box5),
				Amount("Box6#", Box6),
				Amount("Box7#", Box7),
				Text("Box8#", Box8),
				Amount("Box9#", Box9),
				Amount("Box10#", Box10),
				Check("Box11#", Box11),
				Amount("Box12#", Box12),
				Amount("Box13#", Box13),
				Text("Box14#", Box14),
				Text("Box15#", Box15),
				Amount("Box16#", Box16)
			};
		}

		private static FieldData Text(string name, string value)
		{
			return new FieldData { Name = name, Value = value };
		}

		/// <summary>
		/// "X" when checked, blank otherwise.
		/// </summary>
		private static FieldData Check(string name, bool value)
		{
			return Text(name, value ? "X" : "");
		}

		/// <summary>
		/// Two decimals with thousands separators, e.g. "1,234.50"; zero leaves the box blank.
		/// </summary>
		private static FieldData Amount(string name, decimal value)
		{
			return Text(name, value == 0 ? "" : value.ToString("N2", CultureInfo.InvariantCulture));
		}
	}
}
