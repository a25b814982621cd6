// The start (stand-in for the phone's shell): `dotnet run --project stubs/PhoneShell`, then one
// command a line (see `help`).
using System;
using System.Windows;

namespace PhoneShell
{
    public static class Program
    {
        const string Help = @"commands:
  tap <name|app-bar text>   tap a named element, or an app-bar button or menu item
  back                      the hardware Back key
  show [file.png]           list the page's named elements and write a PNG of the page
  quit                      end
a message box waits for: ok | cancel | yes | no";

        public static int Main(string[] args)
        {
            var phone = new Phone();
            phone.AskUser = text =>
            {
                Console.Write("answer> ");
                string a = Console.ReadLine()?.Trim().ToLowerInvariant();
                return a == "cancel" ? MessageBoxResult.Cancel : a == "no" ? MessageBoxResult.No : a == "yes" ? MessageBoxResult.Yes : MessageBoxResult.OK;
            };
            phone.Start();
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
                        case "tap": phone.Tap(arg); break;
                        case "back": phone.Back(); break;
                        case "show": phone.Show(arg ?? "screen" + (++shots) + ".png"); break;
                        case "quit": return 0;
                        case "help": Console.WriteLine(Help); break;
                        default: Console.WriteLine("unknown command; type help"); break;
                    }
                }
                catch (ArgumentException x) { Console.WriteLine(x.Message); }
            }
            return 0;
        }
    }
}
