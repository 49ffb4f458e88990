/*
 * Wraps native image routines for HDR, raw, JPEG, TIFF and PSD reading, HDR merging, alignment,
 * tone-mapping settings, file writing and image edits. Most methods follow the same pattern: size
 * a managed output array from the dimensions, pin every array with fixed, call InteropPM, then
 * turn a negative code into an exception or return the code unchecked. Methods taking a byte[]
 * usually pin it and forward to a pointer or IntPtr overload, while IntPtr overloads hand
 * unmanaged buffers straight to native code. The HDR helpers chain: GetHdrPixelDimensions fills
 * the pixDim that GetHdrHistogram and GetInfoHdrHisto consume. The only shared state is the
 * four-slot table that lets raw files be read from several threads at once.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

using Quarevel.Utils;

namespace AldeFen
{
	/// <summary>
	/// Every member is static, and methodsUsed is the only field, so calls share no other state.
	/// Each pointer handed to native code is valid only inside its fixed block. A null array throws
	/// NullReferenceException at the pin, and an empty one throws IndexOutOfRangeException.
	/// </summary>
	public class InteropWrapper
	{
		/// <summary>
		/// The caller owns pBuffer and must keep it valid for the whole call, because nothing here
		/// pins it. pixDim is the three-float output of GetHdrPixelDimensions for the same image.
		/// </summary>
		public static unsafe int[] GetHdrHistogram (int w, int h, byte* pBuffer, float[] pixDim)
		{
			// Histogram of 32 * 16 + 1 = 513 bins, which the native call fills. The array length
			// must match what the native side writes.
			int[] histoHDR = new int[32 * 16+1];

			// Pinning element 0 throws on an empty array, so pixDim must hold at least one value.
			// GetHdrPixelDimensions gives it three.
			fixed (float* pixDimPtr = & pixDim [0])
			fixed (int* histoHDRPtr = & histoHDR [0])
			{
				// The native side reads the image and pixDim and writes the bins straight into
				// histoHDR through histoHDRPtr.
				int result = InteropPM.GetHdrHistogram (w, h, pBuffer, pixDimPtr, histoHDRPtr);

				// Zero and positive results count as success. A negative code is passed into the
				// exception, tagged with the Histogram location.
				if (result < 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Histogram);
			}

			// The array is returned after the pins are released, and the bins written by the
			// native call remain in it.
			return histoHDR;
		}

		/// <summary>
		/// Pins the managed image and forwards to the pointer overload, so the same histogram size
		/// and error handling apply.
		/// </summary>
		public static unsafe int[] GetHdrHistogram (int w, int h, byte[] bufImage, float[] pixDim)
		{
			fixed (byte* pImage = & bufImage [0])
			{
				// Returning from inside the fixed block keeps bufImage pinned until the pointer
				// overload has finished.
				return GetHdrHistogram (w, h, pImage, pixDim);
			}
		}

		/// <summary>
		/// Reduces a histogram from GetHdrHistogram and the matching pixDim to 11 summary floats. A
		/// failure is tagged with the Histogram location, the same as the histogram call, so the
		/// location alone does not say which step failed.
		/// </summary>
		public static unsafe float[] GetInfoHdrHisto (float[] pixDim,
													  int bps,
													  int[] histoHDR)
		{
			// Receives 11 floats from the native call.
			float[] infoHdrHisto = new float [11];

			// All three arrays stay pinned together: the native side reads histoHDR and pixDim and
			// writes infoHdrHisto through pOut.
			fixed (int* histoHDRPtr = & histoHDR [0])
			fixed (float* pixDimPtr = & pixDim [0])
			fixed (float *pOut = & infoHdrHisto [0])
			{
				// bps is passed by value.
				int result = InteropPM.GetInfoHdrHisto (pixDimPtr,
														bps,
														histoHDRPtr,
														pOut);

				// Only a negative code throws. Zero or positive leaves infoHdrHisto as filled.
				if (result < 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Histogram);
			}

			return infoHdrHisto;
		}

		/// <summary>
		/// Allocates the four-byte-per-pixel buffer, reads the radiance file into it and returns
		/// it. The same buffer and infoHDR are reused if the fallback reader runs.
		/// </summary>
		public static unsafe byte[] GetHdrImage (string fileName, int w, int h, int fileSize)
		{
			// Four bytes per pixel, for example 100 x 50 gives 20000 bytes. w * h * 4 is int
			// arithmetic and overflows for very large images.
			byte[] bufImage = new byte [w*h*4];
			// The native reader takes width, height and file size as one int array, in that order.
			int[] infoHDR = new int[] {w, h, fileSize};
			// Declared outside the fixed block because the fallback below may overwrite it.
			int result;

			// Both pins span both reader attempts, so the fallback writes into the same pinned
			// buffer.
			fixed (byte* pImage = & bufImage [0])
			fixed (int* pInfoHDR = & infoHDR [0])
			{
				result = InteropPM.ReadRadianceFileWithLoadingInMem (fileName, pInfoHDR, pImage);
				// -4 from the in-memory reader makes the loader fall back to reading from disk
				// into the same buffer. Only a failure of that second attempt, or any other
				// negative code, is thrown.
				if (result == (int) EReturnCode.OutOfMemory)
					result = InteropPM.ReadRadianceFileFromDisk (fileName, pInfoHDR, pImage);
				// This check covers the first result when no fallback ran, or the fallback result
				// when it did.
				if (result < 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Decoding);
			}

			// On success the buffer is owned by the caller. Nothing here keeps a reference to it.
			return bufImage;
		}

		/// <summary>
		/// Fills three floats from the pixels at pBuffer through GetHdrMinMax. The caller must keep
		/// pBuffer valid during the call.
		/// </summary>
		public static unsafe float[] GetHdrPixelDimensions (int w, int h, byte* pBuffer)
		{
			// Exactly three entries are allocated for GetHdrMinMax to write into. The histogram
			// methods pass on the same array.
			float[] pixDim = new float [3];

			fixed (float* pixDimPtr = & pixDim [0])
			{
				// A negative code throws with the MinMax location. Any other result returns pixDim
				// as written.
				int result = InteropPM.GetHdrMinMax (w, h, pBuffer, pixDimPtr);

				if (result < 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.MinMax);
			}

			return pixDim;
		}

		/// <summary>
		/// Pins the managed image and forwards, so the error handling matches the pointer overload.
		/// </summary>
		public static unsafe float[] GetHdrPixelDimensions (int w, int h, byte[] bufImage)
		{
			fixed (byte* pImage = &bufImage[0])
			{
				return GetHdrPixelDimensions (w, h, pImage);
			}
		}

		/// <summary>
		/// Unlike GetHdrImage, the caller supplies and sizes bufImage, and the native reader fills
		/// it together with the three pixDim floats. A failure is tagged MinMax rather than
		/// Decoding.
		/// </summary>
		public static unsafe float[] GetExrPixelDimensionsAndBuffer (string fileName, byte[] bufImage)
		{
			float[] pixDim = new float [3];

			// Both pins are held across the read, so the pixels and the dimension floats are
			// written in one native call.
			fixed (byte* pImage = & bufImage[0])
			fixed (float* pInfos = & pixDim [0])
			{
				// The file name is passed as a managed string, and the marshalling declared on
				// InteropPM decides its encoding.
				int result = InteropPM.ReadExrFile (fileName, pInfos, pImage);
				if (result < 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.MinMax);
			}

			return pixDim;
		}

		/// <summary>
		/// Reads a 32-bit PSD into a new four-byte-per-pixel buffer sized from infoBuffer[0] and
		/// infoBuffer[1]. infoBuffer must hold at least two ints. Other entries of it are not read.
		/// </summary>
		public static unsafe byte[] ReadPsd32File (string fileName,
													int[] infoBuffer,
													int bps,
													int dataOffset)
		{
			// Layout passed to the native reader: width, height, bps, 3, three zeros, then
			// dataOffset. Width and height are taken from infoBuffer[0] and infoBuffer[1].
			int[] psdInfos = {infoBuffer[0], infoBuffer[1], bps, 3, 0, 0, 0, dataOffset};
			// Taken from psdInfos, which holds the same values as infoBuffer[0] and infoBuffer[1].
			int w = psdInfos[0];
			int h = psdInfos[1];
			// For example, 200 x 100 gives 80000 bytes. A width or height of 0 gives an empty
			// array, and the pin below then throws.
			byte[] imgBuf = new byte [w*h*4];
			int retCode;

			fixed (byte* imgBufPtr = & imgBuf [0])
			fixed (int* psdInfosPtr = & psdInfos [0])
			{
				// The native side reads the header fields through psdInfosPtr and writes the
				// pixels through imgBufPtr.
				retCode = InteropPM.Psd2Rgbe (fileName, psdInfosPtr, imgBufPtr);
				// A negative code throws with the Decoding location. Any other value returns the
				// filled buffer.
				if (retCode < 0)
					throw new CantOpenHdrException (retCode, CantOpenHdrException.ExceptionLocation.Decoding);
			}

			return imgBuf;
		}

		/// <summary>
		/// Reads a floating-point TIFF of the given size into a four-byte-per-pixel buffer. The
		/// caller must already know the size, since nothing here reads it from the file.
		/// </summary>
		public static unsafe byte[] ReadTif32File (	string fileName,
													int wImage,
													int hImage)
		{
			int retCode;

			// pixDim is only scratch output for the native call and is not returned.
			float[] pixDim = new float [3];
			// Same sizing rule as the other HDR readers: 4 bytes per pixel, for example 640 x 480
			// gives 1228800 bytes.
			byte[] imgBuf = new byte [wImage*hImage*4];

			fixed (byte* imgBufPtr = & imgBuf [0])
			fixed (float* pixDimPtr = & pixDim [0])
			{
				// The native side writes both the pixels and three floats into pixDim. Only the
				// pixels are returned.
				retCode = InteropPM.FloatingPointTiff2Rgbe (fileName, wImage, hImage, pixDimPtr, imgBufPtr);
				// A negative code throws with the Decoding location.
				if (retCode < 0)
					throw new CantOpenHdrException (retCode, CantOpenHdrException.ExceptionLocation.Decoding);
			}

			return imgBuf;
		}
		
		#region RawConvert

		// Managing RawConvert separatedly, as it needs to run
		// from multiple threads.

		// We have a small number of copies of the native reader.
		static bool[] methodsUsed = new bool [4];

		/// <summary>
		/// Hands out one of the four reader slots by marking the first free entry under the lock.
		/// It throws when all four are taken, so a fifth caller fails at once instead of waiting.
		/// </summary>
		private static int GetFreeMethodIndex ()
		{
			// The static array itself serves as the lock object. ReleaseMethodIndex locks the same
			// object, so taking a slot and freeing one cannot interleave.
			lock (methodsUsed)
			{
				// The scan starts at 0, so the lowest free slot wins. For example, with slots 0
				// and 2 busy, the caller gets 1.
				for (int i = 0; i < methodsUsed.Length; ++i)
				{
					if (!methodsUsed[i])
					{
						// The slot is marked before the lock is released, so two threads cannot
						// receive the same index.
						methodsUsed[i] = true;
						return i;
					}
				}

				//  Should never go here, unless all copies are in use.
				throw new UnauthorizedAccessException ("Couldn't find free method to call in QuarevelLib2.");
			}
		}

		/// <summary>
		/// Clears the slot so the next caller of GetFreeMethodIndex can take it again. Only the
		/// thread that received the index should release it.
		/// </summary>
		private static void ReleaseMethodIndex (int index)
		{
			// Nothing checks whether the slot was taken. Passing an index outside 0 to 3 throws
			// IndexOutOfRangeException.
			lock (methodsUsed)
				methodsUsed[index] = false;
		}

		/// <summary>
		/// Converts a raw file straight into the caller's buffer at pImage, row stride rowOut,
		/// without taking a slot from methodsUsed. The caller must keep pImage valid and large
		/// enough. The native return code is returned when it is not negative.
		/// </summary>
		public static unsafe int RawConvert (string fileName,
											   int conversionType,
											   int outColorSpace,
											   int whiteBalance,
											   int[] infos,
											   int rowOut,
											   bool isBgr,
											   byte* pImage)
		{
			// Starts at 0 so the trace in the finally block has a defined value even if
			// raw_convert itself throws before assigning.
			int retCode = 0;

			// infos is pinned for the whole try and finally, so the native side can read it and
			// possibly write it during conversion.
			fixed (int* infosPtr = & infos [0])
			{
				try
				{
					// isBgr is passed as 1 or 0 because the native signature takes an int.
					retCode = InteropPM.raw_convert (fileName,
													 conversionType,
													 outColorSpace,
													 whiteBalance,
													 infosPtr,
													 rowOut,
													 isBgr ? 1 : 0,
													 pImage);

					// -4 is mapped to OutOfMemoryException. Other negative codes become
					// CantOpenHdrException.
					if (retCode == (int) EReturnCode.OutOfMemory)
						throw new System.OutOfMemoryException ();

					// The OutOfMemory code is negative, so it must be tested first. Otherwise it
					// would be reported as CantOpenHdrException instead.
					if (retCode < 0)
						throw new CantOpenHdrException (retCode, CantOpenHdrException.ExceptionLocation.Decoding);
				}
				finally
				{
					// The return code is traced even when the call throws.
					MiscUtils.TraceMsg ("Out of RawConvert retCode={0}", retCode);
				}
			}

			// A zero or positive code from raw_convert is passed back to the caller.
			return retCode;
		}


		//  Reads Raw file to memory buffer; up to 4 copies of the native reader
		// can run at the same time from separate threads.
		public static unsafe void ReadRawFile (	string fileName,
												int conversionType,
												int outColorSpace,
												int whiteBalance,
												int[] infos,
												byte* pImage)
		{
			// Decodes a raw file into the caller's buffer at pImage, using one of four separate
			// native entry points so that up to four threads can decode at once. A fifth
			// concurrent caller gets UnauthorizedAccessException from GetFreeMethodIndex and no
			// read happens.
			fixed (int* infosPtr = & infos [0])
			{
				// The slot is taken before the try, so the finally below releases only a slot that
				// was actually claimed. A native error or an exception still frees the slot.
				int methodIndex = GetFreeMethodIndex ();

				try
				{
					// Set inside the try so the switch can assign it, and tested after the switch.
					int retCode = 0;

					// Each index maps to its own native entry point, so parallel readers never
					// share one. The four cases must match the length of methodsUsed; an index
					// with no case would leave retCode at 0 and report success without reading.
					switch (methodIndex)
					{
						// Slot 0 goes to the first native copy. Each case passes the same
						// arguments and differs only in the entry point it calls.
						case 0:
							retCode = InteropPM.ReadRawFile0 (fileName,
							                                 conversionType,
											                 outColorSpace,
											                 whiteBalance,
											                 infosPtr,
											                 pImage);
							break;
						case 1:
							// Slot 1 uses the second native copy.
							retCode = InteropPM.ReadRawFile1 (fileName,
							                                 conversionType,
											                 outColorSpace,
											                 whiteBalance,
											                 infosPtr,
											                 pImage);
							break;
						case 2:
							// Slot 2 uses the third native copy.
							retCode = InteropPM.ReadRawFile2 (fileName,
							                                 conversionType,
											                 outColorSpace,
											                 whiteBalance,
											                 infosPtr,
											                 pImage);
							break;
						case 3:
							// Slot 3 uses the fourth native copy.
							retCode = InteropPM.ReadRawFile3 (fileName,
							                                 conversionType,
											                 outColorSpace,
											                 whiteBalance,
											                 infosPtr,
											                 pImage);
							break;
					}

					// As in RawConvert, the OutOfMemory code is tested before the general negative
					// check so it keeps its own exception type.
					if (retCode == (int) EReturnCode.OutOfMemory)
						throw new System.OutOfMemoryException ();

					if (retCode < 0)
						throw new CantOpenHdrException (retCode, CantOpenHdrException.ExceptionLocation.Decoding);
				}
				finally
				{
					// Runs on success, on a native error and on the exceptions thrown above, so a
					// failed read never leaves its slot marked busy.
					ReleaseMethodIndex (methodIndex);
				}
			}
		}

		/// <summary>
		/// Allocates a 16-bit, three-sample buffer from infos and reads the raw file into it
		/// through the single InteropPM.ReadRawFile entry, not the four pooled ones. For example,
		/// if CalcRowStride returns 300 for a width of 100 and infos[1] is 50, the buffer is 300 *
		/// 50 * 2 = 30000 bytes.
		/// </summary>
		public static unsafe byte[] ReadRawFile (	string fileName,
		                                           	int conversionType,
											        int outColorSpace,
											        int whiteBalance,
											        int[] infos)
		{
			// The buffer holds 3 samples per pixel at 2 bytes each. The stride comes from infos[0]
			// as the width, and the row count from infos[1] as the height.
			int dstStride = QuarevelLib.CalcRowStride (infos [0], 3);
			// Two bytes per sample, matching the 16-bit output the sizing above assumes.
			int nBytes = 2;
			byte[] bufImage = new byte [dstStride * infos [1] * nBytes];

			// infos stays pinned across the call along with the output buffer, so the native
			// reader can read its fields during the decode.
			fixed (int* infosPtr = & infos [0])
			fixed (byte* imageBuffer = & bufImage [0])
			{
				int retCode = InteropPM.ReadRawFile (fileName,
												     conversionType,
												     outColorSpace,
												     whiteBalance,
												     infosPtr,
												     imageBuffer);

				// Tested before the general negative check, as in the pooled reader, so the
				// OutOfMemory code keeps its own exception type.
				if (retCode == (int) EReturnCode.OutOfMemory)
					throw new System.OutOfMemoryException ();

				// Any other negative code throws CantOpenHdrException with the Decoding location.
				if (retCode < 0)
					throw new CantOpenHdrException (retCode, CantOpenHdrException.ExceptionLocation.Decoding);
			}

			return bufImage;
		}
		
		/// <summary>
		/// Convenience overload that fixes the conversion type and colour space and otherwise
		/// behaves like the full overload, including its sizing from infos.
		/// </summary>
		public static byte[] ReadRawFile (	string fileName,
											int whiteBalance,
											int[] infos)
		{
			// Uses conversion type 0 and output colour space 1.
			return ReadRawFile (fileName, 0, (int) EColorProfile.AdobeRgb, whiteBalance, infos);
		}
		#endregion
		
		/// <summary>
		/// Passes the image count and the pinned exif array to native code. Any result is ignored,
		/// so the caller sees only what the native side wrote into exifArray.
		/// </summary>
		public static unsafe void GetEV (int nbImages, float[] exifArray)
		{
			fixed (float* exifPointer = & exifArray [0])
			{
				InteropPM.GetEV (nbImages, exifPointer);
			}
		}

		/// <summary>
		/// Pins both arrays and passes isThumbnail as 1 or 0. No return value is read, so results
		/// come back only through the arrays.
		/// </summary>
		public static unsafe void GuessEV (bool isThumbnail,
										   int nbImages,
										   float evSpacing,
										   int[] averageBuffer,
										   float[] exifArray)
		{
			fixed (int* averageBufferPointer = & averageBuffer [0])
			fixed (float* exifArrayPointer = & exifArray [0])
			{
				InteropPM.GuessEV (isThumbnail ? 1 : 0,
								  nbImages,
								  evSpacing,
								  averageBufferPointer,
								  exifArrayPointer);
			}
		}

		/// <summary>
		/// Pointer overload that every other GenerateHdr overload taking a byte[] image array
		/// reaches. It writes the merged HDR through pHdr, which the caller must keep valid.
		/// </summary>
		public static unsafe int GenerateHdr (int isBatch,
											  int nbImages,
											  int width,
											  int height,
											  int spp,
											  int bps,
											  int curveType,
											  float[] curve,
											  float expFactor,
											  float[] deltaT,
											  byte [] imagesBuffer,
											  float[] pixDim,
											  byte* pHdr)
		{
			// Set to 0 first and overwritten by the native call before it is tested.
			int result = 0;

			// Four managed arrays are pinned for the whole merge. The output pointer pHdr is
			// already fixed by the caller.
			fixed (byte* imagesBufferPointer = & imagesBuffer [0])
			fixed (float* curvePointer = & curve [0])
			fixed (float* deltaTPointer = & deltaT [0])
			fixed (float* pixDimPointer = & pixDim [0])
			{
				result = InteropPM.GenerateHdr (isBatch,
												nbImages,
												width,
												height,
												spp,
												bps,
												curveType,
												curvePointer,
												expFactor,
												deltaTPointer,
												imagesBufferPointer,
												pixDimPointer,
												pHdr);

				// Unlike the readers, a result of 0 also counts as failure here. Only a positive
				// result is returned.
				if (result <= 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Rendering);
			}

			// A positive result is returned as the native side gave it.
			return result;
		}

		/// <summary>
		/// Same as the byte[] overload except that imagesBuffer is an unmanaged block passed as is,
		/// so only the three float arrays are pinned here.
		/// </summary>
		public static unsafe int GenerateHdr (int isBatch,
											  int nbImages,
											  int width,
											  int height,
											  int spp,
											  int bps,
											  int curveType,
											  float[] curve,
											  float expFactor,
											  float[] deltaT,
											  IntPtr imagesBuffer,
											  float[] pixDim,
											  byte* pHdr)
		{
			int result = 0;

			fixed (float* curvePointer = & curve [0])
			fixed (float* deltaTPointer = & deltaT [0])
			fixed (float* pixDimPointer = & pixDim [0])
			{
				result = InteropPM.GenerateHdr (isBatch,
				                    			nbImages,
				                    			width,
				                    			height,
				                    			spp,
				                    			bps,
				                    			curveType,
				                    			curvePointer,
				                    			expFactor,
				                    			deltaTPointer,
				                    			imagesBuffer,
				                    			pixDimPointer,
				                    			pHdr);

				// Same rule as the managed overload: zero or a negative result throws with the
				// Rendering location.
				if (result <= 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Rendering);
			}

			return result;
		}

		/// <summary>
		/// Pins the caller's output array and forwards to the pointer overload that takes a managed
		/// imagesBuffer. hdrBuff must be large enough for whatever the native merge writes.
		/// </summary>
		public static unsafe int GenerateHdr (	int isBatch,
											  	int nbImages,
											  	int width,
											  	int height,
											  	int spp,
											  	int bps,
											  	int curveType,
											  	float[] curve,
											  	float expFactor,
											  	float[] deltaT,
											  	byte [] imagesBuffer,
											  	float[] pixDim,
											  	byte[] hdrBuff)
		{
			// hdrBuff is the output; it is pinned and passed as the destination pointer.
			// imagesBuffer is pinned by the overload being called.
			fixed (byte* hdrBufferPointer = & hdrBuff [0])
			{
				// Returns the positive result from the inner overload. Any failure has already
				// thrown there.
				return GenerateHdr (isBatch,
									nbImages,
									width,
									height,
									spp,
									bps,
									curveType,
									curve,
									expFactor,
									deltaT,
									imagesBuffer,
									pixDim,
									hdrBufferPointer);
			}
		}

		/// <summary>
		/// Pins the output and forwards to the pointer overload that takes an unmanaged
		/// imagesBuffer.
		/// </summary>
		public static unsafe int GenerateHdr (	int isBatch,
											  	int nbImages,
											  	int width,
											  	int height,
											  	int spp,
											  	int bps,
											  	int curveType,
											  	float[] curve,
											  	float expFactor,
											  	float[] deltaT,
											  	IntPtr imagesBuffer,
											  	float[] pixDim,
											  	byte[] hdrBuff)
		{
			fixed (byte* hdrBufferPointer = & hdrBuff [0])
			{
				return GenerateHdr (isBatch,
									nbImages,
									width,
									height,
									spp,
									bps,
									curveType,
									curve,
									expFactor,
									deltaT,
									imagesBuffer,
									pixDim,
									hdrBufferPointer);
			}
		}

		/// <summary>
		/// Allocates the output itself and returns it instead of a result code. For example, 1000 x
		/// 500 gives a 2000000-byte buffer.
		/// </summary>
		public static unsafe byte[] GenerateHdr (int isBatch,
												  int nbImages,
												  int width,
												  int height,
												  int spp,
												  int bps,
												  int curveType,
												  float[] curve,
												  float expFactor,
												  float[] deltaT,
												  byte [] imagesBuffer,
												  float[] pixDim)
		{
			// The result buffer is four bytes per pixel. The count of the generator is discarded
			// because failures throw.
			byte[] bufImage = new byte [width*height*4];

			fixed (byte* hdrBufferPointer = & bufImage [0])
			{
				// The inner call throws on zero or a negative result, so reaching the return means
				// the merge succeeded.
				GenerateHdr (isBatch,
						nbImages,
						width,
						height,
						spp,
						bps,
						curveType,
						curve,
						expFactor,
						deltaT,
						imagesBuffer,
						pixDim,
						hdrBufferPointer);
			}

			return bufImage;
		}

		/// <summary>
		/// Works like GenerateHdr, with an extra selectionType passed to the ghosted native merge.
		/// The caller supplies and sizes hdrBuff.
		/// </summary>
		public static unsafe int GenerateHdrGhosted (int isBatch,
													  int selectionType,
													  int nbImages,
													  int width,
													  int height,
													  int spp,
													  int bps,
													  int curveType,
													  float[] curve,
													  float expFactor,
													  float[] deltaT,
													  byte[] imagesBuffer,
													  float[] pixDim,
													  byte[] hdrBuff)
		{
			int result = 0;

			// Five arrays are pinned here, including the output, because no pointer overload sits
			// beneath this one.
			fixed (byte* imagesBufferPointer = & imagesBuffer [0])
			fixed (byte* hdrBufferPointer = & hdrBuff [0])
			fixed (float* curvePointer = & curve [0])
			fixed (float* deltaTPointer = & deltaT [0])
			fixed (float* pixDimPointer = & pixDim [0])
			{
				// selectionType is passed by value in the second position of the native call.
				result = InteropPM.GenerateHdrGhosted (isBatch,
													selectionType,
													nbImages,
													width,
													height,
													spp,
													bps,
													curveType,
													curvePointer,
													expFactor,
													deltaTPointer,
													imagesBufferPointer,
													pixDimPointer,
													hdrBufferPointer);

				// As in GenerateHdr, zero is treated as failure.
				if (result <= 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Rendering);
			}

			// A positive native result is returned unchanged.
			return result;
		}

		/// <summary>
		/// Unmanaged-source variant: imagesBuffer is passed as an IntPtr, and only the output and
		/// the float arrays are pinned.
		/// </summary>
		public static unsafe int GenerateHdrGhosted (	int isBatch,
													  	int selectionType,
													  	int nbImages,
													  	int width,
													  	int height,
													  	int spp,
													  	int bps,
													  	int curveType,
													  	float[] curve,
													  	float expFactor,
													  	float[] deltaT,
													  	IntPtr imagesBuffer,
													  	float[] pixDim,
													  	byte[] hdrBuff)
		{
			int result = 0;

			fixed (byte* hdrBufferPointer = & hdrBuff [0])
			fixed (float* curvePointer = & curve [0])
			fixed (float* deltaTPointer = & deltaT [0])
			fixed (float* pixDimPointer = & pixDim [0])
			{
				result = InteropPM.GenerateHdrGhosted (isBatch,
													selectionType,
													nbImages,
													width,
													height,
													spp,
													bps,
													curveType,
													curvePointer,
													expFactor,
													deltaTPointer,
													imagesBuffer,
													pixDimPointer,
													hdrBufferPointer);

				// Zero or a negative result throws with the Rendering location, as in the managed
				// overload.
				if (result <= 0)
					throw new CantOpenHdrException (result, CantOpenHdrException.ExceptionLocation.Rendering);
			}

			return result;
		}

		/// <summary>
		/// Pins the source image and the managed destination and passes both, with imageIndex and
		/// imagesSize, to the native loader. Its result is returned unchecked.
		/// </summary>
		public static unsafe int LoadImagesBufferFlat (	int imageIndex,
														int imagesSize,
														byte[] sourceImage,
														byte[] imagesBuffer)
		{
			fixed (byte* sourceImagePtr = &sourceImage[0])
			fixed (byte* imagesBufferPtr = &imagesBuffer[0])
			{
				return InteropPM.LoadImagesBufferFlat (imageIndex,
														imagesSize,
														sourceImagePtr,
														imagesBufferPtr);
			}
		}

		/// <summary>
		/// Same as the managed overload, but the destination is an unmanaged block, so only
		/// sourceImage is pinned.
		/// </summary>
		public static unsafe int LoadImagesBufferFlat (	int imageIndex,
														int imagesSize,
														byte[] sourceImage,
														IntPtr imagesBuffer)
		{
			fixed (byte* sourceImagePtr = &sourceImage[0])
			{
				return InteropPM.LoadImagesBufferFlat (imageIndex,
														imagesSize,
														sourceImagePtr,
														imagesBuffer);
			}
		}

		/// <summary>
		/// Passes the layout of one source image (size, stride, samples, bits) and its index to the
		/// native loader. The result is returned unchecked.
		/// </summary>
		public static unsafe int LoadImagesBuffer (	int imageIndex,
													int width,
													int height,
													int rowStride,
													int spp,
													int bps,
													byte[] sourceImage,
													byte[] imagesBuffer)
		{
			fixed (byte* sourceImagePtr = &sourceImage[0])
			fixed (byte* imagesBufferPtr = &imagesBuffer[0])
			{
				return InteropPM.LoadImagesBuffer (imageIndex,
													width,
													height,
													rowStride,
													spp,
													bps,
													sourceImagePtr,
													imagesBufferPtr);
			}
		}

		/// <summary>
		/// Unmanaged-destination variant. Only sourceImage needs pinning.
		/// </summary>
		public static unsafe int LoadImagesBuffer (	int imageIndex,
													int width,
													int height,
													int rowStride,
													int spp,
													int bps,
													byte[] sourceImage,
													IntPtr imagesBuffer)
		{
			fixed (byte* sourceImagePtr = &sourceImage[0])
			{
				return InteropPM.LoadImagesBuffer (imageIndex,
													width,
													height,
													rowStride,
													spp,
													bps,
													sourceImagePtr,
													imagesBuffer);
			}
		}


		/// <summary>
		/// Pins the exposure times, the curve output and the image buffer, and returns the native
		/// code unchecked. The curve is written in place into the caller's array.
		/// </summary>
		public static unsafe int CalculateCurve (	int nbImages,
													int width,
													int height,
													int bps,
													int spp,
													float[] deltaT,
													byte[] imagesBuffer,
													float[] curve)
		{
			fixed (float* deltaTPointer = &deltaT[0])
			fixed (float* curvePointer = &curve[0])
			fixed (byte* imagesBufferPointer = &imagesBuffer[0])
			{
				return InteropPM.CalculateCurve (nbImages,
												width,
												height,
												bps,
												spp,
												deltaTPointer,
												imagesBufferPointer,
												curvePointer);
			}
		}

		/// <summary>
		/// Same as the managed overload, but the images come from an unmanaged block, so only
		/// deltaT and curve are pinned.
		/// </summary>
		public static unsafe int CalculateCurve (	int nbImages,
													int width,
													int height,
													int bps,
													int spp,
													float[] deltaT,
													IntPtr imagesBuffer,
													float[] curve)
		{
			fixed (float* deltaTPointer = &deltaT[0])
			fixed (float* curvePointer = &curve[0])
			{
				return InteropPM.CalculateCurve (nbImages,
												width,
												height,
												bps,
												spp,
												deltaTPointer,
												imagesBuffer,
												curvePointer);
			}
		}

		/// <summary>
		/// Passes the profile bytes and lenProfile to native code and receives float output in
		/// fgamma. lenProfile is passed as given and not compared with profileBuffer.Length.
		/// </summary>
		public static unsafe int TrcFromProfile (byte[] profileBuffer,
												 int lenProfile,
												 float[] fgamma)
		{
			fixed (float *pGamma = & fgamma [0])
			fixed (byte *pProfBuf = & profileBuffer [0])
			{
				return InteropPM.trc_from_profile (pProfBuf, lenProfile, pGamma);
			}
		}

		/// <summary>
		/// Returns the two-int array the native aligner writes into. On entry the first element
		/// holds noCrop, and no native return value is read.
		/// </summary>
		public static unsafe int[] AlignImages (int noCrop,
											    int nbImages,
												int width,
												int height,
												int spp,
												int bps,
												byte[] imagesBuffer)
		{
			// Two entries: the native call reads the first as noCrop and may overwrite both.
			int[] shifts = new int [2];
			// shifts[0] carries the noCrop flag into the native call. The same two ints come back
			// as the result.
			shifts[0] = noCrop;

			fixed (int* shiftPtr = &shifts[0])
			fixed (byte* imagesBufferPointer = &imagesBuffer[0])
			{
				// The image buffer is passed writable, so the native aligner can change it in
				// place.
				InteropPM.AlignImages (nbImages,
										width,
										height,
										spp,
										bps,
										shiftPtr,
										imagesBufferPointer);
			}

			return shifts;
		}

		/// <summary>
		/// Unmanaged-buffer variant with the same noCrop-in, shifts-out use of the array. Only
		/// shifts is pinned.
		/// </summary>
		public static unsafe int[] AlignImages (int noCrop,
											    int nbImages,
												int width,
												int height,
												int spp,
												int bps,
												IntPtr imagesBuffer)
		{
			int[] shifts = new int [2];
			shifts[0] = noCrop;

			fixed (int* shiftPtr = &shifts[0])
			{
				InteropPM.AlignImages (nbImages,
										width,
										height,
										spp,
										bps,
										shiftPtr,
										imagesBuffer);
			}

			return shifts;
		}

		/// <summary>
		/// Like AlignImages, but it also passes the largest allowed shift in X and Y. noCrop still
		/// goes in through shifts[0].
		/// </summary>
		public static unsafe int[] rt_align (
											int noCrop,
											int shiftMaxX,
											int shiftMaxY,
											int nbImages,
											int width,
											int height,
											int spp,
											int bps,
											byte[] imagesBuffer)
		{
			int[] shifts = new int [2];
			// noCrop goes in through shifts[0]; it is not a separate parameter of the native call.
			shifts[0] = noCrop;

			fixed (int* shiftPtr = &shifts[0])
			fixed (byte* imagesBufferPointer = &imagesBuffer[0])
			{
				// The two limits lead the native argument list. Both images and shifts may be
				// written by the native side.
				InteropPM.rt_align (shiftMaxX,
									shiftMaxY,
									nbImages,
									width,
									height,
									spp,
									bps,
									shiftPtr,
									imagesBufferPointer);
			}

			return shifts;
		}

		/// <summary>
		/// Unmanaged-buffer variant of rt_align. Only the shifts array is pinned.
		/// </summary>
		public static unsafe int[] rt_align (
											int noCrop,
											int shiftMaxX,
											int shiftMaxY,
											int nbImages,
											int width,
											int height,
											int spp,
											int bps,
											IntPtr imagesBuffer)
		{
			int[] shifts = new int [2];
			shifts[0] = noCrop;

			fixed (int* shiftPtr = &shifts[0])
			{
				InteropPM.rt_align (shiftMaxX,
									shiftMaxY,
									nbImages,
									width,
									height,
									spp,
									bps,
									shiftPtr,
									imagesBuffer);
			}

			return shifts;
		}

		/// <summary>
		/// Returns one int per image, filled by the native median routine. Its return value is not
		/// read.
		/// </summary>
		public static unsafe int[] GetImageMedian (	int nbImages,
													int width,
													int height,
													int rowStride,
													int spp,
													int bps,
													byte[] imageBuf)
		{
			// One median per image. nbImages of 0 makes pinning throw.
			int[] medians = new int [nbImages];

			fixed (int* medSaver = &medians[0])
			fixed (byte *imgBufPtr = &imageBuf[0])
			{
				InteropPM.ImageMedian (nbImages, width, height, rowStride, spp, bps, imgBufPtr, medSaver);
			}

			return medians;
		}

		/// <summary>
		/// Allocates the output from outHeight and outRowStride and fills it through ZoomImage. The
		/// native result is ignored, so a failure returns a buffer that may still be zero.
		/// </summary>
		public static unsafe byte[] GetZoomedImage (float factor,
													int inWidth,
													int inHeight,
													int inRowStride,
													int outWidth,
													int outHeight,
													int outRowStride,
													int spp,
													int bps,
													byte[] inImage)
		{
			// Sized from outRowStride * outHeight, so the stride must already include any row
			// padding.
			byte[] outImage = new byte [outHeight*outRowStride];

			fixed (byte* inImgPtr = &inImage[0])
			fixed (byte* resImgPtr = &outImage[0])
			{
				// Input and output geometry are passed separately, so factor need not match the
				// ratio of the two sizes.
				InteropPM.ZoomImage (factor,
				                     inWidth,
				                     inHeight,
				                     inRowStride,
				                     outWidth,
				                     outHeight,
				                     outRowStride,
				                     spp,
				                     bps,
				                     inImgPtr,
				                     resImgPtr);
			}
			return outImage;
		}

		/// <summary>
		/// The size comes from GetImageBufferSize, and the three trace lines record the inputs, the
		/// computed length and the allocated length. A size of 0 gives an empty array that later
		/// pins reject.
		/// </summary>
		public static byte[] AllocateImageBuffer (bool isBatch, int w, int h, int rowStride, int spp, int nBytes)
		{
			MiscUtils.TraceMsg ("In alloc buff: ib={0}, w={1}, h={2}, rs={3}, spp={4}, nb={5}", isBatch, w, h, rowStride, spp, nBytes);
			// The size rule, including any difference between batch and non-batch layouts, is left
			// to QuarevelLib.GetImageBufferSize.
			int bufLen = QuarevelLib.GetImageBufferSize (isBatch, w, h, rowStride, spp, nBytes);
			MiscUtils.TraceMsg ("BufLen is: {0}", bufLen);
			byte[] imgBuf = new byte [bufLen];
			MiscUtils.TraceMsg ("Allocated image buffer of {0} length", imgBuf.Length);

			return imgBuf;
		}

		/// <summary>
		/// Reads into memory the caller has already sized with AllocateImageBuffer for the same
		/// isBatch and geometry. No native return code is checked.
		/// </summary>
		public static unsafe void ReadJpegFile (bool isBatch, string fileName, int w, int h, int rowStride, int spp, byte* pImage)
		{
			// Batch reads use the plain layout. Other reads use the DIB layout with rowStride; w,
			// h and spp are not passed to either.
			if (isBatch)
				InteropPM.ReadJpegFile (fileName, pImage);
			else
				InteropPM.ReadJpegFileAsDib (fileName, rowStride, pImage);
		}

		/// <summary>
		/// Allocates with the layout that matches isBatch, so the chosen native reader and the
		/// buffer size agree.
		/// </summary>
		public static unsafe byte[] ReadJpegFile (bool isBatch, string fileName, int w, int h, int rowStride, int spp)
		{
			// JPEG is always read at one byte per sample.
			byte[] imgBuf = AllocateImageBuffer (isBatch, w, h, rowStride, spp, /* nBytes */ 1);

			fixed (byte* imgBufPtr = &imgBuf[0])
			{
				// Forwards to the pointer overload, which picks the batch or DIB reader from the
				// same isBatch flag.
				ReadJpegFile (isBatch, fileName, w, h, rowStride, spp, imgBufPtr);
			}

			return imgBuf;
		}

		/// <summary>
		/// Picks the plain RGB reader for batch and the DIB reader otherwise. Both receive bits per
		/// sample (nBytes * 8), for example 16 for 2-byte samples.
		/// </summary>
		public static unsafe void ReadTiffFile (bool isBatch, string fileName, int w, int h, int rowStride, int spp, int nBytes, byte* pImage)
		{
			if (isBatch)
			{
				MiscUtils.TraceMsg ("Reading tiff file RGB: fn={0}, w={1}, h={2}, spp={3}, nb={4}",
								fileName, w, h, spp, nBytes*8);
				// The reader takes bits per sample, hence nBytes * 8. The native return code is
				// not checked here.
				InteropPM.ReadTiffFile (fileName, 0, w, h, spp, nBytes*8, pImage);
			}
			else
			{
				MiscUtils.TraceMsg ("Reading tiff file BGR: fn={0}, w={1}, h={2}, spp={3}, nb={4}",
								fileName, w, h, spp, nBytes*8);
				// retCode is stored but not tested, so a failed DIB read returns normally as well.
				int retCode = InteropPM.ReadTiffFileAsDib (fileName, 0, w, h, rowStride, spp, nBytes*8, pImage);
			}
		}

		/// <summary>
		/// Allocates with AllocateImageBuffer using the same isBatch and geometry, then reads into
		/// the pinned buffer. The trace lines mark each step.
		/// </summary>
		public static unsafe byte[] ReadTiffFile (bool isBatch, string fileName, int w, int h, int rowStride, int spp, int nBytes)
		{
			MiscUtils.TraceMsg ("In read tiff file: ib={0}, w={1}, h={2}, rs={3}, nb={4}", isBatch, w, h, rowStride, spp, nBytes);
			byte[] imgBuf = AllocateImageBuffer (isBatch, w, h, rowStride, spp, nBytes);

			MiscUtils.TraceMsg ("read tiff before pinning");

			fixed (byte *imgBufPtr = &imgBuf[0])
			{
				MiscUtils.TraceMsg ("read tiff after pinning");
				// A failed read does not throw from here, so the returned buffer may hold only
				// what the reader managed to write.
				ReadTiffFile (isBatch, fileName, w, h, rowStride, spp, nBytes, imgBufPtr);
				MiscUtils.TraceMsg ("read tiff after read");
			}

			return imgBuf;
		}

		/// <summary>
		/// The native stride is w * spp for batch reads and rowStride otherwise. For example, w =
		/// 100 and spp = 3 gives 300 in batch mode. The native return value is not checked.
		/// </summary>
		public static unsafe void ReadPsdFile (bool isBatch, string fileName, int w, int h, int rowStride, int spp, int nBytes, int dataOffset, byte* pImage)
		{
			// isBatch goes in as 1 or 0, and nBytes becomes bits per sample.
			int retCode = InteropPM.ReadPsdFile (isBatch ? 1 : 0,
												fileName,
												nBytes*8,
												w,
												h,
												isBatch ?  w*spp : rowStride,
												spp,
												dataOffset,
												pImage);
		}

		/// <summary>
		/// Allocates with the batch or non-batch layout and forwards to the pointer overload, so
		/// the layout and the stride choice agree.
		/// </summary>
		public static unsafe byte[] ReadPsdFile (bool isBatch, string fileName, int w, int h, int rowStride, int spp, int nBytes, int dataOffset)
		{
			byte[] imgBuf = AllocateImageBuffer (isBatch, w, h, rowStride, spp, nBytes);

			fixed (byte *imgBufPtr = &imgBuf[0])
			{
				ReadPsdFile (isBatch, fileName, w, h, rowStride, spp, nBytes, dataOffset, imgBufPtr);
			}

			return imgBuf;
		}

		/// <summary>
		/// Converts the image in place through the native routine and returns its code unchecked.
		/// </summary>
		public static unsafe int BgrToRgb (int w, int h, int rowStride, int spp, int bps, byte* pImage)
		{
			return InteropPM.BgrToRgb (w, h, rowStride, spp, bps, pImage);
		}

		/// <summary>
		/// Pins the managed buffer and forwards, so the conversion happens inside imageBuffer
		/// itself.
		/// </summary>
		public static unsafe int BgrToRgb (int w, int h, int rowStride, int spp, int bps, byte[] imageBuffer)
		{
			fixed (byte* pImage = &imageBuffer[0])
			{
				return BgrToRgb (w, h, rowStride, spp, bps, pImage);
			}
		}

		/// <summary>
		/// All six arrays are pinned at element 0, so each must hold at least one element even when
		/// iptcLen is 0 or no profile is wanted. The native code is returned unchecked.
		/// </summary>
		public static unsafe int WriteJpeg (	string fileName,
											  	int quality,
											  	int[] infos,
											  	int rowStride,
											  	byte[] profileBuf,
											  	int[] exifBuffer,
											  	int[] gpsBuffer,
											  	int iptcLen,
											  	byte[] iptcBuf,									  	
											  	byte[] imageBuffer)
		{
			fixed (int* infosPtr = &infos[0])
			fixed (int* exifBufferPointer = &exifBuffer[0])
			fixed (int* gpsBufferPointer = &gpsBuffer[0])
			fixed (byte* imageBufferPtr = &imageBuffer[0])
			fixed (byte *profileBufPtr = &profileBuf[0])
			fixed (byte *iptcBufPtr = &iptcBuf[0])
			{
				return InteropPM.WriteJpeg (fileName,
		                       quality,
		                       infosPtr,
		                       rowStride,
		                       profileBufPtr,
		                       exifBufferPointer,
		                       gpsBufferPointer,
		                       iptcLen,
		                       iptcBufPtr,
		                       imageBufferPtr);
			}
		}

		/// <summary>
		/// Writes a TIFF through the native Buf2Tif after tracing every input array. The return
		/// code is passed back unchecked. All seven arrays must be non-empty because each is pinned
		/// at element 0.
		/// </summary>
		public static unsafe int Buf2Tif (byte[] imageBuffer,
											int[] dimInfos,
											int rowStride,
											byte[] profileBuf,
											int[] exifBuf,
											int[] gpsBuf,
											int iptcLen,
											byte[] iptcBuf,
											int tmMethod, float[] tmParam,
											string fileName)
		{
			// Starts at -1, so if tracing or pinning throws, no success value has been set.
			int retCode = -1;

			MiscUtils.TraceMsg ("In But2Tif");
			// DumpArray renders the whole array, so large inputs make these trace lines long.
			MiscUtils.TraceMsg ("dim={0}", MiscUtils.DumpArray (dimInfos));
			MiscUtils.TraceMsg ("profile={0}", MiscUtils.DumpArray (profileBuf));
			MiscUtils.TraceMsg ("exif={0}", MiscUtils.DumpArray (exifBuf));
			MiscUtils.TraceMsg ("gps={0}", MiscUtils.DumpArray (gpsBuf));
			MiscUtils.TraceMsg ("iptc={0}", MiscUtils.DumpArray (iptcBuf));
			MiscUtils.TraceMsg ("tmparam={0}", MiscUtils.DumpArray (tmParam));
			MiscUtils.TraceMsg ("blen={0}, stride={1}, ilen={2}, method={3}, filename={4}", imageBuffer.Length, rowStride, iptcLen, tmMethod, fileName);

			// Int and float arrays are pinned in the outer block and byte arrays in the inner one.
			// All of them stay pinned across the native call.
			fixed (int* dimInfosPtr = &dimInfos[0])
			fixed (int* exifBufPtr = &exifBuf[0])
			fixed (int* gpsBufPtr = &gpsBuf[0])
			fixed (float* tmParamPtr = &tmParam[0])
			{
				// This trace marks that every int and float array has been pinned without error.
				MiscUtils.TraceMsg ("ints pinned");

				fixed (byte* imageBufferPtr = &imageBuffer[0])
				fixed (byte* profileBufPtr = &profileBuf[0])
				fixed (byte* iptcBufPtr = &iptcBuf[0])
				{
					// This trace marks that the byte arrays are pinned too, just before the native
					// write.
					MiscUtils.TraceMsg ("bytes pinned: fileName={0}", fileName);

					// iptcLen is passed as given and not compared with iptcBuf.Length.
					retCode = InteropPM.Buf2Tif (	imageBufferPtr,
													dimInfosPtr,
													rowStride,
													profileBufPtr,
													exifBufPtr,
													gpsBufPtr,
													iptcLen,
													iptcBufPtr,
													tmMethod,
													tmParamPtr,
													fileName);
				}

				// Traces the native code after the byte pins are released and before the int pins
				// are.
				MiscUtils.TraceMsg ("ret={0}", retCode);
			}

			MiscUtils.TraceMsg ("OutBut2Tif");
			return retCode;
		}

		/// <summary>
		/// Pins the image and returns the native BMP writer's code unchecked.
		/// </summary>
		public static unsafe int WriteBmp (	string fileName,
											int w,
											int h,
											int rowStride,
											int spp,
											int bps,
											byte[] imageBuffer)
		{
			fixed (byte* imagesBufferPointer = & imageBuffer [0])
			{
				return InteropPM.WriteBmp (	fileName,
											w,
											h,
											rowStride,
											spp,
											bps,
											imagesBufferPointer
											);
			}
		}

		/// <summary>
		/// Passes the profile bytes and a 32-byte-named output array to the native reader, which
		/// writes into profileName32. The native code is returned unchecked.
		/// </summary>
		public static unsafe int GetProfileName (int profileLen,
												byte[] profileBuf,
												byte[] profileName32)
		{
			fixed (byte *profileBufPtr = &profileBuf[0])
			fixed (byte *profileName32Ptr = &profileName32[0])
			{
				return InteropPM.GetProfileName (profileLen, profileBufPtr, profileName32Ptr);
			}
		}

		/// <summary>
		/// Pins the exif ints, the rgbw floats, the profile name and the image, and returns the
		/// native writer's code unchecked. profileName32 can be the array filled by GetProfileName.
		/// </summary>
		public static unsafe int WriteRgbe (string fileName,
												 int w, int h,
												 int[] exifBuffer,
												 float[] rgbwCoords,
												 byte[] profileName32,
												 byte[] imageBuffer)
		{
			fixed (int* exifBufferPointer = &exifBuffer[0])
			fixed (float* rgbwCoordsPointer = &rgbwCoords[0])
			fixed (byte* profileName32Ptr = &profileName32[0])
			fixed (byte* imageBufferPtr = &imageBuffer[0])
			{
				return InteropPM.WriteRgbe (fileName, w, h, exifBufferPointer, rgbwCoordsPointer, profileName32Ptr, imageBufferPtr);
			}
		}

		/// <summary>
		/// Passes compressionType straight to the native EXR writer and returns its code unchecked.
		/// </summary>
		public static unsafe int WriteExr (string fileName, int w, int h, int compressionType, byte[] imageBuffer)
		{
			fixed (byte* imageBufferPtr = &imageBuffer[0])
			{
				return InteropPM.WriteExr (fileName, w, h, compressionType, imageBufferPtr);
			}
		}

		/// <summary>
		/// Returns the native floating-point TIFF writer's code unchecked.
		/// </summary>
		public static unsafe int WriteFloatingPointTiff (string fileName, int w, int h, byte[] imageBuffer)
		{
			fixed (byte* imageBufferPtr = &imageBuffer[0])
			{
				return InteropPM.WriteFloatingPointTiff (fileName, w, h, imageBufferPtr);
			}
		}
		
		/// <summary>
		/// Averages nbImages images from the managed buffer into a new non-batch buffer. Failures
		/// throw ProcessException, not the CantOpenHdrException used by the readers.
		/// </summary>
		public static unsafe byte[] Average (int nbImages,
												 int w,
												 int h,
												 int outRowStride,
												 int rgb2bgr,
												 int spp,
												 int bps,
												 byte[] imagesBuffer)
		{
			// bps is bits per sample, so bps / 8 is the byte count handed to the allocator. The
			// result always uses the non-batch layout.
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bps/8);

			// The source is read only through imgBufPtr, and the result is written into the
			// freshly allocated resultBuf.
			fixed (byte *imgBufPtr = &imagesBuffer[0])
			fixed (byte *resBufPtr = &resultBuf[0])
			{
				int retCode = InteropPM.Average (nbImages, w, h, outRowStride, rgb2bgr, spp, bps, imgBufPtr, resBufPtr);

				// Only a negative code throws. Zero or positive returns the averaged buffer.
				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Unmanaged-source variant whose output size follows bpsOut, for example 16 bits gives 2
		/// bytes per sample, while bpsIn describes the input.
		/// </summary>
		public static unsafe byte[] Average (int nbImages,
												 int w,
												 int h,
												 int outRowStride,
												 int rgb2bgr,
												 int spp,
												 int bpsIn,
												 int bpsOut,
												 IntPtr imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *resBufPtr = &resultBuf[0])
			{
				// Calls an Average overload that takes separate input and output depths, so this
				// native call differs from the one in the managed overload.
				int retCode = InteropPM.Average (nbImages, w, h, outRowStride, rgb2bgr, spp, bpsIn, bpsOut, imagesBuffer, resBufPtr);

				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Allocates the output from bpsOut and fills it with the native HSAuto. A negative code
		/// throws ProcessException.
		/// </summary>
		public static unsafe byte[] HSAuto (int nbImages,
												 int w,
												 int h,
												 int outRowStride,
												 int rgb2bgr,
												 int spp,
												 int bpsIn,
												 int bpsOut,
												 byte[] imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *imgBufPtr = &imagesBuffer[0])
			fixed (byte *resBufPtr = &resultBuf[0])
			{
				// The native argument order is rgb2bgr, bpsIn, bpsOut, then spp, which differs
				// from this method's parameter order.
				int retCode = InteropPM.HSAuto (nbImages, w, h, outRowStride, rgb2bgr, bpsIn, bpsOut, spp, imgBufPtr, resBufPtr);

				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Unmanaged-source variant with the same argument order and error rule as the managed
		/// HSAuto.
		/// </summary>
		public static unsafe byte[] HSAuto (int nbImages,
												 int w,
												 int h,
												 int outRowStride,
												 int rgb2bgr,
												 int spp,
												 int bpsIn,
												 int bpsOut,
												 IntPtr imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *resBufPtr = &resultBuf[0])
			{
				int retCode = InteropPM.HSAuto (nbImages, w, h, outRowStride, rgb2bgr, bpsIn, bpsOut, spp, imagesBuffer, resBufPtr);

				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Passes two image indices to the native routine, along with the image count and output
		/// layout, and allocates the output from rowOut and bpsOut.
		/// </summary>
		public static unsafe byte[] HS2images ( int nbImages,
													int indexImage1,
													int indexImage2,
													int w,
													int h,
													int rowOut,
													int rgb2bgr,
													int bpsIn,
													int bpsOut,
													int spp,
													byte[] imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, rowOut, spp, bpsOut/8);

			fixed (byte *imgBufPtr = &imagesBuffer[0])
			fixed (byte *resBufPtr = &resultBuf[0])
			{
				// Here too, spp comes after bpsIn and bpsOut in the native call.
				int retCode = InteropPM.HS2images (nbImages, indexImage1, indexImage2, w, h, rowOut, rgb2bgr, bpsIn, bpsOut, spp, imgBufPtr, resBufPtr);

				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Pins the adjustment floats along with both image buffers. is360 is passed as an int and
		/// not interpreted here.
		/// </summary>
		public static unsafe byte[] HSAdjust (	float[] adjustParam,
													int nbImages,
													int w,
													int h,
													int outRowStride,
													int rgb2bgr,
													int spp,
													int bpsIn,
													int bpsOut,
													int is360,
													byte[] imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *imgBufPtr = &imagesBuffer[0])
			fixed (byte *resBufPtr = &resultBuf[0])
			fixed (float *pAdjustParam = &adjustParam[0])
			{
				// adjustParam is passed first. The native side reads it through pAdjustParam.
				int retCode = InteropPM.HSAdjust (	pAdjustParam,
			    									nbImages,
			    									w,
			    									h,
			    									outRowStride,
			    									rgb2bgr,
			    									spp,
			    									bpsIn,
			    									bpsOut,
			    									is360,
			    									imgBufPtr,
			    									resBufPtr);

				// A negative code throws ProcessException. Otherwise the adjusted result buffer is
				// returned.
				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Unmanaged-source variant of HS2images. Only the result buffer is pinned.
		/// </summary>
		public static unsafe byte[] HS2images ( int nbImages,
													int indexImage1,
													int indexImage2,
													int w,
													int h,
													int rowOut,
													int rgb2bgr,
													int bpsIn,
													int bpsOut,
													int spp,
													IntPtr imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, rowOut, spp, bpsOut/8);

			fixed (byte *resBufPtr = &resultBuf[0])
			{
				int retCode = InteropPM.HS2images (nbImages, indexImage1, indexImage2, w, h, rowOut, rgb2bgr, bpsIn, bpsOut, spp, imagesBuffer, resBufPtr);

				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Unmanaged-source variant of HSAdjust that pins only the result buffer and the adjustment
		/// floats.
		/// </summary>
		public static unsafe byte[] HSAdjust (	float[] adjustParam,
													int nbImages,
													int w,
													int h,
													int outRowStride,
													int rgb2bgr,
													int spp,
													int bpsIn,
													int bpsOut,
													int is360,
													IntPtr imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *resBufPtr = &resultBuf[0])
			fixed (float *pAdjustParam = &adjustParam[0])
			{
				int retCode = InteropPM.HSAdjust (	pAdjustParam,
			    									nbImages,
			    									w,
			    									h,
			    									outRowStride,
			    									rgb2bgr,
			    									spp,
			    									bpsIn,
			    									bpsOut,
			    									is360,
			    									imagesBuffer,
			    									resBufPtr);

				if (retCode < 0)
					throw new ProcessException (retCode);
			}

			return resultBuf;
		}

		/// <summary>
		/// Allocates the output from bpsOut and passes pas, rMax and the two float settings to the
		/// native routine before the image layout.
		/// </summary>
		public static unsafe byte[] HSIntensive (	int pas,
													int rMax,
													float sldCompression,
													float sldSat,
													int nbImages,
													int w,
													int h,
													int outRowStride,
													int rgb2bgr,
													int spp,
													int bpsIn,
													int bpsOut,
													byte[] imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *imgBufPtr = &imagesBuffer[0])
			fixed (byte *resBufPtr = &resultBuf[0])
			{
				// The native return code is not checked, so a failure returns the freshly
				// allocated buffer.
				InteropPM.HSIntensive ( pas,
										rMax,
				                  		sldCompression,
				                  		sldSat,
				                  		nbImages,
				                  		w,
				                  		h,
				                  		outRowStride,
				                  		rgb2bgr,
				                  		spp,
				                  		bpsIn,
				                  		bpsOut,
				                  		imgBufPtr,
				                  		resBufPtr);
			}

			return resultBuf;
		}

		/// <summary>
		/// Unmanaged-source variant. Like the managed one, it ignores the native result.
		/// </summary>
		public static unsafe byte[] HSIntensive (	int pas,
													int rMax,
													float sldCompression,
													float sldSat,
													int nbImages,
													int w,
													int h,
													int outRowStride,
													int rgb2bgr,
													int spp,
													int bpsIn,
													int bpsOut,
													IntPtr imagesBuffer)
		{
			byte[] resultBuf = AllocateImageBuffer (/*isBatch*/ false, w, h, outRowStride, spp, bpsOut/8);

			fixed (byte *resBufPtr = &resultBuf[0])
			{
				InteropPM.HSIntensive ( pas,
										rMax,
										sldCompression,
										sldSat,
										nbImages,
										w,
										h,
										outRowStride,
										rgb2bgr,
										spp,
										bpsIn,
										bpsOut,
										imagesBuffer,
										resBufPtr);
			}

			return resultBuf;
		}


		/// <summary>
		/// Reads tone-mapping settings for method from an XMP file into a fixed-length float array.
		/// A negative parse result throws XmpSettingsException carrying the code, the file name and
		/// the method.
		/// </summary>
		public static unsafe float[] GetXmpParams (string xmpFileName,
												   EToneMappingMethod method)
		{
			// The native parser fills 18 floats.
			float[] xmpParams = new float [QuarevelConstants.XmpParamsLength];

			fixed (float *xmpParamsPtr = &xmpParams[0])
			{
				// The enum is passed as its int value, so the native parser and EToneMappingMethod
				// must agree on the numbering.
				int retCode = InteropPM.ParseXmp (xmpFileName, (int) method, xmpParamsPtr);
				if (retCode < 0)
					throw new XmpSettingsException (retCode, xmpFileName, (int)method);
			}

			return xmpParams;
		}

		/// <summary>
		/// Blending overload that only reaches the parser for the two tone-mapped average types. It
		/// uses the same array length and the same exception as the tone-mapping overload.
		/// </summary>
		public static unsafe float[] GetXmpParams (string xmpFileName,
												   EBlendingType method)
		{
			float[] xmpParams = new float [QuarevelConstants.XmpParamsLength];

			// Only the two tone-mapped average blend types read an XMP file. Every other type
			// returns 18 zeros without touching the file.
			switch (method)
			{
				case EBlendingType.BlendAverageTm:
				case EBlendingType.BlendAverageTmEnhanced:

					fixed (float *xmpParamsPtr = &xmpParams[0])
					{
						// The blending enum's int value goes to the same ParseXmp call used for
						// tone-mapping methods.
						int retCode = InteropPM.ParseXmp (xmpFileName, (int) method, xmpParamsPtr);
						if (retCode < 0)
							throw new XmpSettingsException (retCode, xmpFileName, (int) method);
					}

					break;
			}

			return xmpParams;
		}

		/// <summary>
		/// Fills the array with defaults for the method and document type through SetDefaultXmp,
		/// without reading a file. The native result is ignored.
		/// </summary>
		public static unsafe float[] GetDefaultXmpParams (int method, int docType)
		{
			float[] xmpParams = new float [QuarevelConstants.XmpParamsLength];

			fixed (float *xmpParamsPtr = &xmpParams[0])
			{
				InteropPM.SetDefaultXmp (method, docType, xmpParamsPtr);
			}

			return xmpParams;
		}

		/// <summary>
		/// Uses the Hdr document type, so it is the same as calling the two-argument overload with
		/// that type.
		/// </summary>
		public static float[] GetDefaultXmpParams (int method)
		{
			// Falls back to the default document type.
			return GetDefaultXmpParams (method, (int) EHdrDocumentType.Hdr);
		}

		/// <summary>
		/// The 20-int array is filled by tm_dim from the image size and the two radii. No native
		/// result is read.
		/// </summary>
		public static unsafe int[] TM1init (int width, int height, int radInteger, int radTM)
		{
			// Holds 20 ints filled by tm_dim.
			int[] pStruct = new int [20];

			fixed (int* pStructPtr = &pStruct[0])
			{
				InteropPM.tm_dim (width, height, radInteger, radTM, pStructPtr);
			}

			return pStruct;
		}

		/// <summary>
		/// Same output array, but the native overload reads its settings from the pinned tmParams
		/// floats instead of two radii.
		/// </summary>
		public static unsafe int[] TM1init (int width, int height, float[] tmParams)
		{
			int[] pStruct = new int [20];

			fixed (int* pStructPtr = &pStruct[0])
			fixed (float* pTmParams = &tmParams[0])
			{
				InteropPM.tm_dim (width, height, pTmParams, pStructPtr);
			}

			return pStruct;
		}

		/// <summary>
		/// Builds a new IPTC buffer of bufLenOut bytes containing the keyword. The caller chooses
		/// bufLenOut large enough, since the output is not resized.
		/// </summary>
		public static unsafe byte[] AddIptcKeyword (byte[] iptcBufIn, int bufLenIn, int bufLenOut, string strKeyword)
		{
			// An unset keyword returns null before any buffer is pinned. A non-positive native
			// result also returns null rather than throwing.
			if (!MiscUtils.StringIsSet (strKeyword))
				return null;

			// Allocated before the pins. A bufLenOut of 0 makes the pin below throw.
			byte[] bufferOut = new byte[bufLenOut];

	        
			fixed (byte* iptcBufInPtr = &iptcBufIn[0])
			fixed (byte* iptcBufOutPtr = &bufferOut[0])
			{
				// The keyword length is passed as strKeyword.Length, which counts UTF-16
				// characters.
				int result = InteropPM.AddIptcKeyword (bufLenIn, 
													iptcBufInPtr,
													strKeyword.Length,
													strKeyword,
													iptcBufOutPtr);
				// Zero or a negative result returns null here, with no exception.
				if (result <= 0)
					return null;
			}

			return bufferOut;
		}

		/// <summary>
		/// Downsamples srcImage to the new size into a non-batch buffer with a freshly computed
		/// stride.
		/// </summary>
		public static unsafe byte[] GetResizedImage (PhotoImage srcImage, int newWidth, int newHeight)
		{
			int newStride = QuarevelLib.CalcRowStride (newWidth, srcImage.SamplesPerPixel);
			// The new stride is recomputed for the new width, so source padding does not carry
			// over.
			byte[] newImage = AllocateImageBuffer (/*isBatch*/ false, newWidth, newHeight, newStride, srcImage.SamplesPerPixel, srcImage.BytesPerPixel);

			fixed (byte* pSrcBuf = &srcImage.ImageBuffer[0])
			fixed (byte* pDstBuf = &newImage[0])
			{
				float sizeRatio = ((float) srcImage.Width) / newWidth;

				// Source geometry comes from srcImage and target geometry from the new values. The
				// native result is not read.
				InteropPM.DownSample (srcImage.Width, srcImage.Height,
				                      srcImage.RowStride, newWidth, newHeight, newStride, 
				                      srcImage.SamplesPerPixel, srcImage.BitsPerSample,
				                      pSrcBuf, pDstBuf);
			}

			return newImage;
		}

		/// <summary>
		/// Rotates an LDR image by angle into a buffer whose width and height are the source's
		/// swapped.
		/// </summary>
		public static unsafe byte[] GetRotatedLdr (PhotoImage srcImage, int angle)
		{
			// Width and height are swapped, so the layout fits quarter-turn rotations.
			int newWidth = srcImage.Height;
			int newHeight = srcImage.Width;
			// For example, a 400 x 300 source becomes 300 x 400, so the stride is computed for a
			// width of 300.
			int dstStride = QuarevelLib.CalcRowStride (newWidth, srcImage.SamplesPerPixel);

			byte[] newImage = AllocateImageBuffer (/*isBatch*/ false, newWidth, newHeight, dstStride, srcImage.SamplesPerPixel, srcImage.BytesPerPixel);
	        
			fixed (byte* srcImgPtr = &srcImage.ImageBuffer[0],
						 dstImgPtr = &newImage[0])
			{
				// The source stride and the destination stride are passed separately, so padding
				// may differ between the two buffers.
				InteropPM.RotateLdr (angle, srcImage.BitsPerSample, srcImage.Width, srcImage.Height, 
						srcImage.RowStride, srcImage.SamplesPerPixel, dstStride, srcImgPtr, dstImgPtr);
			}

			return newImage;
		}

		/// <summary>
		/// Rotates a four-byte-per-pixel HDR image. The native call gets only the source size and
		/// angle, with no stride.
		/// </summary>
		public static unsafe byte[] GetRotatedHdr (PhotoImage srcImage, int angle)
		{
			int newWidth = srcImage.Height;
			int newHeight = srcImage.Width;
			int dstStride = QuarevelLib.CalcRowStride (newWidth, srcImage.SamplesPerPixel);

			// HDR output is four bytes per pixel at the swapped size. dstStride is not used for
			// it.
			byte[] newImage = new byte [newWidth * newHeight * 4];
	        
			fixed (byte* srcImgPtr = &srcImage.ImageBuffer[0],
						 dstImgPtr = &newImage[0])
			{
				InteropPM.RotateHdr (angle, srcImage.Width, srcImage.Height, srcImgPtr, dstImgPtr);
			}

			return newImage;
		}

		// Sharpen between 0 and 1
		public static unsafe byte[] GetSharpenedImage (PhotoImage srcImage, float sharpenPercent)
		{
			// The output has the same length and layout as the source buffer.
			byte[] newImage = new byte [srcImage.ImageBuffer.Length];

			// Both buffers are pinned in one fixed statement. The source is read and the new array
			// is written.
			fixed (byte* srcImgPtr = &srcImage.ImageBuffer[0],
                         dstImgPtr = &newImage[0])
			{
				// Only 16 bits per sample uses the 16-bit routine. Every other depth goes to the
				// 8-bit one.
				if (srcImage.BitsPerSample == 16)
					InteropPM.Sharpen16Bits (sharpenPercent, srcImage.Width, srcImage.Height,
						srcImage.RowStride, srcImage.SamplesPerPixel, srcImgPtr, dstImgPtr);
				else
					InteropPM.Sharpen8Bits (sharpenPercent, srcImage.Width, srcImage.Height,
						srcImage.RowStride, srcImage.SamplesPerPixel, srcImgPtr, dstImgPtr);
			}

			return newImage;
		}

		/// <summary>
		/// Applies the default strength through the main overload, so the 16-bit and 8-bit routing
		/// is the same.
		/// </summary>
		public static byte[] GetSharpenedImage (PhotoImage srcImage)
		{
			// Default strength of 0.12, on the 0 to 1 scale.
			return GetSharpenedImage (srcImage, 0.12f);
		}

		/// <summary>
		/// Copies the cropRect area from srcImage into a new non-batch buffer sized for the crop.
		/// </summary>
		public static unsafe byte[] GetCroppedImage (PhotoImage srcImage, Rectangle cropRect)
		{
			int dstStride = QuarevelLib.CalcRowStride (cropRect.Width, srcImage.SamplesPerPixel);

			// The destination stride comes from the crop width. The crop offset is applied
			// natively through cropRect.X and cropRect.Y.
			byte[] newImage = AllocateImageBuffer (/*isBatch*/ false, cropRect.Width, cropRect.Height, dstStride, srcImage.SamplesPerPixel, srcImage.BytesPerPixel);
	        
			fixed (byte* srcImgPtr = &srcImage.ImageBuffer[0],
						 dstImgPtr = &newImage[0])
			{
				// Only the source stride is passed for the source, with no source width or height,
				// so the caller keeps cropRect inside the image.
				InteropPM.CropLdr (srcImage.BitsPerSample, srcImage.RowStride,
						cropRect.Width, cropRect.Height, dstStride, srcImage.SamplesPerPixel,
						cropRect.X, cropRect.Y, srcImgPtr, dstImgPtr);
			}

			return newImage;
		}

		/// <summary>
		/// Remaps sourceImage with interpMethod into a new buffer, using the HDR remap for 32 bits
		/// and the LDR remap for 8 or 16.
		/// </summary>
		public static unsafe byte[] getUnwrappedImage (	int interpMethod,
														int bps,
														int width,
														int height,
														int spp,
														int rowStrideIn,
														int rowStrideOut,
														byte[] sourceImage)
		{
			int retCode = 0;
			
			// Only 8, 16 and 32 bits per sample are handled. Any other depth returns null.
			switch (bps)
			{
				case 8:
				case 16:
				case 32:
					// For 8 or 16 bits the output is rowStrideOut * height * bytes per sample, for
					// example 300 * 100 * 2 = 60000 at 16 bits. For 32 bits it is twice the source
					// length.
					int nBytesOut = bps < 32  ?  rowStrideOut * height * (bps >> 3)  :  sourceImage.Length * 2;
					// For example, a 32-bit source of 480000 bytes gives a 960000-byte output.
					byte[] destImage = new byte [nBytesOut];

					// Both buffers stay pinned across whichever remap runs.
					fixed (byte* pSrcImage = &sourceImage[0],
						 		 pDstImage = &destImage[0])
					{
						// The remap return code is not inspected before destImage is returned.
						if (bps == 32)
							retCode = InteropPM.remap_hdr (interpMethod,
														   width, height,
														   pSrcImage, pDstImage);
						else
							retCode = InteropPM.remap_ldr (interpMethod,
														   bps,
														   width, height, rowStrideIn, rowStrideOut, spp,
														   pSrcImage, pDstImage);
					}

					// Returned whatever retCode holds, so a remap failure still yields the
					// allocated buffer.
					return destImage;
			}

			// Reached only for depths other than 8, 16 and 32.
			return null;
		}

		/// <summary>
		/// Builds a camera curve whose length depends on docType and, except for HDR64bits, fills
		/// it natively.
		/// </summary>
		public static unsafe float[] GetCamCurve (bool isLinear, EHdrDocumentType docType)
		{
			int n = 0;

			// The curve has 10 entries for HDR64bits, 65536 for EXR and 256 otherwise.
			switch (docType)
			{
				case EHdrDocumentType.HDR64bits:
					n = 10;
					break;

				case EHdrDocumentType.HDR32bitsExr:
					n = 65536;
					break;

				default:
					n = 256;
					break;
			}

			float[] curve = new float [n];

			// HDR64bits gets no native fill, so its 10 entries stay zero.
			if (docType != EHdrDocumentType.HDR64bits)
			{
				fixed (float* pCurve = &curve[0])
				{
					// isLinear is passed as 1 or 0, along with the length chosen above, so the
					// native side knows how many entries to write.
					InteropPM.CamCurve (isLinear ? 1 : 0, curve.Length, pCurve);
				}
			}

			return curve;
		}

		/// <summary>
		/// Corrects the image in place through a native routine that writes into an unmanaged
		/// scratch block, then copies the result back. On success the return value is the result of
		/// CopyMem, not of ca_correct.
		/// </summary>
		public static unsafe int CorrectCA (int w, int h, int bpr, int bps, byte[] imageBuff, int debugMode)
		{
			// Stays 0 if ca_correct throws, and the non-positive branch below then throws
			// ProcessException carrying 0.
			int result = 0;

			// The scratch buffer is w * h * 4 bytes, or w * h * 6 at 16 bits. For example 1000 x
			// 800 needs 3.2 MB, or 4.8 MB at 16 bits.
			int nBytesTemp = w * h * 4;
			if (bps == 16)
				nBytesTemp = w * h * 6;

			// The scratch block is freed in the failure branch and after the copy-back, so each
			// path releases it once.
			IntPtr pTemp = MemoryManager.AllocMem (nBytesTemp).Address;

			fixed (byte* pImage = &imageBuff[0])
			{
				try
				{

					// bpr is the row stride passed to the native routine. debugMode is passed
					// through unchanged.
					result = InteropPM.ca_correct (	w, h, bpr, bps, pImage, debugMode, pTemp);
				}
				catch (Exception ex)
				{
					string str = ex.ToString ();
					str = "";
				}

				// The corrected data is copied back from the scratch buffer only on a positive
				// result, as bpr * h bytes. -4 becomes the reduce-CA out-of-memory exception; any
				// other non-positive result becomes ProcessException.
				if (result > 0)
					result = InteropPM.CopyMem (pTemp, bpr*h, pImage);
				else
				{
					MemoryManager.FreeMem (pTemp);
					// Tested before the generic throw so the CA-specific out-of-memory exception
					// is thrown instead of ProcessException.
					if (result == (int) EReturnCode.OutOfMemory)
						throw new OutOfMemoryHdrGenerationReduceCA ();

					throw new ProcessException (result);
				}
			}

			// Reached only on success, after the copy-back.
			MemoryManager.FreeMem (pTemp);

			return result;
		}

		/// <summary>
		/// Runs the full CorrectCA with debugMode 0.
		/// </summary>
		public static int CorrectCA (int w, int h, int bpr, int bps, byte[] imageBuff)
		{
			return CorrectCA (w, h, bpr, bps, imageBuff, 0);
		}

		/// <summary>
		/// Denoises 32-bit data in place through a scratch block. On success the return value is
		/// CopyMem's result.
		/// </summary>
		public static unsafe int Denoise (int denoisingType, int w, int h, int rowStride, int spp, int bps, byte[] imageBuff)
		{
			// Only 32-bit data is denoised. Any other depth returns -1 and leaves the image
			// unchanged.
			if (bps != 32)
				return -1;

			// Stays 0 if the native call throws, which then leads to ProcessException carrying 0.
			int result = 0;

			// The scratch buffer is w * h * 4 bytes, and the copy-back uses the same size rather
			// than rowStride.
			IntPtr pTemp = MemoryManager.AllocMem (w * h * 4).Address;

			// The image is pinned for both the denoise and the copy-back.
			fixed (byte* pImage = &imageBuff[0])
			{
				try
				{
					// The native side reads the image and writes the result into the scratch
					// block.
					result = InteropPM.denoise (denoisingType, w, h, rowStride, spp, bps, pImage, pTemp);
				}
				catch (Exception ex)
				{
					string str = ex.ToString ();
					str = "";
				}

				// Only a positive result copies the scratch buffer back into the image. -4 becomes
				// the reduce-noise out-of-memory exception.
				if (result > 0)
					result = InteropPM.CopyMem (pTemp, w * h * 4, pImage);
				else
				{
					// The scratch block is freed before either exception is thrown.
					MemoryManager.FreeMem (pTemp);
					if (result == (int) EReturnCode.OutOfMemory)
					throw new OutOfMemoryHdrGenerationReduceNoise ();

					throw new ProcessException (result);
				}
			}

			// Reached only after a successful copy-back.
			MemoryManager.FreeMem (pTemp);

			return result;
		}
	}
}
