/*
 * Holds a node's commands keyed by CommandKeysEnum and hands them out directly, cast to a typed
 * interface, or wrapped in MVVM relay commands. The public node constructor builds the dictionary
 * through CommonCommandsFactory. The internal constructor takes any factory, and the dictionary
 * constructor takes a ready-made set. Lookups return null instead of throwing for an absent key or
 * a wrong type. Disposing the shepherd disposes every command in the dictionary, so the shepherd
 * owns them.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class CommandShepherd : ICommandShepherd
    {
        /// <summary>
        /// Not copied: the dictionary passed to the constructor is used directly.
        /// </summary>
        private readonly Dictionary<CommandKeysEnum,INodeCommand> m_commands;

        #region Constructors

        public CommandShepherd(INodeAccessLevel accessLevel, IParamCollection paramCollection, sFndCLIWrapper.cliINode clinode) 
            : this(accessLevel, paramCollection, clinode, new CommonCommandsFactory())
        {}

        internal CommandShepherd(INodeAccessLevel accessLevel, IParamCollection paramCollection, sFndCLIWrapper.cliINode clinode, ICommonCommandsFactory commandCommandsFactory) 
            : this(commandCommandsFactory.CreateCommonCommands(accessLevel, paramCollection, clinode))
        { }

        public CommandShepherd(Dictionary<CommandKeysEnum,INodeCommand> commands)
        {
            m_commands = commands;
        }

        #endregion

        #region Static factory methods
        /// <summary>
        /// Static helpers that create fresh no-operation commands, independent of any instance's
        /// dictionary.
        /// </summary>
        public static INodeCommand CreateNoOperation()
        {
            return new NoOperation();
        }

        public static INodeCommand<T> CreateNoOperation<T>()
        {
            return new NoOperation<T>();
        }
        #endregion

		#region Implementation of ICommandShepherd
        /// <inheritdoc />
        public INodeCommand TryGetCommand(CommandKeysEnum key)
        {
            m_commands.TryGetValue(key, out INodeCommand command);
            // For an absent key, TryGetValue leaves command as null, and that null is returned.
            return command;
        }

        /// <inheritdoc />
        public INodeCommand<T> TryGetCommand<T>(CommandKeysEnum key)
        {
            if (m_commands.TryGetValue(key, out INodeCommand command))
            {
                // A command registered under the key but of another type also yields null, for
                // example an INodeCommand<int> requested as INodeCommand<double>.
                if (command is INodeCommand<T> castCommand)
                {
                    return castCommand;
                }
            }
            return null;
        }

        /// <inheritdoc />
        public ICommand<T, U> TryGetCommand<T, U>(CommandKeysEnum key)
        {
            if (m_commands.TryGetValue(key, out INodeCommand command))
            {
                if (command is ICommand<T, U> castCommand)
                {
                    return castCommand;
                }
            }
            return null;
        }

        /// <inheritdoc />
        public IRelayCommand TryGetCommandAsRelay(CommandKeysEnum key)
        {
            if (m_commands.TryGetValue(key, out INodeCommand command))
            {
                // A new RelayCommand is created on each call, bound to the command's Execute and
                // CanExecute methods.
                return new RelayCommand(command.Execute, command.CanExecute);
            }
            return null;
        }

        /// <inheritdoc />
        public IRelayCommand<T> TryGetCommandAsRelay<T>(CommandKeysEnum key)
        {
            if (m_commands.TryGetValue(key, out INodeCommand command))
            {
                if (command is INodeCommand<T> castCommand)
                {
                    return new RelayCommand<T>(castCommand.Execute, castCommand.CanExecute);
                }
            }
            return null;
		}
        #endregion

        #region Implementation of IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            foreach (INodeCommand command in m_commands.Values)
            {
                command.Dispose();
            }
        }

        #endregion
    }
}
