// The phone's part for the app (stand-in for the phone's shell): starts the app as the phone does
// and passes on the user's input. Program.cs reads the commands; the tests drive this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneShell
{
    public class Phone
    {
        public Application App { get; private set; }
        public PhoneApplicationFrame Frame { get; private set; }
        public bool Closed { get; private set; }
        public TextWriter Out { get; set; } = Console.Out;
        /// <summary>Answers for message boxes; when empty, AskUser is asked.</summary>
        public Queue<MessageBoxResult> Answers { get; } = new Queue<MessageBoxResult>();
        public Func<string, MessageBoxResult> AskUser { get; set; }

        public PhoneApplicationPage Page { get { return Frame?.Content as PhoneApplicationPage; } }

        /// <summary>Loads the app, raises Launching and navigates to the manifest's start page, or to a deep
        /// link the phone opens the app with (e.g. the lock-screen settings' /MainPage.xaml?WallpaperSettings=1).</summary>
        public void Start(string deepLink = null)
        {
            Dispatcher.AttachUIThread();
            MessageBox.Asker = Ask;
            // a new process: nothing an earlier start opened is on the screen
            foreach (Popup p in Popup.OpenPopups.ToArray()) p.IsOpen = false;
            // The outside servers the app calls are the local stand-in server: the app's HTTP goes to it as a proxy.
            Uri server = LocalServer.Server.Start();
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(server);
            // The platform trusts the stand-in server's certificate (https goes to it through the proxy); the Sina SDK talks to it directly.
#pragma warning disable SYSLIB0014
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => c != null && c.GetCertHashString() == LocalServer.Server.Certificate.GetCertHashString();
#pragma warning restore SYSLIB0014
            WeiboSdk.SdkData.Server = server;
            Assembly asm = Assembly.Load("pritavo");
            string manifest = Path.Combine(PhoneStandIn.AppContent.Root, "Properties", "WMAppManifest.xml");
            string start = XDocument.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Type appType = asm.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            Run(() => App = (Application)Activator.CreateInstance(appType));
            Frame = PhoneApplicationFrame.Current;
            Frame.Navigated += (s, e) => Out.WriteLine("navigated: " + e.Uri + " (" + e.NavigationMode + ")");
            Run(() => PhoneApplicationService.Current.RaiseLaunching());
            Run(() => Frame.Navigate(new Uri(deepLink ?? "/" + start, UriKind.Relative)));
        }

        bool suspendedForChooser;
        int launchedShown = PhoneStandIn.Tasks.Launched.Count;

        /// <summary>Runs an action on the UI thread, then the queued work; an unhandled exception goes
        /// to Application.UnhandledException, and ends the app when no handler takes it.</summary>
        public void Run(Action action)
        {
            // The thread that passes the input on is the UI thread, with the dispatcher's context
            // (a test host may have put its own in place since Start).
            Dispatcher.AttachUIThread();
            Dispatcher.Current.BeginInvoke(action);
            while (true)
            {
                try { Dispatcher.DoEvents(); break; }
                catch (Exception x)
                {
                    if (x is TargetInvocationException t) x = t.InnerException;
                    Out.WriteLine("unhandled exception: " + x.GetType().Name + ": " + x.Message);
                    if (App == null || !App.RaiseUnhandledException(x)) { Closed = true; throw; }
                }
            }
            lock (PhoneStandIn.Tasks.Launched)
                for (; launchedShown < PhoneStandIn.Tasks.Launched.Count; launchedShown++) Out.WriteLine("launched: " + PhoneStandIn.Tasks.Launched[launchedShown]);
            if (App != null && App.IsTerminated) Closed = true;
            if (PhoneStandIn.Tasks.Pending != null && !suspendedForChooser)
            {
                // A chooser covers the app: the page is left and the app deactivated, as on the phone.
                suspendedForChooser = true;
                Out.WriteLine("chooser open: " + PhoneStandIn.Tasks.Pending.Name + " (pick <file> or cancel)");
                Deactivate();
            }
            else if (PhoneStandIn.Tasks.Pending == null) suspendedForChooser = false;
        }

        MessageBoxResult Ask(string text, string caption, MessageBoxButton buttons)
        {
            Out.WriteLine("message box: " + (string.IsNullOrEmpty(caption) ? "" : "[" + caption + "] ") + text + " (" + buttons + ")");
            MessageBoxResult r = Answers.Count > 0 ? Answers.Dequeue() : AskUser != null ? AskUser(text) : MessageBoxResult.OK;
            Out.WriteLine("answered: " + r);
            return r;
        }

        public FrameworkElement Find(string name)
        {
            return Page?.FindName(name) as FrameworkElement ?? throw new ArgumentException("no element named " + name + " on this page");
        }

        /// <summary>Taps a named element, or an app-bar button or menu item by its text.</summary>
        public void Tap(string name)
        {
            var bar = Page?.ApplicationBar;
            object item = Page?.FindName(name);
            if (item == null && bar != null)
                item = bar.Buttons.Cast<object>().Concat(bar.MenuItems.Cast<object>()).OfType<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == name);
            if (item is ApplicationBarMenuItem bi) { Run(() => bi.RaiseClick()); return; }
            FrameworkElement fe = item as FrameworkElement ?? ShowingText(Page, name) ?? throw new ArgumentException("no element named " + name + " on this page");
            TapOn(fe, null);
        }

        /// <summary>The shown text of that name (an app's own app-bar button or menu item), as a finger finds it.</summary>
        static TextBlock ShowingText(UIElement e, string text)
        {
            if (e == null || e.Visibility != Visibility.Visible) return null;
            if (e is TextBlock t && t.Text == text) return t;
            foreach (var c in e.LogicalChildren) { var f = ShowingText(c, text); if (f != null) return f; }
            return null;
        }

        static Point? ParsePoint(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            string[] xy = s.Split(',');
            return new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
        }

        /// <summary>Taps a named element at a point of its own (default: its centre).</summary>
        public void TapAt(string name, string point)
        {
            TapOn(Find(name), ParsePoint(point));
        }

        void TapOn(FrameworkElement fe, Point? p)
        {
            UIElement at = Touched(fe, p, out Point root);
            Run(() => { at.RaiseTap(at.RootToLocal(root)); GestureService.Tap(at, at.RootToLocal(root)); });
        }

        /// <summary>A double tap on a named element at a point of its own (default: its centre): the first touch taps,
        /// the second raises DoubleTap.</summary>
        public void DoubleTap(string name, string point = null)
        {
            FrameworkElement fe = Find(name);
            UIElement at = Touched(fe, ParsePoint(point), out Point root);
            Run(() =>
            {
                Point p = at.RootToLocal(root);
                at.RaiseTap(p);
                GestureService.Tap(at, p);
                at.RaiseDrag(new[] { p });
                at.RaiseGesture(UIElement.DoubleTapEvent, p);
                GestureService.DoubleTap(at, p);
            });
        }

        /// <summary>The element a finger lands on at a point of a named element (default: its centre): the topmost one
        /// there in an open popup over the page (one in no tree, e.g. a full-screen progress popup) that covers the named
        /// element, else the topmost one there inside the named element (e.g. a list row's button), else the named one.</summary>
        UIElement Touched(FrameworkElement fe, Point? p, out Point root)
        {
            root = fe.LocalToRoot().Transform(p ?? Centre(fe));
            UIElement hit = UIElement.HitTest(Frame, root);
            if (Within(hit, fe)) return hit;
            for (UIElement e = hit; e != null; e = e.parent as UIElement)
                if (e is Popup && e.parent == null && !Within(fe, e)) return hit;
            return fe;
        }

        static bool Within(UIElement e, UIElement of)
        {
            for (; e != null; e = e.parent as UIElement)
                if (e == of) return true;
            return false;
        }

        static Point Centre(FrameworkElement fe) { return new Point(fe.ActualWidth / 2, fe.ActualHeight / 2); }

        /// <summary>A one-finger drag over a named element through points of its own (manipulation and toolkit drag events).</summary>
        public void Drag(string name, params string[] points)
        {
            FrameworkElement fe = Find(name);
            Point[] path = points.Select(p => ParsePoint(p).Value).ToArray();
            // The touch goes to the element under the finger (e.g. a list's scroller), and bubbles up.
            UIElement at = Touched(fe, path[0], out _);
            Run(() =>
            {
                // The touch panel's gestures come with the same touch, ahead of the manipulation events.
                Point[] root = path.Select(p => fe.LocalToRoot().Transform(p)).ToArray();
                for (int i = 1; i < root.Length; i++)
                    TouchPanel.AddGesture(GestureType.FreeDrag, Vec(root[i]), Vec(new Point(root[i].X - root[i - 1].X, root[i].Y - root[i - 1].Y)));
                TouchPanel.AddGesture(GestureType.DragComplete, Vec(root[root.Length - 1]), default);
                at.RaiseDrag(root.Select(at.RootToLocal).ToArray(), i => GestureService.DragStep(at, Frame, root, i, 0.5));
            });
        }

        static Vector2 Vec(Point p) { return new Vector2((float)p.X, (float)p.Y); }

        /// <summary>Holds a finger on a point of a named element (Hold, on the topmost element there), then drags it
        /// on through further points of the named element's own, taken where they are on the screen when the
        /// finger goes down (toolkit drag events; their positions follow the screen, not a moved element).</summary>
        public void Hold(string name, params string[] points)
        {
            FrameworkElement fe = Find(name);
            Point[] r = points.Select(s => fe.LocalToRoot().Transform(ParsePoint(s).Value)).ToArray();
            UIElement at = Touched(fe, ParsePoint(points[0]), out _);
            Run(() =>
            {
                at.RaiseHold(at.RootToLocal(r[0]));
                GestureService.Raise(at, l => l.HoldHandler, new Microsoft.Phone.Controls.GestureEventArgs(Frame, r[0]));
                if (r.Length < 2) return;
                for (int i = 0; i <= r.Length; i++)
                    GestureService.DragStep(at, Frame, r, i, 0.5);
            });
        }

        /// <summary>A quick horizontal or vertical flick across a named element.</summary>
        public void Flick(string name, string direction)
        {
            FrameworkElement fe = Find(name);
            UIElement at = Touched(fe, null, out Point c);
            double dx = direction == "left" ? -150 : direction == "right" ? 150 : 0, dy = direction == "up" ? -150 : direction == "down" ? 150 : 0;
            // the touch's manipulation (a pivot turns its page) with the toolkit's drag and flick (over 0.1 s)
            Point[] root = { c, new Point(c.X + dx, c.Y + dy) };
            Run(() => at.RaiseDrag(root.Select(at.RootToLocal).ToArray(), i => GestureService.DragStep(at, Frame, root, i, 0.1)));
        }

        /// <summary>A two-finger pinch to the given scale about a point of a named element (default: its centre),
        /// on the topmost element there.</summary>
        public void Pinch(string name, double scale, string point = null)
        {
            FrameworkElement fe = Find(name);
            UIElement at = Touched(fe, ParsePoint(point), out Point r);
            Point c = at.RootToLocal(r);
            Run(() =>
            {
                foreach (double k in new[] { 1 + (scale - 1) / 2, scale })
                {
                    double prev = k == scale ? 1 + (scale - 1) / 2 : 1;
                    TouchPanel.AddGesture(new GestureSample(GestureType.Pinch, TimeSpan.Zero, Vec(new Point(r.X - 50 * k, r.Y)), Vec(new Point(r.X + 50 * k, r.Y)),
                        Vec(new Point(-50 * (k - prev), 0)), Vec(new Point(50 * (k - prev), 0))));
                }
                TouchPanel.AddGesture(GestureType.PinchComplete, Vec(r), default);
                at.RaisePinch(c, 1 + (scale - 1) / 2, scale);
                GestureService.Pinch(at, new Point(c.X - 50, c.Y), new Point(c.X + 50, c.Y), new Point(c.X - 50 * scale, c.Y), new Point(c.X + 50 * scale, c.Y));
            });
        }

        /// <summary>Holds a finger on a named element (down) or lifts it off (up: mouse up and leave).</summary>
        public void Press(string name, bool down)
        {
            FrameworkElement fe = Find(name);
            Run(() =>
            {
                if (down) fe.RaiseMouse(UIElement.MouseLeftButtonDownEvent);
                else { fe.RaiseMouse(UIElement.MouseLeftButtonUpEvent); fe.RaiseMouse(UIElement.MouseLeaveEvent); }
            });
        }

        public void Type(string name, string text)
        {
            FrameworkElement fe = Find(name);
            if (fe is TextBox tb) Run(() => tb.TypeText(text));
            else if (fe is PasswordBox pb) Run(() => pb.TypeText(text));
            else if (fe is WebBrowser wb) { wb.FillForm(text.Split(' ')); Run(() => { }); }
            else throw new ArgumentException(name + " is not a text box");
        }

        public void Slide(string name, double value)
        {
            RangeBase r = Find(name) as RangeBase ?? throw new ArgumentException(name + " is not a slider");
            Run(() => r.SetValueFromInput(value));
        }

        /// <summary>Answers the pending chooser with a picture file (null: the user cancels); the app
        /// comes back as from a chooser: Activated, Completed, then the page's OnNavigatedTo(Back).
        /// With no chooser open, the file is what the camera sees from now on.</summary>
        public void Pick(string file)
        {
            if (file != null && !File.Exists(file)) throw new ArgumentException("no file " + file);
            if (PhoneStandIn.Tasks.Pending == null && file != null)
            {
                Run(() => PhoneStandIn.Camera.Scene = Path.GetFullPath(file));
                Out.WriteLine("camera sees: " + file);
                return;
            }
            var chooser = PhoneStandIn.Tasks.Pending ?? throw new ArgumentException("no chooser is open");
            left = false;
            Run(() => PhoneApplicationService.Current.RaiseActivated(true));
            Run(() => { if (file == null) chooser.Cancel(); else chooser.Answer(Path.GetFullPath(file)); });
            Run(() => Frame.Resume());
        }

        bool left;

        /// <summary>The user leaves the app (Start key): the page is left, Deactivated is raised.</summary>
        public void Deactivate()
        {
            left = true;
            Run(() => Frame.Suspend());
            Run(() => PhoneApplicationService.Current.RaiseDeactivated());
        }

        /// <summary>The user comes back; tombstoned: the instance was not kept in memory.</summary>
        public void Activate(bool tombstoned)
        {
            left = false;
            Run(() => PhoneApplicationService.Current.RaiseActivated(!tombstoned));
            Run(() => Frame.Resume());
        }

        /// <summary>The user leaves with the Start key (unless the app is left already); the phone then ends the app.</summary>
        public void Quit()
        {
            if (!left) Deactivate();
        }

        /// <summary>The hardware Back key; on the first page it closes the app.</summary>
        public void Back()
        {
            bool close = false;
            Run(() => close = Frame.PressBackKey());
            if (close)
            {
                Run(() => PhoneApplicationService.Current.RaiseClosing());
                Closed = true;
                Out.WriteLine("closed");
            }
        }

        /// <summary>Prints the page's named elements and writes a PNG of the page.</summary>
        public void Show(string png)
        {
            // what the app draws every frame (the camera's preview, ten a second) lands first
            Dispatcher.DoEvents(150, 300);
            Out.WriteLine("page: " + Page?.GetType().FullName + " " + Frame.CurrentSource);
            if (Page?.NameScope != null)
                foreach (var kv in Page.NameScope)
                    Out.WriteLine("  " + kv.Key + ": " + Describe(kv.Value));
            if (Page?.ApplicationBar is IApplicationBar bar && bar.IsVisible)
                foreach (var b in bar.Buttons.Cast<object>().Concat(bar.MenuItems.Cast<object>()).OfType<ApplicationBarMenuItem>())
                    Out.WriteLine("  app bar: " + b.Text + (b.IsEnabled ? "" : " (disabled)"));
            Rendering.PageRenderer.SavePng(Frame, 480, 800, png);
            Out.WriteLine("wrote " + png);
        }

        static string Describe(object o)
        {
            string s = o.GetType().Name;
            if (o is UIElement u && u.Visibility != Visibility.Visible) s += " collapsed";
            switch (o)
            {
                case TextBlock t: s += " \"" + t.Text + "\""; break;
                case TextBox t: s += " \"" + t.Text + "\""; break;
                case RangeBase r: s += " value=" + r.Value; break;
                case ToggleButton t: s += " checked=" + t.IsChecked; break;
                case ContentControl c when c.Content is string text: s += " \"" + text + "\""; break;
                case Image i: s += i.Source == null ? " no source" : " source"; break;
            }
            if (o is Control ctl && !ctl.IsEnabled) s += " disabled";
            return s;
        }
    }
}
