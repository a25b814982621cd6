// Stand-in for Silverlight's System.Windows.Application (phone platform stand-in): the app object,
// its resources and lifetime objects, LoadComponent (the XAML loader) and GetResourceStream.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public partial class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Set by Terminate: the shell ends the app.</summary>
        internal bool IsTerminated { get; private set; }

        /// <summary>
        /// On the phone Terminate ends the app at once; here it only sets IsTerminated, so any code
        /// after the call still runs.
        /// </summary>
        public void Terminate() { IsTerminated = true; }

        /// <summary>Raises UnhandledException; true when a handler marked it handled.</summary>
        internal bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string xaml = ReadText(resourceLocator) ?? throw new Markup.XamlParseException("No XAML was found at the location '" + resourceLocator + "'.");
            PhoneStandIn.Xaml.XamlLoader.LoadInto(component, xaml);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream s = OpenResource(uriResource) ?? PhoneStandIn.AppContent.Open(uriResource.OriginalString);
            return s == null ? null : new StreamResourceInfo(s, null);
        }

        /// <summary>The app's assembly (the one that holds the Application subclass).</summary>
        internal static Assembly AppAssembly { get { return Current?.GetType().Assembly; } }

        /// <summary>Splits "/asm;component/path" (or a plain "/path") into the assembly and the resource name.</summary>
        internal static Stream OpenResource(Uri uri)
        {
            string path = uri.OriginalString.Split('?')[0].TrimStart('/');
            Assembly asm = AppAssembly;
            int c = path.IndexOf(";component/", StringComparison.Ordinal);
            if (c >= 0)
            {
                string name = path.Substring(0, c);
                path = path.Substring(c + ";component/".Length);
                asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
            }
            return asm?.GetManifestResourceStream(path);
        }

        internal static string ReadText(Uri uri)
        {
            using (Stream s = OpenResource(uri))
                return s == null ? null : new StreamReader(s).ReadToEnd();
        }
    }

    public partial class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }
}
