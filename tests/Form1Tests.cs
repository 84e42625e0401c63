/*
 * Tests drive a shown Form1 window through reflection: private fields expose its controls and
 * dialogs, private methods are invoked directly, and button clicks run while a WinForms timer
 * answers any modal dialog that opens. xUnit builds a new instance per test, so each test gets a
 * fresh form and a random temp folder, which the constructor creates and Dispose deletes. The
 * conversion test builds the expected binary preset file value by value with BinaryWriter,
 * compares it to the bytes Go wrote, then checks the console lines and the progress bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ScalaToPreset;
using Xunit;

public class Form1Tests : IDisposable
{
	/// <summary>
	/// Used by Field and Call; if a member is renamed, the lookup returns null and the test throws
	/// NullReferenceException instead of failing an assertion.
	/// </summary>
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
	readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	readonly Form1 form = new Form1();

	public Form1Tests()
	{
		Directory.CreateDirectory(dir);
		// The form is shown so its buttons are visible and enabled; PerformClick does nothing on a
		// control that cannot be selected.
		form.Show();
	}

	public void Dispose()
	{
		form.Dispose();
		Directory.Delete(dir, true);
	}

	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, Private).GetValue(o);
	}

	object Call(string method, params object[] args)
	{
		return typeof(Form1).GetMethod(method, Private).Invoke(form, args);
	}

	// Clicks the button; each dialog that opens meanwhile is answered with its accept button, or closed (Cancel).
	void Click(string button, bool ok)
	{
		using (Timer timer = new Timer { Interval = 200 })
		{
			timer.Tick += (s, e) =>
			{
				// Ticks still fire inside the dialog's modal message loop, so the dialog can be
				// answered while PerformClick is blocked. ToList copies the list first because
				// closing a form changes OpenForms during the loop.
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
				{
					if (ok) dialog.AcceptButton.PerformClick(); else dialog.Close();
				}
			};
			timer.Start();
			// The using block disposes the timer once the click returns, so no tick touches
			// dialogs from a later click.
			Field<Button>(form, button).PerformClick();
		}
	}

	[Fact]
	public void StartOpensTheWindow()
	{
		string title = null;
		List<Control> controls = null;
		using (Timer timer = new Timer { Interval = 200 })
		{
			timer.Tick += (s, e) =>
			{
				// Main runs its own Form1 under a message loop; the tick looks for that second
				// window, skips ticks that come before it exists, and closing it lets Main return.
				Form1 shown = Application.OpenForms.OfType<Form1>().FirstOrDefault(f => f != form);
				if (shown == null) return;
				title = shown.Text;
				controls = shown.Controls.Cast<Control>().ToList();
				shown.Close();
			};
			timer.Start();
			typeof(Form1).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}
		Assert.Equal("Scala to PeerTune preset", title);
		Assert.Contains(controls, c => c.Text.StartsWith("Instructions:"));
		Assert.Contains(controls, c => c is TextBox && ((TextBox)c).ReadOnly && c.Text == "Input folder");
		Assert.Contains(controls, c => c is Button && c.Text == "Select");
		Assert.Contains(controls, c => c is Button && c.Text == "Go!");
		Assert.Contains(controls, c => c is TextBox && ((TextBox)c).Multiline);
		Assert.Contains(controls, c => c is ProgressBar);
	}

	[Fact]
	public void SelectPutsTheChosenFolderInTheBoxOnlyOnOk()
	{
		// The path is preset so that accepting the dialog returns it without any browsing.
		Field<FolderBrowserDialog>(form, "folderBrowserDialog").SelectedPath = dir;
		Click("btSelect", false);
		Assert.Equal("Input folder", Field<TextBox>(form, "txtInputFolder").Text);
		Click("btSelect", true);
		Assert.Equal(dir, Field<TextBox>(form, "txtInputFolder").Text);
	}

	static void WriteString(BinaryWriter w, string s)
	{
		// The length is a 4-byte int followed by raw ASCII bytes, unlike
		// BinaryWriter.Write(string), which uses a 7-bit encoded length.
		w.Write(s.Length);
		w.Write(Encoding.ASCII.GetBytes(s));
	}

	[Fact]
	public void GoConvertsEachUsableScaleAndReportsTheSkippedOnes()
	{
		// Each file tests one case: comment and blank lines among pitches, ratios with trailing
		// text, and a numerator beyond ulong range. Six files fail in different ways. notes.txt
		// lacks the .scl extension and is not counted.
		File.WriteAllText(Path.Combine(dir, "cents.scl"), "! cents.scl\n!\nCents scale\n 4\n!\n 100.0\n 203.9\n\n 315.6\n 1200.0\n");
		File.WriteAllText(Path.Combine(dir, "ratio.scl"), "Ratio scale\n3\n9/8 major whole tone\n5/4\tmajor third\n2/1\n");
		File.WriteAllText(Path.Combine(dir, "long.scl"), "Long numerator\n2\n30000000000000000000/20000000000000000000\n2\n");
		File.WriteAllText(Path.Combine(dir, "noname.scl"), "! only comments\n!\n");
		File.WriteAllText(Path.Combine(dir, "nocount.scl"), "No count\n! nothing more\n");
		File.WriteAllText(Path.Combine(dir, "badcount.scl"), "Bad count\nseven\n100.0\n");
		File.WriteAllText(Path.Combine(dir, "over12.scl"), "Too many\n13\n100.0\n");
		File.WriteAllText(Path.Combine(dir, "under2.scl"), "Too few\n1\n2/1\n");
		File.WriteAllText(Path.Combine(dir, "short.scl"), "Short\n4\n100.0\n200.0\n");
		File.WriteAllText(Path.Combine(dir, "notes.txt"), "Not a scale\n2\n3/2\n");
		string output = Path.Combine(dir, "out.prs");
		Field<TextBox>(form, "txtInputFolder").Text = dir;
		Field<SaveFileDialog>(form, "saveFileDialog1").FileName = output;

		Click("btGo", true);

		// Degrees 1 and up as worked out by hand: (cents - degree * 100) * 10 + 12000, rounded.
		Dictionary<string, (string comment, int[] degrees)> presets = new Dictionary<string, (string, int[])>
		{
			{ "cents", ("Cents scale", new[] { 12000, 12039, 12156 }) },
			{ "ratio", ("Ratio scale", new[] { 13039, 13863 }) },
			{ "long", ("Long numerator", new[] { 18020 }) },
		};
		// Traced from the cents file: 203.9 gives (203.9 - 200) * 10 + 12000 = 12039. From the
		// ratio file: 9/8 is 203.91 cents, giving 13039. The last pitch of each scale, its period,
		// is not a degree.
		MemoryStream expected = new MemoryStream();
		BinaryWriter w = new BinaryWriter(expected);
		// Header: 1, the machine name, then 3, the count of only the usable scales.
		w.Write(1);
		WriteString(w, "telrinor PeerTune");
		w.Write(3);
		foreach (string name in Directory.GetFiles(dir, "*.scl").Select(Path.GetFileNameWithoutExtension).Where(presets.ContainsKey))
		{
			WriteString(w, name);
			w.Write(0);
			// Fourteen values follow: 0, 12000 for degree 0, eleven degrees padded with 12000,
			// then 1000.
			w.Write(14);
			w.Write(0);
			w.Write(12000);
			foreach (int v in presets[name].degrees) w.Write(v);
			for (int i = presets[name].degrees.Length; i < 11; i++) w.Write(12000);
			w.Write(1000);
			WriteString(w, presets[name].comment);
		}
		Assert.Equal(expected.ToArray(), File.ReadAllBytes(output));

		// The message order is not asserted, so the lines are sorted ordinally. over12 and under2
		// are skipped with no message.
		string[] lines = Field<TextBox>(form, "txtConsole").Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(new[]
		{
			"Found 9 scales",
			"Invalid count string in: " + Path.Combine(dir, "badcount.scl"),
			"No count string in: " + Path.Combine(dir, "nocount.scl"),
			"No preset name in: " + Path.Combine(dir, "noname.scl"),
			"Too few pitch strings in: " + Path.Combine(dir, "short.scl"),
		}, lines.OrderBy(l => l, StringComparer.Ordinal));
		ProgressBar bar = Field<ProgressBar>(form, "progressBar");
		// The bar takes one step per .scl file, skipped ones included.
		Assert.Equal(9, bar.Maximum);
		Assert.Equal(9, bar.Value);
	}

	[Fact]
	public void GoWritesNothingWithoutAFolderOrAnOutputFile()
	{
		string output = Path.Combine(dir, "out.prs");
		Field<SaveFileDialog>(form, "saveFileDialog1").FileName = output;
		// The box still holds its "Input folder" placeholder, so accepting the save dialog writes
		// nothing.
		Click("btGo", true);
		Assert.False(File.Exists(output));

		File.WriteAllText(Path.Combine(dir, "a.scl"), "A\n2\n3/2\n");
		Field<TextBox>(form, "txtInputFolder").Text = dir;
		// This time the folder is set but the save dialog is cancelled, which also leaves the
		// console empty.
		Click("btGo", false);
		Assert.False(File.Exists(output));
		Assert.Equal("", Field<TextBox>(form, "txtConsole").Text);
	}

	[Fact]
	public void ScalaToCentsReadsCentsRatiosAndWholeNumbers()
	{
		// Input is trimmed, text after a ratio is ignored, and a whole number such as 2 is read as
		// 2/1, which is 1200 cents.
		Assert.Equal(315.6, (float)Call("scalaToCents", " 315.6 "), 3);
		Assert.Equal(701.955, (float)Call("scalaToCents", "3/2"), 3);
		Assert.Equal(1200, (float)Call("scalaToCents", "2"), 3);
		Assert.Equal(386.314, (float)Call("scalaToCents", "5/4\tmajor third"), 3);
		Assert.Equal(701.955, (float)Call("scalaToCents", "30000000000000000000/20000000000000000000"), 3);
	}

	[Fact]
	public void ReadSkipCommentsSkipsCommentAndBlankLines()
	{
		// A line whose first non-blank character is "!" counts as a comment. Whitespace-only lines
		// are skipped, and null marks the end of the stream.
		StreamReader sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("! comment\n\n  first  \n  !x\n\t\nsecond\n!\n")));
		Assert.Equal("first", Call("ReadSkipComments", sr));
		Assert.Equal("second", Call("ReadSkipComments", sr));
		Assert.Null(Call("ReadSkipComments", sr));
	}

	[Fact]
	public void PresetFileWritesEmptyStringsAndIgnoresWhatCannotBeWritten()
	{
		string path = Path.Combine(dir, "p.prs");
		// With a null machine name, the file holds an empty string (length 0) instead.
		PresetFile pf = PresetFile.Create(path, null);
		pf.WritePreset(new Preset { name = "" });
		Preset unnamed = new Preset { comment = "never written" };
		unnamed.AddParamVal(5);
		// The preset without a name is left out, and so is its value; the preset count in the
		// header becomes 1.
		pf.WritePreset(unnamed);
		pf.Close();
		// Writes after Close are ignored, and calling Close a second time does not throw.
		pf.WritePreset(new Preset { name = "late" });
		pf.Close();

		MemoryStream expected = new MemoryStream();
		BinaryWriter w = new BinaryWriter(expected);
		// magic, empty machine name, one preset; its empty name, 0, no values, empty comment
		foreach (int v in new[] { 1, 0, 1, 0, 0, 0, 0 }) w.Write(v);
		Assert.Equal(expected.ToArray(), File.ReadAllBytes(path));
	}
}
