/*
 * Dialog for adding or editing a device: each constructor binds a view model (add or edit) that
 * receives the window's Close. After opening, the window records its position and restores it
 * whenever it is moved. Adding a parameter finds the template for the selected device type and
 * shows a parameter picker modally with blur.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using TORVIFEN.ViewModels;
using System.Linq;
using System.Windows.Input;
using TORVIFEN.Windows;

namespace TORVIFEN;

public partial class AddDevice : Window
{
	private PixelPoint _initialPosition;

	public AddDevice()
	{
		InitializeComponent();

		var viewModel = new AddDeviceViewModel(Close, this);
		DataContext = viewModel;
	}

	public AddDevice(Core.Models.Device device)
	{
		InitializeComponent();

		var viewModel = new EditDeviceViewModel(Close, device, this);

		DataContext = viewModel;
	}

	protected override void OnOpened(System.EventArgs e)
	{
		base.OnOpened(e);

		_initialPosition = Position;

		PositionChanged += OnWindowPositionChanged;
	}

	private async void OnWindowPositionChanged(object? sender, PixelPointEventArgs e)
	{
		// Resetting to the recorded position on each move keeps the window pinned.
		Position = _initialPosition;
	}
	
	private void OnCancelClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
	{
		Close();
	}

	private void OnAddParamClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
	{
		var viewModel = DataContext as AddDeviceViewModel;

		var deviceType = viewModel!.SelectedDeviceType!;
		// First throws if no template matches the selected type.
		var device = App.trmTemplates.First(x => x.DeviceName == deviceType);

		var selParamWindow = new SelectParameterWindow(device, viewModel!.Parameters, viewModel!.Parameters.Count + 1);

		Utils.WindowHelper.ShowDialogWithBlur(this, selParamWindow);
	}

	private void TextBox_KeyDown(object sender, KeyEventArgs e)
	{
		// Only digit keys, top row or numpad, and the listed editing keys pass; others are marked
		// handled.
		if (e.Key < Key.D0 || e.Key > Key.D9)
		{
			if ((e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Tab && e.Key != Key.Enter && e.Key != Key.Left && e.Key != Key.Right)
			{
				e.Handled = true;
			}
		}
	}
}
