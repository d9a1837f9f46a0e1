using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.PhoneAndManualOrders.Logger;

public class ZENDATRALogger
{
    #region Fields
    
    /// <summary>
    /// Semaphore for thread-safe file operations (shared across all instances)
    /// </summary>
    private static readonly SemaphoreSlim _fileSemaphore = new(1, 1);
    
    /// <summary>
    /// Maximum log file size in bytes (10 MB)
    /// </summary>
    private const long MaxLogFileSize = 10 * 1024 * 1024;

    private readonly bool _showDebugInfo;

    private static string _fullLogFilePath;
    
    #endregion

    #region Ctor

    public ZENDATRALogger(bool showDebugInfo = false)
    {
        _showDebugInfo = showDebugInfo;
    }

    #endregion

    #region  Methods

    /// <summary>
    /// Gets the full path to the log file
    /// </summary>
    /// <returns>Full path to log file</returns>
    private static string GetFullLogFilePath()
    {
        if (_fullLogFilePath != null)
            return _fullLogFilePath;

        var systemName = PluginLog.SystemName.Replace(" ", "");
        if (systemName.Length == 0)
            systemName = "ZENDATRALog";

        _fullLogFilePath = EngineContext.Current
            .Resolve<INopFileProvider>()
            .MapPath("~/App_Data/" + systemName + ".log");

        return _fullLogFilePath;
    }

    /// <summary>
    /// Logs message to log file
    /// </summary>
    /// <param name="message">New log message</param>
    public async Task LogMessageAsync(string message)
    {
        try
        {
            if (!_showDebugInfo)
                return;

            message = string.Format("[{0}] {1}{2}", DateTime.Now.ToString("yyyyMMdd HH:mm"), Environment.NewLine, message);

            await _fileSemaphore.WaitAsync();
            try
            {
                var log = new FileInfo(GetFullLogFilePath());

                // Check file size and rotate if needed
                if (log.Exists && log.Length > MaxLogFileSize)
                {
                    log.Delete();
                }

                using var fs = new FileStream(log.FullName, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var sw = new StreamWriter(fs);
                
                await sw.WriteLineAsync(message);
            }
            finally
            {
                _fileSemaphore.Release();
            }
        }
        catch
        {
            // Silently fail to prevent logger from crashing the application
        }
    }

    /// <summary>
    /// Clears log file
    /// </summary>
    public void ClearLogFile()
    {
        _fileSemaphore.Wait();
        try
        {
            var log = new FileInfo(GetFullLogFilePath());
            if (log.Exists)
            {
                log.Delete();
            }
        }
        catch
        {
            // Silently fail
        }
        finally
        {
            _fileSemaphore.Release();
        }
    }

    /// <summary>
    /// Gets log file name only without path
    /// </summary>
    /// <returns>File name</returns>
    public string GetFileName() => Path.GetFileName(GetFullLogFilePath());

    /// <summary>
    /// Gets full path of log file
    /// </summary>
    /// <returns>File path</returns>
    public string GetLogFilePath() => GetFullLogFilePath();

    /// <summary>
    /// Reads entire log file into byte array
    /// </summary>
    /// <returns>Byte array of log file or null if file doesn't exist</returns>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        await _fileSemaphore.WaitAsync();
        try
        {
            var filePath = GetFullLogFilePath();
            if (!File.Exists(filePath))
                return null;

            return await File.ReadAllBytesAsync(filePath);
        }
        catch
        {
            return null;
        }
        finally
        {
            _fileSemaphore.Release();
        }
    }

    #endregion
}
