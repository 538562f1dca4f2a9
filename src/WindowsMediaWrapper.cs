/*
 * Exposes WMCreateEditor from WMVCore.dll as a static call; because PreserveSig is false, a
 * failing HRESULT becomes a COMException, which FillTags catches and rewraps.
 */
using System.Runtime.InteropServices;

namespace WMVLibrary
{
	///<summary>Class that wraps Microsoft Windows Media Library</summary>
	public class WindowsMediaWrapper
	{   
		#region WMVCore methods
			
		[ DllImport("WMVCore.dll", 
			 EntryPoint="WMCreateEditor",
			 ExactSpelling=true,
			 SetLastError=true,
			 PreserveSig=false,
			 CharSet=CharSet.Unicode)]
		public static extern void CreateEditor([MarshalAs(UnmanagedType.Interface)] 
			out IWMMetadataEditor2 ppEditor);

		#endregion

	
		#region private members

		private WindowsMediaWrapper(){}

		#endregion

	}
}
