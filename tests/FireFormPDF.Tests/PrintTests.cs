/*
 * Tests every 2023 1099-DIV print class the way a host finds them, by their type, year and
 * template attributes, and reads the output back with PdfPig to check what text lands on which
 * page and slot. Most tests call PrintToPDF. The printing tests run the real lp path with a stub
 * command found first on PATH, and a private TMPDIR and spool folder. Because those tests change
 * process-wide environment variables, parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using FireFormData.Forms2023;
using FireFormInterfaces;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using Xunit;

// The printing tests change process-wide environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FireFormPDF.Tests
{
	/// <summary>
	/// The jobs, through the print classes as a host finds them by their attributes.
	/// </summary>
	public class PrintTests
	{
		/// <summary>
		/// The tests treat this template as having two slots per page, so page 1 holds forms 1 and
		/// 2.
		/// </summary>
		private const string TWO_SLOTS = "5132_LDC-1099DIV-2023_OUTPUT.pdf";

		/// <summary>
		/// Same filter as the host uses; the null-conditional lookups drop classes without both
		/// attributes.
		/// </summary>
		private static readonly Type[] Classes = typeof(IPrint).Assembly.GetTypes()
			.Where(q => typeof(IPrint).IsAssignableFrom(q) && !q.IsInterface
				&& q.GetCustomAttribute<FormTypeAttribute>()?.Name == "1099-DIV"
				&& q.GetCustomAttribute<FormYearAttribute>()?.Year == 2023).ToArray();

		public static IEnumerable<object[]> Templates()
		{
			// One theory case per print class, keyed by its PrintAttribute name, which Create then
			// finds with Single.
			return Classes.Select(q => new object[] { q.GetCustomAttribute<PrintAttribute>().Name });
		}

		private static IPrint Create(string template, out int slots)
		{
			Type type = Classes.Single(q => q.GetCustomAttribute<PrintAttribute>().Name == template);
			// Reads the public static FORMS_PER_PAGE field by reflection, so every print class
			// must declare one of type int.
			slots = (int)type.GetField("FORMS_PER_PAGE").GetValue(null);
			return (IPrint)Activator.CreateInstance(type);
		}

		private static List<object> Forms(int count)
		{
			// Form n carries "Holdern" so its slot can be read back; 1000.5 prints as "1,000.50".
			return Enumerable.Range(1, count).Select(q => (object)new _1099_DIV { RecipientName = "Holder" + q, Box1a = 1000.5m }).ToList();
		}

		private static List<Page> Read(Stream pdf)
		{
			MemoryStream bytes = new MemoryStream();
			pdf.CopyTo(bytes);
			return PdfDocument.Open(bytes.ToArray()).GetPages().ToList();
		}

		/// <summary>
		/// The words that start with prefix, as "slot:word": slot 1 is the upper half of the page.
		/// </summary>
		private static List<string> Slots(Page page, string prefix)
		{
			// PdfPig measures from the bottom, so a word whose bottom is above half the height is
			// in slot 1; ordinal sorting makes the result independent of extraction order.
			return page.GetWords().Where(q => q.Text.StartsWith(prefix))
				.Select(q => (q.BoundingBox.Bottom > page.Height / 2 ? "1:" : "2:") + q.Text)
				.OrderBy(q => q, StringComparer.Ordinal).ToList();
		}

		private static Word Find(Page page, string text)
		{
			// Single also asserts the text appears exactly once on the page.
			return page.GetWords().Single(q => q.Text == text);
		}

		[Theory]
		[MemberData(nameof(Templates))]
		public void PrintToPDF_PacksFormsIntoSlotsInOrder(string template)
		{
			IPrint print = Create(template, out int slots);
			List<Page> pages = Read(print.PrintToPDF(Forms(3), new PrintParameters()));

			// Three forms take two pages on a two-slot template and three pages otherwise.
			Assert.Equal(slots == 2 ? 2 : 3, pages.Count);
			for (int p = 0; p < pages.Count; p++)
			{
				// Forms 1 and 2 share page 1 of a two-slot template; form 3 leaves page 2 half-filled.
				IEnumerable<string> expected = Enumerable.Range(1, 3)
					.Where(n => slots > 0 && (n - 1) / slots == p)
					.Select(n => $"{(n - 1) % slots + 1}:Holder{n}");
				// With slots 0 the guard skips the division and expects no Holder word; with slots
				// 1, form n is alone on page n-1.
				Assert.Equal(expected, Slots(pages[p], "Holder"));
				// With no print type set the template is drawn, and its text is expected to
				// contain its own name.
				Assert.Contains(template, pages[p].Text);
				Assert.DoesNotContain("DRAFT", pages[p].Text);
			}
		}

		[Theory]
		[MemberData(nameof(Templates))]
		public void RecipientKind_FillsEverySlotOfAPageWithItsForm(string template)
		{
			IPrint print = Create(template, out int slots);
			PrintParameters parameters = new PrintParameters { FormKind = PrintParameters.FormKindEnum.Recipient };
			List<Page> pages = Read(print.PrintToPDF(Forms(2), parameters));

			// The recipient kind gives each form its own page, and every slot of page p shows
			// Holder p+1.
			Assert.Equal(2, pages.Count);
			for (int p = 0; p < 2; p++)
			{
				Assert.Equal(Enumerable.Range(1, slots).Select(s => $"{s}:Holder{p + 1}"), Slots(pages[p], "Holder"));
			}
		}

		[Fact]
		public void DefaultData_GoesToItsSlotNumber_AfterTheFormsOwnValue()
		{
			IPrint print = Create(TWO_SLOTS, out _);
			List<FieldData> defaults = new List<FieldData>
			{
				new FieldData { Name = "PayerName#1", Value = "ValueOne" },
				new FieldData { Name = "PayerName#2", Value = "ValueTwo" },
				new FieldData { Name = "NoSuchField#1", Value = "ValueGhost" }
			};
			List<object> forms = Forms(3);
			((_1099_DIV)forms[1]).PayerName = "ValueOwn";

			List<Page> pages = Read(print.PrintToPDF(forms, new PrintParameters { DefaultData = defaults }));
			// Slot 1 takes the PayerName#1 default, while form 2's own "ValueOwn" beats
			// PayerName#2; "ValueGhost" matches no field and never appears.
			Assert.Equal(new[] { "1:ValueOne", "2:ValueOwn" }, Slots(pages[0], "Value"));
			Assert.Equal(new[] { "1:ValueOne" }, Slots(pages[1], "Value"));

			// The recipient kind takes every default, whatever its slot number.
			PrintParameters recipient = new PrintParameters { FormKind = PrintParameters.FormKindEnum.SameRecipientPerPage, DefaultData = defaults };
			pages = Read(print.PrintToPDF(Forms(1), recipient));
			// The one form has no payer name, so each slot shows its own numbered default.
			Assert.Equal(new[] { "1:ValueOne", "2:ValueTwo" }, Slots(pages[0], "Value"));
		}

		[Fact]
		public void IsDraft_WritesDraftAcrossEveryPage()
		{
			IPrint print = Create(TWO_SLOTS, out _);
			List<Page> pages = Read(print.PrintToPDF(Forms(3), new PrintParameters { IsDraft = true }));

			// Three forms on two slots make two pages, and each must carry the watermark.
			Assert.Equal(2, pages.Count);
			Assert.All(pages, q => Assert.Contains("DRAFT", q.Text));
		}

		[Theory]
		[InlineData("5131_LDB-1099DIV-2023-Backer-FrVwng.pdf", PrintParameters.PrintTypeEnum.TEST)]
		[InlineData("L1099DIV-Copy2-FrVwng-2023.pdf", PrintParameters.PrintTypeEnum.Print)]
		[InlineData("5131_LDB-1099DIV-2023_OUTPUT.pdf", PrintParameters.PrintTypeEnum.PrintToSeparateFiles)]
		public void PrePrinted_LeavesOnlyTheValuesAtTheirPlaces(string template, PrintParameters.PrintTypeEnum printType)
		{
			IPrint print = Create(template, out _);
			Page plain = Read(print.PrintToPDF(Forms(1), new PrintParameters()))[0];
			// These print types leave the template out even in PDF output.
			Page values = Read(print.PrintToPDF(Forms(1), new PrintParameters { PrintType = printType }))[0];

			// Only the amount and the name remain; in ordinal order "1,000.50" sorts before
			// "Holder1".
			Assert.Equal(new[] { "1,000.50", "Holder1" }, values.GetWords().Select(q => q.Text).OrderBy(q => q, StringComparer.Ordinal));
			Assert.Equal(plain.Height, values.Height);
			// The same box shows PrintToPDF applies no pre-printed offset.
			Assert.Equal(Find(plain, "Holder1").BoundingBox, Find(values, "Holder1").BoundingBox);
		}

		/// <summary>
		/// Prints with lp found first in pathFolder, TMPDIR on a new folder and the spool beside it.
		/// </summary>
		private static string Print(IPrint print, List<object> forms, PrintParameters parameters, string pathFolder, out string spool)
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			string temp = Directory.CreateDirectory(Path.Combine(folder, "tmp")).FullName;
			spool = Path.Combine(folder, "spool");
			// TMPDIR redirects Path.GetTempFileName on Unix, so every temp file lands in the new
			// folder; lp inherits this environment from the test process.
			string[] names = { "TMPDIR", "PRINTER_SPOOL", "PATH" };
			string[] saved = names.Select(Environment.GetEnvironmentVariable).ToArray();
			// The stub folder goes first on PATH so Process.Start("lp") finds it; ":" is the Unix
			// separator.
			string[] values = { temp, spool, pathFolder + ":" + saved[2] };
			try
			{
				for (int i = 0; i < names.Length; i++)
				{
					Environment.SetEnvironmentVariable(names[i], values[i]);
				}
				print.Print(forms, parameters);
			}
			finally
			{
				// Restores even when printing throws; a saved null removes a variable that was
				// unset before.
				for (int i = 0; i < names.Length; i++)
				{
					Environment.SetEnvironmentVariable(names[i], saved[i]);
				}
			}
			// Returned so the caller can check that every temp file was deleted.
			return temp;
		}

		[Fact]
		public void Print_SendsEveryPageShiftedToThePrinterInOrder()
		{
			string stubs = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(stubs, "stubs", "lp")))
			{
				// Walks up from the test output folder; TrimEnd makes GetDirectoryName return the
				// parent rather than just drop a trailing slash.
				stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
			}
			IPrint print = Create(TWO_SLOTS, out _);
			// An unshifted reference page to compare word positions against.
			Page plain = Read(print.PrintToPDF(Forms(3), new PrintParameters()))[0];
			PrintParameters parameters = new PrintParameters { PrePrintedOffset = new PointF(36, 18), PrePrintedSizeOffset = new SizeF(-72, -36) };

			string temp = Print(print, Forms(3), parameters, Path.Combine(stubs, "stubs"), out string spool);

			// Render deletes each page file and its shifted copy after lp returns.
			Assert.Empty(Directory.GetFileSystemEntries(temp));
			// The assertions expect one spooled file per page, numbered in print order.
			Assert.Equal(new[] { "0001.pdf", "0002.pdf" }, Directory.GetFiles(spool).Select(Path.GetFileName).OrderBy(q => q));
			Page first = Read(File.OpenRead(Path.Combine(spool, "0001.pdf")))[0];
			Page second = Read(File.OpenRead(Path.Combine(spool, "0002.pdf")))[0];
			Assert.Equal(new[] { "1:Holder1", "2:Holder2" }, Slots(first, "Holder"));
			Assert.Equal(new[] { "1:Holder3" }, Slots(second, "Holder"));
			// Moved 36 right and 18 down, and drawn 72 narrower and 36 shorter.
			double width = plain.Width, height = plain.Height;
			Assert.Equal(width, first.Width);
			PdfRectangle before = Find(plain, "Holder1").BoundingBox, after = Find(first, "Holder1").BoundingBox;
			// The page is drawn at x 36 and (width-72)/width as wide; for a 612-wide page, left
			// 100 becomes 36 + 100·540/612 ≈ 124.2.
			Assert.Equal(36 + before.Left * (width - 72) / width, after.Left, 0.1);
			// The distance from the top, height minus bottom, shrinks by (height-36)/height and
			// then moves 18 down before being turned back into a bottom.
			Assert.Equal(height - 18 - (height - before.Bottom) * (height - 36) / height, after.Bottom, 0.1);
		}

		[Fact]
		[UnsupportedOSPlatform("windows")]
		public void Print_ThrowsWhenThePrintCommandFails()
		{
			string failing = Directory.CreateTempSubdirectory().FullName;
			// A stub lp that always exits with code 2, which Render turns into an exception.
			File.WriteAllText(Path.Combine(failing, "lp"), "#!/bin/sh\nexit 2\n");
			// Needs the execute bit to be run; this call is not supported on Windows, hence the
			// platform attribute.
			File.SetUnixFileMode(Path.Combine(failing, "lp"), UnixFileMode.UserRead | UnixFileMode.UserExecute);

			// Assert.Throws needs the exact type, and Render throws a plain Exception.
			Assert.Throws<Exception>(() => Print(Create(TWO_SLOTS, out _), Forms(1), new PrintParameters(), failing, out _));
		}

		[Theory]
		[MemberData(nameof(Templates))]
		public void NoForm_Throws_AndOtherObjectsAreSkipped(string template)
		{
			IPrint print = Create(template, out int slots);
			// An empty list and a list with no 1099-DIV both count as having no forms.
			foreach (List<object> none in new[] { new List<object>(), new List<object> { "text", 42 } })
			{
				Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => print.PrintToPDF(none, new PrintParameters())).Message);
				Assert.Equal("No printable forms found", Assert.Throws<Exception>(() => print.Print(none, new PrintParameters())).Message);
			}

			// Objects that are not forms are skipped, so the one form gives a single page.
			List<Page> pages = Read(print.PrintToPDF(new List<object> { "text", Forms(1)[0], 42 }, new PrintParameters()));
			Assert.Single(pages);
			Assert.Equal(slots == 0 ? new string[0] : new[] { "1:Holder1" }, Slots(pages[0], "Holder"));
		}

		[Fact]
		public void ToFieldData_WritesAmountsChecksAndTextUnderSlotNames()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Under de-DE, current-culture formatting would write "1.234,50", so these asserts
			// show Amount uses the invariant culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			List<FieldData> data;
			try
			{
				data = new _1099_DIV { Corrected = true, PayerName = "Payer", Box1a = 1234.5m, Box16 = 1234567m }.ToFieldData();
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			// One field per box, 33 in all, each named with a trailing "#" for the slot number.
			Assert.Equal(33, data.Count);
			Assert.All(data, q => Assert.EndsWith("#", q.Name));
			Dictionary<string, string> values = data.ToDictionary(q => q.Name, q => q.Value);
			Assert.Equal("X", values["Corrected#"]);
			Assert.Equal("", values["Void#"]);
			Assert.Equal("Payer", values["PayerName#"]);
			Assert.Equal("1,234.50", values["Box1a#"]);
			Assert.Equal("1,234,567.00", values["Box16#"]);
			// A zero amount is left blank rather than written as "0.00".
			Assert.Equal("", values["Box1b#"]);
		}
	}
}
