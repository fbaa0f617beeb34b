/*
 * Stores a window's position, size, title and state for session saving. A new instance gets a
 * fresh Guid and an empty title. Clone copies layout and state under an identity chosen by the
 * caller.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.SessionState;

/// <summary>
/// Window save model.
/// </summary>
public class WindowSaveModel
{
    private Guid guid;
    private Guid? activeTabGuid;
    private double x;
    private double y;
    private double width;
    private double height;
    private bool isMainWindow;
    private string title;
    private bool isMaximized;
    private bool isMinimized;
    private bool isActive;

    public Guid Guid
    {
        get => guid;
        set => guid = value;
    }

    public Guid? ActiveTabGuid
    {
        get => activeTabGuid;
        set => activeTabGuid = value;
    }

    public double X
    {
        get => x;
        set => x = value;
    }

    public double Y
    {
        get => y;
        set => y = value;
    }

    public double Width
    {
        get => width;
        set => width = value;
    }

    public double Height
    {
        get => height;
        set => height = value;
    }

    public bool IsMainWindow
    {
        get => isMainWindow;
        set => isMainWindow = value;
    }

    public string Title
    {
        get => title;
        set => title = value;
    }

    public bool IsMaximized
    {
        get => isMaximized;
        set => isMaximized = value;
    }

    public bool IsMinimized
    {
        get => isMinimized;
        set => isMinimized = value;
    }

    public bool IsActive
    {
        get => isActive;
        set => isActive = value;
    }

    /// <summary>
    /// Each construction draws a new Guid, so two default instances never share an identity unless
    /// Guid is set afterwards.
    /// </summary>
    public WindowSaveModel()
    {
        Guid = Guid.NewGuid();
        Title = string.Empty;
    }

    /// <summary>
    /// The source's Guid and ActiveTabGuid are ignored. The copy takes both from the arguments,
    /// which lets a window be duplicated under a new identity with a remapped active tab.
    /// </summary>
    public static WindowSaveModel Clone(WindowSaveModel source, Guid guid, Guid? activeTabGuid)
    {
        return new WindowSaveModel()
        {
            Guid = guid,
            ActiveTabGuid = activeTabGuid,
            X = source.X,
            Y = source.Y,
            Width = source.Width,
            Height = source.Height,
            IsMainWindow = source.IsMainWindow,
            Title = source.Title,
            IsMaximized = source.IsMaximized,
            IsMinimized = source.IsMinimized,
            IsActive = source.IsActive
        };
    }
}
