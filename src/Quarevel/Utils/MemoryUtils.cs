using System;
using System.Runtime.InteropServices;

namespace Quarevel.Utils
{		
	/// <summary>
	/// Helper utilities for memory management
	/// </summary>
	public class MemoryUtils
	{
		/// <summary>
		/// Always returns null, so GetBiggestAllocatableSizeManaged always reports -1.
		/// </summary>
		public static byte[] GetBiggestManagedByteArray()
		{
			return null;
		}

		/// <summary>
		/// Gets the biggest allocatable array size
		/// </summary>
		/// <returns>Size</returns>
		public static int GetBiggestAllocatableSizeManaged()
		{
			byte[]	arr = GetBiggestManagedByteArray();
			if (arr == null)
				return -1;

			int	arrlen = arr.Length;
			int	generation = GC.GetGeneration(arr);
			arr = null;
			// Collects only the generation that held the probe array and waits for finalizers, so
			// the memory is given back before the size is returned.
			GC.Collect(generation);
			GC.WaitForPendingFinalizers();
			return  arrlen;
		}

		/// <summary>
		/// Always returns IntPtr.Zero and leaves ptrSize unchanged, so
		/// GetBiggestAllocatableSizeOnHeap returns 0.
		/// </summary>
		public static IntPtr GetBiggestHeapByteArray(ref int ptrSize) 
		{
			return IntPtr.Zero;
		}

		/// <summary>
		/// Gets the biggest allocatable array size
		/// </summary>
		/// <returns>Size</returns>
		public static int GetBiggestAllocatableSizeOnHeap()
		{
			int	arrlen = 0;
			IntPtr	ptr = GetBiggestHeapByteArray(ref arrlen);
			if (ptr != IntPtr.Zero)
				Marshal.FreeHGlobal(ptr);
			return arrlen;
		}

	}
}

//EOF 
