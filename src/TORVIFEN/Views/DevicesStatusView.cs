/*
 * Shows one DeviceStatusControl per device of a DeviceListViewModel, laid out in a grid inside the
 * MainScrollViewer. The constructor creates the view model, subscribes to its device collection
 * and builds the first set of controls. Any later change to the collection rebuilds the whole
 * control list. Attaching, loading and resizing each work out the column count from the current
 * width and call UpdateGrid, which redefines the columns and rows and then calls UpdateBlocks to
 * place the controls. An empty list shows an AddDeviceControl instead.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using TORVIFEN.ViewModels;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using TORVIFEN.Controls;

namespace TORVIFEN.Views
{
    public partial class DevicesStatusView : UserControl
    {
        /// <summary>
        /// Minimum width in pixels of one device block; the column count is the view's width
        /// divided by this, rounded down.
        /// </summary>
        private const int BlockWidth = 347;
        /// <summary>
        /// Fixed pixel height of every grid row, so rows do not stretch with the view.
        /// </summary>
        private const int BlockHeight = 156;
        private List<DeviceStatusControl> deviceControls = new List<DeviceStatusControl>();

        public DevicesStatusView()
        {
            InitializeComponent();

            DeviceListViewModel viewModel = new DeviceListViewModel(Utils.UIHelper.GetMainWindow());
            DataContext = viewModel;
            viewModel.Devices.CollectionChanged += Devices_CollectionChanged;

            this.SizeChanged += MainWindow_SizeChanged;

            InitializeDeviceControls();
        }

        private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every collection change discards all existing controls and creates new ones for
            // every device, rather than updating only the changed entries.
            deviceControls.Clear();
            DeviceListViewModel viewModel = DataContext as DeviceListViewModel;
            for (int i = 0; i < viewModel.Devices.Count; i++)
            {
                deviceControls.Add(new DeviceStatusControl(viewModel.Devices[i]));
            }

            // For example, a width of 1000 gives 1000 / 347 = 2.88, truncated to 2 columns. Any
            // width under 347, including zero before layout, still gives 1.
            int columnCount = Math.Max(1, (int)(Bounds.Width / BlockWidth));

            UpdateGrid(columnCount);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            int columnCount = Math.Max(1, (int)(Bounds.Width / BlockWidth));
            UpdateGrid(columnCount);
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);
            int columnCount = Math.Max(1, (int)(Bounds.Width / BlockWidth));
            UpdateGrid(columnCount);
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            int columnCount = Math.Max(1, (int)(Bounds.Width / BlockWidth));
            UpdateGrid(columnCount);
        }

        private void InitializeDeviceControls()
        {
            DeviceListViewModel viewModel = DataContext as DeviceListViewModel;
      
            for (int i = 0; i < viewModel.Devices.Count; i++)
            {
                deviceControls.Add(new DeviceStatusControl(viewModel.Devices[i]));
            }
        }
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void UpdateGrid(int columnCount)
        {
            var grid = (this.FindControl<ScrollViewer>("MainScrollViewer").Content as Grid);
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();

            for (int i = 0; i < columnCount; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }


            // Rounds up so a partly filled last row still gets its own row: 5 devices in 2 columns
            // need 3 rows.
            var rowCount = (int)Math.Ceiling((double)deviceControls.Count / columnCount);

            for (int row = 0; row < rowCount; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(BlockHeight, GridUnitType.Pixel) });
            }

            UpdateBlocks(grid, columnCount);
        }

        private void UpdateBlocks(Grid grid, int columnCount)
        {
            // The grid is cleared first so that no control is added twice when the grid is
            // rebuilt.
            grid.Children.Clear();
            for (int i = 0; i < deviceControls.Count; i++)
            {
                // Fills the grid row by row: with 2 columns, device index 3 goes to row 1, column
                // 1.
                int row = i / columnCount;
                int column = i % columnCount;

                var block = deviceControls[i];
                Grid.SetRow(block, row);
                Grid.SetColumn(block, column);
                grid.Children.Add(block);
            }
            // With no devices, a fixed-size cell is added and filled with an AddDeviceControl.
            if (deviceControls.Count == 0)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(247, GridUnitType.Pixel) });
                MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(BlockHeight, GridUnitType.Pixel) });
                grid.Children.Add(new AddDeviceControl());
            }
        }
    }
}
