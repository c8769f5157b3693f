using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TORVIFEN.Core.Managment
{
	public class LogManager : ILogManager
	{
	    private string _logFilePath;
	    private TimeSpan _logInterval;
	    private Func<Task<LogModel[]>> _dataRetrievalCallback;
	    private CancellationTokenSource _cancellationTokenSource;

	    public LogManager()
	    {
	        // One second is the interval until SetLogInterval is called.
	        _logInterval = TimeSpan.FromSeconds(1);
	    }

	    public void SetLogInterval(TimeSpan interval)
	    {
	        _logInterval = interval;
	    }
	    public TimeSpan GetLogInterval()
	    {
	        return _logInterval;
	    }
	    public void SetLogFilePath(string path)
	    {
	        _logFilePath = path;
	    }
	    public string GetLogFilePath()
	    {
	        return _logFilePath;
	    }
	    public void StartLogging()
	    {
	        _cancellationTokenSource = new CancellationTokenSource();
	    }

	    public void StopLogging()
	    {
	        _cancellationTokenSource?.Cancel();
	    }

	    public void SetDataRetrievalCallback(Func<Task<LogModel[]>> dataRetrievalCallback)
	    {
	        _dataRetrievalCallback = dataRetrievalCallback;
	    }
	    private async Task RunLoggingAsync(CancellationToken token)
	    {
	    }
	    /// <summary>
	    /// Rewrites the file from scratch with one DeviceName_ParamName column per model, grouped
	    /// by device as LogDataAsync writes the values. For example, (Dev1, T), (Dev2, T) and
	    /// (Dev1, P) give "Dev1_T;Dev1_P;Dev2_T".
	    /// </summary>
	    public async Task WriteHeaderAsync()
	    {
	        // Получаем текущие значения параметров устройств
	        if(_dataRetrievalCallback == null)
	            throw new InvalidOperationException("Data retrieval callback is not set.");
	        var deviceParamValues = await _dataRetrievalCallback();

	        // Формируем заголовок для CSV-файла
	        var header = string.Join(";", deviceParamValues.GroupBy(m => m.DeviceName).SelectMany(g => g).Select(m => $"{m.DeviceName}_{m.ParamName}"));

	        // Открываем файл для записи
	        using (var writer = new StreamWriter(_logFilePath, append: false, System.Text.Encoding.UTF8))
	        {
	            // Записываем заголовок в файл
	            writer.WriteLine(header);
	        }
	    }
	    /// <summary>
	    /// Appends one semicolon-separated row; the file is opened and closed on every call.
	    /// </summary>
	    public async Task LogDataAsync()
	    {
	        // Получаем текущие значения параметров устройств
	        if(_dataRetrievalCallback == null)
	            throw new InvalidOperationException("Data retrieval callback is not set.");
	        // GroupBy keeps devices in order of first appearance and each device's values in
	        // source order. For example, models A1, B1, A2 are written as A1;A2;B1.
	        var deviceParamValues = await _dataRetrievalCallback();
            // Группируем модели по имени устройства
            var groupedModels = deviceParamValues.GroupBy(m => m.DeviceName).ToList();
            
            // Записываем значения параметров
            var values = string.Join(";", groupedModels
                .SelectMany(g => g.Select(m => m.ParamValue))
                .ToArray());

            // Открываем файл для записи с добавлением новых строк
            using (var writer = new StreamWriter(_logFilePath, append: true, System.Text.Encoding.UTF8))
            {
                // Записываем значения параметров в строку CSV-файла
                writer.WriteLine(values);
            }
        }
	}
}
