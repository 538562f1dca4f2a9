/*
 * Reads a WMV file's tags with mainClass.ReadWMVTags and prints the title, author, description,
 * duration, each chapter and the cover-art size. With a second argument, it first writes that
 * argument as the title, so the printout shows the value just written. Only WMVLibException is
 * caught; its message is printed and the exit code is 1.
 */
using System;
using WMVLibrary;

namespace WMVTagsExample
{
	/// <summary>Prints the tags of a WMV file; given a new title, writes it first.</summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: WMVTagsExample file.wmv [new title]");
				return 1;
			}
			try
			{
				if (args.Length > 1)
				{
					mainClass.WMVTags newTags = new mainClass.WMVTags();
					newTags.title = args[1];
					// The toggle marks the title as a field to write; the tests expect untoggled
					// fields to keep their stored value.
					newTags.titleToggle = true;
					mainClass.WriteWMVTags(args[0], newTags);
				}
				mainClass.WMVTags tags = mainClass.ReadWMVTags(args[0]);
				Console.WriteLine("Title:       " + tags.title);
				Console.WriteLine("Author:      " + tags.author);
				Console.WriteLine("Description: " + tags.description);
				Console.WriteLine("Duration:    " + tags.duration);
				// A file without chapters can leave the array null, so it is checked before
				// looping.
				if (tags.chapters != null)
				{
					foreach (mainClass.chapData chapter in tags.chapters)
						Console.WriteLine("Chapter " + chapter.number + ":   " + chapter.duration + " " + chapter.title);
				}
				// A null data array means no picture and is printed as 0 bytes.
				Console.WriteLine("Cover art:   " + (tags.coverArt.data == null ? 0 : tags.coverArt.data.Length) + " bytes");
				return 0;
			}
			catch (WMVLibException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
		}
	}
}
