/*
 * Image-open failure that records an integer return code and the processing stage it came from. It
 * always passes the Reading reason to its base, and for that reason the base Message yields an
 * empty string.
 */
namespace Quarevel.Misc.Exceptions
{
	public class CantOpenHdrException : CantOpenImageException
	{
		public override string Message {
			get 
			{
				return base.Message;
			}
		}
		
		public enum ExceptionLocation  {Decoding, MinMax, Histogram, Matrix, Rendering};

		private int returnCode;
		private ExceptionLocation location;
		
		public ExceptionLocation Location {get {return location;}}
		public int ReturnCode {get {return returnCode;}}

		public CantOpenHdrException(int returnCode, ExceptionLocation location) : base(CantOpenImageException.ELoadingImageError.Reading)
		{
			this.location = location;
			this.returnCode = returnCode;
		}
	}
}
