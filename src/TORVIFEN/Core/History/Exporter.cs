/*
 * Builds an Excel workbook with one worksheet per device, holding that device's measurements from
 * the given time range. For each device it writes a row with the device's name and type, a title
 * row naming the first two parameter tags, then one row per distinct timestamp with those two
 * parameters' values. Measurements come from the caller's getMeasurements delegate, which is
 * called once per parameter with its ParamId and the shared start and end. Sheet names are derived
 * from device names and made unique, and each sheet is registered with an id counting up from 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace TORVIFEN.Core.History;

public static class Exporter
{
    public static void ExportToExcel(List<Models.Device> devices,
        Func<string, DateTime, DateTime, IEnumerable<Measurement>> getMeasurements,
        DateTime start, DateTime end,
        string filePath)
    {
        // Создаем новый документ Excel
        using var document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);

        // Создаем основной рабочий лист
        var workbookPart = document.AddWorkbookPart();
        workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
        var sheets = workbookPart.Workbook.AppendChild(new Sheets());
        // Numbers the sheets in the workbook and also prefixes sheet names that are blank or
        // already taken; it is incremented only when a sheet is appended.
        uint sheetId = 1;
        // Holds the names already used, compared without regard to case, so that a duplicate is
        // detected even when only its case differs.
        var sheetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var device in devices)
        {
            // Создаем новый лист для каждого прибора
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(new SheetData());
            var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            // Записываем первую строку
            var headerRow = new Row();
            headerRow.Append(
                CreateCell("Устройство:"),
                CreateCell(device.Name),
                CreateCell(device.Config.DeviceType)
            );
            sheetData.Append(headerRow);
            // Записываем заголовки
            var titleRow = new Row();
            titleRow.Append(CreateCell("Дата"));
            // Only the first two parameters get a column. A device with fewer parameters still
            // gets the title, with nothing after the words.
            titleRow.Append(CreateCell("Значение параметра " + (device.Parameters.Count > 0 ? device.Parameters[0].Info.Tag : "")));
            titleRow.Append(CreateCell("Значение параметра " + (device.Parameters.Count > 1 ? device.Parameters[1].Info.Tag : "")));
            sheetData.Append(titleRow);

            // Получаем измерения для всех параметров устройства и группируем по времени (на случай если нужно будет больше двух параметров)
            var measurements = new List<Measurement>();
            foreach (var param in device.Parameters)
            {
                measurements.AddRange(getMeasurements(param.ParamId, start, end));
            }
            // Measurements with the same Timestamp share one row, and within that row the first
            // measurement for each ParamId wins. For example, parameter A at 10:00 and 10:01 and
            // parameter B at 10:00 give the rows 10:00 (A, B) and 10:01 (A, empty).
            var groupedMeasurements = measurements
                .GroupBy(m => m.Timestamp)
                .OrderBy(g => g.Key)
                .Select(g => new
                {
                    Date = g.Key,
                    Param1 = g.FirstOrDefault(m => m.ParamId == (device.Parameters.ElementAtOrDefault(0)?.ParamId ?? "0"))?.Value,
                    Param2 = g.FirstOrDefault(m => m.ParamId == (device.Parameters.ElementAtOrDefault(1)?.ParamId ?? "0"))?.Value
                });

            foreach (var group in groupedMeasurements)
            {
                // Записываем данные
                var row = new Row();
                // Dates are written as text in 24-hour form, not as Excel date numbers.
                row.Append(CreateCell(group.Date.ToString("yyyy-MM-dd HH:mm:ss")));
                row.Append(CreateCell(group.Param1?.ToString() ?? ""));
                row.Append(CreateCell(group.Param2?.ToString() ?? ""));
                sheetData.Append(row);
            }

            // A sheet name has 1 to 31 characters, none of : \ / ? * [ ], and is unique in the
            // workbook whatever the case; a blank or repeated one is led by the sheet id.
            var sheetName = new string(device.Name.Select(c => ":\\/?*[]".Contains(c) ? '_' : c).Take(31).ToArray());
            if (sheetName.Length == 0 || !sheetNames.Add(sheetName))
            {
                // For example, a second device named "Pump" whose sheetId is 3 gets the sheet name
                // "3 Pump". The result is cut back to 31 characters.
                sheetName = new string((sheetId + " " + sheetName).Take(31).ToArray());
            }

            // Добавляем лист в рабочий альбом
            sheets.Append(new Sheet()
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = sheetId++,
                Name = sheetName
            });
        }

        // Saves the workbook part. Disposing the document at the end of the using block writes the
        // package to filePath.
        workbookPart.Workbook.Save();
    }
    
    
    // Создаем ячейку с текстовым значением
    private static Cell CreateCell(string text)
    {
        // Every cell, including dates and numbers, is stored with the String data type, so Excel
        // shows it as text.
        var cell = new Cell { DataType = CellValues.String, CellValue = new CellValue(text) };
        return cell;
    }
}
