/*
 * Backs a dialog that either adds a channel to a shared ParameterViewModel collection or edits an
 * existing entry by choosing a device parameter, unit, color and multiplier. The constructor fills
 * the choice lists and then seeds the fields from defaults or from the edited entry. Save writes
 * them into a new or the existing ParameterViewModel, while Cancel only closes. Once construction
 * is done, changing Name resets the unit through the PropertyChanged handler. The parameterless
 * constructor fills small fixed lists and needs no device.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using TORVIFEN.Core.Templates;
using TORVIFEN.Validation;

namespace TORVIFEN.ViewModels
{
    public partial class SelectParameterViewModel : ObservableObject
    {
        /// <summary>
        /// Null when adding a channel; otherwise the entry that Save overwrites.
        /// </summary>
        private readonly ParameterViewModel updatableParameter;
        /// <summary>
        /// Shared collection that Save appends new channels to.
        /// </summary>
        private readonly ObservableCollection<ParameterViewModel> prms;
        private readonly TrmDevice device;
        [ObservableProperty] private int channelNumber;
        [ObservableProperty] private string name;
        [ObservableProperty] private string measaureValue;
        [ObservableProperty] private bool enableMeasureValue;
        [ObservableProperty] private SolidColorBrush selectedColor;
        /// <summary>
        /// Multiplier, valid from 0.001 to 1000 inclusive.
        /// </summary>
        public Validator<double> MulValidator { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public ObservableCollection<string> Names { get; }
        public ObservableCollection<string> MeasureValues { get; }
        public ObservableCollection<SolidColorBrush> Colors { get; }
        public SelectParameterViewModel(TrmDevice device, ObservableCollection<ParameterViewModel> prms, int channelNumber, ParameterViewModel updatableParameter = null, Action closeAction = null)
        {
            this.updatableParameter = updatableParameter;
            this.prms = prms;
            this.device = device;
            EnableMeasureValue = true;
            MulValidator = new Validator<double>();
            MulValidator.AddRule(new RangeDoubleValidationRule(0.001, 1000.0));
            // The last entry is a single space, used as the unit of status parameters by the Name
            // handler.
            MeasureValues = new ObservableCollection<string>() {
                "°C",
                "°F",
                "%",
                "бар",
                "мА",
                "В",
                "Гц",
                "м³/ч",
                "об/мин",
                "pH",
                " ",
            };
            Colors = new ObservableCollection<SolidColorBrush>()
            {
                new SolidColorBrush(Color.Parse("#FFAAFF")),
                new SolidColorBrush(Avalonia.Media.Colors.Blue),
                new SolidColorBrush(Color.Parse("#007F7F")),
                new SolidColorBrush(Color.Parse("#FF4500")),
                new SolidColorBrush(Color.Parse("#32CD32")),
                new SolidColorBrush(Color.Parse("#4169E1")),
                new SolidColorBrush(Color.Parse("#FFD700")),
                new SolidColorBrush(Color.Parse("#8B4513")),
                new SolidColorBrush(Color.Parse("#2F4F4F")),
                new SolidColorBrush(Color.Parse("#DC143C")),
                new SolidColorBrush(Color.Parse("#00CED1")),
                new SolidColorBrush(Color.Parse("#696969")),
            };
            // Add mode starts with the first unit, the first color and a multiplier of 1.0.
            if (updatableParameter == null)
            {
                MeasaureValue = MeasureValues.First();
                SelectedColor = Colors.First();
                // Keeps names whose lowercase form contains the channel number's digits, or that
                // equal "status". Because this is a substring test, channel 1 also matches a name
                // containing "12". Names.First() below throws when nothing matches.
                Names = new ObservableCollection<string>(device.Parameters.Select(x => x.Name).Where(name => name.ToLower().Contains(channelNumber.ToString()) || name.ToLower() == "status"));
        
                Name = Names.First();
                MulValidator.Value = 1.0;
            }
            else
            {
                // Edit mode copies the stored unit, color, name and multiplier.
                MeasaureValue = updatableParameter.MesaureValue;
                SelectedColor = new SolidColorBrush(updatableParameter.Color);
                Name = updatableParameter.Name;
                MulValidator.Value = updatableParameter.Mul;
                // Filters by the edited entry's channel number, not by the channelNumber argument.
                Names = new ObservableCollection<string>(device.Parameters.Select(x => x.Name).Where(name => name.ToLower().Contains(updatableParameter.ChannelNumber.ToString()) || name.ToLower() == "status"));

            }

            // Status parameters have no unit choice.
            EnableMeasureValue = !Name.ToLower().Contains("status");
            SaveCommand = new RelayCommand(() =>
            {
                if (updatableParameter == null)
                {
                    // Name is picked from the device's parameter names, so First finds the
                    // matching parameter.
                    var p = device.Parameters.First(x => x.Name == this.name);
                    // New channels are numbered by position: with three entries already present,
                    // the new one gets 4.
                    prms.Add(new ParameterViewModel
                    {
                        ChannelNumber = prms.Count + 1,
                        Name = this.name,
                        Color = SelectedColor.Color,
                        MesaureValue = measaureValue,
                        Mul = MulValidator.Value,
                        parameter = p,
                    });
                }
                else
                {
                    updatableParameter.Name = Name;
                    updatableParameter.parameter = device.Parameters.First(x => x.Name == Name);
                    updatableParameter.Color = SelectedColor.Color;
                    updatableParameter.Mul = MulValidator.Value;
                    updatableParameter.MesaureValue = measaureValue;
                }
                closeAction?.Invoke();
            });
            CancelCommand = new RelayCommand(() =>
            {
                closeAction?.Invoke();
            });
            // Subscribed last, so the Name assignments above do not reset the unit and edit mode
            // keeps its stored one.
            PropertyChanged += SelectParameterViewModel_PropertyChanged;
        }

        private void SelectParameterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            // A newly chosen name resets the unit to the first entry for ordinary parameters or to
            // the blank last entry for status ones, which discards a unit picked earlier.
            if(e.PropertyName == "Name")
            {
                EnableMeasureValue = !Name.ToLower().Contains("status");
                if (EnableMeasureValue)
                {
                    MeasaureValue = MeasureValues.First();
                }
                else
                {
                    MeasaureValue = MeasureValues.Last();
                }
            }
        }

        /// <summary>
        /// Builds no device, collection or commands, so SaveCommand and CancelCommand stay null,
        /// and its unit list has no blank entry.
        /// </summary>
        public SelectParameterViewModel()
        {
            MeasureValues = new ObservableCollection<string>() {
                "°C",
                "°F",
                "%",
                "бар",
                "мА",
                "В",
                "Гц",
                "м³/ч",
                "об/мин",
                "pH",
            };
            Colors = new ObservableCollection<SolidColorBrush>()
            {
                new SolidColorBrush(Avalonia.Media.Colors.Blue),
                new SolidColorBrush(Avalonia.Media.Colors.Red),
            };
            Names = new ObservableCollection<string>() { "Test 1", "Test 2" };
            Name = Names.First();

            MeasaureValue = MeasureValues.First();
            // Sets the backing field directly, so SelectedColor raises no change notification.
            selectedColor = Colors.First();
            EnableMeasureValue = !Name.ToLower().Contains("status");

        }

        /// <summary>
        /// Returns the brush's color; SaveCommand reads SelectedColor.Color directly instead.
        /// </summary>
        public static Color ToColor(SolidColorBrush solidColorBrush)
        {
            return solidColorBrush.Color;
        } 
        
    }
}
