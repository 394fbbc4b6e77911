/*
 * Wraps a native simplex solver model in a managed class that holds the model's pointer in a
 * HandleRef and forwards every call through ClpWrapper. A public constructor creates the native
 * model and takes ownership of it. The model is filled by reading an MPS or LP file or by adding
 * rows and columns, solved by one of the solve methods, and then read back through the status
 * queries and the array getters. Each array getter asks the model for its row or column count and
 * copies that many doubles from native memory into a new managed array. Dispose, called directly
 * or from the finalizer, frees the native model at most once, and only when this instance owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace LinProg {
  public class ClpSimplex : IDisposable {
    /// <summary>
    /// Pointer to the native model, paired with this object so the wrapper stays reachable while a
    /// native call that receives it is running. Dispose replaces it with a zero handle.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// True when this instance must delete the native model on disposal. Dispose clears it before
    /// deleting, so a second Dispose cannot free the model twice.
    /// </summary>
    protected bool swigCMemOwn;

    /// <summary>
    /// Adopts an existing native pointer. Both public constructors pass true, so a model they
    /// create is owned and freed here. Passing false leaves freeing to whoever else holds the
    /// pointer.
    /// </summary>
    internal ClpSimplex(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Lets other wrappers pass this model to native calls. A null wrapper becomes a zero handle
    /// instead of causing a null reference exception.
    /// </summary>
    internal static HandleRef getCPtr(ClpSimplex obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Runs only if Dispose was not called first, because Dispose suppresses finalization.
    /// </summary>
    ~ClpSimplex() {
      Dispose();
    }

    public virtual void Dispose() {
      // Locking on the instance serializes concurrent Dispose calls on the same object, so only
      // one of them can see the live handle.
      lock(this) {
        // After the first call the handle is zero, so any later call only suppresses finalization
        // again.
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            ClpWrapper.delete_ClpSimplex(swigCPtr);
          }
          // The handle is cleared even when this instance did not own the model. Any forwarding
          // call made after this passes a zero pointer to the native side.
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Copies the row dual values into a new array sized by numberRows. The result is a managed
    /// copy, so it keeps its values if the model is solved again.
    /// </summary>
    public double[] getRowPrice() {
      HandleRef swigptr = SWIGTYPE_p_double.getCPtr(this.dualRowSolution());
      return CopyToManagedArray(swigptr.Handle, this.numberRows());
    }

    /// <summary>
    /// Copies the primal column values, sized by numberColumns. For example, a model with 4 columns
    /// yields a 4-element array.
    /// </summary>
    public double[] getColSolution() {
      HandleRef swigptr = SWIGTYPE_p_double.getCPtr(this.primalColumnSolution());
      return CopyToManagedArray(swigptr.Handle, this.numberColumns());
    }

    /// <summary>
    /// Copies the primal row values, sized by numberRows like getRowPrice.
    /// </summary>
    public double[] getRowActivity() {
      HandleRef swigptr = SWIGTYPE_p_double.getCPtr(this.primalRowSolution());
      return CopyToManagedArray(swigptr.Handle, this.numberRows());
    }

    /// <summary>
    /// Copies the column dual values, sized by numberColumns like getColSolution.
    /// </summary>
    public double[] getReducedCost() {
      HandleRef swigptr = SWIGTYPE_p_double.getCPtr(this.dualColumnSolution());
      return CopyToManagedArray(swigptr.Handle, this.numberColumns());
    }

    /// <summary>
    /// Copies length doubles starting at intPtr, so the native buffer must hold at least that many
    /// values. A length of 0 gives an empty array.
    /// </summary>
    private double[] CopyToManagedArray(IntPtr intPtr, int length) {
      double[] dest = new double[length];
      Marshal.Copy(intPtr, dest, 0, length);
      return dest;
    }

    /// <summary>
    /// Passes true for ownership, so Dispose or the finalizer deletes the native model created
    /// here.
    /// </summary>
    public ClpSimplex(bool emptyMessages) : this(ClpWrapper.new_ClpSimplex__SWIG_0(emptyMessages), true) {
    }

    /// <summary>
    /// Same as the other constructor but takes no argument, and it also takes ownership.
    /// </summary>
    public ClpSimplex() : this(ClpWrapper.new_ClpSimplex__SWIG_1(), true) {
    }

    /// <summary>
    /// Returns the native result code unchanged. The shorter overloads call separate native entry
    /// points, which leaves the omitted arguments to the native side.
    /// </summary>
    public int readMps(string filename, bool keepNames, bool ignoreErrors) {
      return ClpWrapper.ClpSimplex_readMps__SWIG_0(swigCPtr, filename, keepNames, ignoreErrors);
    }

    public int readMps(string filename, bool keepNames) {
      return ClpWrapper.ClpSimplex_readMps__SWIG_1(swigCPtr, filename, keepNames);
    }

    public int readMps(string filename) {
      return ClpWrapper.ClpSimplex_readMps__SWIG_2(swigCPtr, filename);
    }

    /// <summary>
    /// The editing methods from here through modifyCoefficient forward their counts, indices and
    /// arrays with no managed-side checks.
    /// </summary>
    public void resize(int newNumberRows, int newNumberColumns) {
      ClpWrapper.ClpSimplex_resize(swigCPtr, newNumberRows, newNumberColumns);
    }

    /// <summary>
    /// Only the first number entries of whichRows are meant to be used. The array's length is not
    /// compared with number here.
    /// </summary>
    public void deleteRows(int number, int[] whichRows) {
      ClpWrapper.ClpSimplex_deleteRows(swigCPtr, number, whichRows);
    }

    /// <summary>
    /// The count numberInRow goes with the two parallel arrays columnsInRow and elementsInRow.
    /// Nothing here checks that either array is at least that long.
    /// </summary>
    public void addRow(int numberInRow, int[] columnsInRow, double[] elementsInRow, double rowLower, double rowUpper) {
      ClpWrapper.ClpSimplex_addRow(swigCPtr, numberInRow, columnsInRow, elementsInRow, rowLower, rowUpper);
    }

    /// <summary>
    /// Same shape as deleteRows, but for columns.
    /// </summary>
    public void deleteColumns(int number, int[] whichColumns) {
      ClpWrapper.ClpSimplex_deleteColumns(swigCPtr, number, whichColumns);
    }

    /// <summary>
    /// Each count is paired with its own index array, and each array is forwarded unchanged.
    /// </summary>
    public void deleteRowsAndColumns(int numberRows, int[] whichRows, int numberColumns, int[] whichColumns) {
      ClpWrapper.ClpSimplex_deleteRowsAndColumns(swigCPtr, numberRows, whichRows, numberColumns, whichColumns);
    }

    /// <summary>
    /// The count numberInColumn goes with the parallel arrays rowsInColumn and elementsInColumn, as
    /// in addRow. The objective coefficient is passed along with the bounds.
    /// </summary>
    public void addColumn(int numberInColumn, int[] rowsInColumn, double[] elementsInColumn, double columnLower, double columnUpper, double objective) {
      ClpWrapper.ClpSimplex_addColumn(swigCPtr, numberInColumn, rowsInColumn, elementsInColumn, columnLower, columnUpper, objective);
    }

    /// <summary>
    /// Unlike the plain forwarders, every addRows and addColumns overload checks whether an
    /// exception was recorded during the native call. If one was, it is thrown here and ret is
    /// never returned.
    /// </summary>
    public int addRows(CoinBuild buildObject, bool tryPlusMinusOne, bool checkDuplicates) {
      int ret = ClpWrapper.ClpSimplex_addRows__SWIG_0(swigCPtr, CoinBuild.getCPtr(buildObject), tryPlusMinusOne, checkDuplicates);
      // Retrieve supplies the recorded exception, and that exception is what this method throws.
      if (ClpWrapper.SWIGPendingException.Pending) throw ClpWrapper.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Same pending-exception check as the three-argument overload.
    /// </summary>
    public int addRows(CoinBuild buildObject, bool tryPlusMinusOne) {
      int ret = ClpWrapper.ClpSimplex_addRows__SWIG_1(swigCPtr, CoinBuild.getCPtr(buildObject), tryPlusMinusOne);
      if (ClpWrapper.SWIGPendingException.Pending) throw ClpWrapper.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Same pending-exception check, with the fewest arguments.
    /// </summary>
    public int addRows(CoinBuild buildObject) {
      int ret = ClpWrapper.ClpSimplex_addRows__SWIG_2(swigCPtr, CoinBuild.getCPtr(buildObject));
      if (ClpWrapper.SWIGPendingException.Pending) throw ClpWrapper.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Mirrors addRows for columns, including the rethrow of a pending native exception.
    /// </summary>
    public int addColumns(CoinBuild buildObject, bool tryPlusMinusOne, bool checkDuplicates) {
      int ret = ClpWrapper.ClpSimplex_addColumns__SWIG_0(swigCPtr, CoinBuild.getCPtr(buildObject), tryPlusMinusOne, checkDuplicates);
      if (ClpWrapper.SWIGPendingException.Pending) throw ClpWrapper.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Same rethrow pattern, without checkDuplicates.
    /// </summary>
    public int addColumns(CoinBuild buildObject, bool tryPlusMinusOne) {
      int ret = ClpWrapper.ClpSimplex_addColumns__SWIG_1(swigCPtr, CoinBuild.getCPtr(buildObject), tryPlusMinusOne);
      if (ClpWrapper.SWIGPendingException.Pending) throw ClpWrapper.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Same rethrow pattern, with only the build object.
    /// </summary>
    public int addColumns(CoinBuild buildObject) {
      int ret = ClpWrapper.ClpSimplex_addColumns__SWIG_2(swigCPtr, CoinBuild.getCPtr(buildObject));
      if (ClpWrapper.SWIGPendingException.Pending) throw ClpWrapper.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The keepZero flag is forwarded as given. The shorter overload leaves it to the native side.
    /// </summary>
    public void modifyCoefficient(int row, int column, double newElement, bool keepZero) {
      ClpWrapper.ClpSimplex_modifyCoefficient__SWIG_0(swigCPtr, row, column, newElement, keepZero);
    }

    public void modifyCoefficient(int row, int column, double newElement) {
      ClpWrapper.ClpSimplex_modifyCoefficient__SWIG_1(swigCPtr, row, column, newElement);
    }

    /// <summary>
    /// Each writeMps overload returns the native result code. Fewer arguments means a different
    /// native entry point.
    /// </summary>
    public int writeMps(string filename, int formatType, int numberAcross, double objSense) {
      return ClpWrapper.ClpSimplex_writeMps__SWIG_0(swigCPtr, filename, formatType, numberAcross, objSense);
    }

    public int writeMps(string filename, int formatType, int numberAcross) {
      return ClpWrapper.ClpSimplex_writeMps__SWIG_1(swigCPtr, filename, formatType, numberAcross);
    }

    public int writeMps(string filename, int formatType) {
      return ClpWrapper.ClpSimplex_writeMps__SWIG_2(swigCPtr, filename, formatType);
    }

    public int writeMps(string filename) {
      return ClpWrapper.ClpSimplex_writeMps__SWIG_3(swigCPtr, filename);
    }

    /// <summary>
    /// numberRows and getNumRows call separate native accessors. The array getters above size their
    /// copies with numberRows and numberColumns.
    /// </summary>
    public int numberRows() {
      return ClpWrapper.ClpSimplex_numberRows(swigCPtr);
    }

    public int getNumRows() {
      return ClpWrapper.ClpSimplex_getNumRows(swigCPtr);
    }

    /// <summary>
    /// Column counterpart of numberRows. getColSolution and getReducedCost use it for their array
    /// length.
    /// </summary>
    public int numberColumns() {
      return ClpWrapper.ClpSimplex_numberColumns(swigCPtr);
    }

    public int getNumCols() {
      return ClpWrapper.ClpSimplex_getNumCols(swigCPtr);
    }

    /// <summary>
    /// Each getter and setter from here on reads or writes a single native setting. Values pass
    /// through without range checks.
    /// </summary>
    public double primalTolerance() {
      return ClpWrapper.ClpSimplex_primalTolerance(swigCPtr);
    }

    public void setPrimalTolerance(double value) {
      ClpWrapper.ClpSimplex_setPrimalTolerance(swigCPtr, value);
    }

    public double dualTolerance() {
      return ClpWrapper.ClpSimplex_dualTolerance(swigCPtr);
    }

    public void setDualTolerance(double value) {
      ClpWrapper.ClpSimplex_setDualTolerance(swigCPtr, value);
    }

    /// <summary>
    /// The objective limit pairs follow the same plain pass-through pattern.
    /// </summary>
    public double primalObjectiveLimit() {
      return ClpWrapper.ClpSimplex_primalObjectiveLimit(swigCPtr);
    }

    public void setPrimalObjectiveLimit(double value) {
      ClpWrapper.ClpSimplex_setPrimalObjectiveLimit(swigCPtr, value);
    }

    public double dualObjectiveLimit() {
      return ClpWrapper.ClpSimplex_dualObjectiveLimit(swigCPtr);
    }

    public void setDualObjectiveLimit(double value) {
      ClpWrapper.ClpSimplex_setDualObjectiveLimit(swigCPtr, value);
    }

    /// <summary>
    /// This value can only be read; no setter for it appears in this class.
    /// </summary>
    public double presolveTolerance() {
      return ClpWrapper.ClpSimplex_presolveTolerance(swigCPtr);
    }

    public int numberIterations() {
      return ClpWrapper.ClpSimplex_numberIterations(swigCPtr);
    }

    /// <summary>
    /// Overwrites the native iteration count directly with numberIterationsNew.
    /// </summary>
    public void setNumberIterations(int numberIterationsNew) {
      ClpWrapper.ClpSimplex_setNumberIterations(swigCPtr, numberIterationsNew);
    }

    public int solveType() {
      return ClpWrapper.ClpSimplex_solveType(swigCPtr);
    }

    public void setSolveType(int type) {
      ClpWrapper.ClpSimplex_setSolveType(swigCPtr, type);
    }

    /// <summary>
    /// Pairs with hitMaximumIterations and isIterationLimitReached, which report the outcome after
    /// a solve.
    /// </summary>
    public int maximumIterations() {
      return ClpWrapper.ClpSimplex_maximumIterations(swigCPtr);
    }

    public void setMaximumIterations(int value) {
      ClpWrapper.ClpSimplex_setMaximumIterations(swigCPtr, value);
    }

    /// <summary>
    /// Seconds limits are doubles. The wall-clock limit has only a setter in this class.
    /// </summary>
    public double maximumSeconds() {
      return ClpWrapper.ClpSimplex_maximumSeconds(swigCPtr);
    }

    public void setMaximumSeconds(double value) {
      ClpWrapper.ClpSimplex_setMaximumSeconds(swigCPtr, value);
    }

    public void setMaximumWallSeconds(double value) {
      ClpWrapper.ClpSimplex_setMaximumWallSeconds(swigCPtr, value);
    }

    /// <summary>
    /// Returns the native flag as a bool.
    /// </summary>
    public bool hitMaximumIterations() {
      return ClpWrapper.ClpSimplex_hitMaximumIterations(swigCPtr);
    }

    /// <summary>
    /// status, problemStatus and secondaryStatus return native integer codes. Their meaning is
    /// defined on the native side, and the setters write them back unchecked.
    /// </summary>
    public int status() {
      return ClpWrapper.ClpSimplex_status(swigCPtr);
    }

    public int problemStatus() {
      return ClpWrapper.ClpSimplex_problemStatus(swigCPtr);
    }

    public void setProblemStatus(int problemStatusNew) {
      ClpWrapper.ClpSimplex_setProblemStatus(swigCPtr, problemStatusNew);
    }

    public int secondaryStatus() {
      return ClpWrapper.ClpSimplex_secondaryStatus(swigCPtr);
    }

    public void setSecondaryStatus(int newstatus) {
      ClpWrapper.ClpSimplex_setSecondaryStatus(swigCPtr, newstatus);
    }

    /// <summary>
    /// The is... queries below report the last solve's outcome as bools.
    /// </summary>
    public bool isAbandoned() {
      return ClpWrapper.ClpSimplex_isAbandoned(swigCPtr);
    }

    public bool isProvenOptimal() {
      return ClpWrapper.ClpSimplex_isProvenOptimal(swigCPtr);
    }

    public bool isProvenPrimalInfeasible() {
      return ClpWrapper.ClpSimplex_isProvenPrimalInfeasible(swigCPtr);
    }

    public bool isProvenDualInfeasible() {
      return ClpWrapper.ClpSimplex_isProvenDualInfeasible(swigCPtr);
    }

    public bool isPrimalObjectiveLimitReached() {
      return ClpWrapper.ClpSimplex_isPrimalObjectiveLimitReached(swigCPtr);
    }

    public bool isDualObjectiveLimitReached() {
      return ClpWrapper.ClpSimplex_isDualObjectiveLimitReached(swigCPtr);
    }

    public bool isIterationLimitReached() {
      return ClpWrapper.ClpSimplex_isIterationLimitReached(swigCPtr);
    }

    /// <summary>
    /// optimizationDirection and getObjSense call separate native accessors for the objective
    /// direction.
    /// </summary>
    public double optimizationDirection() {
      return ClpWrapper.ClpSimplex_optimizationDirection(swigCPtr);
    }

    public double getObjSense() {
      return ClpWrapper.ClpSimplex_getObjSense(swigCPtr);
    }

    /// <summary>
    /// The direction is passed as a double, unchecked.
    /// </summary>
    public void setOptimizationDirection(double value) {
      ClpWrapper.ClpSimplex_setOptimizationDirection(swigCPtr, value);
    }

    /// <summary>
    /// Returns a wrapper around the native buffer itself, not a copy. The false flag marks the
    /// buffer as not owned by that wrapper, and a zero pointer gives null. getRowActivity returns a
    /// managed copy of the same values.
    /// </summary>
    public SWIGTYPE_p_double primalRowSolution() {
      IntPtr cPtr = ClpWrapper.ClpSimplex_primalRowSolution(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
    }

    /// <summary>
    /// Native view of the column primal values. getColSolution copies it.
    /// </summary>
    public SWIGTYPE_p_double primalColumnSolution() {
      IntPtr cPtr = ClpWrapper.ClpSimplex_primalColumnSolution(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
    }

    /// <summary>
    /// Native view of the row dual values. getRowPrice copies it.
    /// </summary>
    public SWIGTYPE_p_double dualRowSolution() {
      IntPtr cPtr = ClpWrapper.ClpSimplex_dualRowSolution(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
    }

    /// <summary>
    /// Native view of the column dual values. getReducedCost copies it.
    /// </summary>
    public SWIGTYPE_p_double dualColumnSolution() {
      IntPtr cPtr = ClpWrapper.ClpSimplex_dualColumnSolution(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_double(cPtr, false);
    }

    /// <summary>
    /// Index-based setters follow. elementIndex is not range-checked before the native call.
    /// </summary>
    public void setObjectiveCoefficient(int elementIndex, double elementValue) {
      ClpWrapper.ClpSimplex_setObjectiveCoefficient(swigCPtr, elementIndex, elementValue);
    }

    public void setColumnLower(int elementIndex, double elementValue) {
      ClpWrapper.ClpSimplex_setColumnLower(swigCPtr, elementIndex, elementValue);
    }

    public void setColumnUpper(int elementIndex, double elementValue) {
      ClpWrapper.ClpSimplex_setColumnUpper(swigCPtr, elementIndex, elementValue);
    }

    /// <summary>
    /// Sets both column bounds in one native call.
    /// </summary>
    public void setColumnBounds(int elementIndex, double lower, double upper) {
      ClpWrapper.ClpSimplex_setColumnBounds(swigCPtr, elementIndex, lower, upper);
    }

    /// <summary>
    /// Row counterparts of the column bound setters, likewise unchecked.
    /// </summary>
    public void setRowLower(int elementIndex, double elementValue) {
      ClpWrapper.ClpSimplex_setRowLower(swigCPtr, elementIndex, elementValue);
    }

    public void setRowUpper(int elementIndex, double elementValue) {
      ClpWrapper.ClpSimplex_setRowUpper(swigCPtr, elementIndex, elementValue);
    }

    /// <summary>
    /// Sets both row bounds in one native call.
    /// </summary>
    public void setRowBounds(int elementIndex, double lower, double upper) {
      ClpWrapper.ClpSimplex_setRowBounds(swigCPtr, elementIndex, lower, upper);
    }

    /// <summary>
    /// The objective and right-hand-side scale pairs pass their doubles through unchanged.
    /// </summary>
    public double objectiveScale() {
      return ClpWrapper.ClpSimplex_objectiveScale(swigCPtr);
    }

    public void setObjectiveScale(double value) {
      ClpWrapper.ClpSimplex_setObjectiveScale(swigCPtr, value);
    }

    public double rhsScale() {
      return ClpWrapper.ClpSimplex_rhsScale(swigCPtr);
    }

    public void setRhsScale(double value) {
      ClpWrapper.ClpSimplex_setRhsScale(swigCPtr, value);
    }

    /// <summary>
    /// The overload with mode forwards it. The other leaves the choice to the native side.
    /// </summary>
    public void scaling(int mode) {
      ClpWrapper.ClpSimplex_scaling__SWIG_0(swigCPtr, mode);
    }

    public void scaling() {
      ClpWrapper.ClpSimplex_scaling__SWIG_1(swigCPtr);
    }

    /// <summary>
    /// unscale and scalingFlag are plain forwarders.
    /// </summary>
    public void unscale() {
      ClpWrapper.ClpSimplex_unscale(swigCPtr);
    }

    public int scalingFlag() {
      return ClpWrapper.ClpSimplex_scalingFlag(swigCPtr);
    }

    /// <summary>
    /// Reads and writes a native threshold value with no managed clamping.
    /// </summary>
    public double getSmallElementValue() {
      return ClpWrapper.ClpSimplex_getSmallElementValue(swigCPtr);
    }

    public void setSmallElementValue(double value) {
      ClpWrapper.ClpSimplex_setSmallElementValue(swigCPtr, value);
    }

    /// <summary>
    /// objectiveValue and getObjValue call separate native accessors. setObjectiveValue overwrites
    /// the stored value directly.
    /// </summary>
    public double objectiveValue() {
      return ClpWrapper.ClpSimplex_objectiveValue(swigCPtr);
    }

    public void setObjectiveValue(double value) {
      ClpWrapper.ClpSimplex_setObjectiveValue(swigCPtr, value);
    }

    public double getObjValue() {
      return ClpWrapper.ClpSimplex_getObjValue(swigCPtr);
    }

    /// <summary>
    /// The log level is forwarded as an int and not validated.
    /// </summary>
    public void setLogLevel(int value) {
      ClpWrapper.ClpSimplex_setLogLevel(swigCPtr, value);
    }

    public int logLevel() {
      return ClpWrapper.ClpSimplex_logLevel(swigCPtr);
    }

    /// <summary>
    /// Returns the native result code. The one-argument overload leaves epsilon to the native side.
    /// </summary>
    public int readLp(string filename, double epsilon) {
      return ClpWrapper.ClpSimplex_readLp__SWIG_0(swigCPtr, filename, epsilon);
    }

    public int readLp(string filename) {
      return ClpWrapper.ClpSimplex_readLp__SWIG_1(swigCPtr, filename);
    }

    /// <summary>
    /// Each initial solve returns a native code. The outcome is then read through the status
    /// queries, and the solution through the array getters.
    /// </summary>
    public int initialSolve() {
      return ClpWrapper.ClpSimplex_initialSolve(swigCPtr);
    }

    public int initialDualSolve() {
      return ClpWrapper.ClpSimplex_initialDualSolve(swigCPtr);
    }

    public int initialPrimalSolve() {
      return ClpWrapper.ClpSimplex_initialPrimalSolve(swigCPtr);
    }

    public int initialBarrierSolve() {
      return ClpWrapper.ClpSimplex_initialBarrierSolve(swigCPtr);
    }

    public int initialBarrierNoCrossSolve() {
      return ClpWrapper.ClpSimplex_initialBarrierNoCrossSolve(swigCPtr);
    }

    /// <summary>
    /// The dual overloads differ only in which arguments they forward. The omitted ones go to
    /// separate native entry points.
    /// </summary>
    public int dual(int ifValuesPass, int startFinishOptions) {
      return ClpWrapper.ClpSimplex_dual__SWIG_0(swigCPtr, ifValuesPass, startFinishOptions);
    }

    public int dual(int ifValuesPass) {
      return ClpWrapper.ClpSimplex_dual__SWIG_1(swigCPtr, ifValuesPass);
    }

    public int dual() {
      return ClpWrapper.ClpSimplex_dual__SWIG_2(swigCPtr);
    }

    /// <summary>
    /// Same overload pattern as dual, for the primal method.
    /// </summary>
    public int primal(int ifValuesPass, int startFinishOptions) {
      return ClpWrapper.ClpSimplex_primal__SWIG_0(swigCPtr, ifValuesPass, startFinishOptions);
    }

    public int primal(int ifValuesPass) {
      return ClpWrapper.ClpSimplex_primal__SWIG_1(swigCPtr, ifValuesPass);
    }

    public int primal() {
      return ClpWrapper.ClpSimplex_primal__SWIG_2(swigCPtr);
    }

    /// <summary>
    /// Forwards the pass count and the tolerance, then returns the native code.
    /// </summary>
    public int nonlinearSLP(int numberPasses, double deltaTolerance) {
      return ClpWrapper.ClpSimplex_nonlinearSLP(swigCPtr, numberPasses, deltaTolerance);
    }

    /// <summary>
    /// The crossover flag is forwarded as given. The parameterless overload leaves it to the native
    /// side.
    /// </summary>
    public int barrier(bool crossover) {
      return ClpWrapper.ClpSimplex_barrier__SWIG_0(swigCPtr, crossover);
    }

    public int barrier() {
      return ClpWrapper.ClpSimplex_barrier__SWIG_1(swigCPtr);
    }

    /// <summary>
    /// The phase is forwarded as given. The parameterless overload leaves it to the native side.
    /// </summary>
    public int reducedGradient(int phase) {
      return ClpWrapper.ClpSimplex_reducedGradient__SWIG_0(swigCPtr, phase);
    }

    public int reducedGradient() {
      return ClpWrapper.ClpSimplex_reducedGradient__SWIG_1(swigCPtr);
    }

    /// <summary>
    /// Returns the native code for the given cleanupScaling value.
    /// </summary>
    public int cleanup(int cleanupScaling) {
      return ClpWrapper.ClpSimplex_cleanup(swigCPtr, cleanupScaling);
    }

    /// <summary>
    /// Returns a double rather than a status code, taken unchanged from the native call.
    /// </summary>
    public double moveTowardsPrimalFeasible() {
      return ClpWrapper.ClpSimplex_moveTowardsPrimalFeasible(swigCPtr);
    }

    /// <summary>
    /// Each writeBasis overload returns the native result code. Fewer arguments means a different
    /// native entry point.
    /// </summary>
    public int writeBasis(string filename, bool writeValues, int formatType) {
      return ClpWrapper.ClpSimplex_writeBasis__SWIG_0(swigCPtr, filename, writeValues, formatType);
    }

    public int writeBasis(string filename, bool writeValues) {
      return ClpWrapper.ClpSimplex_writeBasis__SWIG_1(swigCPtr, filename, writeValues);
    }

    public int writeBasis(string filename) {
      return ClpWrapper.ClpSimplex_writeBasis__SWIG_2(swigCPtr, filename);
    }

    /// <summary>
    /// Returns the native result code from reading the named file.
    /// </summary>
    public int readBasis(string filename) {
      return ClpWrapper.ClpSimplex_readBasis(swigCPtr, filename);
    }

    /// <summary>
    /// The tightenPrimalBounds overloads drop trailing arguments one at a time, and each calls its
    /// own native entry point.
    /// </summary>
    public int tightenPrimalBounds(double factor, int doTight, bool tightIntegers) {
      return ClpWrapper.ClpSimplex_tightenPrimalBounds__SWIG_0(swigCPtr, factor, doTight, tightIntegers);
    }

    public int tightenPrimalBounds(double factor, int doTight) {
      return ClpWrapper.ClpSimplex_tightenPrimalBounds__SWIG_1(swigCPtr, factor, doTight);
    }

    public int tightenPrimalBounds(double factor) {
      return ClpWrapper.ClpSimplex_tightenPrimalBounds__SWIG_2(swigCPtr, factor);
    }

    public int tightenPrimalBounds() {
      return ClpWrapper.ClpSimplex_tightenPrimalBounds__SWIG_3(swigCPtr);
    }

    /// <summary>
    /// gap and pivot are forwarded together. The result is a native code.
    /// </summary>
    public int crash(double gap, int pivot) {
      return ClpWrapper.ClpSimplex_crash(swigCPtr, gap, pivot);
    }

    /// <summary>
    /// startup and finish are separate calls. Each forwards startFinishOptions unchanged, and its
    /// parameterless or shorter overload uses its own entry point.
    /// </summary>
    public int startup(int ifValuesPass, int startFinishOptions) {
      return ClpWrapper.ClpSimplex_startup__SWIG_0(swigCPtr, ifValuesPass, startFinishOptions);
    }

    public int startup(int ifValuesPass) {
      return ClpWrapper.ClpSimplex_startup__SWIG_1(swigCPtr, ifValuesPass);
    }

    public void finish(int startFinishOptions) {
      ClpWrapper.ClpSimplex_finish__SWIG_0(swigCPtr, startFinishOptions);
    }

    public void finish() {
      ClpWrapper.ClpSimplex_finish__SWIG_1(swigCPtr);
    }

    /// <summary>
    /// The initial flag is forwarded. The parameterless overload leaves it to the native side.
    /// </summary>
    public bool statusOfProblem(bool initial) {
      return ClpWrapper.ClpSimplex_statusOfProblem__SWIG_0(swigCPtr, initial);
    }

    public bool statusOfProblem() {
      return ClpWrapper.ClpSimplex_statusOfProblem__SWIG_1(swigCPtr);
    }

    public void defaultFactorizationFrequency() {
      ClpWrapper.ClpSimplex_defaultFactorizationFrequency(swigCPtr);
    }

    /// <summary>
    /// The feasibility checks return native flags as bools.
    /// </summary>
    public bool primalFeasible() {
      return ClpWrapper.ClpSimplex_primalFeasible(swigCPtr);
    }

    public bool dualFeasible() {
      return ClpWrapper.ClpSimplex_dualFeasible(swigCPtr);
    }

    /// <summary>
    /// The factorization settings are plain pass-throughs.
    /// </summary>
    public bool sparseFactorization() {
      return ClpWrapper.ClpSimplex_sparseFactorization(swigCPtr);
    }

    public void setSparseFactorization(bool value) {
      ClpWrapper.ClpSimplex_setSparseFactorization(swigCPtr, value);
    }

    public int factorizationFrequency() {
      return ClpWrapper.ClpSimplex_factorizationFrequency(swigCPtr);
    }

    public void setFactorizationFrequency(int value) {
      ClpWrapper.ClpSimplex_setFactorizationFrequency(swigCPtr, value);
    }

    /// <summary>
    /// Dual bound and infeasibility cost are double settings passed through unchanged.
    /// </summary>
    public double dualBound() {
      return ClpWrapper.ClpSimplex_dualBound(swigCPtr);
    }

    public void setDualBound(double value) {
      ClpWrapper.ClpSimplex_setDualBound(swigCPtr, value);
    }

    public double infeasibilityCost() {
      return ClpWrapper.ClpSimplex_infeasibilityCost(swigCPtr);
    }

    public void setInfeasibilityCost(double value) {
      ClpWrapper.ClpSimplex_setInfeasibilityCost(swigCPtr, value);
    }

    /// <summary>
    /// Perturbation and algorithm are integer settings. They are forwarded without validation.
    /// </summary>
    public int perturbation() {
      return ClpWrapper.ClpSimplex_perturbation(swigCPtr);
    }

    public void setPerturbation(int value) {
      ClpWrapper.ClpSimplex_setPerturbation(swigCPtr, value);
    }

    public int algorithm() {
      return ClpWrapper.ClpSimplex_algorithm(swigCPtr);
    }

    public void setAlgorithm(int value) {
      ClpWrapper.ClpSimplex_setAlgorithm(swigCPtr, value);
    }

    /// <summary>
    /// Numbered 0 to 3 in declaration order, so bothFake is 3.
    /// </summary>
    public enum FakeBound {
      noFake = 0,
      lowerFake,
      upperFake,
      bothFake
    }

    /// <summary>
    /// Numbered 0 to 5 in declaration order, so isFree is 0 and isFixed is 5. Any exchange with
    /// native integers relies on these values.
    /// </summary>
    public enum Status {
      isFree = 0,
      basic,
      atUpperBound,
      atLowerBound,
      superBasic,
      isFixed
    }
  }
}
