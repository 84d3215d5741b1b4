/*
 * Tests GetPut against temporary ini files. Each test writes text to a fresh file with Open, sets
 * section and entry, then runs the operation through Answer, which records and closes any form the
 * call opens. Assertions check returned values, IsLastOpOk, the rewritten lines and the recorded
 * box titles. The constructor creates the directory and Dispose deletes it with its contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GisIniFile;
using Xunit;

// One class: the message boxes are found through Application.OpenForms, which is process-wide.
public class GetPutTests : IDisposable
{
	/// <summary>
	/// A random directory name per instance keeps the files of different tests apart.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Titles of the forms closed by Answer, in the order met, so tests can expect none or an exact
	/// sequence.
	/// </summary>
	readonly List<string> boxes = new List<string>();
	/// <summary>
	/// Set by Open or by a test directly; Lines reads whichever file was set last, so a test that
	/// opens a second file checks that one.
	/// </summary>
	string path;

	public GetPutTests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	GetPut Open(string text)
	{
		path = Path.Combine(dir, Path.GetRandomFileName());
		File.WriteAllText(path, text);
		GetPut ini = new GetPut();
		ini.FileName = path;
		return ini;
	}

	// Runs a call the way a user sits before it: every message box it opens is read and closed.
	T Answer<T>(Func<T> call)
	{
		// A Forms timer raises Tick from the calling thread's message loop, so ticks can fire only
		// while call() is pumping messages, as a modal dialog does.
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += (s, e) =>
		{
			// The list is copied first because closing a form changes Application.OpenForms during
			// the loop.
			foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
			{
				boxes.Add(box.Text);
				box.Close();
			}
		};
		timer.Start();
		try
		{
			return call();
		}
		finally
		{
			// Stopping in finally keeps a leftover timer from closing forms once the call has
			// returned or thrown.
			timer.Stop();
			timer.Dispose();
		}
	}

	string Get(GetPut ini, string section, string entry)
	{
		ini.SectionName = section;
		ini.EntryName = entry;
		return Answer(ini.GetValue);
	}

	bool Put(GetPut ini, string section, string entry, string value)
	{
		ini.SectionName = section;
		ini.EntryName = entry;
		ini.SetValue = value;
		return Answer(ini.PutValue);
	}

	string[] Lines()
	{
		return File.ReadAllLines(path);
	}

	[Fact]
	public void GetValueReadsEntriesAndFallsBackToDefault()
	{
		// Host has trailing spaces and is expected trimmed; the empty Port and the absent User
		// both give the default.
		GetPut ini = Open("[Db]\nHost=db1  \nPort=\n");
		ini.DefaultValue = "none";
		Assert.Equal("db1", Get(ini, "Db", "Host"));
		Assert.Equal("none", Get(ini, "Db", "Port"));
		Assert.Equal("none", Get(ini, "Db", "User"));
		Assert.True(ini.IsLastOpOk);
		Assert.Empty(boxes);
	}

	[Fact]
	public void PutValueAndCommitKeepUntouchedEntries()
	{
		GetPut ini = Open("[Db]\nHost=db1\nPort=5432\n[Web]\nPort=80\n");
		Assert.True(Put(ini, "Db", "Port", "6543"));
		Assert.True(Put(ini, "New", "Key", "v"));
		Assert.True(Answer(ini.Commit));
		// Port is expected changed in place, and the new section is expected before [Web] with the
		// other entries kept.
		Assert.Equal(new[] { "[Db]", "Host=db1", "Port=6543", "[New]", "Key=v", "[Web]", "Port=80" }, Lines());
		Assert.Empty(boxes);
	}

	[Fact]
	public void CommitCreatesMissingFile()
	{
		GetPut ini = new GetPut();
		path = Path.Combine(dir, "new.ini");
		ini.FileName = path;
		Assert.True(Put(ini, "Db", "Host", "db1"));
		Assert.True(Answer(ini.Commit));
		Assert.Equal(new[] { "[Db]", "Host=db1" }, Lines());
	}

	[Fact]
	public void GetSectionSplitsPairs()
	{
		// The same key in [Other] must be ignored. The comment and the line without '=' must not
		// count, and each value is split at the comma into key and value: "red,#FF0000" gives red
		// mapped to #FF0000.
		GetPut ini = Open("[Other]\nc1=blue,#0000FF\n[Colors]\n# colors\nc1=red,#FF0000\nplain\nc2=lime,#00FF00\n");
		ini.SectionName = "Colors";
		ini.PairSplitter = ',';
		Hashtable colors = Answer(() => ini.GetSection);
		Assert.Equal(2, colors.Count);
		Assert.Equal("#FF0000", colors["red"]);
		Assert.Equal("#00FF00", colors["lime"]);
		Assert.Empty(boxes);
	}

	[Fact]
	public void DeleteEntryKeepsTheRestOfTheFile()
	{
		GetPut ini = Open("[Db]\nHost=db1\nPort=5432\n[Web]\nPort=80\n");
		ini.SectionName = "Db";
		ini.EntryName = "Port";
		Assert.True(Answer(ini.DeleteEntry));
		ini.DefaultValue = "none";
		Assert.Equal("none", Get(ini, "Db", "Port"));
		Assert.True(Answer(ini.Commit));
		Assert.Equal(new[] { "[Db]", "Host=db1", "[Web]", "Port=80" }, Lines());
		Assert.Empty(boxes);
	}

	[Fact]
	public void DeleteSectionRemovesItsEntriesFromTheFile()
	{
		GetPut ini = Open("[Db]\nHost=db1\n[Old]\nA=1\nB=2\n[Web]\nPort=80\n");
		ini.SectionName = "Old";
		Assert.True(Answer(ini.DeleteSection));
		Assert.True(Answer(ini.Commit));
		Assert.Equal(new[] { "[Db]", "Host=db1", "[Web]", "Port=80" }, Lines());

		// Reading first loads the file before the last section is deleted.
		ini = Open("[Db]\nHost=db1\n[Old]\nA=1\n");
		Assert.Equal("db1", Get(ini, "Db", "Host"));
		ini.SectionName = "Old";
		Assert.True(Answer(ini.DeleteSection));
		Assert.True(Answer(ini.Commit));
		Assert.Equal(new[] { "[Db]", "Host=db1" }, Lines());
		Assert.Empty(boxes);
	}

	[Fact]
	public void CheckAllReportsMissingFile()
	{
		GetPut ini = new GetPut();
		ini.FileName = Path.Combine(dir, "missing.ini");
		ini.SectionName = "Db";
		ini.PairSplitter = ',';
		ini.DefaultValue = "none";
		// In the default error mode a missing file yields null and the default without any box;
		// CheckAll reports it.
		Assert.Null(Answer(() => ini.GetSection));
		Assert.Equal("none", Get(ini, "Db", "Host"));
		Assert.Empty(boxes);

		ini.ErrorMode = GetPut.eErrorMode.CheckAll;
		Assert.Null(Answer(() => ini.GetSection));
		Assert.False(ini.IsLastOpOk);
		Assert.Contains("GisIniFile - ReadPPSfile_OneSection", boxes);
		Assert.Equal("none", Get(ini, "Db", "Host"));
		Assert.False(ini.IsLastOpOk);
		Assert.Contains("GisIniFile - ReadPPSfile", boxes);
	}

	[Fact]
	public void ErrorsAreReportedInMessageBoxes()
	{
		// The duplicate Host entry is expected to raise two boxes for a single read.
		GetPut ini = Open("[Db]\nHost=a\nHost=b\n");
		Get(ini, "Db", "Host");
		Assert.Equal(new[] { "GisIniFile - ReadPPSfile", "GisIniFile - ReadPPSfile" }, boxes);

		boxes.Clear();
		// A value without the splitter fails GetSection, yet putting and committing still work on
		// that file.
		ini = Open("[Colors]\nc1=red\n");
		ini.SectionName = "Colors";
		ini.PairSplitter = ',';
		Assert.Null(Answer(() => ini.GetSection));
		Assert.False(ini.IsLastOpOk);
		Assert.Contains("GisIniFile - ReadPPSfile_OneSection", boxes);
		Assert.True(Put(ini, "Colors", "c2", "lime"));
		Assert.True(Answer(ini.Commit));
		Assert.Equal(new[] { "[Colors]", "c1=red", "c2=lime" }, Lines());

		boxes.Clear();
		// A GetPut with no FileName cannot commit.
		Assert.False(Answer(new GetPut().Commit));
		Assert.Contains("GisIniFile - WritePPSfile", boxes);
	}

	[Fact]
	public void FileThatFailsToReadIsKept()
	{
		// The duplicate entry makes reading fail, so every writing call returns false and the file
		// text must stay unchanged.
		string text = "[Db]\nHost=a\nHost=b\n[Web]\nPort=80\n";
		GetPut ini = Open(text);
		Assert.False(Put(ini, "Web", "Port", "81"));
		ini.SectionName = "Web";
		Assert.False(Answer(ini.DeleteEntry));
		Assert.False(Answer(ini.DeleteSection));
		Assert.False(Answer(ini.Commit));
		Assert.Equal(text, File.ReadAllText(path));
		//the file is not held open, so it can be mended
		File.WriteAllText(path, "[Db]\nHost=a\n");
	}
}
