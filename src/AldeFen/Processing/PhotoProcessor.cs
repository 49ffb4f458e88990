using System;
using System.Threading;
using System.Collections;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;
using AldeFen.Processing.Settings;

namespace AldeFen.Processing
{
	/// <summary>
	/// Basic engine to take input images and process them
	/// </summary>
	public abstract class PhotoProcessor : IDisposable, IProcess
	{
        private string name = "Unamed process";
        /// <summary>
        /// Identification name of this processor
        /// </summary>
        public string Name { get { return name; } set { name = value; } }
        private int nbProc = 1;
        /// <summary>
        /// Number of image loaders currently running
        /// </summary>
        private int nbRunningLoader;
        /// <summary>
		/// Original images. They are not modified by process
		/// </summary>
		PhotoImage[] input;
        /// <summary>
        /// Final images. These images can be reloaded if process was a DefaultOutput
        /// </summary>
        PhotoImage[] output;
        /// <summary>
        /// If true (default: true), the processor will first load the images if still not in memory
        /// </summary>
        protected bool doLoadImages = true;
        private bool clearImagesBufferOnLoad = true;
        /// <summary>
        /// If true (default: true), the images are loaded as a batch
        /// </summary>
        protected bool loadAsBatch = true;
        /// <summary>
        /// If true (default: true), the processor will first load the images if still not in memory
        /// </summary>
        public bool LoadImagesRequired { get { return doLoadImages; } set { doLoadImages = value; } }
        /// <summary>
        /// If true (default: true), the processor will clear the big memory buffer where the images are supposed to be loaded
        /// </summary>
        public bool ClearImagesBufferOnLoad { get { return clearImagesBufferOnLoad; } set { clearImagesBufferOnLoad = value; } }
        private ProgressNotifier progressMeter;
        /// <summary>
        /// Class allowing to notify a GUI aobut process progress
        /// </summary>
        public ProgressNotifier ProgressMeter
        {
            get
            {
                if (progressMeter == null)
                    progressMeter = new ProgressNotifier();
                return progressMeter;
            }
            set { progressMeter = value; }
        }
        /// <summary>
		/// Images used as input of process
		/// </summary>
		public PhotoImage[] InputPhotos
		{
			get { return input; }
			set { input = value; }
		}
		/// <summary>
		/// Gets or sets the input PhotoImage
		/// </summary>
		public PhotoImage InputPhoto
		{
			// Throws when no inputs are set; the setter creates a one-slot array only when none
			// exists and otherwise replaces slot 0.
			get { return input[0]; }
			set
			{
				if (input == null) input = new PhotoImage[1];
				input[0] = value;
			}
		}
		/// <summary>
		/// Gets all the images as one buffer
		/// </summary>
        public IntPtr InputPhotosBuffer
        {
            get
            {
                // The first read of the buffer checks the inputs and loads them, so this getter
                // can throw QuarevelException and can allocate a large block.
                if (imagesBuffer == IntPtr.Zero)
                {
                    CheckIntegrity();
                    LoadImages();
                }
                return imagesBuffer;
            }
            set {imagesBuffer = value;}
        }
        /// <summary>
        /// Gets or sets the output PhotoImage's
        /// </summary>
        public virtual PhotoImage[] OutputPhotos
        {
            get { return output; }
            set { output = value; }
        }
        /// <summary>
		/// If DefaultOutput, this is the PhotoImage output
		/// </summary>
		public virtual PhotoImage OutputPhoto
        {
            get
            {
                return OutputPhotos != null && OutputPhotos.Length > 0 ? OutputPhotos[0] : null;
            }
            set
            {
                // Setting a single output replaces the whole output array with one element.
                OutputPhotos = new PhotoImage[1];
                OutputPhotos[0] = value;
            }
        }

        protected bool useGlobalBuffer;
        /// <summary>
        /// Defines if the output images will we stored in only one big buffer (default true).
        /// This only applies to images where OutputAsBuffer is true.
        /// </summary>
        public bool UseGlobalBuffer { get { return useGlobalBuffer; } set { useGlobalBuffer = value; } }
        /// <summary>
        /// Is the output image in one whole buffer?
        /// </summary>
        public bool HasGlobalBuffer { get { return imagesBuffer != IntPtr.Zero && useGlobalBuffer; } }
        protected bool loadThreaded;
        /// <summary>
        /// If true, the images are loaded asynchronously when more than one processor is available
        /// </summary>
        public bool LoadThreaded { get { return loadThreaded && nbProc > 1; } set { loadThreaded = value; } }
        
        /// <summary>
		/// Settings to be passed on in all cases. Generic use.
		/// </summary>
        protected XmpSettings settings;

		#region Buffer size, dimensions, profiles and I/O attributes

        /// <summary>
        /// Returns number really loaded images
        /// </summary>
        protected int NbImages { get { return InputPhotos.Length; } }
        /// <summary>
		/// Precalculated number of steps to update progress bar
		/// </summary>
		protected int NumSteps
		{
			get
			{
				// One step per image for loading, the subclass's numSteps, one align step when
				// needed, plus 2. Example: 3 images, numSteps 1, aligning: 3 + 1 + 2 + 1 = 7.
				return NbImages + numSteps + 2 + AlignSteps;
			}
		}
        /// <summary>
		/// Tells if few integrity fields are defined
		/// </summary>
		protected bool isIntegre;
        /// <summary>
		/// Tells if few integrity fields are defined
		/// </summary>
		public bool IsIntegre { get { return isIntegre; } set { isIntegre = value; } }
		
        
        /// <summary>
		/// Tells if this process is issued from a preview process
		/// </summary>
		protected bool isPreview;
        /// <summary>
		/// Tells if this process is issued from a preview process
		/// </summary>
		public bool IsPreview { get { return isPreview; } set { isPreview = value; } }

        protected bool isLoupe;
        /// <summary>
		/// Tells if this process is issued from a loupe process
		/// </summary>
		public bool IsLoupe { get { return isLoupe; } set { isLoupe = value; } }

        /// <summary>
		/// Tells to what extent the preview image is smalelr than the original image
		/// </summary>
        protected float previewToSourceRatio = 0;
        /// <summary>
		/// Tells to what extent the preview image is smalelr than the original image
		/// </summary>
		public float PreviewToSourceRatio
		{
			get
			{
                // Zero or negative means no ratio was set, so 1 is used.
                if (previewToSourceRatio > 0)
                    return previewToSourceRatio;
                return 1;
            }
            set { previewToSourceRatio = value; }
		}

		/// <summary>
        /// Access to the color profile (EOutputColorType) property
		/// </summary>
		public EColorProfile OutputColorSpace
		{
			// A missing or non-int setting reads as profile 0.
			get { return (EColorProfile) GetPropertyInt("OutputColorSpace"); }
            set { this["OutputColorSpace"] = (int) value; }
		}

        /// <summary>
		/// Tells if any of the input images are Camera RAWs
		/// </summary>
		public bool HasRaws
		{
			get
			{
                bool res = false;
                if(InputPhotos != null && InputPhotos.Length >0)
                {
                    foreach (PhotoImage img in InputPhotos)
                        if (img.IsRaw)
                            res = true;
                }
                return res;
            }
		}
        #endregion

		/// <summary>
		/// Gets and sets any settings for the process
		/// </summary>
		/// <param name="key">Settings' key to find value</param>
		/// <returns>The value</returns>
        public object this[string key]
        {
            get { return settings[key]; }
            set { settings[key] = value; }
        }

        /// <summary>
        /// Define whether the images are have to be aligned before process
        /// </summary>
        public bool AlignImages
        {
            get { return settings.AlignImages; }
            set { settings.AlignImages = value; }
        }
        /// <summary>
        /// Type of alignment algorithm used
        /// </summary>
        public EAlignmentType AlignmentType
        {
            get { return settings.AlignmentType; }
            set { settings.AlignmentType = value; }
        }
        /// <summary>
        /// If true, the images will be cropped after align if local transform used
        /// or they will be all translated of the same amount if global transform used
        /// </summary>
        public bool AlignmentCrop
        {
            get { return settings.AlignmentCrop; }
            set { settings.AlignmentCrop = value; }
        }
        /// <summary>
        /// Supplementary aligning steps required (0 or 1)
        /// </summary>
        protected int AlignSteps
        {
            // Once an alignment has run the step no longer counts; CheckIntegrity resets
            // imagesAligned to false.
            get { return AlignImages && !imagesAligned ? 1 : 0; }
        }
        /// <summary>
        /// Used to name the outputFile when no file name given.
        /// </summary>
        protected virtual string FileSuffix
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// Duration calculated after each processing is done
        /// </summary>
        public TimeSpan ProcessDuration { get { return endTime - startTime; } }
        /// <summary>
        /// Various infos related to the result of process.
        /// Used to dump or save in a wrapper like XMP
        /// </summary>
        public Hashtable Properties
        {
            get
            {
                Hashtable ps = new Hashtable();
                // Returns a copy; changes to it do not reach the settings until assigned back.
                foreach (DictionaryEntry o in settings)
                    ps.Add(o.Key, o.Value);
                return ps;
            }
            set
            {
                if (value != null)
                {
                    foreach (DictionaryEntry o in value)
                        this[(string)o.Key] = o.Value;
                }
            }
        }

        bool disposeInput = true;
        /// <summary>
        /// Should the input image be disposed after process finished? Default: true
        /// </summary>
        public bool DisposeInput { get { return disposeInput; } set { disposeInput = value; } }
        bool disposeOutput = false;
        /// <summary>
        /// Should the output image be disposed when PhotoProcessor is disposed? Default: false
        /// </summary>
        public bool DisposeOutput { get { return disposeOutput; } set { disposeOutput = value; } }
        /// <summary>
        /// Thread were the process is run. null if no process running
        /// </summary>
        protected Thread processThread;
        ProcessingDoneHandler callBack;
        /// <summary>
        /// Last exception if state is in error
        /// </summary>
        Exception lastException;
        /// <summary>
        /// Last exception if state is in error
        /// </summary>
        public Exception LastException { get { return lastException; } set { lastException = value; } }
        /// <summary>
        /// ICC profile buffer
        /// </summary>
        protected byte[] profileBuffer;
        /// <summary>
        /// ICC profile buffer
        /// </summary>
        public byte[] ProfileBuffer { get { return profileBuffer; } set { profileBuffer = value; } }
        #region Image properties used for integrity
        /// <summary>
		/// Raw info buffer to be used by this buffer. It will usually be used for pipelining raw loader and raw developer
		/// </summary>
		public ImageInfo rawInfo;
        /// <summary>
		/// Width of each input image
		/// </summary>
		public int w;
        /// <summary>
		/// Height of each input image
		/// </summary>
		public int h;
        /// <summary>
		/// Bits per sample: 8 or 16
		/// </summary>
		public int bpsIn;
        /// <summary>
		/// Bits per sample of the output
		/// </summary>
		public int bpsOut;
        /// <summary>
		/// Samples per pixel: must be 4 for CMYK images, 3 for others
		/// </summary>
		public int spp;
        private int sizeEstimated;
        /// <summary>
		/// Size of one input buffer
		/// </summary>
		public int size;
        /// <summary>
		/// Stride of one input buffer
		/// </summary>
		public int stride;
        /// <summary>
		/// True if the image have its pixel on 3 byte depth
		/// </summary>
		protected bool bytesUnAligned;
        /// <summary>
		/// Length of the embedded ICC profile
		/// </summary>
		public int profileLen;
        /// <summary>
		/// Length of the embedded IPTC profile
		/// </summary>
		public int ipctLen;
        /// <summary>
		/// Holds the Exif data
		/// </summary>
		protected int[] exifBuffer;
        /// <summary>
		/// Holds the GPS data
		/// </summary>
        protected int[] gpsBuffer;
        /// <summary>
		/// Buffer containing IPTC data
		/// </summary>
        protected byte[] iptcBuffer;
        /// <summary>
		/// Input filename. Used to save JPEG EXIF data
		/// </summary>
        protected string fileName;
        /// <summary>
		/// DPI resolution of image
		/// </summary>
		public int dpi;
        /// <summary>
		/// See EImageOrientation.. PIL Orientation: 1 (Normal), 3 (Rotated 180), 6 (Rotated 90 - clockwise), 8 (Rotated 90 - counter-clockwise)
		/// </summary>
		public int orientation;
        /// <summary>
        /// The shared input/output buffer
        /// </summary>
        protected IntPtr imagesBuffer;
        /// <summary>
        /// Format of the loaded images
        /// </summary>
        protected EImageFormatType imageFormat;
        /// <summary>
        /// Measure the processing time
        /// </summary>
        DateTime startTime, endTime;
        /// <summary>
        /// Number of steps in the algorithm
        /// </summary>
        protected int numSteps;
        /// <summary>
		/// If true, when the input images are loaded (if need) they won't remain into memory
		/// </summary>
        protected bool loadImage;
        /// <summary>
        /// Tells whether images are already aligned
        /// </summary>
        bool imagesAligned;
        #endregion

        #region ExecuteProcess/OnProcess
        /// <summary>
        /// Cause the process to apply, called from within thread
        /// </summary>
        protected abstract void ProcessPhoto();

        /// <summary>
        /// Execute the process. PhotoImage
        /// </summary>
        /// <returns>Not used</returns>
        public bool ExecuteProcess()
        {
            try
            {
                startTime = DateTime.Now;
                MiscUtils.TraceMsg("({0}) Initializing process", Name);
                InitProcess();
                MiscUtils.TraceMsg("({0}) Starting progress", Name);
                ProgressMeter.StartProgress();
                MiscUtils.TraceMsg("({0}) Checking integrity: {1}", Name, doLoadImages);
                // The integrity check is skipped when a caller has already set IsIntegre;
                // LoadImages checks again afterwards anyway.
                if (!isIntegre) CheckIntegrity();
                TraceMemory();
                MiscUtils.TraceMsg("({0}) Preloading", Name);
                PreLoading();
                MiscUtils.TraceMsg("({0}) About to load images: {1}", Name, doLoadImages);
                // With doLoadImages false the subclass must supply imagesBuffer itself before
                // ProcessPhoto runs.
                if (doLoadImages)
                {
                    int res = LoadImages();
                    MiscUtils.TraceMsg("({0}) Images loaded: {1}", Name, res);
                }
                if (AlignImages && !imagesAligned)
                {
                    MiscUtils.TraceMsg("({0}) Aligning images", Name);
                    // Alignment reports as the step right after the last image load, NbImages + 1.
                    ProgressMeter.SetProgress(LocalText.TextTxtAlign, NbImages + 1, NumSteps);
                    SetImagesAlignment();
                }
                MiscUtils.TraceMemory(string.Format("<({1})Before pp {0}>", sizeEstimated, Name), sizeEstimated / 1024);
                DumpProperties();
			
                ProcessPhoto();//-------------------------------------------
			
                endTime = DateTime.Now;
                MiscUtils.TraceMemory(string.Format("<({1})After pp {0}>", ProcessDuration, Name));
                DumpOutput();
            }
            catch (Exception ex)
            {
                MiscUtils.TraceMsg("Got Exception in Process '{0}':\n{1}", Name, ex);
                // Rethrown with its stack kept so InvokeExecuteProcess can tell an abort from a
                // fatal error.
                throw;
            }
            return true;
        }
        /// <summary>
        /// Wait for process to end or make the code crash.
        /// Not usually called directly but by StartProcess.
        /// </summary>
        public void InvokeExecuteProcess()
        {
            EProcessDoneState state = EProcessDoneState.Success;
            try
            {
                ExecuteProcess();
            }
            catch (Exception ex)
            {
                MiscUtils.TraceMsg("Got Exception in Process invokation of '{0}':\n{1}", Name, ex);

                // An abort from StopProcessing is reported as Abort and is not stored in
                // LastException.
                if (ex is ThreadAbortException)
                    state = EProcessDoneState.Abort;
                else
                {
                    state = EProcessDoneState.Error;
                    LastException = ex;
                }
            }
            finally
            {
                // PostProcess runs only after a successful full process, never for previews.
                if (!IsPreview && state == EProcessDoneState.Success)
                    PostProcess();

                // The callback is queued on the thread pool once PostProcess is done.
                if (callBack != null)
                    callBack.BeginInvoke(this, state, null, null);
            }
        }
        #endregion ExecuteProcess/OnProcess

        #region StartProcess
        /// <summary>
        /// Asynchronously start the process
        /// </summary>
        /// <param name="callBack">The callback to call after asynchronous process done</param>
        public void StartProcess(ProcessingDoneHandler callBack)
        {
            this.callBack = callBack;
            // A new thread is made on every call; an earlier thread reference is replaced without
            // being stopped.
            processThread = new Thread(new ThreadStart(InvokeExecuteProcess));
            processThread.Start();
        }
        /// <summary>
        /// Tells to stop the asynchronous process as soon as (try to :) ) possible
        /// </summary>
        public void StopProcessing()
        {
            if (processThread != null)
            {
                // Thread.Abort raises ThreadAbortException on the worker, which
                // InvokeExecuteProcess reports as Abort.
                if (processThread.IsAlive)
                    processThread.Abort();
            }
        }
        #endregion

        #region LoadInputPhotos
        /// <summary>
        /// This function can be called by the converting application to load up the input photos as shared input and output buffer
		/// The buffers will be deleted when ondestroy is called as wrapper
        /// </summary>
        /// <param name="fileNames">fileNames Images to be opened</param>
		public void LoadInputPhotos(string[] fileNames)
		{
			// Replaces the previous input array without disposing its images.
			input = new PhotoImage[fileNames.Length];
			for (int i=0; i<fileNames.Length; i++)
				input[i] = new PhotoImage(fileNames[i], false);
        }
        #endregion

        #region PropertyGet
        /// <summary>
        /// Gets a property as an int
        /// </summary>
        /// <param name="key">The settings key that has the value set</param>
        /// <returns>the int or default 0 if not existent</returns>
        public int GetPropertyInt(string key)
        {
            object o = this[key];
            // Only a value stored as an int counts; a long or string holding a number gives 0.
            if (o != null && o is int)
                return (int)this[key];
            return 0;
        }
        /// <summary>
        /// Gets a property as a float
        /// </summary>
        /// <param name="key">The settings key that has the value set</param>
        /// <returns>the float or default 0 if not existent</returns>
        public float GetPropertyFloat(string key)
        {
            object o = this[key];
            if (o != null && o is float)
                return (float)this[key];
            return 0;
        }
        /// <summary>
        /// Gets a property as a string
        /// </summary>
        /// <param name="key">The settings key that has the value set</param>
        /// <returns>the string or empty if not existent</returns>
        public string GetPropertyString(string key)
        {
            object o = this[key];
            if (o != null && o is string)
                return (string)this[key];
            return string.Empty;
        }
        /// <summary>
        /// Gets a property as a boolean
        /// </summary>
        /// <param name="key">The settings key that has the value set</param>
        /// <returns>the boolean or false if not existent</returns>
        public bool GetPropertyBool(string key)
        {
            object o = this[key];
            if (o != null && o is bool)
                return (bool)this[key];
            return false;
        }
        #endregion

        #region GetOutputFileName
        /// <summary>
        /// Return the longest root string in two strings
        /// </summary>
        /// <param name="fic1"></param>
        /// <param name="fic2"></param>
        /// <param name="minSeuilLen"></param>
        /// <returns></returns>
        static string DebutCommun(string fic1, string fic2, int minSeuilLen)
        {
            // Returns null when the common prefix is not longer than minSeuilLen characters.
            // Example: "IMG_0012" and "IMG_0013" give i = 8 at the break, so the result is
            // "IMG_001".
            string res = null;
            int i = 1;
            int max = fic1.Length;
            if (fic2.Length < max)
                max = fic2.Length;
            for (; i <= max; i++)
            {
                if (fic1.Substring(0, i) != fic2.Substring(0, i))
                {
                    break;
                }
            }
            // i is one past the last matching length, so the prefix is Substring(0, i - 1).
            if (i > minSeuilLen)
                res = fic1.Substring(0, i - 1);
            return res;
        }
        /// <summary>
        /// Return the biggest match root string in all input files. 
        /// </summary>
        /// <param name="inputFileNames">Input file names</param>
        /// <returns>The bigger common root</returns>
        public static string GetCombinedFileName(string[] inputFileNames)
        {
            if (inputFileNames == null || inputFileNames.Length <= 0)
                return null;

            string res = null;                              // Resulting file name
            string strFile0 = null;

            string comp = null;							// Buffer to hold comparing string

            int maxFileNameLen = 0;
            int cnt = 0;

            foreach (string inputFileName in inputFileNames)
            {
                if (inputFileName == null)
                    continue;

                if (inputFileName.Length > maxFileNameLen)
                    maxFileNameLen = inputFileName.Length;

                // Null names are skipped and do not count; the first non-null name is the base and
                // each later one shrinks the common prefix.
                if (cnt == 0)
                    strFile0 = inputFileName;								// take first file name
                else if (cnt == 1)
                    comp = DebutCommun(strFile0, inputFileName, 2);		// take the common beginning
                else if (cnt > 1 && comp != null)
                    comp = DebutCommun(comp, inputFileName, 2);				// take the common beginning
                cnt++;
            }
            cnt = 0;
            // Names are joined only when the longest name is less than 8 characters past the
            // common prefix. Example: "IMG_0012", "IMG_0013" give "IMG_0012_2_3"-style tails
            // joined with "_" after the full first name.
            if (comp != null && maxFileNameLen - comp.Length < 8)
            {
                res = strFile0;
                foreach (string inputFileName in inputFileNames)
                {
                    if (inputFileName == null)
                        continue;
                    // Each later name adds only its part after the common prefix, joined with "_".
                    if (cnt > 0) res += "_" + inputFileName.Substring(comp.Length);
                    cnt++;
                }
            }
            // With more than 7 names, or with no usable prefix, the name becomes the first name
            // plus "And", the count of the other names and "more". Example: 10 files starting with
            // "DSC1" give "DSC1And9more".
            if (res == null || inputFileNames.Length > 7)
            {
                if (strFile0 != null)
                    res = strFile0 + "And" + (inputFileNames.Length - 1) + "more";
            }
            return res;
        }
        /// <summary>
        /// Calculate the appropriate output file name from an array of input file path or name
        /// </summary>
        /// <returns></returns>
        public string GetCombinedFileName()
        {
            string res = null;
            if (InputPhotos != null && InputPhotos.Length > 0)
            {
                string[] inputFileNames = new string[InputPhotos.Length];

                for (int i = 0; i < InputPhotos.Length; i++)
                    inputFileNames[i] = InputPhotos[i].ShortFileNameNoExt;
                res = GetCombinedFileName(inputFileNames);
            }
            return res;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Typical cleanup
        /// </summary>
        public virtual void Dispose()
        {
            if (input != null && DisposeInput)
            {
                for (int i = 0; i < input.Length; i++)
                {
                    PhotoImage p = input[i];
                    if (p != null)
                    {
                        // The generation is read before Dispose so only that generation and
                        // younger ones are collected for each image.
                        int gen = GC.GetGeneration(p);
                        p.Dispose();
                        p = null;
                        input[i] = null;
                        //Collect this generation plus any younger generations
                        GC.Collect(gen);
                    }
                }
                input = null;
            }
            if (output != null && DisposeOutput)
            {
                for (int i = 0; i < output.Length; i++)
                {
                    PhotoImage p = output[i];
                    if (p != null)
                    {
                        int gen = GC.GetGeneration(p);
                        p.Dispose();
                        p = null;
                        output[i] = null;
                        //Collect this generation plus any younger generations
                        GC.Collect(gen);
                    }
                }
                output = null;
            }
            // The shared buffer is always freed, whatever DisposeInput and DisposeOutput say.
            DisposeImagesBuffer();
        }

        /// <summary>
        /// Dispose just the buffer
        /// </summary>
        public void DisposeImagesBuffer()
        {
            if (imagesBuffer != IntPtr.Zero)
            {
                // Set to Zero after freeing so a second call does nothing and InputPhotosBuffer
                // reloads rather than returning freed memory.
                MemoryManager.FreeMem(imagesBuffer);
                imagesBuffer = IntPtr.Zero;
            }
            // Full collections with finalizers in between help release memory held by disposed
            // images before the next large allocation.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        #endregion Dispose

        #region Loader related functions
        /// <summary>
        /// Interface an asynchronous call to an image load
        /// </summary>
        /// <param name="imageIndex">The index of the image in the Input array</param>
        delegate void LoadImageHandler(int imageIndex);
        /// <summary>
        /// Routine to copy on entire image buffer to the global buffer.
        /// This global buffer is many times bigger than real img size
        /// and alignment became an issue for MMX processes. This routine
        /// fixes this
        /// </summary>
        /// <param name="imageIndex"></param>
        protected virtual void LoadImageBuffer(int imageIndex)
        {
            InputPhotos[imageIndex].LoadBuffer(loadAsBatch);
        }
        /// <summary>
        /// Do the loading in a separate thread or the same as the caller
        /// </summary>
        /// <param name="imageIndex">The frame to be loaded</param>
        protected virtual void LoadImageBufferBase(int imageIndex)
        {
            if (LoadThreaded)
            {
                while (nbRunningLoader >= nbProc);
                nbRunningLoader++;
                MiscUtils.TraceMsg("<*<*<*<*<*Starting a new loader: {0}>*>*>*>*>*", nbRunningLoader);
                LoadImageHandler handler = new LoadImageHandler(LoadImageBuffer);
                // Loading runs on a thread-pool delegate; OneImageBufferLoaded lowers the running
                // count when it ends.
                handler.BeginInvoke(imageIndex, new AsyncCallback(OneImageBufferLoaded), null);
            }
            else
                LoadImageBuffer(imageIndex);
        }
        /// <summary>
        /// Called asynchronously when a image load is done
        /// </summary>
        /// <param name="res">Result of the async process. Not used here</param>
        protected void OneImageBufferLoaded(IAsyncResult res)
		{
            // Balances the increment made in LoadImageBufferBase before each asynchronous load.
            nbRunningLoader--;
            MiscUtils.TraceMsg("<*<*<*<*<*Reducing running loader: {0}>*>*>*>*>*", nbRunningLoader);
		}
        /// <summary>
        /// The global buffer should have enough space to hold all images plus extra space
        /// to secure when image coming from raw is bigger than TIF buffer. reStack makes
        /// sure that all images are stack one right after the other in the same buffer
        /// </summary>
        private unsafe void ReStackBigBuffer(int oldSize)
        {
            int tgtSize = size;
            byte* buf = (byte*)imagesBuffer;
            int pass = oldSize;
            int tg = tgtSize;
            for (int i = 1; i < NbImages; i++)
            {
                for (int j = 0; j < tgtSize; j++)
                    buf[j + tg] = buf[j + pass];
                pass += oldSize;
                tg += tgtSize;
            }
        }
        /// <summary>
        /// Ask for each image to be loaded into a buffer cutting it to match the photo size. Alignment
        /// is also forced the in same time
        /// </summary>
        /// <param name="keepIndividualBuffers"></param>
        /// <returns></returns>
		protected int LoadImages(bool keepIndividualBuffers)
		{
            MiscUtils.TraceMemory(string.Format("({0})pp.image.loads.a", Name));
            if (clearImagesBufferOnLoad && imagesBuffer != IntPtr.Zero)
                DisposeImagesBuffer();
            MiscUtils.TraceMemory(string.Format("({0})pp.image.loads.b", Name));
            int previousSize = size;
			for (int i=0; i<NbImages; i++) 
			{
                PhotoImage img = InputPhotos[i];
                MiscUtils.TraceMemory(string.Format("({0})pp.image.loading.{1}", Name, i));
                MiscUtils.TraceMsg("({0})\n{1}", Name, img.GetDebugDump());
                // Images that already hold a buffer are not reloaded, and only buffers loaded here
                // are removed after the copy below.
                loadImage = !img.HasBuffer;
                string loadTile = img.RealFormat == EImageFormatType.Raw ? 
                    string.Format(LocalText.TextTxtLoad3, img.ShortFileName) : LocalText.TextTxtLoad2;
                ProgressMeter.SetProgress(loadTile, i + 1, NumSteps);

                MiscUtils.TraceMemory(string.Format("({0})pp.image.loading.a", Name));

                // The buffer is created once, sized from the first image's properties; later
                // images reuse it, so every image must match the first, as CheckIntegrity
                // enforces.
                if (imagesBuffer == IntPtr.Zero)
                {
                    MiscUtils.TraceMsg("({0})About to set bb", Name);
                    SetImageProperties();
                    MiscUtils.TraceMsg("({10})w={0}\r\nh={1}\r\nbps={2}\r\nspp={3}\r\nsize={4}\r\nstride={5}\r\ndpi={6}\r\nimf={7}\r\nipctl={8}\r\npl={9}",
                        w, h, bpsIn, spp, size, stride, dpi, imageFormat, ipctLen, profileLen, Name);
                    MiscUtils.TraceMsg("({3})exfl={0}\r\ngpsl={1}\r\nrpl={2}",
                        exifBuffer != null ? exifBuffer.Length : -1, gpsBuffer != null ? gpsBuffer.Length : -1, profileBuffer != null ? profileBuffer.Length : -1, Name);

                    // One slot of size bytes per image, laid end to end; slot i starts at i *
                    // size. Example: 3 images of 10,000,000 bytes need 30,000,000 bytes.
                    int globalBufferSize = size * NbImages;
                    if (Downsize16To8)
                    {
                        // When 16-bit samples are loaded as 8-bit each image needs about size / 2,
                        // and one extra half-size slot is kept. Example: size 20,000,000 with 3
                        // images gives 10,000,000 * 4 = 40,000,000 bytes.
                        globalBufferSize = size / 2 * (NbImages + 1);
                        foreach (PhotoImage p in this.InputPhotos)
                            p.Load16As8 = true;
                    }

                    MiscUtils.TraceMsg("({0})bblen before raw={1}", Name, globalBufferSize);

                    if (InputPhoto.IsRaw)
                    {
                        ImageInfo info = rawInfo != null ? rawInfo : InputPhoto.Info;

                        // A RAW can decode larger than the first image reports, so the buffer
                        // grows by the gap between the reported Width * Height at 4 samples of 2
                        // bytes, as PhotoImage.GetRawBuffer allows, and at 3 samples of 2 bytes.
                        // Example: 4000x3000 gives 96,000,000 - 72,000,000 = 24,000,000 extra
                        // bytes.
                        globalBufferSize += info.Width * info.Height * 4 * 2 - info.Width * info.Height * 3 * 2;
					}

                    MiscUtils.TraceMsg("({0})bblen={1}", Name, globalBufferSize);
                   
                    imagesBuffer =  MemoryManager.AllocMem(globalBufferSize).Address;
                    MiscUtils.TraceMemory(string.Format("({0})pp.bb.created", Name));
                }
				
                if (useGlobalBuffer)
                {
                    img.GlobalIndex = i;
                    img.GlobalImageBuffer = imagesBuffer;
                }

                MiscUtils.TraceMemory(string.Format("({0})pp.image.loading.aa", Name));

                if (loadImage)
					LoadImageBufferBase(i);

                MiscUtils.TraceMemory(string.Format("({0})pp.image.loading.b", Name));

                // The inner if/else is the body of this if, so neither copy runs when images load
                // straight into the global buffer. Padded rows are packed, as alignment and the
                // blending read the slots; images loaded as 8 bits hold packed rows already.
                if (!useGlobalBuffer)
                if (Downsize16To8)
                    InteropWrapper.LoadImagesBufferFlat(i, w * h * spp, img.ImageBuffer, imagesBuffer);
                else if (bytesUnAligned)
                    InteropWrapper.LoadImagesBuffer(i, w, h, stride, spp, bpsIn, img.ImageBuffer, imagesBuffer);
                else
                    InteropWrapper.LoadImagesBufferFlat(i, size, img.ImageBuffer, imagesBuffer);

                MiscUtils.TraceMemory(string.Format("({0})pp.image.loading.c", Name));
                if (loadImage && !useGlobalBuffer)
                    img.RemoveBuffer();
                MiscUtils.TraceMemory(string.Format("({0})pp.image.loading.d.#{1}", Name, i));
            }
            MiscUtils.TraceMsg("({0})Waiting for all Loading done", Name);
			// Spins until every asynchronous loader has called OneImageBufferLoaded; the buffer is
			// not complete before then.
			if (LoadThreaded)
				while (nbRunningLoader > 0);
            // After 16-to-8 loading the per-image properties change, so size and stride are read
            // again before anything uses them.
            if (Downsize16To8)
                SetImageProperties();
            // reposition buffers when not all images are same size
            // or buffer as bigger than real use
            if (InputPhoto.Width < w || InputPhoto.Height < h)
            {
                SetImageProperties();
                ReStackBigBuffer(previousSize);
            }
            MiscUtils.TraceMsg("({0})Loading done", Name);
			if (!keepIndividualBuffers)
			{
				foreach (PhotoImage img in InputPhotos)
					img.RemoveBuffer();
			}
            MiscUtils.TraceMemory(string.Format("({0})pp.image.loaded", Name));
			// Runs after loading so that w, h and the other fields match the buffer contents, and
			// sets isIntegre.
			CheckIntegrity();
			return 1;
		}

        /// <summary>
        /// Ask for each image to be loaded into a buffer cutting it to match the photo size. Alignment
        /// is also forced the in same time
        /// </summary>
        /// <returns></returns>
        public int LoadImages()
        {
            return LoadImages(true);
        }

        /// <summary>
		/// Align the images
		/// </summary>
		public void SetImagesAlignment()
		{
            MiscUtils.TraceMsg("In SetImagesAlignment");
            int isGlobal = 0;
            // With AlignmentCrop off, alignment is global (1); with it on, local (0).
            if (!AlignmentCrop)
                isGlobal = 1;
            if (AlignmentType == EAlignmentType.Translation)
            {
                MiscUtils.TraceMsg("({0}) Aligning images tr", Name);
                int[] dimRes = InteropWrapper.AlignImages(isGlobal, NbImages, w, h, spp, bpsIn, imagesBuffer);
                MiscUtils.TraceMsg("dimRes={0}", MiscUtils.DumpArray(dimRes));
                // Alignment can crop, so the width and height it returns replace w and h for all
                // later steps.
                w = dimRes[0];
                h = dimRes[1];
            }
            else if (AlignmentType == EAlignmentType.Rotation)
            {
                MiscUtils.TraceMsg("({0}) Aligning images rt", Name);
                // The rotation search is limited to 10% of each side. Example: a 4000x3000 image
                // allows 400 and 300 pixel offsets.
                int max_offset_x = (int) (w*0.1f);
                int max_offset_y = (int) (h*0.1f);
                int[] dimRes = InteropWrapper.rt_align(isGlobal, max_offset_x, max_offset_y, NbImages, w, h, spp, bpsIn, imagesBuffer);
                MiscUtils.TraceMsg("dimRes={0}", MiscUtils.DumpArray(dimRes));
                w = dimRes[0];
                h = dimRes[1];
            }
            // The row stride of the results follows the width alignment leaves.
            stride = QuarevelLib.CalcRowStride(w, spp);
		}
        #endregion

        #region PreProcessing
        /// <summary>
        /// This function is overiden and called before bitmaps are loaded into memory; gives process chance to perform pre-processing operations - eg Align
        /// It is identical to OnInitProcess in PharLap
        /// </summary>
        protected virtual void InitProcess()
        {
            // Subclasses that override this and need more steps should set numSteps here, before
            // the progress totals are used.
            numSteps = 1;
		}

        /// <summary>
        /// Optional doing some processing before loading. This function is overiden and called after bitmaps are loaded into memory. This gives process a chance to perform any final preprocessing operations
        /// It is identical to OnPreProcess in pharlap
        /// </summary>
        protected virtual void PreLoading()
        {
		}

        /// <summary>
        /// Used in loader tracing
        /// </summary>
        void TraceMemory()
		{
        }
        #endregion
        #region PostProcessing
        
        /// <summary>
		/// This function is overiden and called after process have run and result have been loaded into memory as output buffer
		/// </summary>
		protected virtual void PostProcess()
		{
		}
        #endregion

        /// <summary>
		/// Gets the length in bytes to be needed physican memory during process to perform with good performance
		/// </summary>
        public virtual int MemoryNeeded
		{
			get
			{
                // Bytes per pixel: spp times bpsIn / 8. Example: 3 samples at 16 bits give 6.
                long pixSize = spp * (bpsIn >> 3);
                MiscUtils.TraceMsg("pixSize={0}, w={1}, h={2}, nbi={3}", pixSize, w, h, NbImages);
                // Per pixel: 21 fixed bytes, one working pixel and one pixel plus 4 bytes for each
                // image. Example: 4000x3000, 6-byte pixels, 3 images gives 12,000,000 * (21 + 6 +
                // 30) = 684,000,000 bytes.
                long mem = ((long)w) * ((long)h) * (21 + (pixSize) + (pixSize + 4) * NbImages + 0);
                MiscUtils.TraceMsg("memNeeded={0}", mem);
                // Shifting by 20 turns bytes into megabytes: 684,000,000 gives 652.
                mem >>= 20;
                MiscUtils.TraceMsg("realMemNeeded={0}", mem);
				return (int)mem;
			}
        }
        /// <summary>
        /// Tells wether the process should at least dowgrade 16 bit channels to 8
        /// </summary>
        public virtual bool Downsize16To8
        {
            get
            {
                // Only 16-bit inputs whose total pixel count across images tops 120,000,000 on a
                // 32-bit platform are halved. Example: 3 images of 6000x4000 give 72,000,000
                // pixels, so no downsizing.
                return bpsIn == 16 && w * h * NbImages > 120000000 && !RegistryAccess.IsPlatform64Bits;
            }
        }

        /// <summary>
		/// Set all local image parameters from first input files
		/// </summary>
		protected virtual void SetImageProperties()
		{
			w = InputPhoto.Width;
			h = InputPhoto.Height;
			bpsIn = InputPhoto.BitsPerSample;
			spp = InputPhoto.SamplesPerPixel;
			// loadAsBatch is passed so the buffer size matches how LoadImageBuffer will load the
			// pixels.
			size = InputPhoto.GetImageBufferSize(loadAsBatch);
			stride = InputPhoto.RowStride;
			// A stride larger than w * spp means padded rows, which have to be copied row by row.
			bytesUnAligned = stride > w * spp;
			dpi = InputPhoto.DPI;
			orientation = InputPhoto.Orientation;
            imageFormat = InputPhoto.ImageFormat;
			// EXIF data is taken once, from the image with the median exposure, and only its first
			// 42 values are kept.
			if (exifBuffer == null)
			{
                PhotoImage pi = InputPhotos[MedianPhotoIndex];
                if (pi != null && pi.ExifBuffer != null)
                {
                    int[] ebMedian = new int[QuarevelConstants.ExifLength];
                    Array.Copy(pi.ExifBuffer, ebMedian, QuarevelConstants.ExifLength);
                    this.exifBuffer = ebMedian;
                }
			}

            //Sets original GPS data from the first photo for later saving in Output
            gpsBuffer = InputPhoto.GpsBuffer;
			// A profile already given is kept; the first image's profile is used only when none
			// was set or its length is 0.
			if (profileBuffer == null || profileLen == 0)
			{
				profileBuffer = InputPhoto.IccProfile;
				profileLen = InputPhoto.ProfileLen;
			}
			
			iptcBuffer = InputPhoto.IptcBuffer;
			ipctLen = InputPhoto.IptcLen;
		}


        /// <summary>
        /// Confirm the integrity of the input photos by comparing the parameters of each, eg. dimensions
        /// </summary>
        /// <exception cref="QuarevelException">If image integrity check fails. Caller should check return value</exception>
		public virtual void CheckIntegrity()
		{
            if (InputPhotos != null && InputPhotos.Length > 0)
            {
                imagesAligned = false;
                SetImageProperties();
                fileName = InputPhoto.FileName;
                foreach (PhotoImage p in InputPhotos)
                {
                    // Every image must match the first one in size, depth, channels and format,
                    // because the shared buffer uses one slot layout.
                    if (w != p.Width || h != p.Height)
                        throw new QuarevelException(LocalText.TextMsgErrDim);
                    if (bpsIn != p.BitsPerSample)
                        throw new QuarevelException(LocalText.TextMsgErrDepth);
                    if (spp != p.SamplesPerPixel)
                        throw new QuarevelException(LocalText.TextMsgErrChannels);
                    if (imageFormat != p.ImageFormat)
                        throw new QuarevelException(LocalText.TextMsgErrFormat);
                }
                bytesUnAligned = stride > w * spp;
            }
            else
                throw new QuarevelException(LocalText.TextMsgErrProcessNoImages);
            //	Image attributes should be the same for all input images
			//    width, height, bps, SamplesPerPixel, ImageFormat

            isIntegre = true;
        }
        /// <summary>
		/// Allow one to set any property as a hashtable
		/// </summary>
        public void ApplySettings(IDictionary dict)
        {
            foreach (DictionaryEntry o in dict)
                this[(string)o.Key] = o.Value;
        }


        #region EV functions
        /// <summary>
		/// Gets the EV change from exifBuffer[EV] of each image and return it.
		/// </summary>
		/// <returns></returns>
        protected float[] GetDelta()
        {

            // The first 7 EXIF values of each image are flattened into one array, 7 per image, as
            // GetEV expects.
            float[] exifInfo = new float[NbImages * QuarevelConstants.ExpositionLength];
            //Fill buffer now. Easier than downcasting in proper dim class
            for (int i = 0; i < NbImages; i++)
                for (int j = 0; j < QuarevelConstants.ExpositionLength; j++)
                    exifInfo[i * QuarevelConstants.ExpositionLength + j] = InputPhotos[i].ExifBuffer[j];
            
			float[] EV = new float[NbImages];
			
			// GetEV processes the array sequentially, not as 2-D array.
			InteropWrapper.GetEV(NbImages, exifInfo);

            // GetEV leaves the EV of image i at index i of the array it was given.
            for (int i = 0; i < EV.Length; i++)
                EV[i] = exifInfo[i];
            return EV;
        }

        #endregion inputPhotoEV

        int MedianPhotoIndex
        {
            get
            {
                try
                {
                    float[] EV = GetDelta();
                    float evAvg = 0;
                    Hashtable h = new Hashtable(EV.Length);
                    for (int i = 0; i < EV.Length; i++)
                    {
                        // Maps each EV to its image index; images with equal EV share one key and
                        // the last index wins.
                        h[EV[i]] = i;
                        evAvg += EV[i];
                    }
                    evAvg /= EV.Length;
                    Array.Sort(EV);
                    // After sorting, the middle EV picks the image. Example: EVs -2, 0, 2 give the
                    // image with EV 0.
                    return (int)h[EV[NbImages / 2]];
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        #region Dump private info
        /// <summary>
		/// Dump the info about this process
		/// </summary>
		private void DumpProperties()
        {
        }
        /// <summary>
        /// Used for debug purposes
        /// </summary>
        private void DumpOutput()
        {
        }
        #endregion Dump private info
	}
}
