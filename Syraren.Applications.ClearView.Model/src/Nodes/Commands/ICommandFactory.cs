/*
 * Hands out node commands by CommandKey: untyped, with a typed input, or with a typed input and a
 * response event. Each form can optionally take a mode.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public interface ICommandFactory
    {
        INodeCommand TryGetCommand(CommandKey key, long mode);
        INodeCommand<T> TryGetCommand<T>(CommandKey key, long mode);
        ICommand<T, U> TryGetCommand<T, U>(CommandKey key, long mode);

        INodeCommand TryGetCommand(CommandKey key);
        INodeCommand<T> TryGetCommand<T>(CommandKey key);
        ICommand<T, U> TryGetCommand<T, U>(CommandKey key);
    }
}
