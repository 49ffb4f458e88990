/*
 * Describes unmanaged memory blocks and hands them out. PBuffer pairs an address with an element
 * count and an element type. MemoryManager.AllocMem and FreeMem either call AllocHGlobal and
 * FreeHGlobal directly or, after Initialize(true), carve consecutive sub-buffers out of one large
 * block reserved when the manager is built. Initialize has to run before the first allocation for
 * its choice to apply, and a block must be freed in the same mode that allocated it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace Quarevel.Utils
{
	public class PBuffer
	{
		public IntPtr Address
		{
			get { return ptr; }
			set { ptr = value; }
		}
		public int Length 
		{
			get { return len; }
			set { len = value; }
		}
		public System.Type ElementType
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Marshal.SizeOf gives the unmanaged size, so an int buffer with Length 10 has a
		/// FullLength of 40 bytes.
		/// </summary>
		public int ElementSize
		{
			get { return Marshal.SizeOf(type); }
		}

		public int FullLength
		{
			get { return Length * ElementSize; }
		}

		public PBuffer(System.Type	type, IntPtr ptr, int len)
		{ 
			this.ptr = ptr;
			this.len = len;
			this.type = type;
		}

		public PBuffer(IntPtr ptr, int len) 
			: this(typeof(byte), ptr, len)
		{}

		/// <summary>
		/// Reads one byte at that byte offset whatever ElementType is, with no check against
		/// Length.
		/// </summary>
		public unsafe byte this[int index]
		{
			get
			{
				byte *arr = (byte *)Address.ToPointer();
				return arr[index];
			}
			set
			{
			}
		}

		private IntPtr	ptr;
		private int		len;
		private Type	type;
	}

	public class MemoryManager
	{
		private static bool	useManager = false;
		private PBuffer		baseBuffer;
		private ArrayList	allocateds;
		private static MemoryManager  instance;

		private static MemoryManager Instance
		{
			get 
			{ 
				if (instance == null)
				{
					Initialize(true);
				}
				return instance; 
			}
		}

		private int NumBuffer
		{
			get { return allocateds.Count;}
		}
		
		private PBuffer LastAllocated
		{
			get { return allocateds[NumBuffer - 1] as PBuffer;}
		}

		public static void Initialize(bool enableManager)
		{
			useManager = enableManager;
			// Each call with true builds a new manager, which reserves another large block;
			// AllocMem and FreeMem then stop using the previous manager and its buffer list.
			if (useManager)
			{
				instance = new MemoryManager();
			}
		}

		private PBuffer GetBiggestHeapByteArray() 
		{
			IntPtr	allocPtr = IntPtr.Zero;
			int		size = Int32.MaxValue;
			int		step = 1024*1024;

			// Steps down by 1 MiB from Int32.MaxValue until an allocation succeeds, frees that
			// block, then keeps one three quarters its size; if that second allocation fails, the
			// search goes on below it. Example: a first success at 1,000 MiB keeps 750 MiB.
			for(; size > 0; size -= step)
			{
				try 
				{
					allocPtr = Marshal.AllocHGlobal(size);
					Marshal.FreeHGlobal(allocPtr);
					size = (int)((size * 3L)/4L);
					allocPtr = Marshal.AllocHGlobal(size);
				}
				catch (Exception )
				{
					continue;
				}
				break;
			}

			MiscUtils.TraceMsg("*** MAX allocatable size={0:#,0}", size);
			return new PBuffer(typeof (byte), allocPtr, size);
		}
		

		public MemoryManager()
		{
			baseBuffer = GetBiggestHeapByteArray();
			allocateds = new ArrayList();
			// This zero-length marker at the block start gives the first Allocate its start
			// address; Free begins at index 1, so the marker is never removed.
			allocateds.Add(new PBuffer(baseBuffer.Address, 0));
		}

		public PBuffer Allocate(Type type, int toAlloc)
		{
			// Each new buffer starts where the last listed one ends, so freeing any buffer but the
			// last leaves a gap that is not reused. Example: in a 100-byte block,
			// Allocate(typeof(int), 10) takes bytes 0 to 39, and a following 70-byte request would
			// end at 110 and throws.
			long		allocEnd = LastAllocated.Address.ToInt64() + 
								   LastAllocated.Length * LastAllocated.ElementSize;
			IntPtr		allocPtr = new IntPtr(allocEnd);

			int			bytesToAlloc = toAlloc * Marshal.SizeOf(type);
			long		end = allocEnd + bytesToAlloc; 

			if (end > (baseBuffer.Address.ToInt64() + baseBuffer.Length))
				throw new OutOfMemoryException(String.Format("Internal Memory manager couldn't find block big enough " +
											   "to allocate {0} ({1}x{2}) bytes.",
											    bytesToAlloc, toAlloc, Marshal.SizeOf(type)));
			PBuffer		buffer = new PBuffer(type, allocPtr, toAlloc);
			allocateds.Add(buffer);
			
			MiscUtils.TraceMsg("*** ALLOCATED block of {0:#,0} {1}({2}) at {3}", 
				toAlloc, buffer.ElementType.ToString(), buffer.FullLength, allocPtr.ToInt64());

			return buffer;
		}
		public PBuffer Allocate(int toAlloc)
		{
			return Allocate(typeof (byte), toAlloc);
		}

		public void Free(IntPtr ptr2Free)
		{
			// Searches linearly by address; an address that Allocate did not hand out throws a
			// SystemException.
			for (int i = 1; i < allocateds.Count; i++)
			{
				PBuffer	buf;

				buf = (PBuffer)allocateds[i];
				if (buf.Address == ptr2Free)
				{
					allocateds.RemoveAt(i);
					MiscUtils.TraceMsg("*** FRED block of {0:#,0} at {1}", buf.Length, buf.Address.ToInt64());
					return;
				}
			}
			throw new SystemException("Couldn't free block");
		}
		public void Free(PBuffer buffer2Free)
		{
			Free(buffer2Free.Address);
		}

		/*------------------------------------------------------------*/
		public static PBuffer AllocMem(Type type, int toAlloc)
		{
			if (useManager)
				return Instance.Allocate(type, toAlloc);
			else
			{
				// As in the managed branch, the buffer's Length is the element count.
				int length = Marshal.SizeOf(type) * toAlloc;
				return new PBuffer(type, Marshal.AllocHGlobal(length), toAlloc);
			}
		}

		public static PBuffer AllocMem(int toAlloc)
		{

			if (useManager)
				return Instance.Allocate(toAlloc);
			else
				return new PBuffer(Marshal.AllocHGlobal(toAlloc), toAlloc);
		}

		public static void FreeMem(IntPtr ptr2Free)
		{
			if (useManager)
				Instance.Free(ptr2Free);
			else
				Marshal.FreeHGlobal(ptr2Free);
		}

		public static void FreeMem(PBuffer buffer2Free)
		{
			if (useManager)
				Instance.Free(buffer2Free);
			else
				FreeMem(buffer2Free.Address);
		}
	}
} // namespace Quarevel.Utils

//EOF
