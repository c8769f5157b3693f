/*
 * A dialog for choosing a parameter for a device channel. Each constructor builds a
 * SelectParameterViewModel as DataContext and, except the parameterless one, passes the window's
 * Close method so the view model can close the dialog. A key filter keeps a text box to numeric
 * input. After opening, the window is held at its first position.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.ObjectModel;
using TORVIFEN.Core.Templates;
using TORVIFEN.ViewModels;

namespace TORVIFEN.Windows;

public partial class SelectParameterWindow : Window
{
    
    public SelectParameterWindow(TrmDevice device, ObservableCollection <ParameterViewModel> prms, int channelNumber)
    {
        InitializeComponent();
        // Passing null means no existing parameter is given; the four-argument overload supplies
        // one.
        DataContext = new SelectParameterViewModel(device, prms, channelNumber, null, Close);
    }

    public SelectParameterWindow(TrmDevice device, ObservableCollection<ParameterViewModel> prms, int channelNumber, ParameterViewModel param)
    {
        InitializeComponent();
        DataContext = new SelectParameterViewModel(device, prms, channelNumber, param, Close);
    }

    public SelectParameterWindow()
    {
        InitializeComponent();
        DataContext = new SelectParameterViewModel();

    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Keys other than top-row or numpad digits, period, comma and the listed editing keys are
        // marked handled and never reach the text box, so "a" is dropped while "5" passes.
        if ((e.Key < Key.D0 || e.Key > Key.D9) &&
    (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) &&
    e.Key != Key.Back &&
    e.Key != Key.Delete &&
    e.Key != Key.Tab &&
    e.Key != Key.Enter &&
    e.Key != Key.OemPeriod &&
    e.Key != Key.OemComma &&
    e.Key != Key.Left &&
    e.Key != Key.Right)
            e.Handled = true;
    }

    private PixelPoint _initialPosition;


    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // The position is read after base.OnOpened and is restored on every later move.
        _initialPosition = Position;

        PositionChanged += OnWindowPositionChanged;

    }

    private async void OnWindowPositionChanged(object sender, PixelPointEventArgs e)
    {
        Position = _initialPosition;
    }
}
