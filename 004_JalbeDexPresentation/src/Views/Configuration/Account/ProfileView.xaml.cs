/*
 * Code-behind for a WPF profile control that exposes five ICommand dependency properties, each set
 * in the constructor to a handler that shows a file dialog and passes the chosen path to the
 * matching command on the ProfileViewModel. The view model is captured from DataContext when the
 * control loads, so the handlers do nothing until Loaded has run with a ProfileViewModel as
 * DataContext. If the user cancels a dialog, no command runs. A bio text box key handler saves the
 * text on Enter and restores the stored bio on Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using JalbeDex.ApplicationCore.Primitives.Models.Profile;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Configuration.Application;

namespace JalbeDex.Presentation.Views.Configuration.Account
{
    public partial class ProfileView : UserControl
    {
        /// <summary>
        /// Registered with no metadata or default value, so each command is null until the
        /// constructor assigns it; as dependency properties they can be reached by bindings in the
        /// XAML.
        /// </summary>
        public static readonly DependencyProperty ChangeAvatarCommandProperty =
            DependencyProperty.Register(nameof(ChangeAvatarCommand), typeof(ICommand), typeof(ProfileView));

        public static readonly DependencyProperty ExportConfigurationCommandProperty =
            DependencyProperty.Register(nameof(ExportConfigurationCommand), typeof(ICommand), typeof(ProfileView));

        public static readonly DependencyProperty ImportConfigurationCommandProperty =
            DependencyProperty.Register(nameof(ImportConfigurationCommand), typeof(ICommand), typeof(ProfileView));

        public static readonly DependencyProperty ExportLayoutCommandProperty =
            DependencyProperty.Register(nameof(ExportLayoutCommand), typeof(ICommand), typeof(ProfileView));

        public static readonly DependencyProperty ImportLayoutCommandProperty =
            DependencyProperty.Register(nameof(ImportLayoutCommand), typeof(ICommand), typeof(ProfileView));

        /// <summary>
        /// Only OnLoaded assigns this, so a DataContext change after loading is not picked up until
        /// the next Loaded event.
        /// </summary>
        private ProfileViewModel? _profileViewModel;

        public ProfileView()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // Every handler ignores its object parameter, so a CommandParameter set in XAML has no
            // effect.
            ChangeAvatarCommand = new RelayCommand(ChangeAvatar);

            ExportConfigurationCommand = new RelayCommand(ExportConfiguration);
            ImportConfigurationCommand = new RelayCommand(ImportConfiguration);

            ExportLayoutCommand = new RelayCommand(ExportLayout);
            ImportLayoutCommand = new RelayCommand(ImportLayout);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is some other type, the view model cached by an earlier load is kept
            // rather than cleared.
            if (DataContext is ProfileViewModel viewModel)
            {
                _profileViewModel = viewModel;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Profile? userProfile = _profileViewModel?.CurrentUserProfile;
        }

        public ICommand ChangeAvatarCommand
        {
            get => (ICommand)GetValue(ChangeAvatarCommandProperty);
            set => SetValue(ChangeAvatarCommandProperty, value);
        }


        public ICommand ExportConfigurationCommand
        {
            get => (ICommand)GetValue(ExportConfigurationCommandProperty);
            set => SetValue(ExportConfigurationCommandProperty, value);
        }

        public ICommand ImportConfigurationCommand
        {
            get => (ICommand)GetValue(ImportConfigurationCommandProperty);
            set => SetValue(ImportConfigurationCommandProperty, value);
        }

        public ICommand ExportLayoutCommand
        {
            get => (ICommand)GetValue(ExportLayoutCommandProperty);
            set => SetValue(ExportLayoutCommandProperty, value);
        }

        public ICommand ImportLayoutCommand
        {
            get => (ICommand)GetValue(ImportLayoutCommandProperty);
            set => SetValue(ImportLayoutCommandProperty, value);
        }

        private void ChangeAvatar(object? o)
        {
            OpenFileDialog ofd = new OpenFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg"
            };

            //filter .png .jpg .jpeg

            if (ofd.ShowDialog() != true)
                return;

            // ShowDialog returns a nullable bool and only an explicit true gets here; the
            // null-conditional calls make this a no-op when no view model was captured or its
            // command is null.
            _profileViewModel?.ChangeAvatarCommand?.Execute(ofd.FileName);
        }


        private void ExportConfiguration(object? o)
        {
            // Starts on the Desktop with the default name PFConfiguration and the .pfconf filter;
            // only the chosen path is passed on, and this view writes nothing itself.
            SaveFileDialog ofd = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                FileName = "PFConfiguration",
                Filter = "Image files (*.pfconf)|*.pfconf"
            };

            if (ofd.ShowDialog() != true)
                return;

            _profileViewModel?.ExportConfigurationCommand?.Execute(ofd.FileName);
        }

        private void ImportConfiguration(object? o)
        {
            // No InitialDirectory is set here, unlike the export dialogs, so the dialog's default
            // starting folder is used.
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = "Image files (*.pfconf)|*.pfconf"
            };

            if (ofd.ShowDialog() != true)
                return;

            _profileViewModel?.ImportConfigurationCommand?.Execute(ofd.FileName);
        }

        private void ExportLayout(object? o)
        {
            // Same pattern as the configuration export, with the default name Layout and the .pfl
            // filter.
            SaveFileDialog ofd = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                FileName = "Layout",
                Filter = "Layout files (*.pfl)|*.pfl"
            };

            if (ofd.ShowDialog() != true)
                return;

            _profileViewModel?.ExportLayoutCommand?.Execute(ofd.FileName);
        }

        private void ImportLayout(object? o)
        {
            // Same pattern as the configuration import, filtered to .pfl files.
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = "Layout files (*.pfl)|*.pfl"
            };

            if (ofd.ShowDialog() != true)
                return;

            _profileViewModel?.ImportLayoutCommand?.Execute(ofd.FileName);
        }

        private void OnBioKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox tb)
                return;

            // Enter sends the current text to SaveBioCommand; other keys besides Escape are left
            // alone, and Handled is never set, so the key still reaches the text box.
            if (e.Key == Key.Enter)
            {
                _profileViewModel?.SaveBioCommand?.Execute(tb.Text);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape throws away edits by writing the stored Bio back; with no view model or
                // profile the box is given null, which WPF shows as empty text.
                tb.Text = _profileViewModel?.CurrentUserProfile?.Bio;
            }
        }
    }
}
