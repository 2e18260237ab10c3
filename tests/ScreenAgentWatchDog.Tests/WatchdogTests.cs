/*
 * End-to-end tests that launch the watchdog app under dotnet and judge it by the ScreenAgent
 * processes in this session and by its log file. Start puts stubs first on PATH and
 * LD_LIBRARY_PATH and points XDG_CONFIG_HOME at a temp folder, so the log lands under
 * home/ScreenAgent. WaitUntil polls every 100 ms and fails after 30 seconds. Dispose kills every
 * started process and any ScreenAgent left here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ScreenAgentWatchDog.Tests
{
    // Runs the built watchdog as its own process with the stand-ins in stubs/ and its own log folder.
    public class WatchdogTests : IDisposable
    {
        private static readonly string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh log folder.
        /// </summary>
        private readonly string home = Directory.CreateTempSubdirectory().FullName;
        private readonly List<Process> started = new List<Process>();

        [Fact]
        public void StartsAnAgentInThisSessionWhenNoneRunsHere()
        {
            // setsid puts this agent in another session, which the watchdog must not count as its
            // own.
            Process otherSession = Start("setsid", Path.Combine(stubs, "ScreenAgent"));
            WaitUntil(() => Array.Exists(Process.GetProcessesByName("ScreenAgent"), agent => agent.Id == otherSession.Id));
            StartWatchdog(stubs);

            // Exactly one here means the watchdog started its own despite the other session's
            // agent.
            WaitUntil(() => AgentsInThisSession().Length == 1);
            string log = Log();
            Assert.Contains($"Setting working directory to '{stubs}'", log);
            Assert.Contains("protocol type=: Console", log);
            Assert.Contains("Starting ScreenAgent...", log);
        }

        [Fact]
        public void WaitsOnTheRunningAgentAndStartsANewOneWhenItExits()
        {
            Process agent = Start(Path.Combine(stubs, "ScreenAgent"));
            StartWatchdog(stubs);

            WaitUntil(() => Log().Contains("Found ScreenAgent running. Going to sleep"));
            Assert.Single(AgentsInThisSession());
            Assert.DoesNotContain("Starting ScreenAgent...", Log());
            agent.Kill();
            // The bound is well under the minute's pause that follows a start.
            WaitUntil(() => Log().Contains("Starting ScreenAgent...") && AgentsInThisSession().Length == 1);
        }

        [Fact]
        public void PausesAfterAStartThatFails()
        {
            // A working directory that does not exist makes the start fail.
            StartWatchdog(Path.Combine(home, "missing"));

            WaitUntil(() => Log().Contains(" ERROR "));
            Thread.Sleep(2000);
            // One ERROR splits into two pieces; a third would mean a retry within the pause.
            Assert.Equal(2, Log().Split(" ERROR ").Length);
        }

        public void Dispose()
        {
            foreach (Process process in started)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            // Repeats until none remain, because agents can outlive the killed trees and be
            // started late.
            WaitUntil(() =>
            {
                Process[] agents = AgentsInThisSession();
                Array.ForEach(agents, agent => agent.Kill());
                return agents.Length == 0;
            });
        }

        private void StartWatchdog(string workingDirectory)
        {
            Start("dotnet", Path.Combine(AppContext.BaseDirectory, "ScreenAgentWatchDogApp.dll"), workingDirectory);
        }

        private Process Start(string fileName, params string[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            // Prepending makes the stub programs win over any real ones.
            startInfo.Environment["PATH"] = stubs + ":" + startInfo.Environment["PATH"];
            startInfo.Environment["LD_LIBRARY_PATH"] = stubs;
            startInfo.Environment["XDG_CONFIG_HOME"] = home;
            Process process = Process.Start(startInfo);
            started.Add(process);
            return process;
        }

        private string Log()
        {
            string path = Path.Combine(home, "ScreenAgent", "ScreenAgentWatchDog.log");
            // An empty result before the file exists lets WaitUntil keep polling instead of
            // throwing.
            if (!File.Exists(path))
            {
                return "";
            }
            // FileShare.ReadWrite allows reading while the watchdog still has the file open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static Process[] AgentsInThisSession()
        {
            int sessionId = Process.GetCurrentProcess().SessionId;
            return Array.FindAll(Process.GetProcessesByName("ScreenAgent"), agent => agent.SessionId == sessionId);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "The condition was not met in time.");
                Thread.Sleep(100);
            }
        }
    }
}
