/*
 * Splits tone mapping across a fixed number of workers that each call a native routine with their
 * own index and the total count, and makes the caller wait until all of them finish. ToneMapSimple
 * and ToneMapStep3 start one asynchronous delegate per worker and store its IAsyncResult.
 * WaitForThreads then polls those results until all are complete, and CheckForErrors turns any
 * captured worker exceptions into one thrown exception. Every worker receives the same arrays and
 * pins them while its native call runs, so the native code must use idxProc and nbProc to divide
 * the work. EndInvoke is never called, so the catch blocks that write into processExceptions are
 * the only way a worker's failure reaches the caller.
 */
using System;
using Quarevel.Misc;

namespace AldeFen.Processing
{
    /// <summary>
    /// Helper class to manage process threading for batch processing
    /// </summary>
	public class ProcessThreader : IDisposable
	{
        /// <summary>
        /// Has one slot per worker, indexed by idxProc. Each worker writes only its own slot, so
        /// the workers need no lock between them.
        /// </summary>
        private volatile Exception[] processExceptions;
        /// <summary>
        /// Holds the handles from the most recent batch. Both public methods overwrite it, so calls
        /// on one instance must not overlap.
        /// </summary>
        private IAsyncResult[] results;

        /// <summary>
        /// Uses RegistryAccess.NumberOfProcessors as the worker count.
        /// </summary>
        public ProcessThreader() : this( RegistryAccess.NumberOfProcessors )
        {
        }

        /// <summary>
        /// Sets how many workers each call starts and the length of both arrays. With zero, the
        /// loops never run and the tone-mapping calls return at once without doing any work; a
        /// negative value makes the array allocation throw.
        /// </summary>
        int nbProc = 1;
        public ProcessThreader(int nbProc)
        {
            this.nbProc = nbProc;
            this.processExceptions = new Exception[this.nbProc];
            for( int i=0; i<this.nbProc; i++ )
                this.processExceptions[ i ] = null;
            this.results = new IAsyncResult[ this.nbProc ];
        }

        /// <summary>
        /// Has the same signature as ToneMapSimpleThreaded, so that method can be run through
        /// BeginInvoke.
        /// </summary>
        private delegate void ToneMapSimpleThreadedDelegate(
            int isBatch,
            int width, int height,
            int spp, int rowStrideOut,                        // samples per pixel, bits per sample
            float adapt, float exponent, float factor,
            float whiteValue, float blackValue,
            int colorTemp, int colorSaturation,
            int bpsOut, 
            float[] pixDim, float[] expLut, byte[] inHdrImage, int[] histogram, byte[] outLdrImage,
            int idxProc, int nbProc
            );

        private unsafe void ToneMapSimpleThreaded(
            int isBatch,
            int width, int height,
            int spp, int rowStrideOut,                        // samples per pixel, bits per sample
            float adapt, float exponent, float factor,
            float whiteValue, float blackValue,
            int colorTemp, int colorSaturation,
            int bpsOut, 
            float[] pixDim, float[] expLut, byte[] inHdrImage, int[] histogram, byte[] outLdrImage,
            int idxProc, int nbProc
            )
        {
            // Pins the arrays so the garbage collector cannot move them while native code holds
            // the pointers. Every array must have at least one element, because taking &arr[0]
            // needs an element.
            fixed( float* fixedPixDimPtr = &pixDim[0], fixedExpLut = &expLut[0] )
            {
                fixed( byte* fixedInHdrImagePtr = &inHdrImage[0], fixedOutLdrImagePtr = &outLdrImage[0] )
                {
                    fixed( int* fixedHistogramPtr = &histogram[0] )
                    {
                        try
                        {
                            // Every worker passes the same input, histogram and output buffers.
                            // Only idxProc and nbProc differ from one worker to the next.
                            InteropPM.ToneMapSimpleThreaded( isBatch, width, height,
                                spp, rowStrideOut,                   // samples per pixel, bits per sample
                                adapt, exponent, factor,
                                whiteValue, blackValue,
                                colorTemp, colorSaturation,
                                bpsOut, 
                                fixedPixDimPtr, fixedExpLut, fixedInHdrImagePtr, fixedHistogramPtr, fixedOutLdrImagePtr,
                                idxProc, nbProc
                                );
                        } 
                        catch( Exception ex )
                        {
                            // Keeps the exception for CheckForErrors to report, because nothing
                            // reads the delegate's own result.
                            this.processExceptions[ idxProc ] = ex;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Has the same signature as ToneMapStep3Threaded, so that method can be run through
        /// BeginInvoke.
        /// </summary>
        private delegate void ToneMapStep3ThreadedDelegate(            
            int docType, 
            int width, int height,
            int spp, int rowStrideOut,                        // samples per pixel, bits per sample
            int[] tmParam,
            int ldrBits,
            float[] lumParam,
            float[] expLut, float[] camCurve, 
            byte[] pImage, float[] map,
            int[] histo,
            byte[] resLdrImage,
            int idxProc, int nbProc );

        private unsafe void ToneMapStep3Threaded(            
            int docType, 
            int width, int height,
            int spp, int rowStrideOut,                        // samples per pixel, bits per sample
            int[] tmParam,
            int ldrBits,
            float[] lumParam,
            float[] expLut, float[] camCurve, 
            byte[] pImage, float[] map,
            int[] histo,
            byte[] resLdrImage,
            int idxProc, int nbProc )
        {
            // The exp lookup table pointer comes from the shared PreCalculated instance; the other
            // float arrays come from the arguments.
            fixed( float* lumParamPtr = &lumParam[0], expLutPtr = &AldeFen.Utils.PreCalculated.Instance.GetExpLut()[0], camCurvePtr = &camCurve[0], mapPtr = &map[0] )
            {
                fixed( byte* pImagePtr = &pImage[0], resLdrImagePtr = &resLdrImage[0] )
                {
                    fixed( int* tmParamPtr = &tmParam[0], histoPtr = &histo[0] )
                    {
                        try
                        {
                            InteropPM.ToneMapStep3Threaded( docType, width, height,
                                spp, rowStrideOut,                        // samples per pixel, bits per sample
                                tmParamPtr,
                                ldrBits,
                                lumParamPtr,
                                expLutPtr, camCurvePtr, 
                                pImagePtr, mapPtr,
                                histoPtr,
                                resLdrImagePtr,
                                idxProc, nbProc );
                        } 
                        catch( Exception ex )
                        {
                            this.processExceptions[ idxProc ] = ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spins without sleeping and without a timeout until every handle reports IsCompleted. For
        /// example, with nbProc 2 it loops until both results[0] and results[1] are complete. Every
        /// results entry must already be set by a tone-mapping call, or reading IsCompleted throws.
        /// </summary>
        private void WaitForThreads()
        {
            bool stillWaiting = true;

            while ( stillWaiting == true )
            {
                stillWaiting = false;
                for( int i=0; i<this.nbProc; i++ )
                {
                    if ( false == this.results[ i ].IsCompleted )
                        stillWaiting = true;
                }
            }
        }

        /// <summary>
        /// Builds one message that names every worker whose slot holds an exception. The exception
        /// passed as inner is the value read from the last slot on the final pass of the loop.
        /// </summary>
        private void CheckForErrors()
        {
            System.Text.StringBuilder errors = new System.Text.StringBuilder("");
            Exception ex = null;
            for( int i=0; i<this.nbProc; i++ )
            {
                ex = this.processExceptions[ i ];
                if ( ex != null )
                {
                    Quarevel.Utils.MiscUtils.TraceMsg( "Thread #{0} for TM simple got following exception:\n{1}", i, this.processExceptions[ i ] );
                    errors.Append( string.Format("Got Tone Mapping exception on thread {0}:\n{1}", i, ex) );
                }
            }
            // Cleared so that a later call on this instance reports only its own failures.
            Array.Clear( this.processExceptions, 0, this.nbProc );
            if ( errors.Length > 0 )
                throw new Quarevel.Misc.Exceptions.QuarevelException( errors.ToString(), ex );
        }

        /// <summary>
        /// Looks synchronous to the caller: it returns only after all workers finish, and throws if
        /// any of them failed.
        /// </summary>
        public void ToneMapSimple(
            int isBatch,
            int width, int height,
            int spp, int rowStrideOut,                        // samples per pixel, bits per sample
            float adapt, float exponent, float factor,
            float whiteValue, float blackValue,
            int colorTemp, int colorSaturation,
            int bpsOut, 
            float[] pixDim, float[] expLut, byte[] inHdrImage, int[] histogram, byte[] outLdrImage 
            )
        {
            Quarevel.Utils.MiscUtils.TraceMsg( "About to start {0} process for TMS", this.nbProc );
            int i;
            ToneMapSimpleThreadedDelegate dlg;
            for( i=0; i<this.nbProc; i++ )
            {
                // Creates a fresh delegate for each worker. The trailing null, null mean no
                // callback and no state, so completion is found only by polling.
                dlg = new ToneMapSimpleThreadedDelegate( ToneMapSimpleThreaded );
                this.results[ i ] = dlg.BeginInvoke(
                    isBatch,
                    width, height,
                    spp, rowStrideOut,                        // samples per pixel, bits per sample
                    adapt, exponent, factor,
                    whiteValue, blackValue,
                    colorTemp, colorSaturation,
                    bpsOut, 
                    pixDim, expLut, inHdrImage, histogram, outLdrImage, 
                    i, this.nbProc,
                    null, null );
                Quarevel.Utils.MiscUtils.TraceMsg( "process TMS #{0} started", i );
            }
            // Waiting comes first because workers write their exceptions only while they run.
            // Checking before they finish could miss a failure.
            WaitForThreads();
            CheckForErrors();
        }

        /// <summary>
        /// Follows the same start, wait and check sequence as ToneMapSimple, using the step-3
        /// native routine.
        /// </summary>
        public void ToneMapStep3(            
            int docType, 
            int width, int height,
            int spp, int rowStrideOut,                        // samples per pixel, bits per sample
            int[] tmParam,
            int ldrBits,
            float[] lumParam,
            float[] expLut, float[] camCurve, 
            byte[] pImage, float[] map,
            int[] histo,
            byte[] resLdrImage)
        {
            Quarevel.Utils.MiscUtils.TraceMsg( "About to start {0} process for TM3", this.nbProc );
            for( int i=0; i<this.nbProc; i++ )
            {
                ToneMapStep3ThreadedDelegate dlg = new ToneMapStep3ThreadedDelegate( ToneMapStep3Threaded );
                this.results[ i ] = dlg.BeginInvoke( 
                    docType, 
                    width, height,
                    spp, rowStrideOut,            // samples per pixel, bits per sample
                    tmParam,
                    ldrBits,
                    lumParam,
                    expLut, camCurve, 
                    pImage, map,
                    histo,
                    resLdrImage,
                    i, this.nbProc,
                    null, null );
                Quarevel.Utils.MiscUtils.TraceMsg( "process TM3 #{0} started", i );
            }
            WaitForThreads();
            CheckForErrors();
        }

        #region IDisposable Members

        /// <summary>
        /// Only drops the references. After this, a tone-mapping call throws when it tries to store
        /// a handle, so the instance must not be reused.
        /// </summary>
        public void Dispose()
        {
			if ( this.results != null )
                this.results = null;
			if ( this.processExceptions != null )
                this.processExceptions = null;
        }

        #endregion
	}
}
