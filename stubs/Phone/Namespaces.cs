// Stand-in for platform namespaces that the code imports but uses nothing of (phone platform
// stand-in): each holds one internal marker type so that its `using` compiles.
namespace System.Windows.Ink { internal static class InkNamespace { } }
namespace System.Windows.Documents { internal static class DocumentsNamespace { } }
namespace System.Windows.Media.Effects { internal static class EffectsNamespace { } }
namespace System.ServiceModel.Web { internal static class ServiceModelWebNamespace { } }
namespace System.ServiceModel.Channels { internal static class ServiceModelChannelsNamespace { } }
namespace System.Runtime.InteropServices.WindowsRuntime { internal static class WindowsRuntimeNamespace { } }
namespace Microsoft.Devices { internal static class DevicesNamespace { } }
namespace Microsoft.Phone.Info { internal static class InfoNamespace { } }
namespace Microsoft.Phone.UserData { internal static class UserDataNamespace { } }
namespace Microsoft.Phone.Storage { internal static class StorageNamespace { } }
namespace Microsoft.Phone.Net.NetworkInformation { internal static class NetworkInformationNamespace { } }
namespace System.Device.Location { internal static class LocationNamespace { } }
namespace Microsoft.Xna.Framework.Graphics { internal static class GraphicsNamespace { } }
namespace Windows.UI { internal static class UINamespace { } }
namespace Windows.Phone.UI.Input { internal static class InputNamespace { } }
