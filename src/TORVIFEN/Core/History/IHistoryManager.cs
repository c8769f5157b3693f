using System;
using System.Collections.Generic;

namespace TORVIFEN.Core.History;

//Добавлена, т.к были проблемы с тестированием или без этой обертки (история хранится в файле, 
//что является плохой практикой для тестов)
public interface IHistoryManager
{
    void RecordMeasurements(IEnumerable<Measurement> measurements);
    /// <summary>
    /// This overload filters by device id; the other returns every device in the range.
    /// </summary>
    IEnumerable<Measurement> GetMeasurements(string deviceId, DateTime start, DateTime end);
    IEnumerable<Measurement> GetMeasurements(DateTime start, DateTime end);
    /// <summary>
    /// Callers choose which measurements to export; nothing is queried here.
    /// </summary>
    void ExportMeasurements(string filePath, IEnumerable<Measurement> measurements);
    void DeleteOldMeasurements(DateTime beforeDate);
    (DateTime? start, DateTime? end) GetDateRangeForParams(string[] paramIds); //. When graph is opening might need this value to set
    //default date range
}
