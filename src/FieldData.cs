namespace FireFormPDF
{
	/// <summary>
	/// One value for the template field of the same name.
	/// </summary>
	public class FieldData
	{
		public string Name { get; set; }

		public string Value { get; set; }

		public FieldData Clone()
		{
			return new FieldData { Name = Name, Value = Value };
		}
	}
}
