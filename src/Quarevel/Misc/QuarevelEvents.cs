/*
 * Groups the delegate signatures for the application's events as nested types, so code names them
 * through the class, such as QuarevelEvents.SettingsChangedHandler. ControlScaledHandler and
 * AutomationEventHandler pass a sender and an argument object, while the others pass plain values
 * and no sender.
 */
using System.Drawing;
using System.Drawing.Imaging;
namespace Quarevel.Misc
{
	/// <summary>
	/// Summary description for QuarevelEvents.
	/// </summary>
	public class QuarevelEvents
	{
		public delegate void ControlScaledHandler (object sender, ControlScaledEventArgs args);

        public delegate void SettingsChangedHandler(bool manual);
        public delegate void ToneMapEnabledHandler(bool enabled);

        public delegate void ToneMappingHandler();

        public delegate void CropRegionChangedHandler(Rectangle newCropRect);

        public delegate void BatchProgressHandler(string progressMessage, ELoggingType messageType);
        public delegate void BatchProgressNumberHandler(int curVal, int maxVal);

		public delegate void BatchFinishedHandler (bool cancelled);
		public delegate void BlendingMethodChangedHandler(EBlendingType method);
        public delegate void AutomationEventHandler(object sender, AutomationEventArgs args);
    }
}
