using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.IO;

namespace WMVLibrary
{
	
	
	/// <summary>Class that wraps Microsoft Windows Media Library to read/write DRM free WMV</summary>
	public class mainClass
	{
		/// <summary>
		/// All state is static and shared by every call, so reads and writes on different files
		/// must not run concurrently.
		/// </summary>
		private static IWMMetadataEditor2 metadataEditor=null;
		private static WMVTags tags;
		private static IWMHeaderInfo3 header;
		private static Hashtable attributesHash;
		
		/// <summary>
		/// Each value has a matching Toggle flag; only toggled values are written, and a null or
		/// empty toggled string removes the tag.
		/// </summary>
		public struct WMVTags
		{
			public string albumArtist;
			public string albumSortOrder;
			public string albumTitle;
			public string author;
			/// <summary>
			/// Holds WM/UniqueFileIdentifier without its "X_id={" prefix and closing brace.
			/// </summary>
			public string category;			//uniqueFileIdentifier
			public chapData[] chapters;
			public string collectionID;
			public string contentID;
			public string copyright;
			public coverData coverArt;
			public string description;
			public string director;
			public TimeSpan duration;
			public string encodedBy;
			public string encodingTool;
			public string genre;			
			/// <summary>
			/// Holds WM/Category; writing it also writes the media class, distributor and encoding
			/// settings tags.
			/// </summary>
			public string kind;				//Category + mediaClasses
			public string provider;
			public string producer;
			public string publisher;
			public string contentRating;
			public string rating2;
			public string releaseDate;
			public string screenWriter;
			public string title;
			public string catalogID;

			/// <summary>
			/// Toggles are ignored on read and must be set by the caller for each value to be
			/// written.
			/// </summary>
			public bool albumArtistToggle;
			public bool albumSortOrderToggle;
			public bool albumTitleToggle;
			public bool authorToggle;
			public bool categoryToggle;		//uniqueFileIdentifier
			public bool chaptersToggle;		
			public bool collectionIDToggle;				
			public bool contentIDToggle;		
			public bool copyrightToggle;		
			public bool coverArtToggle;					
			public bool descriptionToggle;
			public bool directorToggle;		
			public bool durationToggle;		
			public bool encodingToolToggle;	
			public bool encodedByToggle;		
			public bool genreToggle;			
			public bool kindToggle;			//Category + mediaClasses
			public bool providerToggle;		
			public bool producerToggle;		
			public bool publisherToggle;		
			public bool contentRatingToggle;	
			public bool rating2Toggle;	
			public bool screenWriterToggle;	
 			public bool releaseDateToggle;	
			public bool titleToggle;		
			public bool catalogIDToggle;		
		}

		public struct chapData
		{
			public int number;
			public string title;
			public TimeSpan duration;		
		}
		
		public struct coverData
		{
			public string mimeType;
			public byte[] data;
		}
		
		/// <summary>
		/// Managed mirror of the decoded WM/Picture value; dataLen always equals the length of data
		/// after decoding.
		/// </summary>
		public struct structWMPicture
		{
			public string MIMEType;
			public byte pictureType;
			public string description;
			public UInt64 dataLen;
			public byte[] data;
		}

		///<summary>Static method that returns a WMVTags structure of tag information</summary>
		///<param name="filename">The full path to the file to be examined</param>
		///<returns>Returns a WMVTags structure of tag information</returns>
		public static WMVTags ReadWMVTags (string filename)
		{
			// Resets the shared struct so values from a previously read file do not leak into this
			// result.
			tags = new WMVTags();
			return FillTags(filename, false, false);
		}
		
		///<summary>Static method that writes tags from a WMVTags structure to the specified filename</summary>	
		///<param name="filename">The full path to the file to be examined</param>			
		///<param name="tags">WMVTags structure that conains the tag values to be written.  Note that
		///if an item in the structure is null, the item shall be removed from the file in the write process</param>			
		public static void WriteWMVTags(string filename, WMVTags tags)
		{
			WMVTags currentTags;
			// Resets the shared struct (hidden here by the parameter) so values from a previously
			// read file do not leak into currentTags.
			mainClass.tags = new WMVTags();
			// The editor is left open so WriteTags can modify the same header before the editor is
			// closed.
			currentTags = FillTags(filename, true, true);
			// Drops toggles whose value already matches the file so unchanged tags are not
			// rewritten.
			MergeTags(ref tags, currentTags);
			WriteTags(tags, currentTags);
			// Close saves the changes; a failure in WriteTags throws before this, leaving the
			// editor open.
			metadataEditor.Close();
			metadataEditor=null;
		}
		
//		private methods

		///<summary>Raises a custum WMVlib exception using a supplied message </summary>
		///<param name="message">The system error message that shall be wrapper into 
		///a custom exception object</param>	
		private static void RaiseCustomException(string message)
		{
			throw new WMVLibException(message);	
		}

		///<summary>Builds a hash table that contains the names of the known tags and their 
		///indexes, decoding their values into the tags structure</summary>
		private static void BuildHashTable()
		{
			try
			{
				//get the count of metadata
				ushort attributeCount;
				// Stream number 0 selects file level attributes rather than per stream ones.
				header.GetAttributeCountEx(0, out attributeCount); 
				// Rebuilt from scratch each time, because deleting an attribute shifts the indexes
				// of later ones.
				attributesHash = new Hashtable(attributeCount);

				//iterate the metadata list, decode the tags and fill hash
				for (ushort i = 0; i < attributeCount; i++)
				{
					string attrName;
					byte[] attrValue;
					GetAttributeByIndex(i, out attrName, out attrValue);
					// DecodeTag writes into the shared tags field; after a delete this refreshes
					// the values as well as the indexes.
					DecodeTag(ref tags, attrName, attrValue, i);
				}
			} 
				//in case of error
			catch (Exception ex)
			{
				RaiseCustomException(ex.Message);
			}
		}

		/// <summary>
		/// The toggle argument is not used here.
		/// </summary>
		private static WMVTags FillTags(string filename, bool toggle, bool leaveOpen)
		{
			//get metadata editor for this file	
			try
			{
				WindowsMediaWrapper.CreateEditor(out metadataEditor);
				// A failed open raises WMVLibException, so the rest of this method never runs with
				// a null editor.
				metadataEditor.Open(filename);
			}
			catch(COMException ex)
			{
				// Only the open failure code gets a friendlier message; every other COM error
				// keeps its system text.
				if(ex.ErrorCode == (int)ComError.NS_E_FILE_OPEN_FAILED)
					RaiseCustomException("Failed to open "+filename+". The file may " +
						" be missing or you may not have permission to open it.");
				else
					RaiseCustomException("Failed opening file: " + ex.Message);
			}

			try
			{
		
				//get pointer to the header interface
				header = (IWMHeaderInfo3)metadataEditor;
				BuildHashTable();

				//fill in chapter data
				ushort numMarker;
				header.GetMarkerCount(out numMarker);
				if (numMarker > 0)
				{
					// Chapters are left untouched when the file has no markers, so a previous
					// value would stay without the reset in ReadWMVTags.
					tags.chapters = new chapData[numMarker];

					for(ushort i = 0; i< numMarker; i++)
					{
						StringBuilder markerNameBuilder=null;							
						ushort markerNameLen = 0;
						UInt64 duration = 0;

						// First call with a null buffer only reports the name length needed.
						header.GetMarker(i, markerNameBuilder, ref markerNameLen, out duration);

						markerNameBuilder = new StringBuilder(markerNameLen);
						ushort markerNameMax = markerNameLen;
						// A copy of the length is passed so the reported size is kept for the
						// buffer capacity.
						header.GetMarker(i, markerNameBuilder, ref markerNameMax, out duration);		
				
						tags.chapters[i].number = i;
						tags.chapters[i].title = markerNameBuilder.ToString();
						// Marker times are in 100 ns units, the same unit as TimeSpan ticks, so no
						// scaling is needed.
						tags.chapters[i].duration = new TimeSpan((Int64)duration);

					}
				}


			}		
			catch(Exception ex)
			{				
				RaiseCustomException(ex.Message);
			}
			finally
			{
				// When reading, the editor is closed and dropped here; when writing it stays open
				// for WriteWMVTags.
				if(!leaveOpen)
				{
					//close the DB
					metadataEditor.Close();
					//leave the DCOM
					metadataEditor=null;
				}
			}

			return tags;
		}		

		/// <summary>
		/// Two pass call: the first reports the name length and value size, the second fills
		/// buffers of those sizes.
		/// </summary>
		private static void GetAttributeByIndex(ushort i, out string attrName, out byte[] attrValue)
		{
			ushort nameLen;
			ushort langIndex;
			uint valueLen;
			StringBuilder nameStr = null;
			attrValue = null;
			nameLen = 0;
			valueLen = 0;
			WMT_ATTR_DATATYPE type;
			header.GetAttributeByIndexEx(0, i, nameStr, ref nameLen, out type, out langIndex, attrValue, ref valueLen);
			nameStr = new StringBuilder(nameLen);
			attrValue = new byte[valueLen];
			header.GetAttributeByIndexEx(0, i, nameStr, ref nameLen, out type, out langIndex, attrValue, ref valueLen);
			attrName = nameStr.ToString();
		}

		/// <summary>Decodes a metadata tag and loads it into a 
		/// wmvTags structure</summary>
		/// <param name="tags">A wmvTags structure to store the metadata</param>
		/// <param name="tagName">The name of the tag to be looked up</param>
		/// <param name="tagValue">The raw value of the tag</param>
		/// <param name="index">The index of the tag in the header</param>
		private static void DecodeTag(ref WMVTags tags, string tagName, byte[] tagValue, ushort index)
		{		
			string value = "";
			bool knownTag = true;
			// Duration is a QWORD and WM/Picture is binary; every other decoded tag is taken as a
			// null terminated UTF-16 string.
			if (tagName != "Duration" && tagName != "WM/Picture")
			{
				//strip the terminating null character and decode the unicode string
				Array.Resize(ref tagValue, tagValue.Length - 2);
				value = Encoding.Unicode.GetString(tagValue);
			}

			switch(tagName)
			{
				case "WM/AlbumArtist":
					tags.albumArtist = value;
					break;
	
				case "WM/AlbumSortOrder":
		   			tags.albumSortOrder = value;
					break;

				case "WM/AlbumTitle":
					tags.albumTitle = value;
					break;

				case "WM/UniqueFileIdentifier":
					// Strips the prefix and the closing brace, e.g. "X_id={abc}" (10 chars)
					// becomes Substring(6, 3) = "abc".
					if(value.StartsWith("X_id={"))
						value=value.Substring(6, value.Length -7);
		   			tags.category = value;	
					break;

				case "Author":
		   			tags.author = value;
					break;

				case "WM/Category":
		   			tags.kind = value;
					break;

				case "WM/CollectionID":
		   			tags.collectionID = value;
					break;

				case "WM/ContentID":
		   			tags.contentID = value;
					break;

				case "Copyright":
		   			tags.copyright = value;
					break;

				case "Description":
		   			tags.description = value;
					break;

				// Shares the description field with "Description", so whichever comes later in the
				// header wins.
				case "WM/SubTitleDescription":
		   			tags.description = value;
					break;

				case "WM/Director":
		   			tags.director = value;
					break;

				case "Duration":
					// Stored as a little endian 64 bit count of 100 ns units, read straight into
					// TimeSpan ticks.
					tags.duration = new TimeSpan(BitConverter.ToInt64(tagValue, 0));
					break;

				case "WM/ToolName":
		   			tags.encodingTool = value;
					break;

				case "WM/EncodedBy":
		   			tags.encodedBy = value;
					break;

				case "WM/Genre":
		   			tags.genre = value;
					break;
		

				case "WM/Picture":
					structWMPicture wmPicture=new structWMPicture();
					ByteArrayToWMPicture(tagValue, ref wmPicture);
					tags.coverArt = new coverData();
					tags.coverArt.data = wmPicture.data;
					tags.coverArt.mimeType=wmPicture.MIMEType;
					break;

				case "WM/Provider":
		   			tags.provider = value;
					break;

				case "WM/Producer":
		   			tags.producer = value;
					break;

				case "WM/Publisher":
		   			tags.publisher = value;
					break;

				case "Rating":
		   			tags.contentRating = value;
					break;

				case "WM/ParentalRating":
		   			tags.rating2 = value;
					break;

				case "WM/Year":
		   			tags.releaseDate = value;
					break;

				case "WM/Writer":
		   			tags.screenWriter = value;
					break;

				case "Title":
		   			tags.title = value;
					break;

				// These tags are decoded to nothing but are still indexed so WriteTags can modify
				// them instead of adding duplicates.
				case "WM/MediaClassPrimaryID":
					break;

				case "WM/MediaClassSecondaryID":
					break;

				case "WM/ContentDistributor":
					break;

				case "WM/EncodingSettings":
					break;

				// Unknown tags are not indexed, so writing one of them always adds a new
				// attribute.
				default:										
					knownTag = false;
					break;
			}

			// A known tag held more than once keeps the index of its last copy, whose value is
			// the one decoded.
			if (knownTag)
				attributesHash[tagName] = index;
		}

		/// <summary>Clears the toggles of tag1 for all items whose values are equal 
		/// to the ones in tag2</summary>
		/// <param name="tag1">The first WMVTags struct</param>
		/// <param name="tag2">The second WMVTags struct</param>
		private static void MergeTags(ref WMVTags tag1, WMVTags tag2)
		{
			if ((tag1.albumArtistToggle) && (tag1.albumArtist == tag2.albumArtist))
				tag1.albumArtistToggle = false;
			if ((tag1.albumSortOrderToggle) && (tag1.albumSortOrder == tag2.albumSortOrder))
				tag1.albumSortOrderToggle = false;
			if ((tag1.albumTitleToggle) && (tag1.albumTitle == tag2.albumTitle))
				tag1.albumTitleToggle = false;
			if ((tag1.authorToggle) && (tag1.author == tag2.author))
				tag1.authorToggle = false;
			if ((tag1.categoryToggle) && (tag1.category == tag2.category))
				tag1.categoryToggle = false;
			if ((tag1.collectionIDToggle) && (tag1.collectionID == tag2.collectionID))
				tag1.collectionIDToggle = false;
			if ((tag1.contentIDToggle) && (tag1.contentID == tag2.contentID))
				tag1.contentIDToggle = false;
			if ((tag1.copyrightToggle) && (tag1.copyright == tag2.copyright))
				tag1.copyrightToggle = false;
			if ((tag1.descriptionToggle) && (tag1.description == tag2.description))
				tag1.descriptionToggle = false;
			if ((tag1.directorToggle) && (tag1.director == tag2.director))
				tag1.directorToggle = false;
			if ((tag1.durationToggle) && (tag1.duration == tag2.duration))
				tag1.durationToggle = false;
			if ((tag1.encodedByToggle) && (tag1.encodedBy == tag2.encodedBy))
				tag1.encodedByToggle = false;
			if ((tag1.encodingToolToggle) && (tag1.encodingTool == tag2.encodingTool))
				tag1.encodingToolToggle = false;
			if ((tag1.genreToggle) && (tag1.genre == tag2.genre))
				tag1.genreToggle = false;
			if ((tag1.providerToggle) && (tag1.provider == tag2.provider))
				tag1.providerToggle = false;
			if ((tag1.producerToggle) && (tag1.producer == tag2.producer))
				tag1.producerToggle = false;
			if ((tag1.publisherToggle) && (tag1.publisher == tag2.publisher))
				tag1.publisherToggle = false;
			if ((tag1.contentRatingToggle) && (tag1.contentRating == tag2.contentRating))
				tag1.contentRatingToggle = false;
			if ((tag1.rating2Toggle) && (tag1.rating2 == tag2.rating2))
				tag1.rating2Toggle = false;
			if ((tag1.releaseDateToggle) && (tag1.releaseDate == tag2.releaseDate))
				tag1.releaseDateToggle = false;
			if ((tag1.screenWriterToggle) && (tag1.screenWriter == tag2.screenWriter))
				tag1.screenWriterToggle = false;
			if ((tag1.titleToggle) && (tag1.title == tag2.title))
				tag1.titleToggle = false;
		}

		/// <summary>Writes the toggled items of a WMVTags structure to the opened file</summary>
		/// <param name="tags">A wmvTags structure</param>
		/// <returns>Returns true</returns>
		private static bool WriteTags(WMVTags tags, WMVTags currentTags)
		{

			// Every write uses header indexes that a delete can shift; each delete rebuilds the
			// hash before the next write.
			if (tags.albumArtistToggle)			
				WriteStringTag("WM/AlbumArtist", tags.albumArtist);
			if(tags.albumSortOrderToggle)			
			    WriteStringTag("WM/AlbumSortOrder", tags.albumSortOrder); 
			if(tags.albumTitleToggle)			
				WriteStringTag("WM/AlbumTitle", tags.albumTitle);
			if(tags.authorToggle)
				WriteStringTag("Author", tags.author); 
			if(tags.categoryToggle)
				WriteStringTag("WM/UniqueFileIdentifier", ((tags.category == null) || (tags.category == "")) ?
					tags.category : "X_id={"+tags.category+"}"); 
			if(tags.chaptersToggle)			
				WriteChapters(tags.chapters);
			if(tags.collectionIDToggle)
				WriteStringTag("WM/CollectionID", tags.collectionID); 
			if(tags.contentIDToggle)
				WriteStringTag("WM/ContentID", tags.contentID);
			if(tags.copyrightToggle)
				WriteStringTag("Copyright", tags.copyright);
			if(tags.coverArtToggle)
				WriteCoverArt(tags.coverArt);
			if(tags.descriptionToggle)
			{
				WriteStringTag("Description", tags.description); 
				// Both tags read back into description, so both are written to keep them in step.
				WriteStringTag("WM/SubTitleDescription", tags.description); 
			}
			if(tags.directorToggle)
				WriteStringTag("WM/Director", tags.director); 
			if(tags.durationToggle)
				WriteQuadTag("Duration", (UInt64)tags.duration.Ticks);
			if(tags.encodedByToggle)
				WriteStringTag("WM/EncodedBy", tags.encodedBy);
			if(tags.encodingToolToggle)
				WriteStringTag("WM/ToolName", tags.encodingTool);
			if(tags.genreToggle)
				WriteStringTag("WM/Genre", tags.genre);		
			if(tags.kindToggle)
			{
				WriteStringTag("WM/Category", tags.kind);
				WriteGUIDTag("WM/MediaClassPrimaryID", "DB9830BD-3AB3-4FAB-8A37-1A995F7FF74B");
				WriteStringTag("WM/ContentDistributor", "xblwin");
				WriteStringTag("WM/EncodingSettings", "{891860F8-84D8-4B21-A177-BCE8AB1AD73B}");
				// Any kind other than exactly "Movie" gets the second secondary ID.
				if(tags.kind == "Movie")
					WriteGUIDTag("WM/MediaClassSecondaryID", "A9B87FC9-BD47-4BF0-AC4F-655B89F7D868");
				else 
					WriteGUIDTag("WM/MediaClassSecondaryID", "BA7F258A-62F7-47A9-B21F-4651C42A000E");
			}
			if(tags.providerToggle)
				WriteStringTag("WM/Provider", tags.provider);
			if(tags.producerToggle)
				WriteStringTag("WM/Producer", tags.producer);
			if(tags.publisherToggle)
				WriteStringTag("WM/Publisher", tags.publisher);		
			if(tags.contentRatingToggle)
			{
				WriteStringTag("Rating", tags.contentRating);
				// Both rating tags receive the same value; on read WM/ParentalRating goes to
				// rating2 instead.
				WriteStringTag("WM/ParentalRating", tags.contentRating);
			}
			if(tags.rating2Toggle)
				WriteStringTag("WM/ParentalRating", tags.rating2);
			if(tags.releaseDateToggle)
				WriteStringTag("WM/Year", tags.releaseDate);
			if(tags.screenWriterToggle)
				WriteStringTag("WM/Writer", tags.screenWriter);
			if(tags.titleToggle)
				WriteStringTag("Title", tags.title);

			// Always true; failures are thrown, not returned.
			return true;

		}



		/// <summary>Core procedure that writes tag to a WMV file</summary>
		/// <param name="name">Tag name</param>
		/// <param name="data">Tag value</param>
		/// <param name="type">Tag type</param>
		private static void coreWriteTag(string name, byte[] data, WMT_ATTR_DATATYPE type)
		{		
			ushort index=0;
			// A null data array throws here, before the try block.
			uint length = (uint) data.Length;
			
			try
			{				
				// If Tag exists, then ModifyAttribute
				bool tagExists;
				if(attributesHash.ContainsKey(name))
				{
					index = (ushort) attributesHash[name];
					tagExists=true;
				}
				else
					tagExists=false;

				if (tagExists)
				{
					header.ModifyAttribute(0, index,
						type, 0, data, length);
				}
				else
				{
					// AddAttribute returns the new index through the ref argument, which is then
					// cached.
					header.AddAttribute(0, name, ref index, type, 0, data, length);
					attributesHash.Add(name, index);
				}

			}
				//in case of error
			catch(COMException ex)
			{
				if(ex.ErrorCode == (int)ComError.NS_E_FILE_OPEN_FAILED)
					RaiseCustomException("Failed open failed.");
				else
					RaiseCustomException("failed writing file.  Error = " + ex.Message);
			}

		}

		///<summary>Basic routine for writing string values.  Length is automatically determined</summary>
		///<param name="name">name of the tag</param>
		///<param name="value">new tag value</param>
		private static void WriteStringTag(string name, string value)
		{	
			// An empty or null value deletes the tag instead of writing an empty string.
			if ((value == null) || (value == ""))
			{
				if (attributesHash.ContainsKey(name))
				{
					header.DeleteAttribute(0,(ushort) attributesHash[name]);
					// Rebuilt because deletion renumbers the attributes that followed the deleted
					// one.
					BuildHashTable();
				}
				else
					return;
			}
			else
			{
				//create byte array from the tag value using unicode encoding
				byte[] data = System.Text.Encoding.Unicode.GetBytes(value);
				coreWriteTag(name, data, WMT_ATTR_DATATYPE.WMT_TYPE_STRING);
			}
		}

		///<summary>Basic routine for writing GUID values</summary>
		///<param name="name">name of the tag</param>
		///<param name="value">new tag value</param>
		private static void WriteGUIDTag(string name, string value)
		{	
			if ((value == null) || (value == ""))
			{
				if (attributesHash.ContainsKey(name))
				{
					header.DeleteAttribute(0,(ushort) attributesHash[name]);
					BuildHashTable();
				}
				else
					return;
			}
			else
			{
				//create byte array from the GUID value
				System.Guid guid=new Guid(value);
				byte[] data=guid.ToByteArray();
				coreWriteTag(name, data, WMT_ATTR_DATATYPE.WMT_TYPE_GUID);
			}
		}


		// WriteQuadTag
		///<summary>Basic routine for writing byte values</summary>
		///<param name="name">name of the tag</param>
		///<param name="quad">new tag value</param>
		private static void WriteQuadTag(string name, UInt64 quad)
		{				
			//create byte array from the tag value
			byte[] data = BitConverter.GetBytes(quad);

			coreWriteTag(name, data, WMT_ATTR_DATATYPE.WMT_TYPE_QWORD);
		}

		/// <summary>Writes the cover art to the opened file</summary>
		/// <param name="cd">coverData structur containing art</param>
		private static void WriteCoverArt(coverData cd)
		{
			// Only a null data array removes the picture; the MIME type is not checked.
			if (cd.data == null)
			{
				if (attributesHash.ContainsKey("WM/Picture"))
				{
					header.DeleteAttribute(0,(ushort) attributesHash["WM/Picture"]);
					BuildHashTable();
				}
				else
					return;
			}
			else
			{
			
				IntPtr mimeTypePtr=Marshal.StringToCoTaskMemUni(cd.mimeType);		
				IntPtr descriptionPtr=Marshal.StringToCoTaskMemUni("Tagged by MetaX for Windows");
				// Image bytes are copied into unmanaged memory because the picture value refers to
				// them by address.
				IntPtr dataPtr=Marshal.AllocCoTaskMem(cd.data.Length);

				int 	i;
				for (i=0;i<cd.data.Length;i++)
				{
					Marshal.WriteByte(dataPtr, i, cd.data[i]);
				}

				// Packed: MIME pointer, picture type 1, description pointer, data length 4, data
				// pointer, each pointer IntPtr.Size bytes.
				byte[] binArr = new byte[3 * IntPtr.Size + 5];

				
					MemoryStream mStream = new MemoryStream(binArr);
					BinaryWriter bWriter = new BinaryWriter(mStream);
		
					// Pointers are written at the process's pointer size.
					bWriter.Write(BitConverter.GetBytes(mimeTypePtr.ToInt64()), 0, IntPtr.Size);
					bWriter.Write((byte)3);
					bWriter.Write(BitConverter.GetBytes(descriptionPtr.ToInt64()), 0, IntPtr.Size);
					bWriter.Write((uint)cd.data.Length);
					bWriter.Write(BitConverter.GetBytes(dataPtr.ToInt64()), 0, IntPtr.Size);
		
					bWriter.Close();
					mStream.Close();
								
					// The unmanaged buffers must stay allocated until this call returns, hence the
					// frees come after it.
					coreWriteTag("WM/Picture", binArr, WMT_ATTR_DATATYPE.WMT_TYPE_BINARY);
				
					Marshal.FreeCoTaskMem(mimeTypePtr);
					Marshal.FreeCoTaskMem(descriptionPtr);
					Marshal.FreeCoTaskMem(dataPtr);
							
			}
		}

		/// <summary>
		/// Reads back the packed layout written by WriteCoverArt, following the stored pointers of
		/// the process's pointer size.
		/// </summary>
		private static void ByteArrayToWMPicture(byte[] bytearray, ref structWMPicture picture)
		{
			
			 MemoryStream mStream = new MemoryStream(bytearray);
			 BinaryReader bReader = new BinaryReader(mStream);
		
				
			
				IntPtr mimeTypePtr=(IntPtr)(IntPtr.Size == 8 ? bReader.ReadInt64() : bReader.ReadInt32());
				picture.MIMEType=Marshal.PtrToStringUni(mimeTypePtr);
				picture.pictureType=bReader.ReadByte();
				IntPtr descriptionPtr=(IntPtr)(IntPtr.Size == 8 ? bReader.ReadInt64() : bReader.ReadInt32());
				picture.description=Marshal.PtrToStringUni(descriptionPtr);

				// A negative length here would make Array.Resize throw.
				int dataLen=bReader.ReadInt32();
				IntPtr dataPtr=(IntPtr)(IntPtr.Size == 8 ? bReader.ReadInt64() : bReader.ReadInt32());
				
				picture.dataLen=(ulong)dataLen;
				Array.Resize(ref picture.data, (int)picture.dataLen);
				int i;
				for(i=0;i<dataLen;i++)
				{
					picture.data[i]=Marshal.ReadByte(dataPtr, i);
				}

		}

		/// <summary>Replaces the chapter markers of the opened file</summary>
		/// <param name="chapters">chapters to be written</param>
		private static void WriteChapters(chapData[] chapters)
		{
			// Null leaves the existing markers as they are; an empty array removes them all.
			if (chapters == null)
				return;

			//Remove existing chapter information
			ushort MarkerCount;
			header.GetMarkerCount(out MarkerCount);
			if (MarkerCount>0)
			{
				while (true)
				{
					// Removes index 0 once per existing marker, since each removal shifts the rest
					// down.
					header.RemoveMarker(0);
					if (MarkerCount == 1)
						break;
					MarkerCount--;
				}
			}
			

			MarkerCount=0;
			while(MarkerCount<chapters.Length)
			{
				// Marker time is taken from the chapter duration in 100 ns ticks; number is not
				// written.
				header.AddMarker(chapters[MarkerCount].title, (ulong)chapters[MarkerCount].duration.Ticks);
				MarkerCount++;
			}
		}
	};

}
