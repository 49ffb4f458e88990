// Placeholder until the real settings classes land; deleted by their owner.
namespace AldeFen.Processing.Settings {
 public class XmpSettings {} public class ToneMappingSettings : XmpSettings {} public class HdrSettings : XmpSettings {}
 public class BlendingSettings : XmpSettings {} public class LoadingSettings : XmpSettings {} public class XmpSettingsList {}
}
