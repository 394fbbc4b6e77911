/*
 * Wraps a native object in a HandleRef and forwards row and column additions and count queries to
 * ClpWrapper. The public constructors create a native instance that this wrapper owns, and Dispose
 * or the finalizer deletes it at most once.
 */
namespace LinProg {

using System;
using System.Runtime.InteropServices;

public class CoinBuild : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose calls delete_CoinBuild. The flag is cleared first, so a repeated Dispose
  /// never deletes twice.
  /// </summary>
  protected bool swigCMemOwn;

  internal CoinBuild(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CoinBuild obj) {
    // A null wrapper maps to a zero handle instead of throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CoinBuild() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClpWrapper.delete_CoinBuild(swigCPtr);
        }
        // A zeroed handle makes later Dispose calls skip, whether or not the object was owned.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public void addRow(int numberInRow, int[] columnsInRow, double[] elementsInRow, double rowLower, double rowUpper) {
    ClpWrapper.CoinBuild_addRow(swigCPtr, numberInRow, columnsInRow, elementsInRow, rowLower, rowUpper);
  }

  public void addColumn(int numberInColumn, int[] rowsInColumn, double[] elementsInColumn, double columnLower, double columnUpper, double objective) {
    ClpWrapper.CoinBuild_addColumn(swigCPtr, numberInColumn, rowsInColumn, elementsInColumn, columnLower, columnUpper, objective);
  }

  public int numberRows() {
    return ClpWrapper.CoinBuild_numberRows(swigCPtr);
  }

  public int numberColumns() {
    return ClpWrapper.CoinBuild_numberColumns(swigCPtr);
  }

  public CoinBuild() : this(ClpWrapper.new_CoinBuild__SWIG_0(), true) {
  }

  public CoinBuild(int type) : this(ClpWrapper.new_CoinBuild__SWIG_1(type), true) {
  }

}

}
