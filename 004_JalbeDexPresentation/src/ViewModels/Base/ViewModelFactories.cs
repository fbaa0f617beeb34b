using System.Windows;

namespace JalbeDex.Presentation.ViewModels.Base;

// Factory delegates registered by the host builders; each call builds a new instance.
public delegate TWindow CreateWindow<TWindow>() where TWindow : Window;

public delegate TViewModel CreateViewModel<TViewModel>() where TViewModel : ViewModelBase;

public delegate TViewModel CreateChildViewModel<TViewModel, TParent>(TParent parent) where TViewModel : ViewModelBase;

public delegate TViewModel CreateSavableViewModel<TViewModel>(Guid guid) where TViewModel : ViewModelBase;

public delegate TViewModel CreateSavableChildViewModel<TViewModel, TParent>(TParent parent, Guid guid) where TViewModel : ViewModelBase;
