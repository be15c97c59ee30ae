namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class ExampleTests
    {
        [Fact]
        public void MacrosRunThroughTheRuntime()
        {
            var output = Run(CopyExample());
            Assert.Equal(
                "GetLogicalNames DroppedKerb_K2D\nGetInputParameters DroppedKerb_K2D\n" +
                "GetOutputParameters DroppedKerb_K2D\nDraw DroppedKerb_K2D\n", output);
        }

        // Copies the example's real build output, laid out as the host's folder, to a fresh temporary folder.
        private static string CopyExample()
        {
            var source = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/bin/Debug/net48"));
            var target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        private static string Run(string folder)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(folder, "Example.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
