using System.Text;

namespace SelvaVex.Utilities;

public static class ExceptionExtensions
{
    /// <summary>
    /// Describes the exception and each inner exception in turn, with type, message and stack trace.
    /// </summary>
    public static string Report(this Exception exception)
    {
        var sb = new StringBuilder();
        for (Exception? ex = exception; ex != null; ex = ex.InnerException)
        {
            sb.AppendLine($"{ex.GetType().FullName}: {ex.Message}");
            sb.AppendLine(ex.StackTrace);
        }
        return sb.ToString();
    }
}
