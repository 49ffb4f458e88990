namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for UnknownFileTypeException.
	/// </summary>
	public class UknownFileTypeException : QuarevelException
	{
		/// <summary>
		/// Keeps the base Message, so GetFullErrorMessage returns this text without the file name.
		/// </summary>
		public UknownFileTypeException(string message):base(message)
		{
		}
	}
}
