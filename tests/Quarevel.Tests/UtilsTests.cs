using Xunit;

using Quarevel.Utils;

namespace Quarevel.Tests
{
	/// <summary>
	/// The utilities of src/Quarevel/Utils that no job's test reaches.
	/// </summary>
	public class UtilsTests
	{
		/// <summary>
		/// An EV text of a whole part and a fraction: a negative whole part makes the fraction
		/// negative too.
		/// </summary>
		[Fact]
		public void MixedEvTextKeepsItsSign()
		{
			Assert.Equal(4f / 3, MiscUtils.DetermineValueEV("1 1/3"), 4);
			Assert.Equal(-4f / 3, MiscUtils.DetermineValueEV("-1 1/3"), 4);
		}

		/// <summary>
		/// A block of floats taken with the memory manager off counts floats, as the manager's
		/// blocks do, so its byte size is four times that.
		/// </summary>
		[Fact]
		public void BlockOfFloatsCountsItsFloats()
		{
			PBuffer block = MemoryManager.AllocMem(typeof(float), 100);
			MemoryManager.FreeMem(block);
			Assert.Equal(100, block.Length);
			Assert.Equal(400, block.FullLength);
		}
	}
}
