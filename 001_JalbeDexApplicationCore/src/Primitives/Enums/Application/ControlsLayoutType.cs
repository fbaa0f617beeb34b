namespace JalbeDex.ApplicationCore.Primitives.Enums.Application
{
    /// <summary>
    /// TopTopBottom is 0 and is the value of default(ControlsLayoutType).
    /// </summary>
    public enum ControlsLayoutType
    {
        TopTopBottom,
        TopBottom
    }
}
