// The start (stand-in for the phone's shell): `dotnet run --project stubs/PhoneShell [deep link]`, then one
// command a line (see `help`).
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace PhoneShell
{
    public static class Program
    {
        const string Help = @"commands:
  tap <name|app-bar text> [x,y]  tap a named element (at a point of its own), or an app-bar button or menu item
  doubletap <name> [x,y]    double-tap a named element (at a point of its own)
  drag <name> x,y x,y ...   drag a finger over a named element through points of its own
  flick <name> left|right|up|down
  pinch <name> <scale> [x,y]  pinch a named element to a scale (e.g. 1.5, or 0.7 to zoom out), about a point of
                            its own (on the topmost element there; default: its centre)
  press <name> / release <name>   hold a finger on an element, lift it
  hold <name> x,y [x,y ...]  the Hold gesture at a point of an element, then a drag on through points
  type <name> <text>        type into a text box (replacing its text); into a web browser: its page's form
                            fields (e.g. user name and password, space-separated), then the form is sent
  slide <name> <value>      move a slider
  pick <file>               answer the open photo chooser with a picture file; with none open, point the camera at it
  cancel                    cancel the open chooser
  deactivate / activate [tombstoned]   leave the app and come back
  back                      the hardware Back key
  show [file.png]           list the page's named elements and write a PNG of the page
  quit                      leave the app (Start key: Deactivated, settings saved), then end
a message box waits for: ok | cancel | yes | no";

        public static int Main(string[] args)
        {
            var phone = new Phone();
            // A message box is answered from the console rather than with buttons on the screen:
            // only cancel, no and yes pick those results, and any other answer, including an empty
            // line or the end of input, counts as OK.
            phone.AskUser = text =>
            {
                Console.Write("answer> ");
                string a = Console.ReadLine()?.Trim().ToLowerInvariant();
                return a == "cancel" ? MessageBoxResult.Cancel : a == "no" ? MessageBoxResult.No : a == "yes" ? MessageBoxResult.Yes : MessageBoxResult.OK;
            };
            phone.Start(args.Length > 0 ? args[0] : null);
            int shots = 0;
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                string arg = w.Length > 1 ? w[1].Trim() : null;
                try
                {
                    switch (w[0])
                    {
                        case "tap":
                            string[] t = arg.Split(' ');
                            if (t.Length == 2 && t[1].Contains(",")) phone.TapAt(t[0], t[1]); else phone.Tap(arg);   // a name may hold spaces ("Thin face")
                            break;
                        case "doubletap": string[] dt = arg.Split(' '); phone.DoubleTap(dt[0], dt.Length > 1 ? dt[1] : null); break;
                        case "drag": string[] d = arg.Split(' '); phone.Drag(d[0], d.Skip(1).ToArray()); break;
                        case "flick": string[] f = arg.Split(' '); phone.Flick(f[0], f[1]); break;
                        case "pinch": string[] p = arg.Split(' '); phone.Pinch(p[0], double.Parse(p[1], CultureInfo.InvariantCulture), p.Length > 2 ? p[2] : null); break;
                        case "press": phone.Press(arg, true); break;
                        case "hold": string[] h = arg.Split(' '); phone.Hold(h[0], h.Skip(1).ToArray()); break;
                        case "release": phone.Press(arg, false); break;
                        case "type": string[] y = arg.Split(' ', 2); phone.Type(y[0], y.Length > 1 ? y[1] : ""); break;
                        case "slide": string[] v = arg.Split(' '); phone.Slide(v[0], double.Parse(v[1], CultureInfo.InvariantCulture)); break;
                        case "pick": phone.Pick(arg); break;
                        case "cancel": phone.Pick(null); break;
                        case "deactivate": phone.Deactivate(); break;
                        case "activate": phone.Activate(arg == "tombstoned"); break;
                        case "back": phone.Back(); break;
                        case "show": phone.Show(arg ?? "screen" + (++shots) + ".png"); break;
                        case "quit": phone.Quit(); Environment.Exit(0); break;
                        case "help": Console.WriteLine(Help); break;
                        default: Console.WriteLine("unknown command; type help"); break;
                    }
                }
                catch (Exception x) when (x is ArgumentException || x is FormatException || x is IndexOutOfRangeException || x is NullReferenceException) { Console.WriteLine(x.Message); }
            }
            // the phone ends the app's process without waiting for its threads (e.g. the camera's preview thread)
            Environment.Exit(0);
            return 0;
        }
    }
}
