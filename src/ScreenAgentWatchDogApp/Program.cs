/*
 * Keeps a ScreenAgent process running in the watchdog's own Windows session. Each round of an
 * endless loop lists the processes named ScreenAgent. If one shares the current session id, the
 * watchdog blocks until it exits; otherwise it launches a new one through a hidden cmd start and
 * pauses a minute. An optional first argument becomes the launch's working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using ScreenAgentWatchDog;

namespace ScreenAgentWatchDogApp
{
    class Program
    {
        private static void Main(string[] args)
        {
            // cmd /C start hands ScreenAgent off and returns at once, so the process waited on
            // below is cmd itself and its exit code is cmd's, not the agent's.
            ProcessStartInfo startInfo = new ProcessStartInfo
                                         {
                                             FileName    = "cmd",
                                             Arguments   = "/C start ScreenAgent.exe",
                                             WindowStyle = ProcessWindowStyle.Hidden
                                         };

            // The logger only builds the folder path, so the folder is created here before the
            // first message is written.
            Directory.CreateDirectory(Logger.LogFolder);

            if (args.Length > 0)
            {
                Logger.writeToLogFile($"Setting working directory to '{args[0]}'", LogType.Info);
                startInfo.WorkingDirectory = args[0];
            }
            Logger.writeToLogFile($"current working directory= {startInfo.WorkingDirectory}", LogType.Info);
            while (true)
            {
                try
                {
                    Process[] screenAgents       = Process.GetProcessesByName("ScreenAgent");
                    using Process currentProcess = Process.GetCurrentProcess();
                    int       currentSessionId   = currentProcess.SessionId;

                    // The match is by session id, so an agent running in another session does not
                    // count.
                    if (processAlreadyRunningForCurrentUser(screenAgents, currentSessionId))
                    {
                        Logger.writeToLogFile("Found ScreenAgent running. Going to sleep",LogType.Info);
                        Process existingProcess = getProcessSleepOn(screenAgents, currentSessionId);
                        Logger.writeToLogFile($"existingProcess =: {existingProcess.SessionId}", LogType.Info);
                        // Once this agent exits, the loop checks again at once, with no pause.
                        existingProcess.WaitForExit();
                    }
                    else
                    {
                        Logger.writeToLogFile("Starting ScreenAgent...", LogType.Info);
                        using Process newProcess = Process.Start(startInfo);
                        if (newProcess != null)
                        {
                            Logger.writeToLogFile($"Started ScreenAgent, SessionId ==>  {newProcess.SessionId}", LogType.Info);
                            newProcess.WaitForExit();
                            Logger.writeToLogFile($"Start exit code is {newProcess.ExitCode}",LogType.Info);
                        }
                        // Also reached when no process object came back, so a failed launch waits
                        // a minute before the next try.
                        Thread.Sleep(60000);
                    }
                    Array.ForEach(screenAgents, agent => agent.Dispose());
                }
                catch (Exception e)
                {
                    // Every failure is logged and the loop goes on after the same one-minute pause,
                    // so the watchdog never leaves on an exception nor spins on one.
                    Logger.writeToLogFile(e.Message, LogType.Error);
                    Thread.Sleep(60000);
                }
            }
        }

        private static bool processAlreadyRunningForCurrentUser(Process[] screenAgents, int currentSessionId)
        {
            // The protocol id is only logged; it plays no part in the result.
            int protocolId = SessionProtocolInfo.QueryProtocolId(currentSessionId);
            Logger.writeToLogFile($"protocol type=: {SessionProtocolInfo.GetProtocolType(protocolId)}",LogType.Info);

            return Array.Exists(screenAgents, agent => agent.SessionId == currentSessionId);
        }

        private static Process getProcessSleepOn(Process[] screenAgents, int currentSessionId)
        {
            // Callers run the Exists test on the same array first, so Find returns the first agent
            // in this session.
            return Array.Find(screenAgents, agent => agent.SessionId == currentSessionId);
        }
    }
}
