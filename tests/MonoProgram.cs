/*
 * Runs the solution's executables under Mono from the test output folder. Standard output is
 * collected into a buffer by the asynchronous reader, and WaitFor polls that buffer until a text
 * appears. StartHost with settings first copies the host executable and its config under a new
 * name, rewriting the endpoint address and appSettings. It then starts that copy and blocks until
 * the copy prints its stop prompt. Channel builds a client proxy for the same address, and Dispose
 * kills a process that is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using WelvaLix.WSTransfer;

namespace Tests
{
    /// <summary>
    /// One of the solution's programs run under Mono from the test output folder, its output kept.
    /// </summary>
    internal sealed class MonoProgram : IDisposable
    {
        /// <summary>
        /// Holds the executables and their configs; it is used both as the working directory and as
        /// the target of the config copies.
        /// </summary>
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Written by the output event handler and read by tests on other threads, so every access
        /// locks on it.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        public MonoProgram(string exe)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", exe);
            start.WorkingDirectory = Folder;
            // Redirection requires UseShellExecute to be false; input is redirected so a test can
            // send Enter, and output so it can be read.
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            Process = new Process { StartInfo = start };
            // e.Data is null when the stream closes, which appends only a line break.
            Process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            Process.Start();
            // Asynchronous reading must begin after Start; without it the handler never fires and
            // Output stays empty.
            Process.BeginOutputReadLine();
        }

        public Process Process { get; }

        public string Output
        {
            // Returns a snapshot; text that arrives later is seen only by a later read.
            get { lock (output) return output.ToString(); }
        }

        public void WaitFor(string text, int times = 1)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Occurrences are counted by how much the output shrinks when the text is removed,
            // divided by the text's length: for "ab" in "xabab", 5 minus 1 is 4, over 2 gives 2.
            for (string now = Output; (now.Length - now.Replace(text, "").Length) / text.Length < times; now = Output)
            {
                // After sixty seconds the whole output so far goes into the exception message;
                // until then the output is polled every 100 ms.
                if (watch.Elapsed > TimeSpan.FromSeconds(60)) throw new TimeoutException("No '" + text + "' in:\n" + Output);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The service host, from a copy of its App.config that listens on port and has the given
        /// settings changed; a null value removes the setting.
        /// </summary>
        public static MonoProgram StartHost(string name, int port, Dictionary<string, string> settings)
        {
            // The copy overwrites any earlier one of the same name, and naming the config after
            // the copy makes the runtime load it for that executable.
            File.Copy(Path.Combine(Folder, "WSTransferServiceHost.exe"), Path.Combine(Folder, name + ".exe"), true);
            XDocument config = XDocument.Load(Path.Combine(Folder, "WSTransferServiceHost.exe.config"));
            // Single throws unless the config has exactly one endpoint element.
            config.Descendants("endpoint").Single().SetAttributeValue("address", Address(port));
            XElement appSettings = config.Root.Element("appSettings");
            foreach (KeyValuePair<string, string> setting in settings)
            {
                // Existing entries with the key are removed first, so a key never appears twice,
                // and a null value leaves it absent.
                appSettings.Elements("add").Where(add => (string)add.Attribute("key") == setting.Key).Remove();
                if (setting.Value != null) appSettings.Add(new XElement("add", new XAttribute("key", setting.Key), new XAttribute("value", setting.Value)));
            }
            config.Save(Path.Combine(Folder, name + ".exe.config"));
            return StartHost(name + ".exe");
        }

        public static MonoProgram StartHost(string exe)
        {
            MonoProgram host = new MonoProgram(exe);
            // Returns only once the host has printed its stop prompt, or throws after sixty
            // seconds.
            host.WaitFor("Press Enter to stop");
            return host;
        }

        public static string Address(int port)
        {
            return "http://localhost:" + port + "/PublicStorage";
        }

        public static IWSTransfer Channel(int port, BasicHttpBinding binding = null)
        {
            return new ChannelFactory<IWSTransfer>(binding ?? new BasicHttpBinding(), Address(port)).CreateChannel();
        }

        public void Dispose()
        {
            // A host that has already stopped, as after the Enter test, is only disposed.
            if (!Process.HasExited) Process.Kill();
            Process.Dispose();
        }
    }
}
