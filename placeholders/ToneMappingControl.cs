// Placeholder until the real ToneMappingControl lands; deleted by its owner.
namespace ZaltaNix.ToneMapping { public class ToneMappingControl : System.Windows.Forms.UserControl {
 public virtual ZaltaNix.HistogramControl Histogram {get;set;} public virtual bool ShowHistogram {get;set;} public virtual Quarevel.Misc.EToneMappingMethod Method {get;}
 public virtual void SetSliderValues(){} protected virtual void SetSettingsValue(){} } }
