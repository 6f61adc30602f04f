/*
 * Shares one CurrentMotorExceptionsVM per node among all windows that show it, and counts how many
 * callers currently hold each instance. GetExceptionsVM creates the instance on the first request
 * and increments the count on later ones. Each call must be balanced by a RemoveExceptionsVM for
 * the same node, which decrements the count and disposes the instance when the count reaches zero.
 * The map is static, so entries live until released.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Class that manages internal exception windows for nodes
    /// being shown in windows that allow for node switching.
    /// </summary>
    internal static class IoHubExceptionManager
    {
        /// <summary>
        /// Dictionary that maps a node to the exception windows.
        /// </summary>
        /// <remarks>
        /// This map also keeps track of how many other objects were requesting
        /// the exception view model, indicating that they are still using it
        /// even if they are no longer showing their control.
        /// </remarks>
        private static readonly IDictionary<INode, (CurrentMotorExceptionsVM vm, int count)> HubMotorExceptions = new Dictionary<INode, (CurrentMotorExceptionsVM vm, int count)>();

        /// <summary>
        /// Method to retrieve an instance of the motor exception view model.
        /// </summary>
        /// <param name="node">The node to create or retrieve exception view models for.</param>
        /// <returns>VM for the motor exception windows.</returns>
        public static CurrentMotorExceptionsVM GetExceptionsVM(INode node)
        {
            if(HubMotorExceptions.TryGetValue(node, out (CurrentMotorExceptionsVM exceptions, int count) data))
            {
                // each window that shows the exception increments the count of users
                data.count++;
                // The tuple is a value type, so the incremented copy must be written back to the
                // dictionary, or the stored count would never change.
                HubMotorExceptions[node] = data;
                return data.exceptions;
            }

            // On the first request for this node, a new view model is built with the shared
            // factories and stored with a count of 1.
            CurrentMotorExceptionsVM exceptions = new CurrentMotorExceptionsVM(node, ParamVMFactory.Instance, FieldVMFactory.Instance);
            data = (exceptions, 1);
            HubMotorExceptions.Add(node, data);

            return exceptions;
        }

        /// <summary>
        /// Specific method called when a window closes, releasing it
        /// from the memory.
        /// </summary>
        /// <param name="node">The node to manage exception present.</param>
        public static void RemoveExceptionsVM(INode node)
        {
            // A node that was never requested, or that has already been released to zero, is
            // ignored.
            if (HubMotorExceptions.TryGetValue(node, out (CurrentMotorExceptionsVM exceptions, int count) data))
            {
                // each window that closed decrements the count of users
                data.count--;
                HubMotorExceptions[node] = data;

                // no one is using this object, get rid of it. next time around,
                // it will create a newly configured one.
                if (data.count <= 0)
                {
                    // The instance is disposed before removal, and a later GetExceptionsVM for the
                    // same node builds a fresh one, so callers must not use the old instance after
                    // their release.
                    data.exceptions.Dispose();
                    _ = HubMotorExceptions.Remove(node);
                }
            }
        }
    }
}
