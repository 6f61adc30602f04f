/*
 * Names a queue category for the task runners, with four shared predefined instances. Equality is
 * not overridden, so two instances with the same name are not Equal.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Locking
{
    public class TaskCategory(string category)
    {
        public static readonly TaskCategory NETWORK = new("network");
        public static readonly TaskCategory BACKGROUND = new("background");
        public static readonly TaskCategory UI = new("UI");
        public static readonly TaskCategory APPLICATION = new("application");

        public string Category { get; } = category;
    }
}
