/*
 * Pairs a motor number with a parameter field; as a struct, it is copied on every assignment.
 */
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Io;

namespace Syraren.Applications.ClearView.ViewModel;

internal struct IoPointUsage
{
    public MotorNum Motor;
    public IParamField Field;
}
