/*
 * Contract for passing a caught exception to a single handler method.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Threading;

public interface IExceptionHandler
{
    void Handle(Exception e);
}
