using Nop.Core;
using Nop.Core.Infrastructure;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.BrotliCompression.Logger
{
    public class ZENDATRALogger 
    {
        private const long MaxLogFileSize = 10 * 1024 * 1024; // 10 MB
        private readonly bool _showDebugInfo;
        private static string _logFilePath;
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initializes a new instance of the logger
        /// </summary>
        /// <param name="showDebugInfo">Whether to show detailed debug information in logs</param>

        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;
        }

        /// <summary>
        /// Gets the full path to the log file
        /// </summary>
        /// <returns>Full path to the log file</returns>
        private static string ResolveLogFilePath()
        {
            if (_logFilePath == null)
            {
                 string systemName = PluginLog.SystemName.Replace(" ", "");
                if (systemName.Length == 0) {
                    systemName = "logfile";
                }
                _logFilePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath($"~/Logs/{systemName}.txt");
            }
            return _logFilePath;
        }

        /// <summary>
        /// Asynchronously logs a message to the file
        /// </summary>
        /// <param name="message">Message to log</param>

        public async Task LogMessageAsync(string message)
        {
            try
            {
                if (!_showDebugInfo)
                    return;

                message = string.Format("{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Environment.NewLine, message);

                await _lock.WaitAsync();
                try
                {

                    var logFile = new FileInfo(ResolveLogFilePath());
                    logFile.Directory.Create();
                    // Check log file size and delete if too large
                    if (logFile.Exists && logFile.Length > MaxLogFileSize)
                    {
                        logFile.Delete();
                    }
                    // Append the message to the log file asynchronously
                    using (var fs = new FileStream(logFile.FullName, FileMode.Append, FileAccess.Write, FileShare.Read))
                    using (var sw = new StreamWriter(fs))
                    {
                        await sw.WriteLineAsync(message);
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
            catch
            {
                // Suppress any exceptions related to file operations to prevent logger failures from impacting the application
            }
        }

        /// <summary>
        /// Removes the current log file
        /// </summary>
        public void ClearLogFile()
        {
            _lock.Wait();
            try
            {
                var logFile = new FileInfo(ResolveLogFilePath());
                if (logFile.Exists)
                {
                    logFile.Delete();
                }
            }
            catch
            {
                // Suppress any exceptions related to file operations
            }
            finally
            {
                _lock.Release();
            }
        }

        public string GetLogFilePath()
        {
            return ResolveLogFilePath();
        }

        public async Task<byte[]> ReadAllBytesAsync()
        {
            await _lock.WaitAsync();
            try
            {
                var path = ResolveLogFilePath();
                if (!File.Exists(path))
                    return null;

                return await File.ReadAllBytesAsync(path);
            }
            catch
            {
                return null;
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
