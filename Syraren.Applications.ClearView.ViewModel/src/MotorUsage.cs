/*
 * Pairs an I/O point name with a parameter field; as a struct, it is copied by value.
 */
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.ViewModel;

internal struct MotorUsage
{
    public IoPointName Point;
    public IParamField Field;
}
