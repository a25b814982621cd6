// Stand-in for the feedback server and the update check the app calls: each feedback message is kept
// with its fields (Server.Feedback, and feedback.txt beside the server); update.json is served from the
// file UpdateJson (Update/update.json beside the server: "version" is the newest on the marketplace).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LocalServer
{
    public static partial class Server
    {
        /// <summary>The feedback messages received, each as its fields (version, os, message, contact ...).</summary>
        public static readonly List<Dictionary<string, string>> Feedback = new List<Dictionary<string, string>>();
        public static string UpdateJson = Path.Combine(DataRoot, "Update", "update.json");

        static void AddFeedbackRoutes()
        {
            Add("POST", @"^feedback\.example/feedback_iphone\.php$", r =>
            {
                Dictionary<string, string> f = Fields(r);
                lock (Feedback) Feedback.Add(f);
                string line = string.Join("&", f.Select(kv => kv.Key + "=" + kv.Value));
                File.AppendAllText(Path.Combine(DataRoot, "feedback.txt"), line + "\n");
                Console.WriteLine("server: feedback received: " + line);
                return Response.Text("ok", "text/plain");
            });
            Add("GET", @"^updates\.photo-studio\.example/winphone/update/update\.json$", r => Response.Bytes(File.ReadAllBytes(UpdateJson), "application/json"));
        }
    }
}
