/*
 * xUnit tests that run mainClass.ReadWMVTags and WriteWMVTags on per-test copies of the sample
 * file. The constructor creates a randomly named folder under the temp path. CopyOfSample puts a
 * named copy of the sample there, and Dispose deletes the folder with everything in it, so the
 * shared sample is never written. Each write test sets values with their toggles, writes, then
 * reads the file back and compares.
 */
using System;
using System.IO;
using System.Text;
using WMVLibrary;
using Xunit;

namespace WMVLibrary.Tests
{
	/// <summary>
	/// Jobs of mainClass on copies of data/sample.wmv, made with ffmpeg from an ffmetadata file
	/// (title, artist, copyright, comment, genre, album, album_artist, chapters "Opening" at 0 s
	/// and "Ending" at 1 s) with -metadata WM/Year=2026 -c:v wmv2, 2 s long; a second WM/Genre
	/// descriptor, "Comedy", was then put in before "Drama".
	/// </summary>
	public class WMVTagsTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder.
		/// </summary>
		private string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public WMVTagsTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private string CopyOfSample(string name)
		{
			string path = Path.Combine(folder, name);
			// The sample is looked up in a data folder beside the test assembly, so it must be
			// copied to the build output.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "sample.wmv"), path);
			return path;
		}

		[Fact]
		public void ReadsStringsDurationAndChapters()
		{
			mainClass.WMVTags tags = mainClass.ReadWMVTags(CopyOfSample("read.wmv"));

			Assert.Equal("Sample Title", tags.title);
			Assert.Equal("Sample Artist", tags.author);
			Assert.Equal("Sample Copyright", tags.copyright);
			Assert.Equal("Sample Comment", tags.description);
			// The sample holds two genre descriptors, Comedy then Drama, so expecting Drama pins
			// that the later one wins.
			Assert.Equal("Drama", tags.genre);
			Assert.Equal("Sample Album", tags.albumTitle);
			Assert.Equal("Sample Album Artist", tags.albumArtist);
			Assert.Equal("2026", tags.releaseDate);
			Assert.Equal(TimeSpan.FromSeconds(2), tags.duration);
			// A chapter's duration holds its start time: Opening at 0 s and Ending at 1 s.
			Assert.Equal(2, tags.chapters.Length);
			Assert.Equal("Opening", tags.chapters[0].title);
			Assert.Equal(TimeSpan.Zero, tags.chapters[0].duration);
			Assert.Equal("Ending", tags.chapters[1].title);
			Assert.Equal(TimeSpan.FromSeconds(1), tags.chapters[1].duration);
		}

		[Fact]
		public void WritesToggledStringsAndRemovesEmptyOnes()
		{
			string path = CopyOfSample("strings.wmv");
			mainClass.WMVTags tags = new mainClass.WMVTags();
			tags.title = "New Title";
			tags.titleToggle = true;
			tags.category = "abc";
			tags.categoryToggle = true;
			tags.description = "New Description";
			tags.descriptionToggle = true;
			tags.director = "New Director";
			tags.directorToggle = true;
			// An empty string and a null, both toggled, are each expected to read back as null,
			// meaning the field was removed.
			tags.copyright = "";
			tags.copyrightToggle = true;
			tags.author = null;
			tags.authorToggle = true;
			tags.genre = "Untoggled";

			mainClass.WriteWMVTags(path, tags);
			mainClass.WMVTags read = mainClass.ReadWMVTags(path);

			Assert.Equal("New Title", read.title);
			Assert.Equal("abc", read.category);
			Assert.Equal("New Description", read.description);
			// The file bytes and the name are decoded the same way, one character per byte, so the
			// descriptor name can be found as a substring.
			Assert.Contains(Latin1("WM/SubTitleDescription"), Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(path)));
			Assert.Equal("New Director", read.director);
			Assert.Null(read.copyright);
			Assert.Null(read.author);
			Assert.Equal("Drama", read.genre);
		}

		/// <summary>A name as its UTF-16 bytes read one to a character, to look for it in the file.</summary>
		private static string Latin1(string name)
		{
			// For example, "AB" becomes the UTF-16 bytes 41 00 42 00, which decode to the four
			// characters A, NUL, B, NUL.
			return Encoding.GetEncoding(28591).GetString(Encoding.Unicode.GetBytes(name));
		}

		[Fact]
		public void WritesKindChaptersAndDuration()
		{
			string path = CopyOfSample("kind.wmv");
			mainClass.WMVTags tags = new mainClass.WMVTags();
			tags.kind = "Movie";
			tags.kindToggle = true;
			tags.chapters = new mainClass.chapData[1];
			tags.chapters[0].title = "Middle";
			tags.chapters[0].duration = TimeSpan.FromMilliseconds(500);
			tags.chaptersToggle = true;
			tags.duration = TimeSpan.FromSeconds(3);
			tags.durationToggle = true;

			mainClass.WriteWMVTags(path, tags);
			mainClass.WMVTags read = mainClass.ReadWMVTags(path);

			Assert.Equal("Movie", read.kind);
			// A single chapter is expected, so the toggled list replaces the sample's two chapters
			// rather than merging with them.
			Assert.Single(read.chapters);
			Assert.Equal("Middle", read.chapters[0].title);
			Assert.Equal(TimeSpan.FromMilliseconds(500), read.chapters[0].duration);
			// The file plays for 2 s, yet 3 s is expected, so the stored duration is read back as
			// written.
			Assert.Equal(TimeSpan.FromSeconds(3), read.duration);
		}

		[Fact]
		public void WritesReadsAndRemovesCoverArt()
		{
			string path = CopyOfSample("cover.wmv");
			byte[] png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00 };
			mainClass.WMVTags tags = new mainClass.WMVTags();
			tags.coverArt.data = png;
			tags.coverArt.mimeType = "image/png";
			tags.coverArtToggle = true;

			mainClass.WriteWMVTags(path, tags);
			mainClass.WMVTags read = mainClass.ReadWMVTags(path);
			Assert.Equal(png, read.coverArt.data);
			Assert.Equal("image/png", read.coverArt.mimeType);

			tags.coverArt.data = null;
			// The toggle stays set, so writing with null data is expected to remove the picture.
			mainClass.WriteWMVTags(path, tags);
			Assert.Null(mainClass.ReadWMVTags(path).coverArt.data);
		}

		[Fact]
		public void WritesToggledRating2()
		{
			string path = CopyOfSample("rating.wmv");
			mainClass.WMVTags tags = new mainClass.WMVTags();
			tags.rating2 = "R";
			tags.rating2Toggle = true;

			mainClass.WriteWMVTags(path, tags);

			Assert.Equal("R", mainClass.ReadWMVTags(path).rating2);
		}

		[Fact]
		public void WritesTitleReadFromAnotherFile()
		{
			string source = CopyOfSample("source.wmv");
			string target = CopyOfSample("target.wmv");
			mainClass.WMVTags clear = new mainClass.WMVTags();
			clear.titleToggle = true;
			// Writing a null title with its toggle set clears the target's title, so the final
			// assertion proves the title came from the source.
			mainClass.WriteWMVTags(target, clear);

			mainClass.WMVTags tags = mainClass.ReadWMVTags(source);
			// Only the title toggle is set on the tags read from the source, so only the title is
			// written to the target.
			tags.titleToggle = true;
			mainClass.WriteWMVTags(target, tags);

			Assert.Equal("Sample Title", mainClass.ReadWMVTags(target).title);
		}

		[Fact]
		public void MissingAndNonWMVFilesRaiseWMVLibException()
		{
			string missing = Path.Combine(folder, "missing.wmv");
			string text = Path.Combine(folder, "text.wmv");
			File.WriteAllText(text, "not an ASF file");

			WMVLibException ex = Assert.Throws<WMVLibException>(delegate { mainClass.ReadWMVTags(missing); });
			// Only the missing file's message is checked; the non-ASF text file is checked only
			// for the exception type.
			Assert.StartsWith("Failed to open", ex.Message);
			Assert.Throws<WMVLibException>(delegate { mainClass.ReadWMVTags(text); });
		}
	}
}
