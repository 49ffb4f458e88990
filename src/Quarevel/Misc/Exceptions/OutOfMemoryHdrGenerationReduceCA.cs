/*
 * Out-of-memory processing error for HDR generation with chromatic aberration reduction. It fixes
 * the code to OutOfMemory and gives fixed advice to regenerate without the option and apply it
 * afterwards from Utilities.
 */
namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for OutOfMemoryHdrGenerationReduceCA.
	/// </summary>
	public class OutOfMemoryHdrGenerationReduceCA : ProcessException
	{
		public OutOfMemoryHdrGenerationReduceCA() : base((int)EReturnCode.OutOfMemory)
		{
		}
		public override string Message 
		{
			get {return "Not enough memory to reduce chromatic aberrations, please try generating the HDR image again with the Reduce Chromatic Aberrations option turned off.\r\n Once the HDR image has been generated, please go to the \"Utilities\" menu and choose the  \"Reduce Chromatic Aberrations\" option.";}
		}
	}
}
