/*
 * Adapts a delegate to IExceptionHandler by forwarding each exception.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Threading;

public class ExceptionHandler(Action<Exception> handler) : IExceptionHandler
{
    public void Handle(Exception e)
    {
        handler.Invoke(e);
    }
}
