/*
 * Declares the managed views of the Windows Media Format editor and header COM interfaces that
 * mainClass uses. An editor from CreateEditor is opened on a file and then cast to IWMHeaderInfo3
 * to read and change attributes and markers, so header calls work only while that editor is open.
 * None of the methods uses PreserveSig, so a failing HRESULT arrives as a COMException, whose
 * ErrorCode mainClass compares with ComError values.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

namespace WMVLibrary
{

	#region public enums

    /// <summary>
    /// Values run from 0 in steps of one and are passed to native code as integers, so their order
    /// must match the native type codes; mainClass writes strings as STRING, Duration as QWORD,
    /// media-class IDs as GUID and WM/Picture as BINARY.
    /// </summary>
    public enum WMT_ATTR_DATATYPE 
    {
        WMT_TYPE_DWORD      	= 0,
        WMT_TYPE_STRING     	= WMT_TYPE_DWORD     + 1,
        WMT_TYPE_BINARY   		= WMT_TYPE_STRING    + 1,
        WMT_TYPE_BOOL       	= WMT_TYPE_BINARY    + 1,
        WMT_TYPE_QWORD      	= WMT_TYPE_BOOL      + 1,
        WMT_TYPE_WORD       	= WMT_TYPE_QWORD     + 1,
        WMT_TYPE_GUID       	= WMT_TYPE_WORD      + 1
    }

	public enum WMT_CODEC_INFO_TYPE
	{
		WMT_CODECINFO_AUDIO	= 0,
		WMT_CODECINFO_VIDEO	= WMT_CODECINFO_AUDIO + 1
	}

	#endregion
	#region public interfaces


     
	//++++++++++++++++++++++++++++++++++++++++++++
	//*****  Interface IWMHeaderInfo3  **********
	//++++++++++++++++++++++++++++++++++++++++++++
	[ComImport,
	Guid("15CC68E3-27CC-4ecd-B222-3F5D02D80BD5"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)] 
		
	public interface IWMHeaderInfo3
	{
		
		
		/// <summary>
		/// Methods are listed in native vtable order, including those of the earlier header
		/// interfaces; COM calls go by slot, so reordering or dropping any declaration calls the
		/// wrong native method.
		/// </summary>
		void 	GetAttributeCount([In]ushort wStreamNum, out ushort pcAttributes) ;

	    void  	GetAttributeByIndex([In] ushort wIndex,	[In, Out]ref ushort pwStreamNum,
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pwszName,
			[In, Out] ref ushort pcchNameLen,  out WMT_ATTR_DATATYPE pType,
			[Out, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, [In, Out]ref ushort pcbLength) ;

	    void  	GetAttributeByName([In, Out]ref ushort pwStreamNum,
			[In, MarshalAs(UnmanagedType.LPWStr)]string pszName, 
			out WMT_ATTR_DATATYPE pType, 
			[Out, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, 
			[In, Out]ref	ushort pcbLength) ;

		void SetAttribute(
			[In] 	ushort wStreamNum, 	
			[In, MarshalAs(UnmanagedType.LPWStr)]	string pszName, 
			[In]	WMT_ATTR_DATATYPE pType, 
			[In, MarshalAs(UnmanagedType.LPArray)]	byte[] pValue, 
			[In] 	ushort pcbLength);
		    
	    void  GetMarkerCount(
	        [Out] out ushort pcMarkers);

	    /// <summary>
	    /// pcnsMarkerTime is in 100-nanosecond units, the same as TimeSpan ticks, so 10,000,000
	    /// reads as one second; the name is fetched with the same two-call sizing as attributes.
	    /// </summary>
	    void  GetMarker(
	        [In] ushort wIndex, 
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pwszMarkerName,
			[In, Out]ref ushort  pcchMarkerNameLen, 
			[Out] out ulong pcnsMarkerTime
			);

	    void  AddMarker(
	        [In, MarshalAs(UnmanagedType.LPWStr)] string pszName,
	        [In] ulong cnsMarkerTime);

	    /// <summary>
	    /// WriteChapters clears all markers by removing index 0 once per counted marker.
	    /// </summary>
	    void  RemoveMarker(
	        [In] ushort wIndex);

	    void  GetScriptCount(
	        [Out] out ushort pcScripts);

		void	GetScript( 
			[In]	ushort	wIndex , 
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder	pwszType , 
			[In,Out]	ref ushort	      pcchTypeLen , 
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder  pwszCommand , 
			[In,Out]	ref ushort	      pcchCommandLen , 
			[Out]	out ulong	pcnsScriptTime);	

	   void 	AddScript( 
	        [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder  pwszType , 
		    [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder  pwszCommand , 
	        [In] ulong	cnsScriptTime);
  

	    void  RemoveScript(
	        [In] ushort wIndex);

	    void  GetCodecInfoCount(
	       out uint pcCodecInfos);
	        
	    void  GetCodecInfo( 
	        [In] ushort wIndex , 
	         [In,Out] ref ushort pcchName , 
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder	pwszName , 
	         [In,Out] ref ushort	pcchDescription , 
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder  pwszDescription , 
	       out WMT_CODEC_INFO_TYPE	pCodecType , 
	         [In,Out] ref ushort	pcbCodecInfo , 
			[Out, MarshalAs(UnmanagedType.LPArray)] byte[]	pbCodecInfo);

	    void 	GetAttributeCountEx([In] ushort wStreamNum, out ushort pcAttributes); 


		void 	GetAttributeIndices([In]ushort wStreamNum, 
			[In, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pwszName,
			 [In] ushort pwLangIndex, 
			[Out, MarshalAs(UnmanagedType.LPArray)] ushort[] pwIndices,
			[In, Out]ref ulong pwCount);



	    /// <summary>
	    /// Sizing takes two calls: with a null buffer and zero lengths the call fills in the name
	    /// length in characters and the value length in bytes, then a second call with buffers of
	    /// those sizes copies the data; for a string value the byte count includes a two-byte
	    /// terminator that DecodeTag strips.
	    /// </summary>
	    void    GetAttributeByIndexEx
			(
			[In] 	ushort wStreamNum, 	
			[In] 	ushort wIndex, 	
			[Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pwszName,   
			[In, Out]ref ushort pcchNameLen,
			out  WMT_ATTR_DATATYPE pType,	
			out ushort  pwLangIndex,	
			[Out, MarshalAs(UnmanagedType.LPArray)] byte[] pValue,
			[In, Out]ref	uint pcbLength);


		void 	ModifyAttribute(
			[In] 	ushort wStreamNum,	
			[In] 	ushort windex, 	
			[In] 	WMT_ATTR_DATATYPE Type,	
			[In] 	ushort wLangIndex, 	
			[In, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, 
			[In] 	uint dwLength); 

	   
		/// <summary>
		/// pwIndex returns the new attribute's index, which coreWriteTag stores so later writes of
		/// the same name go through ModifyAttribute.
		/// </summary>
		void	AddAttribute(
			[In] 	ushort wStreamNum, 	
			[In, MarshalAs(UnmanagedType.LPWStr)] 	string pszName,	
			[In, Out] 	ref ushort pwIndex, 	
			[In] 	WMT_ATTR_DATATYPE Type,	
			[In] 	ushort wLangIndex, 	
			[In, MarshalAs(UnmanagedType.LPArray)] byte[] pValue, 	
			[In] 	uint dwLength) ; 


	    /// <summary>
	    /// mainClass rebuilds its name-to-index table after every delete instead of keeping indices
	    /// read before it.
	    /// </summary>
	    void 	DeleteAttribute(
			[In] 	ushort wStreamNum, 
			[In] 	ushort wIndex);





	    void AddCodecInfo( 
	        [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszName , 
	        [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszDescription , 
	         [In] WMT_CODEC_INFO_TYPE	pCodecType , 
	         [In] ushort	cbCodecInfo , 
	         [In] [MarshalAs(UnmanagedType.LPArray)] byte[]	pbCodecInfo); 


	}

	//++++++++++++++++++++++++++++++++++++++++++++
	//*****  Interface IWMMetadataEditor2  *******
	//++++++++++++++++++++++++++++++++++++++++++++
	[ComImport,
	Guid("203cffe3-2e18-4fdf-b59d-6e71530534cf"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)] 
		

	public interface IWMMetadataEditor2 
	{
	    /// <summary>
	    /// Open, Close and Flush fill the base editor's slots ahead of OpenEx; a file that cannot
	    /// be opened gives the NS_E_FILE_OPEN_FAILED code that FillTags checks.
	    /// </summary>
	    void  Open([In, MarshalAs(UnmanagedType.LPWStr)] string pwszFilename);

	    void  Close();

	    void  Flush();

	    void  OpenEx(
	        [In, MarshalAs(UnmanagedType.LPWStr)] string pwszFilename,
	        [In] uint dwDesiredAccess,
	        [In] uint dwShareMode);

	}
	#endregion
}
