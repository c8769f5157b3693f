/*
 * Shows a window with two calendars for choosing a start and an end date, and passes both dates to
 * a callback supplied by the caller when the select button is clicked.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TORVIFEN;

public partial class DateRangeWindow : Window
{
    /// <summary>
    /// Receives the start and end dates; only the constructors that take a callback set it.
    /// </summary>
    private readonly Action<DateTime, DateTime> onRangeSelected;
    public DateRangeWindow()
    {
        InitializeComponent();
    }

    public DateRangeWindow(Action<DateTime, DateTime> onRangeSelected)
    {
        InitializeComponent();
        this.onRangeSelected = onRangeSelected;

        // Both calendars start at today's date, so the range can be confirmed without picking
        // anything.
        calendar1.SelectedDate = DateTime.Now.Date;
        calendar2.SelectedDate = DateTime.Now.Date;
    }

    public DateRangeWindow(Action<DateTime, DateTime> onRangeSelected, DateTime start, DateTime end)
    {
        InitializeComponent();
        this.onRangeSelected = onRangeSelected;

        calendar1.SelectedDate = start;
        calendar2.SelectedDate = end;
    }

    private void OnCloseClicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnSelectDateRangeClicked(object sender, RoutedEventArgs e)
    {
        // Both dates must be set; otherwise the window stays open and the prompt goes only to the
        // console.
        if (calendar1.SelectedDate.HasValue && calendar2.SelectedDate.HasValue)
        {
            // Extract the selected start and end dates
            DateTime startDate = (DateTime)calendar1.SelectedDate;
            DateTime endDate = (DateTime)calendar2.SelectedDate;
            // The callback runs before the window closes.
            onRangeSelected(startDate, endDate);
            this.Close();
        }
        else
        {
            Console.WriteLine("Please select both start and end dates.");
        }
    }

}
