/*
 * Code-behind for a profile card showing a user name, bio and avatar. On load it takes a
 * ProfileViewModel from the DataContext, shows the current picture, and listens to the profile for
 * later ProfilePicture changes until unloaded. Clicking the avatar opens a file picker and passes
 * the chosen path to ChangeAvatarCommand. Hovering fades the avatar and shows a change hint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Configuration.Application;

namespace JalbeDex.Presentation.Controls.Configuration;

public partial class ProfileFrame : UserControl
{
    /// <summary>
    /// Avatar shown while the profile has no picture of its own (a blank placeholder image).
    /// </summary>
    private const string ProfilePictureDefault = "pack://application:,,,/Assets/Images/ProfilePictureDefault.png";

    /// <summary>
    /// The avatar picker offers PNG and JPEG files.
    /// </summary>
    private const string AvatarImagesFilter = "Images (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg";

    private ProfileViewModel? _viewModel;
    
    public ProfileFrame()
    {
        InitializeComponent();
        
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void ProfilePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_viewModel is null)
        {
            return;
        }

        // The nameof evaluates to "ProfilePicture", so a change reported only for ProfilePictureId
        // does not reload the image.
        if (e.PropertyName == nameof(_viewModel.CurrentUserProfile.ProfilePicture))
        {
            OnAvatarChanged(_viewModel.CurrentUserProfile.ProfilePicture, _viewModel.CurrentUserProfile.ProfilePictureId);
        }
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // With any other DataContext nothing is subscribed and the avatar stays unset.
        if (DataContext is not ProfileViewModel vm)
        {
            return;
        }

        _viewModel = vm;
        // The picture is shown once straight away, because the subscription below only reacts to
        // later changes.
        OnAvatarChanged(_viewModel.CurrentUserProfile.ProfilePicture, _viewModel.CurrentUserProfile.ProfilePictureId);
        
        // OnUnloaded removes this handler from CurrentUserProfile, so each Loaded and Unloaded
        // pair adds and removes one subscription.
        _viewModel.CurrentUserProfile.PropertyChanged += ProfilePropertyChanged;
    }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        if (_viewModel?.CurrentUserProfile is not null)
        {
            _viewModel.CurrentUserProfile.PropertyChanged -= ProfilePropertyChanged;
        }
    }
    
    private void OnAvatarChanged(string? path, long? newId = null)
    {
        // Null or empty paths return early and keep the previously shown image.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // With a picture id, a replaced file at the same path is loaded again instead of being
        // served from the image cache: local files bypass the cache, and other URIs get ?v=id
        // appended, so "http://h/a.png" with id 7 becomes "http://h/a.png?v=7".
        AvatarImageSource = newId is null ? new BitmapImage(new Uri(path ?? ProfilePictureDefault)) : LoadAvatarUncached(path, newId.Value);
    }

    private static BitmapImage LoadAvatarUncached(string path, long id)
    {
        // new Uri throws on a relative path, so the path must be an absolute URI or an absolute
        // file path.
        var uri = new Uri(path);
        if (!uri.IsFile)
        {
            return new BitmapImage(new Uri($"{path}?v={id}"));
        }

        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = uri;
        // IgnoreImageCache is set between BeginInit and EndInit, before the file is read, so the
        // file is read again.
        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
        bitmap.EndInit();
        return bitmap;
    }
    
    public static readonly DependencyProperty UserNameProperty =
        DependencyProperty.Register(nameof(UserName), typeof(string), typeof(ProfileFrame), new PropertyMetadata(string.Empty));
    
    public string UserName
    {
        get => (string)GetValue(UserNameProperty);
        set => SetValue(UserNameProperty, value);
    }
    
    public static readonly DependencyProperty BioProperty =
        DependencyProperty.Register(nameof(Bio), typeof(string), typeof(ProfileFrame), new PropertyMetadata(string.Empty));
    
    public string Bio
    {
        get => (string)GetValue(BioProperty);
        set => SetValue(BioProperty, value);
    }
    
    /// <summary>
    /// Null until OnAvatarChanged first assigns an image.
    /// </summary>
    public static readonly DependencyProperty AvatarImageSourceProperty =
        DependencyProperty.Register(nameof(AvatarImageSource), typeof(ImageSource), typeof(ProfileFrame), new PropertyMetadata(null));
    
    public ImageSource AvatarImageSource
    {
        get => (ImageSource)GetValue(AvatarImageSourceProperty);
        set => SetValue(AvatarImageSourceProperty, value);
    }
    
    /// <summary>
    /// Executed with the chosen file path as a string parameter.
    /// </summary>
    public static readonly DependencyProperty ChangeAvatarCommandProperty =
        DependencyProperty.Register(nameof(ChangeAvatarCommand), typeof(ICommand), typeof(ProfileFrame), new PropertyMetadata(null));

    public ICommand ChangeAvatarCommand
    {
        get => (ICommand)GetValue(ChangeAvatarCommandProperty);
        set => SetValue(ChangeAvatarCommandProperty, value);
    }
    
    private void ChangeAvatarButtonClick(object sender, MouseButtonEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = AvatarImagesFilter,
        };
        
        // ShowDialog returns a nullable bool, so cancelling or closing the dialog (false or null)
        // exits without running the command.
        if (dialog.ShowDialog() != true)
        {
            return;
        }
        
        // With no command bound, the chosen file is discarded.
        ChangeAvatarCommand?.Execute(dialog.FileName);
    }
    
    private void UserControlMouseEnter(object sender, MouseEventArgs e)
    {
        // Only the target value is given, so the fade starts from the current opacity, and leaving
        // halfway through reverses smoothly.
        var fadeInAnimation = new DoubleAnimation(0.7, TimeSpan.FromSeconds(0.2));
        AvatarButton.BeginAnimation(OpacityProperty, fadeInAnimation);
        ChangeAvatarPictureText.Visibility = Visibility.Visible;
    }

    private void UserControlMouseLeave(object sender, MouseEventArgs e)
    {
        var fadeOutAnimation = new DoubleAnimation(1.0, TimeSpan.FromSeconds(0.2));
        AvatarButton.BeginAnimation(OpacityProperty, fadeOutAnimation);
        // Hidden, unlike Collapsed, keeps the text's layout space, so showing and hiding it does
        // not move other elements.
        ChangeAvatarPictureText.Visibility = Visibility.Hidden;
    }
}
