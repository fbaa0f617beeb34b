/*
 * Two markup extensions, each holding one fixed, non-blank name string: one kind for visual states
 * and one for visual state groups. Each class creates its shared Primary and Secondary instances
 * on first read through a private constructor that rejects null or whitespace. ProvideValue
 * returns the stored string unchanged. VisualStateGroupExtensions reads Primary.Value of each
 * class to find its default groups and states.
 */
namespace JalbeDex.Presentation.Extensions;

internal class VisualStateNameExtension : System.Windows.Markup.MarkupExtension
{
    private static VisualStateNameExtension? _primary;
    private static VisualStateNameExtension? _secondary;
    
    public static VisualStateNameExtension Primary
    {
        get
        {
            // The instance is created on first read and the same one is returned afterwards.
            _primary ??= new(f.ua.겟겎());
            return _primary;
        }
    }

    public static VisualStateNameExtension Secondary
    {
        get
        {
            _secondary ??= new(f.ua.겟겍());
            return _secondary;
        }
    }
    
    /// <summary>
    /// Private, so code outside the class can only reach these instances through Primary and
    /// Secondary.
    /// </summary>
    private VisualStateNameExtension(string context)
    {
        // A blank name throws when Primary or Secondary is first read, not when the type loads.
        if (string.IsNullOrWhiteSpace(context))
            throw new ArgumentNullException(f.ua.겟걔());
        _context = context;
    }

    public string Value => _context;
    
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Value;
    }
    
    /// <summary>
    /// Readonly and assigned only in the constructor, so Value never changes after creation.
    /// </summary>
    private readonly string _context;
}

internal class VisualStateGroupNameExtension : System.Windows.Markup.MarkupExtension
{
    private static VisualStateGroupNameExtension? _primary;
    private static VisualStateGroupNameExtension? _secondary;
    
    public static VisualStateGroupNameExtension Primary
    {
        get
        {
            _primary ??= new(f.ua.겟걫());
            return _primary;
        }
    }

    public static VisualStateGroupNameExtension Secondary
    {
        get
        {
            _secondary ??= new(f.ua.겟겏());
            return _secondary;
        }
    }

    /// <summary>
    /// Same rule as the state-name constructor: a null, empty or whitespace group name throws on
    /// the first read of Primary or Secondary.
    /// </summary>
    private VisualStateGroupNameExtension(string context)
    {
        if (string.IsNullOrWhiteSpace(context))
            throw new ArgumentNullException(f.ua.겟걔());
        _context = context;
    }

    public string Value => _context;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return Value;
    }

    
    private readonly string _context;
}
