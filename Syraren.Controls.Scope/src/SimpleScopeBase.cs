/*
 * Base of the simple scope views (SimpleScope and LogarithmicScope): a user control whose content
 * each view's markup supplies. It adds no members of its own.
 */
using System.Windows.Controls;

namespace Syraren.Controls.Scope
{
    /// <summary>
    /// Base class of the simple scope controls.
    /// </summary>
    public class SimpleScopeBase : UserControl
    {
    }
}
