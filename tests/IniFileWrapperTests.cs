/*
 * Tests CIniFileWrapper on real files in a temporary folder of its own, which the constructor
 * creates and Dispose deletes. xUnit makes a new instance for each test, so tests never share
 * files. The tests cover parsing, sections, typed and object records, flushing, and the exceptions
 * thrown before opening and on failed reads, writes or conversions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using IniFileWrapper;
using Xunit;

public class IniFileWrapperTests : IDisposable
{
	/// <summary>
	/// Read by name in any case ("green" gives Green) and by number ("2" gives Blue).
	/// </summary>
	public enum EColor { Red, Green, Blue }

	/// <summary>
	/// Per the expected file text, IniIn members are only read and IniOut members only written, and
	/// unmarked members are neither. IniInOut("PortNumber") stores Port under that key.
	/// </summary>
	public class CServer
	{
		[IniInOut] public string Host;
		[IniInOut("PortNumber")] public int Port;
		[IniIn] public bool InOnly;
		[IniOut] public double OutOnly { get; set; } = 0.5;
		public int NotMarked = 7;
	}

	private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "IniFileWrapperTests-" + Guid.NewGuid());

	public IniFileWrapperTests()
	{
		Directory.CreateDirectory(m_Folder);
	}

	public void Dispose()
	{
		Directory.Delete(m_Folder, true);
	}

	/// <summary>
	/// Each call makes a file with a new name, so one test can create several files.
	/// </summary>
	private string WriteIni(string Content)
	{
		string Filename = Path.Combine(m_Folder, Guid.NewGuid() + ".ini");
		File.WriteAllText(Filename, Content);
		return Filename;
	}

	private static CIniFileWrapper Open(string Filename, string SectionName)
	{
		CIniFileWrapper Wrapper = new CIniFileWrapper();
		Assert.Equal(EMOpenResult.M_OR_SUCCESS, Wrapper.OpenIni(Filename, SectionName));
		return Wrapper;
	}

	[Fact]
	public void OpenIniParsesOnceAndRefusesAnUnparsableFile()
	{
		// Holds a comment, a blank line, and a padded record before any section, which lands in
		// section "". Load trims the section name and splits at the first '=', so Host gets the
		// value "a=b".
		string Filename = WriteIni("; comment\n\n  Global = 1 \n[ Net ]\nHost=a=b\n");
		// "net" still finds "[ Net ]", because section names are trimmed and compared without
		// case.
		using(CIniFileWrapper Wrapper = Open(Filename, "net"))
		{
			Assert.Equal("net", Wrapper.UsedSectionName);
			// Refused before anything is loaded, and the first file stays open.
			Assert.Equal(EMOpenResult.M_OR_INI_ALREADY_OPEN, Wrapper.OpenIni(WriteIni("[Other]"), "Other"));
			string Host = null;
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.ReadRecord("HOST", ref Host));
			Assert.Equal("a=b", Host);

			Wrapper.UsedSectionName = "";
			int Global = 0;
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.ReadRecord("Global", ref Global));
			Assert.Equal(1, Global);
		}
		// Load clears the modified flag even though it added sections, so closing does not rewrite
		// the file. That keeps the comment, which Save would drop.
		Assert.StartsWith("; comment", File.ReadAllText(Filename));

		using(CIniFileWrapper Wrapper = new CIniFileWrapper())
		{
			// "NoValue" has no '=', so Load fails and no parser is kept, which makes FlushOnClose
			// throw afterwards.
			Assert.Equal(EMOpenResult.M_OR_PARSING_FAILED, Wrapper.OpenIni(WriteIni("[Net]\nNoValue\n")));
			Assert.Throws<CIniFileNotCreated>(() => Wrapper.FlushOnClose);
		}
	}

	[Theory]
	[InlineData("[Section]\n = Value\n")]
	[InlineData("[Section=1\n")]
	public void OpenIniRefusesAnEmptyNameAndAnOpenSectionLine(string Content)
	{
		// " = Value" trims to a line with '=' at position 0, and "[Section=1" lacks its closing
		// ']'; Load rejects both.
		using(CIniFileWrapper Wrapper = new CIniFileWrapper())
			Assert.Equal(EMOpenResult.M_OR_PARSING_FAILED, Wrapper.OpenIni(WriteIni(Content), "Section"));
	}

	[Fact]
	public void OpenIniThrowsForAFileThatCannotBeRead()
	{
		string Filename = WriteIni("Name=Value\n");
		// The exclusive lock makes reading fail, and the resulting CIniFileException is wrapped as
		// CNativeIniFileException.
		using(FileStream Lock = new FileStream(Filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
		using(CIniFileWrapper Wrapper = new CIniFileWrapper())
			Assert.Throws<CNativeIniFileException>(() => Wrapper.OpenIni(Filename));
	}

	[Fact]
	public void SectionsAreCountedAddedAndSelected()
	{
		using(CIniFileWrapper Wrapper = Open(WriteIni("[A]\n[b]\nName=1\n"), "A"))
		{
			// The count is 2, for A and b; section "" has no records yet, so it is not counted.
			Assert.Equal(2, Wrapper.NumSections());
			// "B" fails because "b" exists and names compare without case.
			Assert.Equal(EMOpResult.M_RR_FAIL, Wrapper.AddNewSection("B"));
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.AddNewSection("C"));
			Assert.Equal("A", Wrapper.UsedSectionName);
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.AddNewSection("D", true));
			Assert.Equal("D", Wrapper.UsedSectionName);
			Assert.Equal(4, Wrapper.NumSections());

			int Value = 5;
			Wrapper.UsedSectionName = "Missing";
			// With no such section, GetValues returns null and SetValue returns false, so reading
			// and writing both report SECTION_NOT_FOUND.
			Assert.Equal(EMOpResult.M_RR_SECTION_NOT_FOUND, Wrapper.ReadRecord("Name", ref Value));
			Assert.Equal(EMOpResult.M_RR_SECTION_NOT_FOUND, Wrapper.WriteRecord("Name", 2));
			Wrapper.UsedSectionName = "B";
			Assert.Equal(EMOpResult.M_RR_VAR_NOT_FOUND, Wrapper.ReadRecord("Other", ref Value));
			// A record that isn't found leaves the ref value untouched.
			Assert.Equal(5, Value);

			// records before the first section line count as a section once there are any
			Wrapper.UsedSectionName = "";
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.WriteRecord("Global", 1));
			// The count is now A, b, C, D, plus "" now that it holds a record: 5.
			Assert.Equal(5, Wrapper.NumSections());
		}

		// A missing file opens as empty, since Load returns true when no file exists.
		using(CIniFileWrapper Wrapper = Open(Path.Combine(m_Folder, "missing.ini"), ""))
			Assert.True(Wrapper.empty());
	}

	[Fact]
	public void TypedValuesAreWrittenAndReadWithADecimalPoint()
	{
		CultureInfo OrigCulture = CultureInfo.CurrentCulture;
		// de-DE writes 1.5 as "1,5", so this culture checks that values use a decimal point both
		// ways.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			string Filename = WriteIni("[Values]\nColor=green\nColorNumber=2\n");
			using(CIniFileWrapper Wrapper = Open(Filename, "Values"))
			{
				Wrapper.WriteRecord("Ratio", 1.5);
				Wrapper.WriteRecord("Amount", 2.25m);
				Wrapper.WriteRecord("Enabled", true);
			}
			// New records go after the existing ones, and a bool is written as "True".
			Assert.Equal("[Values]\nColor=green\nColorNumber=2\nRatio=1.5\nAmount=2.25\nEnabled=True\n", File.ReadAllText(Filename).Replace("\r\n", "\n"));

			using(CIniFileWrapper Wrapper = Open(Filename, "Values"))
			{
				EColor Color = EColor.Red, ColorNumber = EColor.Red;
				double Ratio = 0;
				decimal Amount = 0;
				bool Enabled = false;
				Wrapper.ReadRecord("Color", ref Color);
				Wrapper.ReadRecord("ColorNumber", ref ColorNumber);
				Wrapper.ReadRecord("Ratio", ref Ratio);
				Wrapper.ReadRecord("Amount", ref Amount);
				Wrapper.ReadRecord("Enabled", ref Enabled);
				Assert.Equal((EColor.Green, EColor.Blue, 1.5, 2.25m, true), (Color, ColorNumber, Ratio, Amount, Enabled));
			}
			// Reading and writing must leave the thread's culture as it was.
			Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);

			// A second thread in another culture keeps its own culture too.
			string OtherThreadCulture = null;
			// A thread running in fr-FR checks that a read keeps that thread's own culture too.
			Thread OtherThread = new Thread(() =>
			{
				CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
				double Ratio = 0;
				using(CIniFileWrapper Wrapper = Open(Filename, "Values"))
					Wrapper.ReadRecord("Ratio", ref Ratio);
				OtherThreadCulture = CultureInfo.CurrentCulture.Name;
			});
			OtherThread.Start();
			OtherThread.Join();
			Assert.Equal("fr-FR", OtherThreadCulture);
		}
		finally
		{
			// Restores the culture so that later tests on this thread are unaffected.
			CultureInfo.CurrentCulture = OrigCulture;
		}
	}

	[Fact]
	public void WritingFlushesAfterWritingOrOnClose()
	{
		string Filename = Path.Combine(m_Folder, "written.ini");
		using(CIniFileWrapper Wrapper = Open(Filename, ""))
		{
			Assert.True(Wrapper.FlushOnClose);
			Assert.False(Wrapper.FlushAfterWriting);
			Wrapper.FlushAfterWriting = true;
			// With FlushAfterWriting set, SetValue saves at once, so the file exists right after
			// this write.
			Wrapper.WriteRecord("Global", 1);
			Assert.Equal("Global=1\n", File.ReadAllText(Filename).Replace("\r\n", "\n"));

			Wrapper.FlushAfterWriting = false;
			Wrapper.AddNewSection("S", true);
			Wrapper.WriteRecord("Name", "a");
			// "name" matches the record "Name", so its value becomes "b" and the key keeps its
			// first spelling.
			Wrapper.WriteRecord("name", "b");
			Wrapper.WriteRecord("Other", "c");
			Assert.Equal("Global=1\n", File.ReadAllText(Filename).Replace("\r\n", "\n"));
		}
		// The unflushed changes are written when the wrapper is disposed.
		Assert.Equal("Global=1\n[S]\nName=b\nOther=c\n", File.ReadAllText(Filename).Replace("\r\n", "\n"));

		using(CIniFileWrapper Wrapper = Open(Filename, "S"))
		{
			Wrapper.FlushOnClose = false;
			// With FlushOnClose off, this change is never written.
			Wrapper.WriteRecord("Name", "not written");
		}
		Assert.Equal("Global=1\n[S]\nName=b\nOther=c\n", File.ReadAllText(Filename).Replace("\r\n", "\n"));
	}

	[Fact]
	public void AFailedWriteThrowsCNativeIniFileException()
	{
		// The folder passed as the file name doesn't exist as a file, so the wrapper opens empty;
		// writing to that path then fails.
		CIniFileWrapper Wrapper = Open(m_Folder, "");
		Wrapper.WriteRecord("Name", 1);
		Assert.Throws<CNativeIniFileException>(() => Wrapper.Dispose());
		// ReleaseNativeIniFile drops the parser before Close throws, so the wrapper counts as
		// unopened afterwards.
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.FlushOnClose);

		// Works again because the failed Dispose already released the parser.
		Assert.Equal(EMOpenResult.M_OR_SUCCESS, Wrapper.OpenIni(m_Folder));
		Wrapper.FlushAfterWriting = true;
		Assert.Throws<CNativeIniFileException>(() => Wrapper.WriteRecord("Name", 1));
		// Without this, Dispose would try the same failing write again.
		Wrapper.FlushOnClose = false;
		Wrapper.Dispose();
	}

	[Fact]
	public void ObjectRecordsAreWrittenAndReadThroughTheirMarkedMembers()
	{
		// Keys are matched without case; unknown, IniOut-only and unmarked keys are skipped when
		// reading.
		string Filename = WriteIni("Read=(inonly=True,Host=h2,Unknown=1,OutOnly=9,NotMarked=1)\n");
		using(CIniFileWrapper Wrapper = Open(Filename, ""))
		{
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.WriteRecord("Server", new CServer { Host = "h1", Port = 80, InOnly = true }));
			CServer Server = null;
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.ReadRecord("Server", ref Server));
			Assert.Equal(("h1", 80, false, 0.5), (Server.Host, Server.Port, Server.InOnly, Server.OutOnly));

			// Port becomes 0 and NotMarked 7 instead of keeping 80, so reading fills a new CServer
			// rather than the existing one.
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.ReadRecord("Read", ref Server));
			Assert.Equal(("h2", 0, true, 0.5, 7), (Server.Host, Server.Port, Server.InOnly, Server.OutOnly, Server.NotMarked));
		}
		Assert.Equal("Read=(inonly=True,Host=h2,Unknown=1,OutOnly=9,NotMarked=1)\nServer=(OutOnly=0.5,Host=h1,PortNumber=80)\n", File.ReadAllText(Filename).Replace("\r\n", "\n"));
	}

	[Fact]
	public void ReadRecordsFillsAListInFileOrder()
	{
		// "item" matches "Item" without case, and "Other" is skipped, giving 3, 1, 2 in file
		// order.
		using(CIniFileWrapper Wrapper = Open(WriteIni("[L]\nItem=3\nOther=0\nitem=1\nItem=2\n"), "L"))
		{
			List<int> Numbers = new List<int>();
			// An ArrayList gets the raw strings rather than converted numbers.
			ArrayList Strings = new ArrayList();
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.ReadRecords("Item", Numbers));
			Assert.Equal(EMOpResult.M_RR_SUCCESS, Wrapper.ReadRecords("Item", Strings));
			// A name with no records reports VAR_NOT_FOUND and leaves the list as it was.
			Assert.Equal(EMOpResult.M_RR_VAR_NOT_FOUND, Wrapper.ReadRecords("Missing", Numbers));
			Assert.Equal(new[] { 3, 1, 2 }, Numbers);
			Assert.Equal(new object[] { "3", "1", "2" }, Strings.ToArray());
		}
	}

	[Fact]
	public void MembersThrowCIniFileNotCreatedBeforeOpenIni()
	{
		int Value = 0;
		CIniFileWrapper Wrapper = new CIniFileWrapper();
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.FlushAfterWriting = true);
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.UsedSectionName);
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.empty());
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.AddNewSection("S"));
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.ReadRecord("Name", ref Value));
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.ReadRecords("Name", new List<int>()));
		Assert.Throws<CIniFileNotCreated>(() => Wrapper.WriteRecord("Name", 1));
		// Dispose on a wrapper that was never opened doesn't throw.
		Wrapper.Dispose();
	}

	[Fact]
	public void FailedConversionsThrowCManagedConversionException()
	{
		// "abc" is not an int; "Host=h" lacks the parentheses of an object record; and "x" can't
		// fill PortNumber.
		using(CIniFileWrapper Wrapper = Open(WriteIni("Number=abc\nServer=Host=h\nPort=(PortNumber=x)\n"), ""))
		{
			int Number = 0;
			CServer Server = null;
			Assert.Throws<CManagedConversionException>(() => Wrapper.ReadRecord("Number", ref Number));
			Assert.Throws<CManagedConversionException>(() => Wrapper.ReadRecord("Server", ref Server));
			Assert.Throws<CManagedConversionException>(() => Wrapper.ReadRecord("Port", ref Server));
		}
	}
}
