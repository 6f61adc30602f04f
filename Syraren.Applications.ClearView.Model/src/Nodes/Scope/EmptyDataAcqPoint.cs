/*
 * Wraps a possibly null data point, forwarding its status fields while every trace value reads as
 * zero.
 */
using System;
using System.Runtime.CompilerServices;

using DataAcquisition;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
  internal class EmptyDataAcqPoint : IDataAcqPoint
  {
    public EmptyDataAcqPoint(IDataAcqPoint point)
    {
      m_point = point;
    }

    /// <summary>
    /// With a null wrapped point, Valid is false, Sequence is 0, both enums are -1, and TimeStamp
    /// throws.
    /// </summary>
    public bool Valid => m_point?.Valid ?? false;

    public uint Sequence => m_point?.Sequence ?? 0;

    public ExceptionStates Exception => m_point?.Exception ?? (ExceptionStates)(-1);

    public MoveStates MoveState => m_point?.MoveState ?? (MoveStates)(-1);

    public double TimeStamp => (m_point ?? throw new NotImplementedException()).TimeStamp;

    [IndexerName("TraceValue")]
    public float this[int index] => 0;

    private readonly IDataAcqPoint m_point;
  }
}
