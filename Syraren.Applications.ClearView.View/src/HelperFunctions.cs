/*
 * Wraps a stack panel in an expander whose header is the given title and which starts opened.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    class HelperFunctions
    {
        #region Create Expander
        public static Expander CreateExpander(StackPanel stackP, string title)
        {
            // Setting IsExpanded at creation means the content shows at once, with no click from
            // the user.
            Expander expander = new Expander
            {
                Content = stackP,
                Header = title,
                IsExpanded = true
            };
            return expander;
        }
        #endregion
    }
}
