using System;

using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;

namespace AldeFen.Processing.Batch
{
	/// <summary>
	/// Converter: a BatchProcessor that converts single files, each input a set of its own,
	/// into the file of the same index in OutputImages
	/// </summary>
	public class Converter : BatchProcessor
	{
		#region Members
		private string[] outputImages = null;
		private EConvertType conversionType = EConvertType.Unset;
		private bool removeWatermark = false;
		private int scratchDisk = 0;
		#endregion
		#region Properties
		/// <value>The output file of each input, in the output path</value>
		public string[] OutputImages
		{
			get { return outputImages; }
			set { outputImages = value; }
		}
		/// <value>Format of the outputs: the batch's LDR save type</value>
		public EImageFormatType OutputImageFormat
		{
			get { return LdrSaveType; }
			set { LdrSaveType = value; }
		}
		public EConvertType ConversionType
		{
			get { return conversionType; }
			set { conversionType = value; }
		}
		public bool RemoveWatermark
		{
			get { return removeWatermark; }
			set { removeWatermark = value; }
		}
		/// <value>Passed on as the scratch disk switch</value>
		public int ScratchDisk
		{
			get { return scratchDisk; }
			set { scratchDisk = value; }
		}
		#endregion
		/// <summary>
		/// A single file is not aligned
		/// </summary>
		public Converter()
		{
			AlignImages = false;
		}
		#region Methods
		/// <summary>
		/// The batch arguments, then the scratch disk and the output's own name (custom naming),
		/// which replace the batch naming since later switches win
		/// </summary>
		protected override string BuildArguments()
		{
			return base.BuildArguments() + string.Format("{0} {1} {2} {3} {4} \"{5}\" ",
				QuarevelConstants.CommandLineScatchDisk, ScratchDisk,
				QuarevelConstants.CommandLineNaming, QuarevelConstants.CommandLineNamingCustom,
				QuarevelConstants.CommandLineSetCustomOutputName, FileUtils.GetFileWithoutExt(outputImages[ProgressGlobal]));
		}
		/// <summary>
		/// Converts every input; the outputs replace files of the same names. A failure of the
		/// command-line processor is thrown as a ConverterException with its code.
		/// </summary>
		public new void StartBatchProcess()
		{
			int[] sets = new int[InputImages.Length];
			for (int i = 0; i < sets.Length; i++)
			{
				sets[i] = 1;
				FileUtils.DeleteFile(outputImages[i]);
			}
			NumberOfImagesInSet = sets;
			base.StartBatchProcess();
			if (LastReturnCode < 0)
				throw new ConverterException(LastReturnCode);
		}
		#endregion
	}
}
