using System;

namespace FireFormInterfaces
{
	/// <summary>
	/// Names the form type a print class handles, e.g. "1099-DIV".
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FormTypeAttribute : Attribute
	{
		public FormTypeAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// Names the tax year a print class handles.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FormYearAttribute : Attribute
	{
		public FormYearAttribute(short year)
		{
			Year = year;
		}

		public short Year { get; }
	}

	/// <summary>
	/// Names the PDF template a print class fills.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PrintAttribute : Attribute
	{
		public PrintAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}

namespace FireFormInterfaces.Forms2021
{
}

namespace FireFormInterfaces.Forms2023
{
	/// <summary>
	/// Marks a 2023 Form 1099-DIV, the only form the 1099-DIV print classes accept.
	/// </summary>
	public interface I_1099_DIV
	{
	}
}
