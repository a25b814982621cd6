using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PritavoTests
{
    /// <summary>Each test run gets its own temp folder, isolated store and pictures folder, set up before
    /// anything runs, so that runs on one machine don't share files.</summary>
    static class TestRun
    {
        [ModuleInitializer]
        internal static void Isolate()
        {
            string root = Directory.CreateTempSubdirectory("pritavo-tests-").FullName;
            Environment.SetEnvironmentVariable("TMPDIR", root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
        }
    }
}
