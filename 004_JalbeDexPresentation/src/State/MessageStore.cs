namespace JalbeDex.Presentation.State;

/// <summary>
/// Represents a store that holds a message.
/// </summary>
public class MessageStore : StoreBase
{
    /// <summary>
    /// Null until Message is first set or ClearStore runs; readers should expect null as well as
    /// empty.
    /// </summary>
    private string _message;

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    public string Message
    {
        get => _message;

        set
        {
            // No equality check, so assigning the same text still raises a change notification.
            _message = value;
            OnPropertyChanged(nameof(Message));
        }
    }

    /// <summary>
    /// Clears the store.
    /// </summary>
    public void ClearStore()
    {
        // Goes through the setter so listeners are notified of the clear.
        Message = string.Empty;
    }
}
