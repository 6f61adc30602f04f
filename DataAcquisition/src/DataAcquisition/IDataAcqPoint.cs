/*
 * A read-only view of one captured point: time, move and exception states, sequence, validity, and
 * trace values through the indexer named TraceValue.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataAcquisition
{
  public interface IDataAcqPoint
  {
    double TimeStamp { get;}
    MoveStates MoveState { get;}
    ExceptionStates Exception { get;}
    uint Sequence { get;}
    bool Valid { [return: MarshalAs(UnmanagedType.U1)] get;}

    [IndexerName("TraceValue")]
    float this[int index]
    {
      get;
    }
  }
}
