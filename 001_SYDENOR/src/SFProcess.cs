/*
 * Runs an external executable with no window and redirected output and error, and relays each line
 * to OnOutput or OnError on the main thread. Start blocks the calling thread. It spawns one reader
 * thread per stream, waits for the process to exit, joins both readers, records the exit code,
 * raises OnFinish and then disposes the process. Kill raises OnFinish with "Killed" before
 * terminating a process that is still running, and Dispose takes effect only once.
 */
using SYDENOR.MainThreadDispatch;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SYDENOR
{
    public class SFProcess : IDisposable
    {
        private bool _isDisposed = false;
        private readonly List<Thread> _listeners = new List<Thread>();
        public Process Process {
            get;
            private set;
        }

        /// <summary>
        /// Stays -1 unless Start sees the process exit and reads its code.
        /// </summary>
        public int ExitCode {
            get;
            set;
        } = -1;

        public bool HasExited {
            get;
            set;
        } = false;

        /// <summary>
        /// The events start with empty delegates, so the reader threads can invoke OnOutput and
        /// OnError without a null check.
        /// </summary>
        public event EventHandler<string> OnOutput = delegate { };
        public event EventHandler<string> OnError = delegate { };

        public event EventHandler<string> OnFinish = delegate { };

        public void Start(string path, string arguments) {

            ProcessStartInfo startInfo = new ProcessStartInfo() {
                Arguments = arguments,
                CreateNoWindow = true,
                FileName = path,
                RedirectStandardInput = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            Process = Process.Start(startInfo);

            // Process.Start can return null without throwing; in that case only OnError fires and
            // OnFinish is not raised.
            if (Process == null) {
                OnError?.Invoke(this, "Cannot start the process.");
                return;
            }

            try {
                // Each stream is drained on its own thread; if only one were read while the other
                // filled its pipe buffer, the child process could stall.
                ListenStream(Process.StandardError, true);
                ListenStream(Process.StandardOutput, false);
                Process.WaitForExit();
                // Joining after WaitForExit ensures every line has been read and dispatched before
                // OnFinish. The handlers themselves may still run later on the main thread.
                foreach (Thread listener in _listeners) {
                    listener.Join();
                }

                ExitCode = Process.ExitCode;
                HasExited = true;
                OnFinish?.Invoke(this, "OK");
            }
            catch (Exception ex) {
                // An exception while waiting, joining or reading the exit code is reported as the
                // OnFinish message instead of propagating.
                OnFinish?.Invoke(this, ex.Message);
            }


            Dispose();
        }


        private void ListenStream(StreamReader streamReader, bool isError) {
            Thread thread = new Thread(() => {
                try {
                    // Reading stops at the end of the stream; exceptions, such as those from
                    // disposal, end the thread quietly.
                    while (true) {
                        string output = streamReader.ReadLine();
                        if (output == null) {
                            break;
                        }
                        {
                            // Each line is captured in this closure and queued for the main
                            // thread, so subscribers receive it there instead of on the reader
                            // thread.
                            MainThreadDispatcher.ExecuteInMainThread(() => {
                                if (isError) {
                                    OnError(this, output);
                                }
                                else {
                                    OnOutput(this, output);
                                }
                            }, true);
                        }
                    }
                }
                catch (Exception) {

                }
            });
            _listeners.Add(thread);
            thread.Start();
        }


        public void WaitForExit() {
            if (Process != null) {
                Process.WaitForExit();
            }
        }

        public void Dispose() {
            if (_isDisposed) {
                return;
            }
            _isDisposed = true;

            if (Process != null) {
                Process.Dispose();
            }

            Process = null;
        }

        public void Kill() {
            // Only a running process is killed; OnFinish is raised before the kill, and the
            // process is disposed and cleared right after.
            if (Process != null && Process.HasExited == false) {
                OnFinish?.Invoke(this, "Killed");
                Process.Kill();
                Process.Dispose();
                Process = null;
            }
        }
    }
}
