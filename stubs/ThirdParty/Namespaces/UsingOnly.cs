// Stand-ins for outside libraries the code names only in `using` lines (ImageTools, MyToolkit, SinaBase,
// ApplicationBarControl, AlgorithmLabClassLibrary, PostClient, WindowsPhoneClient):
// nothing of theirs is called, so each namespace holds one internal marker type so that the using compiles.
namespace ImageTools { internal static class ImageToolsNamespace { } }
namespace ImageTools.Controls { internal static class ImageToolsControlsNamespace { } }
namespace ImageTools.Filtering { internal static class ImageToolsFilteringNamespace { } }
namespace ImageTools.IO { internal static class ImageToolsIONamespace { } }
namespace ImageTools.IO.Png { internal static class ImageToolsPngNamespace { } }
namespace ImageTools.IO.Bmp { internal static class ImageToolsBmpNamespace { } }
namespace ImageTools.IO.Jpeg { internal static class ImageToolsJpegNamespace { } }
namespace MyToolkit { internal static class MyToolkitNamespace { } }
namespace MyToolkit.Multimedia { internal static class MyToolkitMultimediaNamespace { } }
namespace SinaBase.SinaAPI { internal static class SinaApiNamespace { } }
namespace ApplicationBarControl { internal static class ApplicationBarControlNamespace { } }
namespace AlgorithmLabClassLibrary { internal static class AlgorithmLabNamespace { } }
namespace PostClient.Service { internal static class PostClientServiceNamespace { } }
namespace PostClient.Micloud { internal static class PostClientMicloudNamespace { } }
namespace WindowsPhoneClient.Data { internal static class WindowsPhoneClientDataNamespace { } }
