namespace SelvaVex.Migration.Shared.DTO.Director;

public enum EventReceiver
{
}

public static class EventReceiverExtensions
{
    /// <summary>
    /// The label shown for the receiver of an event.
    /// </summary>
    public static string GetLabel(this EventReceiver receiver) => receiver.ToString();
}
