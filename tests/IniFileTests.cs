// IniFileTests.cs: tests of IniFile on real files in a fresh temporary folder: first what it does, then the rules it rests on.
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LOTO6
{
	public class IniFileTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance of this class for each test, so every test gets its own
		/// uniquely named folder, and Dispose removes it again afterwards.
		/// </summary>
		string folder = Path.Combine(Path.GetTempPath(), "IniFileTests-" + Guid.NewGuid().ToString("N"));
		
		public void Dispose()
		{
			// Some tests never create the folder, and Directory.Delete throws on a missing folder,
			// so the check keeps Dispose from failing.
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}
		
		string FilePath()
		{
			return Path.Combine(folder, "test.ini");
		}
		
		/// <summary>
		/// The file is written in full before the IniFile is built, so the constructor reads
		/// exactly these lines. A section is set because section-bound calls throw until one is
		/// chosen.
		/// </summary>
		IniFile Open(string section, params string[] fileLines)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllLines(FilePath(), fileLines);
			IniFile iniFile = new IniFile(FilePath());
			iniFile.SetCurrentSection(section);
			return iniFile;
		}
		
		[Fact]
		public void ReadsTypedValuesOfASection()
		{
			// The Other section also has an n, but GetInt("n") must give -12, which shows lookups
			// stay inside the current section. The spaces around s and its value are expected to
			// be trimmed.
			IniFile iniFile = Open("Main", "[Other]", "n=9", "[Main]", "s = some text ", "n=-12", "u=4000000000", "b=0x1f", "t=true", "bad=x");
			Assert.Equal("some text", iniFile.GetString("s", "d"));
			Assert.Equal("d", iniFile.GetString("missing", "d"));
			Assert.Equal(-12, iniFile.GetInt("n", 0));
			// "x" is not a number, so the default 7 comes back instead of an exception.
			Assert.Equal(7, iniFile.GetInt("bad", 7));
			Assert.Equal(4000000000u, iniFile.GetUInt("u", 0));
			Assert.Equal(0x1f, iniFile.GetByte("b", 0));
			Assert.True(iniFile.GetBool("t", false));
		}
		
		[Fact]
		public void WrittenValuesAreReadBackAfterSave()
		{
			IniFile iniFile = Open("Main", "[Main]", "s=old", "", "[Other]", "k=v");
			iniFile.SetString("s", "new");
			iniFile.SetInt("i", -5);
			// Fresh is not in the file, so these setters must create the section before
			// SaveToFile.
			iniFile.SetCurrentSection("Fresh");
			iniFile.SetUInt("u", 4000000000);
			iniFile.SetByteHex("b", 0xab);
			iniFile.SetUIntHex("h", 0xdeadbeef);
			iniFile.SetBool("t", true);
			iniFile.SaveToFile();
			
			// A second instance reads the saved file from disk, so these checks prove the values
			// went through SaveToFile and not just memory.
			IniFile again = new IniFile(FilePath());
			again.SetCurrentSection("Main");
			Assert.Equal("new", again.GetString("s", ""));
			Assert.Equal(-5, again.GetInt("i", 0));
			again.SetCurrentSection("Fresh");
			Assert.Equal(4000000000u, again.GetUInt("u", 0));
			Assert.Equal(0xab, again.GetByte("b", 0));
			Assert.Equal(0xdeadbeefu, again.GetUInt("h", 0));
			Assert.True(again.GetBool("t", false));
			again.SetCurrentSection("Other");
			// The untouched section comes back without its header line, the same as on input.
			Assert.Equal(new List<string> { "k=v" }, again.GetSectionLines());
		}
		
		[Fact]
		public void DeletedKeyIsGoneAndItsNeighboursStay()
		{
			IniFile iniFile = Open("Main", "[Main]", "a=1", "b=2", "c=3", "[Other]");
			Assert.True(iniFile.KeyExists("b"));
			iniFile.DeleteKey("b");
			Assert.False(iniFile.KeyExists("b"));
			Assert.Equal(new List<string> { "a=1", "c=3" }, iniFile.GetSectionLines());
		}
		
		[Fact]
		public void SectionLinesAreReadAndReplaced()
		{
			IniFile iniFile = Open("A", "[A]", "x=1", "[B]", "y=2");
			Assert.True(iniFile.SectionLinesExist());
			Assert.Equal(new List<string> { "x=1" }, iniFile.GetSectionLines());
			iniFile.SetSectionLines(new List<string> { "x=2", "z=3" });
			iniFile.SetCurrentSection("C");
			Assert.False(iniFile.SectionLinesExist());
			Assert.Empty(iniFile.GetSectionLines());
			iniFile.SetSectionLines(new List<string> { "w=4" });
			Assert.True(iniFile.SectionLinesExist());
			iniFile.SaveToFile();
			// The existing section A is replaced in place, and the new section C is appended after
			// B.
			Assert.Equal(new[] { "[A]", "x=2", "z=3", "[B]", "y=2", "[C]", "w=4" }, File.ReadAllLines(FilePath()));
		}
		
		[Fact]
		public void EditOfAllLinesIsWhatIsSaved()
		{
			IniFile iniFile = Open("A", "[A]", "x=1");
			// The list is changed after this call and the change still reaches the file, so
			// GetAllLines returns the live list and not a copy.
			List<string> allLines = iniFile.GetAllLines();
			Assert.Equal(new List<string> { "[A]", "x=1" }, allLines);
			allLines.Add("[B]");
			iniFile.SaveToFile();
			Assert.Equal(new[] { "[A]", "x=1", "[B]" }, File.ReadAllLines(FilePath()));
		}
		
		[Fact]
		public void NewFileInANewFolderIsSavedThere()
		{
			string path = Path.Combine(folder, "sub", "new.ini");
			IniFile iniFile = new IniFile(path);
			// The constructor alone creates the missing sub folder.
			Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
			Assert.Empty(iniFile.GetAllLines());
			iniFile.SetCurrentSection("A");
			iniFile.SetInt("n", 1);
			iniFile.SaveToFile();
			// A section created by a setter ends with a blank line. The section C written by
			// SetSectionLines in SectionLinesAreReadAndReplaced had none.
			Assert.Equal(new[] { "[A]", "n=1", "" }, File.ReadAllLines(path));
		}
		
		[Fact]
		public void CallsBeforeAnySectionThrowWhileGetsGiveTheirDefault()
		{
			// Open only writes the file here. The fresh instance below has no current section.
			Open("A", "[A]", "x=1");
			IniFile iniFile = new IniFile(FilePath());
			Assert.Throws<IniFileException>(() => iniFile.GetSectionLines());
			Assert.Throws<IniFileException>(() => iniFile.SetSectionLines(new List<string>()));
			Assert.Throws<IniFileException>(() => iniFile.KeyExists("x"));
			Assert.Throws<IniFileException>(() => iniFile.DeleteKey("x"));
			Assert.Throws<IniFileException>(() => iniFile.SetString("x", "2"));
			// Getters fall back to their default where the other calls throw IniFileException.
			Assert.Equal(5, iniFile.GetInt("x", 5));
			Assert.Equal("d", iniFile.GetString("x", "d"));
		}
		
		// The rules that reading and writing rest on.
		
		[Fact]
		public void CommentLinesAreSkippedAndLaterCommentsCutOff()
		{
			// "//a=1" is skipped as a whole, so a resolves to 2, and text from "//" on is cut from
			// a value before trimming.
			IniFile iniFile = Open("A", "[A]", "//a=1", "a=2 // two", "b=x//y");
			Assert.Equal("2", iniFile.GetString("a", "d"));
			Assert.Equal("x", iniFile.GetString("b", "d"));
		}
		
		[Fact]
		public void KeyWithNoValueGivesTheDefault()
		{
			// The bare "b" line is found first and has no value, so GetInt gives 3 even though
			// "b=2" follows.
			IniFile iniFile = Open("A", "[A]", "a=", "b", "b=2");
			Assert.Equal("d", iniFile.GetString("a", "d"));
			Assert.Equal(3, iniFile.GetInt("b", 3));
		}
		
		[Fact]
		public void ValueThatDoesNotParseGivesTheDefault()
		{
			IniFile iniFile = Open("A", "[A]", "neg=-1", "big=256", "hex=0xzz", "word=yes");
			// -1 does not fit a uint, 256 overflows a byte, "zz" is not hex, and "yes" is not a
			// bool, so each gives its default.
			Assert.Equal(1u, iniFile.GetUInt("neg", 1));
			Assert.Equal(2, iniFile.GetByte("big", 2));
			Assert.Equal(3u, iniFile.GetUInt("hex", 3));
			Assert.False(iniFile.GetBool("word", false));
		}
		
		[Fact]
		public void OnlyLowercaseHexPrefixReadsAsHex()
		{
			IniFile iniFile = Open("A", "[A]", "i=0x10", "u=0XFF", "b=0Xff");
			// "0XFF" is not read as hex for any type, so each getter gives the default 9.
			Assert.Equal(16, iniFile.GetInt("i", 0));
			Assert.Equal(9, iniFile.GetInt("u", 9));
			Assert.Equal(9u, iniFile.GetUInt("u", 9));
			Assert.Equal(9, iniFile.GetByte("b", 9));
		}
		
		[Fact]
		public void KeyDoesNotFindALongerKeyStartingWithIt()
		{
			// Data10 is written first, so a plain prefix match on Data1 would wrongly hit it.
			IniFile iniFile = Open("A", "[A]", "");
			iniFile.SetString("Data10", "ten");
			iniFile.SetString("Data1", "one");
			Assert.Equal("ten", iniFile.GetString("Data10", "none"));
			Assert.Equal("one", iniFile.GetString("Data1", "none"));
			iniFile.DeleteKey("Data1");
			Assert.False(iniFile.KeyExists("Data1"));
			// New keys go before the section's closing blank line, which stays last.
			Assert.Equal(new List<string> { "Data10=ten", "" }, iniFile.GetSectionLines());
		}
		
		[Fact]
		public void NewKeyGoesBeforeTheBlankLinesClosingItsSection()
		{
			IniFile iniFile = Open("A", "[A]", "x=1", "", "", "[B]");
			iniFile.SetString("y", "2");
			Assert.Equal(new List<string> { "[A]", "x=1", "y=2", "", "", "[B]" }, iniFile.GetAllLines());
		}
		
		[Fact]
		public void NewBareNamedFileIsSavedInTheCurrentFolder()
		{
			string before = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(folder);
			// The current directory is process-wide, so the finally block restores it even if a
			// call throws.
			Directory.SetCurrentDirectory(folder);
			try
			{
				IniFile iniFile = new IniFile("bare.ini");
				iniFile.SetCurrentSection("A");
				iniFile.SetString("k", "v");
				iniFile.SaveToFile();
			}
			finally
			{
				Directory.SetCurrentDirectory(before);
			}
			Assert.Equal(new[] { "[A]", "k=v", "" }, File.ReadAllLines(Path.Combine(folder, "bare.ini")));
		}
		
		[Fact]
		public void SectionEndsAtTheNextLineStartingWithBracket()
		{
			IniFile iniFile = Open("A", "[A]", "x=1", "[B]", "y=2");
			// y belongs to B and is not seen from A. The new z lands after x and directly before
			// [B] because A has no blank lines.
			Assert.Equal("d", iniFile.GetString("y", "d"));
			iniFile.SetString("z", "3");
			Assert.Equal(new List<string> { "[A]", "x=1", "z=3", "[B]", "y=2" }, iniFile.GetAllLines());
		}
	}
}
