/*
 * Shows a color swatch for a ColorConfigurationModel taken from DataContext and, on command,
 * builds a color picker two-way bound to the model's SelectedColor. Loaded captures the model,
 * paints the swatch from HexCode and subscribes to PropertyChanged; Unloaded detaches that
 * handler. Picker edits update SelectedColor, which raises PropertyChanged and repaints the
 * swatch. The picker is placed in PickerDecorator and is built at most once per control.
 */
using ColorPicker;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace JalbeDex.Presentation.Controls.Configuration
{
    public partial class ColorPickerField : UserControl
    {
        public static readonly DependencyProperty ChangeColorCommandProperty = DependencyProperty.Register(
            nameof(ChangeColorCommand), typeof(RelayCommand), typeof(ColorPickerField), new PropertyMetadata(null));

        private StandardColorPicker? standardColorPicker;
        private ColorConfigurationModel? _colorModel;
        
        public ColorPickerField()
        {
            ChangeColorCommand = new RelayCommand(OnBackendColorPicked);
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            InitializeComponent();
        }
        
        public RelayCommand ChangeColorCommand
        {
            get => (RelayCommand)GetValue(ChangeColorCommandProperty);
            set => SetValue(ChangeColorCommandProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // With any other DataContext at load time, no model is captured, so later changes and
            // picker requests are ignored.
            if(DataContext is not ColorConfigurationModel model)
                return;
            
            _colorModel = model;

            ColorDisplay.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_colorModel.HexCode));
            _colorModel.PropertyChanged += OnColorModelPropertyChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs args)
        {
            if (_colorModel is null)
                return;
            
            _colorModel.PropertyChanged -= OnColorModelPropertyChanged;
        }

        private void OnColorModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (_colorModel is null)
                return;
            
            // Only SelectedColor changes trigger a repaint, and the swatch reads HexCode as it
            // stands at that moment.
            if (args.PropertyName == nameof(ColorConfigurationModel.SelectedColor))
            {
                ColorDisplay.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_colorModel.HexCode));
            }
        }
        
        private void OnBackendColorPicked()
        {
            // Queues the picker creation on the UI dispatcher instead of running it inside the
            // command call.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => OnBackendColorPicked(null)));
        }
        
        void OnBackendColorPicked(object? param)
        {
            // An existing picker or a missing model makes this a no-op, so repeated commands build
            // only one picker.
            if (standardColorPicker is not null || _colorModel is null)
                return;
            
            standardColorPicker = new StandardColorPicker();

            // If the CustomPickerStyle resource is not found, the picker keeps its default style.
            var query = TryFindResource("CustomPickerStyle") as Style;
            
            if(query is not null)
                standardColorPicker.Style = query;

            Binding binding = new Binding(nameof(ColorConfigurationModel.SelectedColor))
            {
                Source = _colorModel,
                Mode = BindingMode.TwoWay
            };          
            
            standardColorPicker.SetBinding(StandardColorPicker.SelectedColorProperty, binding); 
            
            PickerDecorator.Child = standardColorPicker;
        }
    }
}
