/*
 * Stores measurements in a LiteDB database file and reads them back by parameter and time range.
 * Every method works on the single "measurements" collection of the database opened in the
 * constructor, which stays open for the object's lifetime. Records are inserted in bulk, queried
 * with inclusive date bounds, exported as CSV, deleted by age, and scanned for the earliest and
 * latest timestamp of a set of parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;

namespace TORVIFEN.Core.History;

/// <summary>
/// One stored reading: the parameter it belongs to, when it was taken, and its value.
/// </summary>
public class Measurement
{
    public string ParamId { get; set; }
    public DateTime Timestamp { get; set; }
    public double Value { get; set; }
}
public class LiteDbHistoryManager : IHistoryManager
{
    private readonly string _databasePath;
    private readonly LiteDatabase _db;

    public LiteDbHistoryManager(string databasePath)
    {
        _databasePath = databasePath;
        _db = new LiteDatabase(_databasePath);

        // Initialize the collection and create indexes
        var measurementsCollection = _db.GetCollection<Measurement>("measurements");
        // These indexes back the ParamId and Timestamp filters used by the query and delete
        // methods. EnsureIndex creates an index only if it is missing, so reopening an existing
        // file is harmless.
        measurementsCollection.EnsureIndex(m => m.ParamId);
        measurementsCollection.EnsureIndex(m => m.Timestamp);
    }

    public void RecordMeasurements(IEnumerable<Measurement> measurements)
    {
        var measurementsCollection = _db.GetCollection<Measurement>("measurements");
        // Each item becomes a new document. Measurement has no Id property, so LiteDB assigns each
        // document its own _id.
        measurementsCollection.InsertBulk(measurements);
    }

    public IEnumerable<Measurement> GetMeasurements(string deviceId, DateTime start, DateTime end)
    {
        var measurementsCollection = _db.GetCollection<Measurement>("measurements");
        // The deviceId argument is compared with ParamId, and both date bounds are inclusive.
        // ToList finishes the query before the method returns.
        return measurementsCollection
            .Find(m => m.ParamId == deviceId && m.Timestamp >= start && m.Timestamp <= end)
            .ToList();
    }

    public IEnumerable<Measurement> GetMeasurements(DateTime start, DateTime end)
    {
        var measurementsCollection = _db.GetCollection<Measurement>("measurements");
        return measurementsCollection
            .Find(m => m.Timestamp >= start && m.Timestamp <= end)
            .ToList();
    }

    /// <summary>
    /// Writes comma-separated lines with timestamps in the round-trip "O" format and values with
    /// a decimal point, whatever the culture.
    /// </summary>
    public void ExportMeasurements(string filePath, IEnumerable<Measurement> measurements)
    {
        using var writer = new StreamWriter(filePath);
        writer.WriteLine("DeviceId,Timestamp,Value");
        foreach (var measurement in measurements)
        {
            writer.WriteLine($"{measurement.ParamId},{measurement.Timestamp:O},{measurement.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
        }
    }

    public void DeleteOldMeasurements(DateTime beforeDate)
    {
        var measurementsCollection = _db.GetCollection<Measurement>("measurements");
        // The comparison is strict, so a measurement stamped exactly at beforeDate is kept.
        measurementsCollection.DeleteMany(m => m.Timestamp < beforeDate);
    }

    /// <summary>
    /// Получение минимальной и максимальной даты для архива
    /// </summary>
    /// <param name="paramIds"></param>
    /// <returns></returns>
    public (DateTime? start, DateTime? end) GetDateRangeForParams(string[] paramIds)
    {
        // Two queries run over the same filter, one sorted ascending and one descending, and each
        // takes its first item. Together they give the earliest and latest timestamp among the
        // given parameters.
        var collection = _db.GetCollection<Measurement>("measurements");

        // Находим минимальную дату
        var firstMeasurement = collection.Query()
            .Where(m => paramIds.Contains(m.ParamId))
            .OrderBy(m => m.Timestamp)
            .FirstOrDefault();

        // Находим максимальную дату
        var lastMeasurement = collection.Query()
            .Where(m => paramIds.Contains(m.ParamId))
            .OrderByDescending(m => m.Timestamp)
            .FirstOrDefault();

        // If no measurement matches, both bounds come back null.
        var minDate = firstMeasurement?.Timestamp;
        var maxDate = lastMeasurement?.Timestamp;

        return (minDate, maxDate);
    }
  }
