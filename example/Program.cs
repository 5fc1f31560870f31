using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using FireFormData.Forms2023;
using FireFormInterfaces;
using FireFormPDF;

namespace Example
{
	/// <summary>
	/// The host's part: finds the 2023 1099-DIV print class of a template by its attributes and
	/// calls it with the forms and parameters of a job file.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// A job file: {"Parameters": {...}, "Forms": [{...}, ...]}, enums by name.
		/// </summary>
		public class Job
		{
			public PrintParameters Parameters { get; set; } = new PrintParameters();
			public List<_1099_DIV> Forms { get; set; } = new List<_1099_DIV>();
		}

		/// <summary>
		/// No arguments: lists the templates. "template job.json out.pdf" writes the PDF;
		/// "template job.json" prints.
		/// </summary>
		public static int Main(string[] args)
		{
			Dictionary<string, Type> classes = typeof(IPrint).Assembly.GetTypes()
				.Where(q => typeof(IPrint).IsAssignableFrom(q) && !q.IsInterface
					&& q.GetCustomAttribute<FormTypeAttribute>()?.Name == "1099-DIV"
					&& q.GetCustomAttribute<FormYearAttribute>()?.Year == 2023)
				.ToDictionary(q => q.GetCustomAttribute<PrintAttribute>().Name);
			if (args.Length == 0)
			{
				foreach (string name in classes.Keys.OrderBy(q => q))
				{
					Console.WriteLine(name);
				}
				return 0;
			}
			if (!classes.TryGetValue(args[0], out Type type))
			{
				Console.Error.WriteLine($"No 1099-DIV 2023 print class for template {args[0]}");
				return 1;
			}
			JsonSerializerOptions options = new JsonSerializerOptions();
			options.Converters.Add(new JsonStringEnumConverter());
			Job job = JsonSerializer.Deserialize<Job>(File.ReadAllText(args[1]), options);
			IPrint print = (IPrint)Activator.CreateInstance(type);
			List<object> forms = job.Forms.Cast<object>().ToList();
			if (args.Length > 2)
			{
				using (Stream pdf = print.PrintToPDF(forms, job.Parameters))
				using (FileStream file = File.Create(args[2]))
				{
					pdf.CopyTo(file);
				}
			}
			else
			{
				print.Print(forms, job.Parameters);
			}
			return 0;
		}
	}
}
