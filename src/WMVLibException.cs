using System;

namespace WMVLibrary
{
	/// <summary>Common error codes returned by the windows media library</summary>
	public enum ComError : int
	{
		//! Attribute Not found
		ASF_E_NOTFOUND		= unchecked((int)0xC00D07F0),

		//! The file could not be opened.
		NS_E_FILE_OPEN_FAILED = unchecked((int) 0xC00D001D),

		/// <summary>
		/// Values are HRESULTs; unchecked is needed because they exceed int.MaxValue as unsigned
		/// literals.
		/// </summary>
		NS_E_ATTRIBUTE_READ_ONLY	 = unchecked((int)0xC00D0BD6),

		NS_E_INVALID_REQUEST	= unchecked((int)0xC00D002B)
	}

	/// <summary>Exception class that wraps common windows media library exceptions</summary>
	public class WMVLibException : System.ApplicationException
	{
		/// <summary>
		/// Raised for every failure in the library, carrying the system or custom message only.
		/// </summary>
		public WMVLibException(string message) : base(message) 
		{
		}
	}
}
