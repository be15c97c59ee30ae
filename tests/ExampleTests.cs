/*
 * Runs the example's build output as a separate mono process and checks the exact text it prints
 * along with its exit code. One test checks that the runtime stub receives the four macro calls in
 * order. The other test first deletes the runtime DLL, then replaces it with an older one, and
 * finally also deletes AeccDbMgd.dll; it expects severe corridor errors each time and a failing
 * exit at the end. Each test works on its own copy made by CopyExample, so deleting files never
 * touches the build output.
 */
namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using Xunit;

    public class ExampleTests
    {
        [Fact]
        public void MacrosRunThroughTheRuntime()
        {
            var output = Run(CopyExample(), 0);
            Assert.Equal(
                "GetLogicalNames DroppedKerb_K2D\nGetInputParameters DroppedKerb_K2D\n" +
                "GetOutputParameters DroppedKerb_K2D\nDraw DroppedKerb_K2D\n", output);
        }

        [Fact]
        public void MissingOrOutdatedRuntimeRecordsSevereErrors()
        {
            var folder = CopyExample();
            var runtime = Path.Combine(folder, "Subassembly.CivilRuntime.dll");
            File.Delete(runtime);
            // Four copies are expected, one for each macro call Program makes, and the process
            // still exits with 0.
            Assert.Equal(Four("Severe None: Subassembly.CivilRuntime.dll is not found. (DroppedKerb_K2D)\n"), Run(folder, 0));

            var name = new AssemblyName("Subassembly.CivilRuntime") { Version = new Version(0, 9) };
            // The empty version 0.9 assembly is saved into the copied folder, where it takes the
            // deleted runtime's place under the same file name.
            var old = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            old.DefineDynamicModule(name.Name, "Subassembly.CivilRuntime.dll");
            old.Save("Subassembly.CivilRuntime.dll");
            Assert.Equal(Four("Severe None: Subassembly.CivilRuntime.dll is out of date. (DroppedKerb_K2D)\n"), Run(folder, 0));

            File.Delete(runtime);
            File.Delete(Path.Combine(folder, "C3D", "AeccDbMgd.dll"));
            // With both DLLs gone the process must exit with 1; Contains is used because the
            // message may come in either stream.
            Assert.Contains("AeccDbMgd.dll is not found.", Run(folder, 1));
        }

        private static string Four(string line)
        {
            return string.Concat(Enumerable.Repeat(line, 4));
        }

        // Copies the example's real build output, laid out as the host's folder, to a fresh temporary folder.
        private static string CopyExample()
        {
            // Four levels up from the test's output folder reach the repository root, so the
            // example must be built in Debug first.
            var source = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/bin/Debug/net48"));
            var target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // This strips the source folder and its separator to keep the relative path, e.g.
                // …/net48/C3D/AeccDbMgd.dll becomes C3D/AeccDbMgd.dll.
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        private static string Run(string folder, int exitCode)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(folder, "Example.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Standard error is appended after all of standard output.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(exitCode, process.ExitCode);
                return output;
            }
        }
    }
}
