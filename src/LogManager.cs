/*
 * Collects log lines from any thread into a concurrent queue and appends them to one file from a
 * single background thread. Init must run first, since Add drops text until it has. Add enqueues
 * the text, signals the writer and starts it if it is not running. The writer drains the whole
 * queue into one batch, appends it under a shared lock, then sleeps, so writes happen in batches
 * about three seconds apart. Dispose stops the writer, and MoveLogFile relocates the file between
 * that stop and a restart.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace UtilsCommon {
    public static class LogManager {

        static LogManager() {
            logFileWriteLock = new object();
            logConcurrentQueue = new ConcurrentQueue<string>();

            eventHasNewItems = new ManualResetEvent(false);
            eventTerminate = new ManualResetEvent(false);
        }

        private static bool init = false;
        private static string logFilePath;
        private static object logFileWriteLock;

        /*
         * ### CONCURRENT WRITE (continue) ###
         *
         * Las escritura desde la lista debe realizarse en un thread
         * dedicado a ello para asegurar que siempre no se perdera
         * ningun mensaje, ya que Add se vera bloqueado debido a
         * que previamente se ha realizado un Move del fichero y se
         * perderia la escritura completa del contenido del mismo.
         */
        static Thread logThreadProcess;

        // # File Buffer
        // https://msdn.microsoft.com/en-us/library/system.collections.concurrent.concurrentqueue(v=vs.110).aspx
        static ConcurrentQueue<string> logConcurrentQueue;
        /// <summary>
        /// Manual-reset: it stays signaled until the writer resets it, so a Set made while the
        /// writer is busy is not lost.
        /// </summary>
        static ManualResetEvent eventHasNewItems;
        static ManualResetEvent eventTerminate;

        /// <summary>
        /// Creates the directory if needed but not the file, which the first append creates. It can
        /// be called again to switch paths.
        /// </summary>
        public static void Init(string filePath) {
            logFilePath = filePath;

            /*
             * make sure it exists
             */
            Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));

            init = true;
        }

        public static bool IsInit() {
            return init;
        }

        public static string GetLogFilePath() {
            return logFilePath;
        }

        public static string GetLogFileName() {
            if(logFilePath == null) {
                return null;
            }
            return Path.GetFileName(logFilePath);
        }

        /// <summary>
        /// While other code holds this lock, the writer cannot append; it gives up after 10 s and
        /// tries again on a later pass.
        /// </summary>
        public static object GetLogFileWriteLock() {
            return logFileWriteLock;
        }

        /// <summary>
        /// Stops the writer before the move, so nothing appends to the old path mid-move, then
        /// restarts it on the new path. If the move fails with an IOException, logging goes on at
        /// the new path without the old content.
        /// </summary>
        public static void MoveLogFile(string filePath) {

            var currentLogFilePath = logFilePath;

            Dispose();
            Init(filePath);

            try {
                File.Move(currentLogFilePath, logFilePath);
            } catch (IOException) {
                
            }
            ThreadStart();
        }

        static bool WriteStringToFile(string text,
                                    FileAccess fileAccess = FileAccess.Write,
                                    FileShare shareMode = FileShare.ReadWrite) {
            try {
                // FileMode.Append creates the file if it is missing, and ReadWrite sharing lets
                // others keep it open. Any exception returns false.
                using (var fileStream = new FileStream(logFilePath, FileMode.Append, fileAccess, shareMode)) {
                    using (var streamWriter = new StreamWriter(fileStream)) {
                        streamWriter.Write(text);
                    }
                }
                return true;
            } catch (Exception) {
            }
            return false;
        }

        public static string GetQueueSize() {
            return logConcurrentQueue.Count.ToString();
        }

        /// <summary>
        /// Synchronized on a static method locks the type, so concurrent Add calls cannot start two
        /// writer threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static void ThreadStart() {
            if(logThreadProcess == null || !logThreadProcess.IsAlive) {
                
                logThreadProcess = new Thread(ThreadProcessQueue);
                logThreadProcess.Name = "LogManager-ThreadProcessQueue";
                logThreadProcess.IsBackground = true;
                logThreadProcess.Priority = ThreadPriority.BelowNormal;
                logThreadProcess.Start();
            }
        }

        static void ThreadProcessQueue() {

            StringBuilder builder = new StringBuilder();

            while (true) {

                try {

                    // WaitAny returns the lowest signaled index. While eventHasNewItems is set, a
                    // terminate request therefore waits for one more pass.
                    if (WaitHandle.WaitAny(new WaitHandle[] {
                        eventHasNewItems,
                        eventTerminate
                    }) == 1) {
                        break;
                    }

                    // The reset comes before the drain, so items enqueued during the drain set the
                    // event again and are picked up on the next pass.
                    eventHasNewItems.Reset();

                    if (!logConcurrentQueue.IsEmpty) {
                        string text;

                        while (logConcurrentQueue.TryDequeue(out text)) {
                            builder.Append(text + "\n");
                        }

                        // If the lock is not obtained within 10 s or the write fails, the text
                        // stays in builder and goes out with the next batch.
                        if (builder.Length > 0 && Monitor.TryEnter(GetLogFileWriteLock(), 10000)) {
                            try {
                                if (WriteStringToFile(builder.ToString())) {
                                    builder.Clear();
                                }
                            } finally {
                                Monitor.Exit(GetLogFileWriteLock());
                            }
                        }
                    }
                } catch (ThreadInterruptedException) {
                } catch(Exception) {
                    // Do nothing, continue loop
                }

                // The pause follows every pass, so Dispose's Join can wait up to about three
                // seconds.
                Thread.Sleep(3000);
            }
        }

        public static void Add(string text) {
            if (init == false) {
                return;
            }
            try {
                logConcurrentQueue.Enqueue(text);
                eventHasNewItems.Set();
            } catch (ThreadInterruptedException ex) {
                throw ex;
            } catch (Exception) {
            }
            ThreadStart();
        }

        /// <summary>
        /// Join waits for the writer to leave its loop. The reset afterwards lets a later
        /// ThreadStart run a new writer.
        /// </summary>
        public static void Dispose() {
            eventTerminate.Set();
            logThreadProcess?.Join();
            eventTerminate.Reset();
        }
    }
}
