/*
 * Records user-facing log entries. Every overload reduces its arguments to a source label and
 * hands off to one of two core methods, one for text and one for exceptions. Each core call writes
 * to TekLogger, appends a timestamped Message to the shared static Messages collection under
 * MessageLock, then raises NewMessage with the entry just added. Exceptions of type cnException
 * also raise NewDriveMessage. Subscribers attach through the IWeakEvent properties, and Save and
 * MessagesToText turn the collected entries back into plain text.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.Model.Helpers
{
    #region Class MessageWindowLogger
    /// <summary>
    /// Client static class for logging messages to the ClearView Message Window.
    /// </summary>
    public static class MessageWindowLogger
    {
        /// <summary>
        /// Raised after every entry is added, text or exception; subscribers reach it only through
        /// NewMessageEvent.
        /// </summary>
        private static readonly WeakEvent<NewMessageEventArgs> NewMessage = new WeakEvent<NewMessageEventArgs>();
        private static readonly WeakEvent<NewDriveMessageEventArgs> NewDriveMessage = new WeakEvent<NewDriveMessageEventArgs>();
        /// <summary>
        /// Guards Messages, which several threads can log into, for example the background task
        /// started by ResetNetworkWarm.
        /// </summary>
        public static readonly object MessageLock = new object();
        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public static ObservableCollection<Message> Messages { get; } = new ObservableCollection<Message>();

        public static IWeakEvent<NewMessageEventArgs> NewMessageEvent => NewMessage;

        public static IWeakEvent<NewDriveMessageEventArgs> NewDriveMessageEvent => NewDriveMessage;


        /// <summary>
        /// Saves the current messages out to the given file path
        /// </summary>
        /// <param name="filePath"></param>
        public static void Save(string filePath)
        {
            // File.WriteAllText replaces any existing file; the text holds one entry per line in
            // the order the entries were logged.
            File.WriteAllText(filePath, MessagesToText());
        }

        /// <summary>
        /// Converts list of current messages to one string with a newline between lines.
        /// </summary>
        /// <returns>A string containing all message contents, each separated by a newline</returns>
        public static string MessagesToText()
        {
            // Entries are joined by Environment.NewLine with no trailing newline, so an empty log
            // gives an empty string.
            lock (MessageLock)
            {
                return string.Join(Environment.NewLine, Messages.Select(m => m.Text));
            }
        }


        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="source">The source.</param>
        /// <param name="isError"></param>
        [StackTraceHidden]
        public static void LogMessage(string message, string source, bool isError = false)
        {
            // Errors and information go to different TekLogger levels, but both reach the message
            // window.
            if (isError)
            {
                TekLogger.LogError($"{source}: {message}");
            }
            else
            {
                TekLogger.LogInfo($"{source}: {message}");
            }
            // With source Net1 and isError true the entry reads "<local time> Net1[Error]: text";
            // DateTime.Now is printed in the current culture's default format.
            string messageText = $"{DateTime.Now} {source}{(isError ? "[Error]" : string.Empty)}: {message}";
            Message newMessage;
            lock (MessageLock)
            {
                // Each entry carries two times: the one written into its text here and the one
                // Message's constructor records separately.
                newMessage = new Message(messageText, isError);
                Messages.Add(newMessage);
            }

            // The event receives the Messages collection as sender and the entry just added in its
            // arguments.
            NewMessage?.Invoke(Messages, new NewMessageEventArgs(newMessage));
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="source">The source.</param>
        [StackTraceHidden]
        public static void LogMessage(Exception exception, string source)
        {
            // TekLogger receives the full exception, while the window entry gets only the short
            // text from ExceptionToMessage.
            TekLogger.LogError($"{source}: ", exception);
            // For a cnException the entry shows the name of its error code rather than the
            // exception message.
            string parsedMessage = ExceptionToMessage(exception);
            string messageText = $"{DateTime.Now} {source}[Error]: {parsedMessage}";
            Message newMessage;
            lock (MessageLock)
            {
                newMessage = new Message(messageText, true);
                Messages.Add(newMessage);
            }

            NewMessage?.Invoke(Messages, new NewMessageEventArgs(newMessage));

            // The drive event comes after the general one, so subscribers see the same failure
            // both as a message entry and as the cnException itself.
            if (exception is cnException cnExcep)
            {
                NewDriveMessage?.Invoke(Messages, new NewDriveMessageEventArgs(cnExcep));
            }
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sourceNetworkTree">The source network tree.</param>
        /// <param name="sourceNode">The source node.</param>
        /// <param name="isError"></param>
        [StackTraceHidden]
        public static void LogMessage(string message, INetworkTree sourceNetworkTree, INode sourceNode, bool isError)
        {
            // The label reads network->name[node], for example Line1->Axis1[3].
            string source = GetSourceName(sourceNetworkTree, sourceNode);

            LogMessage(message, source, isError);
        }
        
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sourceNode">The source node.</param>
        /// <param name="isError"></param>
        [StackTraceHidden]
        public static void LogMessage(string message, INode sourceNode, bool isError)
        {
            // Passes the node itself as the parameter table, so the label is built from its MotorName
            // in the form name[network,node].
            LogMessage(message, sourceNode.Address, sourceNode, isError);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sourceNodeAddress">The source node address.</param>
        /// <param name="isError"></param>
        [StackTraceHidden]
        public static void LogMessage(string message, NodeAddress sourceNodeAddress, bool isError)
        {
            string source = GetSourceName(sourceNodeAddress);

            LogMessage(message, source, isError);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="sourceNodeAddress">The source node address.</param>
        /// <param name="isError"></param>
        /// <param name="sourceTable"></param>
        [StackTraceHidden]
        public static void LogMessage(string message, NodeAddress sourceNodeAddress, IParameterTable sourceTable, bool isError)
        {
            string source = GetSourceName(sourceNodeAddress, sourceTable);

            LogMessage(message, source, isError);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sourceNetworkTree">The source network tree.</param>
        /// <param name="sourceNode">The source node.</param>
        [StackTraceHidden]
        public static void LogMessage(Exception exception, INetworkTree sourceNetworkTree, INode sourceNode)
        {
            string source = GetSourceName(sourceNetworkTree, sourceNode);
            
            LogMessage(exception, source);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sourceNode">The source node.</param>
        [StackTraceHidden]
        public static void LogMessage(Exception exception, INode sourceNode)
        {
            // Uses the address-and-table label, so the entry is attributed as name[network,node].
            string source = GetSourceName(sourceNode.Address, sourceNode);
            LogMessage(exception, source);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sourceNodeAddress">The source node address.</param>
        [StackTraceHidden]
        public static void LogMessage(Exception exception, NodeAddress sourceNodeAddress)
        {
            string source = GetSourceName(sourceNodeAddress);
            LogMessage(exception, source);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="sourceNetwork">The source network.</param>
        [StackTraceHidden]
        public static void LogMessage(Exception exception, INetwork sourceNetwork)
        {
            string source = GetSourceName(sourceNetwork);
            
            LogMessage(exception, source);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        [StackTraceHidden]
        public static void LogMessage(Exception exception)
        {
            // Exceptions logged without a source are labelled App.
            LogMessage(exception, "App");
        }

        private static string GetSourceName(INetwork sourceNetwork)
        {
            // The label is the network's Name alone.
            return sourceNetwork.Name;
        }

        private static string GetSourceName(NodeAddress sourceNodeAddress)
        {
            // Example: network 0, node 2 gives Node[0,2].
            return $"Node[{sourceNodeAddress.Network},{sourceNodeAddress.Node}]";
        }

        private static string GetSourceName(INetworkTree sourceNetworkTree, INode sourceNode)
        {
            string networkName = sourceNetworkTree[sourceNode.Address.Network].Name;
            // When the MotorName parameter is missing or its value is null, the name falls back to
            // Node, giving for example Line1->Node[3].
            sourceNode.TryGetParam<string>(ParameterKeys.MotorName, out IParameter<string> motorName);
            string nodeName = motorName?.Value ?? "Node";
            return $"{networkName}->{nodeName}[{sourceNode.Address.Node}]";
        }

        private static string GetSourceName(NodeAddress sourceNodeAddress, IParameterTable sourceTable)
        {
            // Same fallback to Node as the network-tree form, but the label carries both the
            // network and node numbers, as in Axis1[0,2].
            sourceTable.TryGetParam<string>(ParameterKeys.MotorName, out IParameter<string> motorName);
            string nodeName = motorName?.Value ?? "Node";
            return $"{nodeName}[{sourceNodeAddress.Network},{sourceNodeAddress.Node}]";
        }

        private static string ExceptionToMessage(Exception exception)
        {
            if (exception is cnException cnExcep)
            {
                // Enum.GetName returns null for a code with no named member, and then the ordinary
                // exception message is used instead.
                return Enum.GetName(typeof(cliCNErrCode), cnExcep.ErrorCode) ?? exception.Message;
            }
            return exception.Message;
        }
    }
    #endregion //Class MessageWindowLogger
}
