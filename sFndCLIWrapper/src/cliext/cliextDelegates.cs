/*
 * Declares generic delegate shapes for functions of one or two arguments, with or without a return
 * value.
 */
namespace cliext
{
    internal delegate void binary_delegate_noreturn<TArg1, TArg2>(TArg1 A_0, TArg2 A_1);

    internal delegate TResult binary_delegate<TArg1, TArg2, TResult>(TArg1 A_0, TArg2 A_1);

    internal delegate void unary_delegate_noreturn<TArg>(TArg A_0);

    internal delegate TResult unary_delegate<TArg, TResult>(TArg A_0);
}
