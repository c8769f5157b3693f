using System;
using System.Threading.Tasks;

namespace TORVIFEN.Core.Managment
{
    /// <summary>
    /// Manages the logging functionality, allowing configuration of logging interval and file path, and controlling the logging process.
    /// </summary>
    public interface ILogManager
    {
        /// <summary>
        /// Sets how frequently the logging should occur, represented as a TimeSpan.
        /// </summary>
        /// <param name="interval">The interval between log entries.</param>
        void SetLogInterval(TimeSpan interval);

        /// <summary>
        /// Gets the current logging interval.
        /// </summary>
        /// <returns>The current logging interval as a TimeSpan.</returns>
        TimeSpan GetLogInterval();

        /// <summary>
        /// Sets the file system path where log files will be saved.
        /// </summary>
        /// <param name="path">The path where log files will be stored.</param>
        void SetLogFilePath(string path);

        /// <summary>
        /// Gets the file system path where log files are currently saved.
        /// </summary>
        /// <returns>The file system path where log files are stored.</returns>
        string GetLogFilePath();

        /// <summary>
        /// Initiates the logging process using the configured interval and file path.
        /// </summary>
        void StartLogging();

        /// <summary>
        /// Stops the ongoing logging process.
        /// </summary>
        void StopLogging();

        /// <summary>
        /// Get current data to write to log
        /// </summary>
        void SetDataRetrievalCallback(Func<Task<LogModel[]>> dataRetrievalCallback);
    }
}
