/*
 * The code-behind for the indicator overlay menu. It passes a clicked list item's bound data to
 * ParentViewModel.IndicatorSelectedCommand. After the XAML loads, it adds a top-aligned Border in
 * grid column 2. While loaded it listens to the DataContext's property changes, and
 * Loaded/Unloaded keep that subscription paired.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace JalbeDex.Presentation.Controls.Overlay
{
    public partial class IndicatorOverlayConfigurationMenuContent : UserControl
    {
        private Border? _dynamicBorder;
        /// <summary>
        /// Started on each Loaded with a 20 ms interval; its tick handler only stops it, so it
        /// fires at most once per start.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _focusTimer;

        public IndicatorOverlayConfigurationMenuContent()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it needs the XAML-built Content; if Content
            // is not a Grid, no border is added.
            UpdateBorderBasedOnPlacement();

            _focusTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(20),
            };

            _focusTimer.Tick += (s, e) =>
            {
                _focusTimer.Stop();
            };
            
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _focusTimer.Start();
            // Subscribes to whatever DataContext is present at load; OnUnloaded removes the
            // handler from the DataContext present at unload.
            if (DataContext is INotifyPropertyChanged notify)
            {
                notify.PropertyChanged += OnDataContextPropertyChanged;
            }
        }

        private void OnDataContextPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        private void OnUnloaded(object? sender, RoutedEventArgs e)
        {
            if (DataContext is INotifyPropertyChanged notify)
            {
                notify.PropertyChanged -= OnDataContextPropertyChanged;
            }
        }
        
        /// <summary>
        /// Replaces any border added earlier instead of stacking a second one, so repeated calls
        /// leave exactly one in column 2.
        /// </summary>
        private void UpdateBorderBasedOnPlacement()
        {
            if (Content is Grid grid)
            {
                if (_dynamicBorder != null)
                    grid.Children.Remove(_dynamicBorder);

                _dynamicBorder = new Border
                {
                    VerticalAlignment = VerticalAlignment.Top,
                };
                
                Grid.SetColumn(_dynamicBorder, 2);
                grid.Children.Add(_dynamicBorder);
            }
        }

        public static readonly DependencyProperty ParentViewModelProperty = DependencyProperty.Register(nameof(ParentViewModel), typeof(ChartGenericConfigurationViewModel), typeof(IndicatorOverlayConfigurationMenuContent), new PropertyMetadata(null));
        public ChartGenericConfigurationViewModel ParentViewModel
        {
            get => (ChartGenericConfigurationViewModel)GetValue(ParentViewModelProperty);
            set => SetValue(ParentViewModelProperty, value);
        }

        /// <summary>
        /// Reads the item's DataContext instead of the event source, so a click on any element
        /// inside the item template yields the same bound indicator.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem listBoxItem)
            {
                // pick up the bound indicator regardless of template‐internal target
                var indicator = listBoxItem.DataContext;

                if (ParentViewModel != null && ParentViewModel.IndicatorSelectedCommand.CanExecute(indicator))
                {
                    ParentViewModel.IndicatorSelectedCommand.Execute(indicator);
                }

                // Set even when ParentViewModel is null or the command refuses, so the release is
                // consumed whenever the sender is a ListBoxItem.
                e.Handled = true;
            }
        }
    }
}
