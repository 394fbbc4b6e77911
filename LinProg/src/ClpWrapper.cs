/*
 * Declares the native entry points for a Clp simplex model and a CoinBuild row and column builder;
 * each instance call takes the native object as a HandleRef. The static constructor registers
 * SetPendingException with the native side before any other member of the class is used. As a
 * result, an error message the native side reports lands as an ApplicationException in the
 * per-thread SWIGPendingException slot. A caller can then check Pending after the call returns and
 * throw what Retrieve hands back. Constructors return raw IntPtr handles, and matching delete_
 * entry points exist for releasing them.
 */
using System;
using System.Runtime.InteropServices;

namespace LinProg {
  /// <summary>
  /// P/Invoke entry points of the native glue (native/ClpWrapper.cpp, built as libClpWrapper.so
  /// beside this assembly) over Clp and CoinUtils.
  /// </summary>
  internal class ClpWrapper {
    /// <summary>
    /// Given without prefix or extension, so the runtime adds the platform's usual decorations when
    /// it probes for the library.
    /// </summary>
    private const string Library = "ClpWrapper";

    /// <summary>
    /// Signature the native side calls back with an error text; the string is marshalled from the
    /// native character pointer with default marshalling.
    /// </summary>
    private delegate void PendingExceptionDelegate(string message);

    // Kept in a static field so the collector never frees the delegate the native side holds.
    private static readonly PendingExceptionDelegate pendingExceptionDelegate = SetPendingException;

    /// <summary>
    /// Hands the native side a function pointer for the delegate; the pointer stays usable only
    /// while the delegate object is alive.
    /// </summary>
    [DllImport(Library)]
    private static extern void SWIGRegisterPendingExceptionCallback(PendingExceptionDelegate callback);

    /// <summary>
    /// An explicit static constructor runs before the first access to any static member, so every
    /// extern call through this class comes after registration. The field initializer runs before
    /// this body, so the delegate passed is never null.
    /// </summary>
    static ClpWrapper() {
      SWIGRegisterPendingExceptionCallback(pendingExceptionDelegate);
    }

    /// <summary>
    /// Invoked by native code, not by managed callers. It wraps the text in an ApplicationException
    /// and overwrites any exception still pending on the same thread.
    /// </summary>
    private static void SetPendingException(string message) {
      SWIGPendingException.Set(new ApplicationException(message));
    }

    /// <summary>
    /// The exception a native call caught, held per thread until the proxy retrieves and throws it.
    /// </summary>
    public class SWIGPendingException {
      /// <summary>
      /// ThreadStatic gives each thread its own slot. An exception raised during one thread's
      /// native call cannot surface on another, and every thread's slot starts out null.
      /// </summary>
      [ThreadStatic]
      private static Exception pendingException;

      /// <summary>
      /// True from a Set until the next Retrieve on the same thread.
      /// </summary>
      public static bool Pending {
        get { return pendingException != null; }
      }

      /// <summary>
      /// Replaces rather than queues, so if two errors arrive before a Retrieve, only the last one
      /// is kept.
      /// </summary>
      internal static void Set(Exception e) {
        pendingException = e;
      }

      /// <summary>
      /// Returns null when nothing is pending.
      /// </summary>
      public static Exception Retrieve() {
        Exception e = pendingException;
        // Clearing the slot here keeps the same exception from being rethrown after a later,
        // successful call.
        pendingException = null;
        return e;
      }
    }

    /// <summary>
    /// Frees the native model behind the handle; the handle must not be passed to any other entry
    /// point afterwards.
    /// </summary>
    [DllImport(Library)]
    public static extern void delete_ClpSimplex(HandleRef self);

    /// <summary>
    /// Returns a raw pointer to a new native model, which delete_ClpSimplex releases.
    /// </summary>
    [DllImport(Library)]
    public static extern IntPtr new_ClpSimplex__SWIG_0(bool emptyMessages);

    [DllImport(Library)]
    public static extern IntPtr new_ClpSimplex__SWIG_1();

    /// <summary>
    /// The readMps, writeMps, addRows and similar __SWIG_n variants differ only in how many
    /// trailing arguments they pass. Shorter forms leave the omitted arguments to the native side.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_readMps__SWIG_0(HandleRef self, string filename, bool keepNames, bool ignoreErrors);

    [DllImport(Library)]
    public static extern int ClpSimplex_readMps__SWIG_1(HandleRef self, string filename, bool keepNames);

    [DllImport(Library)]
    public static extern int ClpSimplex_readMps__SWIG_2(HandleRef self, string filename);

    [DllImport(Library)]
    public static extern void ClpSimplex_resize(HandleRef self, int newNumberRows, int newNumberColumns);

    /// <summary>
    /// Arrays are passed as pointers to their first element for the length of the call. The count
    /// argument tells the native side how many entries to read, so each array must hold at least
    /// that many.
    /// </summary>
    [DllImport(Library)]
    public static extern void ClpSimplex_deleteRows(HandleRef self, int number, int[] whichRows);

    /// <summary>
    /// columnsInRow and elementsInRow are parallel: entry k of one gives the column, and entry k of
    /// the other gives its coefficient in the new row. For example, count 2 with columns {0, 3} and
    /// elements {1.0, -1.0} adds x0 - x3 bounded by rowLower and rowUpper.
    /// </summary>
    [DllImport(Library)]
    public static extern void ClpSimplex_addRow(HandleRef self, int numberInRow, int[] columnsInRow, double[] elementsInRow, double rowLower, double rowUpper);

    [DllImport(Library)]
    public static extern void ClpSimplex_deleteColumns(HandleRef self, int number, int[] whichColumns);

    [DllImport(Library)]
    public static extern void ClpSimplex_deleteRowsAndColumns(HandleRef self, int numberRows, int[] whichRows, int numberColumns, int[] whichColumns);

    [DllImport(Library)]
    public static extern void ClpSimplex_addColumn(HandleRef self, int numberInColumn, int[] rowsInColumn, double[] elementsInColumn, double columnLower, double columnUpper, double objective);

    /// <summary>
    /// Adds every row collected in a CoinBuild in one call; the build object must be created and
    /// filled first through the CoinBuild entry points below.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_addRows__SWIG_0(HandleRef self, HandleRef buildObject, bool tryPlusMinusOne, bool checkDuplicates);

    [DllImport(Library)]
    public static extern int ClpSimplex_addRows__SWIG_1(HandleRef self, HandleRef buildObject, bool tryPlusMinusOne);

    [DllImport(Library)]
    public static extern int ClpSimplex_addRows__SWIG_2(HandleRef self, HandleRef buildObject);

    [DllImport(Library)]
    public static extern int ClpSimplex_addColumns__SWIG_0(HandleRef self, HandleRef buildObject, bool tryPlusMinusOne, bool checkDuplicates);

    [DllImport(Library)]
    public static extern int ClpSimplex_addColumns__SWIG_1(HandleRef self, HandleRef buildObject, bool tryPlusMinusOne);

    [DllImport(Library)]
    public static extern int ClpSimplex_addColumns__SWIG_2(HandleRef self, HandleRef buildObject);

    /// <summary>
    /// Sets the coefficient at one row and column of the constraint matrix; keepZero controls
    /// whether a zero value is stored as an explicit element.
    /// </summary>
    [DllImport(Library)]
    public static extern void ClpSimplex_modifyCoefficient__SWIG_0(HandleRef self, int row, int column, double newElement, bool keepZero);

    [DllImport(Library)]
    public static extern void ClpSimplex_modifyCoefficient__SWIG_1(HandleRef self, int row, int column, double newElement);

    [DllImport(Library)]
    public static extern int ClpSimplex_writeMps__SWIG_0(HandleRef self, string filename, int formatType, int numberAcross, double objSense);

    [DllImport(Library)]
    public static extern int ClpSimplex_writeMps__SWIG_1(HandleRef self, string filename, int formatType, int numberAcross);

    [DllImport(Library)]
    public static extern int ClpSimplex_writeMps__SWIG_2(HandleRef self, string filename, int formatType);

    [DllImport(Library)]
    public static extern int ClpSimplex_writeMps__SWIG_3(HandleRef self, string filename);

    /// <summary>
    /// numberRows and getNumRows, and likewise numberColumns and getNumCols, are separate entry
    /// points for the same counts. These counts fix the lengths of the arrays behind the solution
    /// pointers.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_numberRows(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_getNumRows(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_numberColumns(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_getNumCols(HandleRef self);

    /// <summary>
    /// Tolerance getters and setters change how feasibility is judged by the next solve, not the
    /// result of one already run.
    /// </summary>
    [DllImport(Library)]
    public static extern double ClpSimplex_primalTolerance(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setPrimalTolerance(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_dualTolerance(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setDualTolerance(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_primalObjectiveLimit(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setPrimalObjectiveLimit(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_dualObjectiveLimit(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setDualObjectiveLimit(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_presolveTolerance(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_numberIterations(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setNumberIterations(HandleRef self, int numberIterationsNew);

    [DllImport(Library)]
    public static extern int ClpSimplex_solveType(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setSolveType(HandleRef self, int type);

    [DllImport(Library)]
    public static extern int ClpSimplex_maximumIterations(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setMaximumIterations(HandleRef self, int value);

    /// <summary>
    /// Limits set here bound the next solve; hitMaximumIterations and isIterationLimitReached
    /// report afterwards whether a limit stopped it.
    /// </summary>
    [DllImport(Library)]
    public static extern double ClpSimplex_maximumSeconds(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setMaximumSeconds(HandleRef self, double value);

    [DllImport(Library)]
    public static extern void ClpSimplex_setMaximumWallSeconds(HandleRef self, double value);

    [DllImport(Library)]
    public static extern bool ClpSimplex_hitMaximumIterations(HandleRef self);

    /// <summary>
    /// In Clp, problemStatus 0 means optimal, 1 primal infeasible, 2 dual infeasible and 3 stopped
    /// on an iteration or time limit. The isProven and isLimitReached getters below read the same
    /// outcome as booleans.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_status(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_problemStatus(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setProblemStatus(HandleRef self, int problemStatusNew);

    [DllImport(Library)]
    public static extern int ClpSimplex_secondaryStatus(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setSecondaryStatus(HandleRef self, int newstatus);

    /// <summary>
    /// bool returns use default marshalling, so the native result is read as a 4-byte integer where
    /// nonzero means true.
    /// </summary>
    [DllImport(Library)]
    public static extern bool ClpSimplex_isAbandoned(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_isProvenOptimal(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_isProvenPrimalInfeasible(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_isProvenDualInfeasible(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_isPrimalObjectiveLimitReached(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_isDualObjectiveLimitReached(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_isIterationLimitReached(HandleRef self);

    /// <summary>
    /// In Clp, direction 1 minimises, -1 maximises and 0 ignores the objective; getObjSense reads
    /// the same value.
    /// </summary>
    [DllImport(Library)]
    public static extern double ClpSimplex_optimizationDirection(HandleRef self);

    [DllImport(Library)]
    public static extern double ClpSimplex_getObjSense(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setOptimizationDirection(HandleRef self, double value);

    /// <summary>
    /// These return a pointer into memory held by the native model, not a managed array, and carry
    /// no length. Row arrays have numberRows entries and column arrays numberColumns, so values
    /// must be copied out, for example with Marshal.Copy, using those counts.
    /// </summary>
    [DllImport(Library)]
    public static extern IntPtr ClpSimplex_primalRowSolution(HandleRef self);

    [DllImport(Library)]
    public static extern IntPtr ClpSimplex_primalColumnSolution(HandleRef self);

    [DllImport(Library)]
    public static extern IntPtr ClpSimplex_dualRowSolution(HandleRef self);

    [DllImport(Library)]
    public static extern IntPtr ClpSimplex_dualColumnSolution(HandleRef self);

    /// <summary>
    /// elementIndex is a zero-based column index for the objective and column setters and a
    /// zero-based row index for the row setters.
    /// </summary>
    [DllImport(Library)]
    public static extern void ClpSimplex_setObjectiveCoefficient(HandleRef self, int elementIndex, double elementValue);

    [DllImport(Library)]
    public static extern void ClpSimplex_setColumnLower(HandleRef self, int elementIndex, double elementValue);

    [DllImport(Library)]
    public static extern void ClpSimplex_setColumnUpper(HandleRef self, int elementIndex, double elementValue);

    /// <summary>
    /// Setting both bounds in one call avoids a moment where the lower bound exceeds the upper one,
    /// which separate setColumnLower and setColumnUpper calls could create.
    /// </summary>
    [DllImport(Library)]
    public static extern void ClpSimplex_setColumnBounds(HandleRef self, int elementIndex, double lower, double upper);

    [DllImport(Library)]
    public static extern void ClpSimplex_setRowLower(HandleRef self, int elementIndex, double elementValue);

    [DllImport(Library)]
    public static extern void ClpSimplex_setRowUpper(HandleRef self, int elementIndex, double elementValue);

    [DllImport(Library)]
    public static extern void ClpSimplex_setRowBounds(HandleRef self, int elementIndex, double lower, double upper);

    [DllImport(Library)]
    public static extern double ClpSimplex_objectiveScale(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setObjectiveScale(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_rhsScale(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setRhsScale(HandleRef self, double value);

    /// <summary>
    /// The shorter overload passes no mode, leaving the choice of scaling to the native side;
    /// scalingFlag reads back the mode in effect.
    /// </summary>
    [DllImport(Library)]
    public static extern void ClpSimplex_scaling__SWIG_0(HandleRef self, int mode);

    [DllImport(Library)]
    public static extern void ClpSimplex_scaling__SWIG_1(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_unscale(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_scalingFlag(HandleRef self);

    [DllImport(Library)]
    public static extern double ClpSimplex_getSmallElementValue(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setSmallElementValue(HandleRef self, double value);

    /// <summary>
    /// objectiveValue and getObjValue both read the objective value of the most recent solve.
    /// </summary>
    [DllImport(Library)]
    public static extern double ClpSimplex_objectiveValue(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setObjectiveValue(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_getObjValue(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setLogLevel(HandleRef self, int value);

    [DllImport(Library)]
    public static extern int ClpSimplex_logLevel(HandleRef self);

    /// <summary>
    /// The shorter readLp overload omits epsilon.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_readLp__SWIG_0(HandleRef self, string filename, double epsilon);

    [DllImport(Library)]
    public static extern int ClpSimplex_readLp__SWIG_1(HandleRef self, string filename);

    /// <summary>
    /// The initial solve entry points start from the current model state and return an int status
    /// from the native call.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_initialSolve(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_initialDualSolve(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_initialPrimalSolve(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_initialBarrierSolve(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_initialBarrierNoCrossSolve(HandleRef self);

    /// <summary>
    /// The dual and primal overloads drop trailing arguments one at a time: SWIG_0 passes both,
    /// SWIG_1 only ifValuesPass and SWIG_2 neither.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_dual__SWIG_0(HandleRef self, int ifValuesPass, int startFinishOptions);

    [DllImport(Library)]
    public static extern int ClpSimplex_dual__SWIG_1(HandleRef self, int ifValuesPass);

    [DllImport(Library)]
    public static extern int ClpSimplex_dual__SWIG_2(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_primal__SWIG_0(HandleRef self, int ifValuesPass, int startFinishOptions);

    [DllImport(Library)]
    public static extern int ClpSimplex_primal__SWIG_1(HandleRef self, int ifValuesPass);

    [DllImport(Library)]
    public static extern int ClpSimplex_primal__SWIG_2(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_nonlinearSLP(HandleRef self, int numberPasses, double deltaTolerance);

    /// <summary>
    /// With crossover false, the barrier call returns without converting its result to a basic
    /// solution.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_barrier__SWIG_0(HandleRef self, bool crossover);

    [DllImport(Library)]
    public static extern int ClpSimplex_barrier__SWIG_1(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_reducedGradient__SWIG_0(HandleRef self, int phase);

    [DllImport(Library)]
    public static extern int ClpSimplex_reducedGradient__SWIG_1(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_cleanup(HandleRef self, int cleanupScaling);

    [DllImport(Library)]
    public static extern double ClpSimplex_moveTowardsPrimalFeasible(HandleRef self);

    /// <summary>
    /// writeBasis and readBasis move a basis through a file, so one solve can save a basis and a
    /// later solve on the same model can start from it.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_writeBasis__SWIG_0(HandleRef self, string filename, bool writeValues, int formatType);

    [DllImport(Library)]
    public static extern int ClpSimplex_writeBasis__SWIG_1(HandleRef self, string filename, bool writeValues);

    [DllImport(Library)]
    public static extern int ClpSimplex_writeBasis__SWIG_2(HandleRef self, string filename);

    [DllImport(Library)]
    public static extern int ClpSimplex_readBasis(HandleRef self, string filename);

    [DllImport(Library)]
    public static extern int ClpSimplex_tightenPrimalBounds__SWIG_0(HandleRef self, double factor, int doTight, bool tightIntegers);

    [DllImport(Library)]
    public static extern int ClpSimplex_tightenPrimalBounds__SWIG_1(HandleRef self, double factor, int doTight);

    [DllImport(Library)]
    public static extern int ClpSimplex_tightenPrimalBounds__SWIG_2(HandleRef self, double factor);

    [DllImport(Library)]
    public static extern int ClpSimplex_tightenPrimalBounds__SWIG_3(HandleRef self);

    [DllImport(Library)]
    public static extern int ClpSimplex_crash(HandleRef self, double gap, int pivot);

    /// <summary>
    /// startup and finish bracket a run of lower-level simplex steps, and both take the same
    /// startFinishOptions value. Each startup needs a matching finish on the same model.
    /// </summary>
    [DllImport(Library)]
    public static extern int ClpSimplex_startup__SWIG_0(HandleRef self, int ifValuesPass, int startFinishOptions);

    [DllImport(Library)]
    public static extern int ClpSimplex_startup__SWIG_1(HandleRef self, int ifValuesPass);

    [DllImport(Library)]
    public static extern void ClpSimplex_finish__SWIG_0(HandleRef self, int startFinishOptions);

    [DllImport(Library)]
    public static extern void ClpSimplex_finish__SWIG_1(HandleRef self);

    /// <summary>
    /// Omitting initial in the short overload leaves that flag to the native side.
    /// </summary>
    [DllImport(Library)]
    public static extern bool ClpSimplex_statusOfProblem__SWIG_0(HandleRef self, bool initial);

    [DllImport(Library)]
    public static extern bool ClpSimplex_statusOfProblem__SWIG_1(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_defaultFactorizationFrequency(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_primalFeasible(HandleRef self);

    [DllImport(Library)]
    public static extern bool ClpSimplex_dualFeasible(HandleRef self);

    /// <summary>
    /// Factorization settings tune how often and how sparsely the basis is refactorized during
    /// later solves.
    /// </summary>
    [DllImport(Library)]
    public static extern bool ClpSimplex_sparseFactorization(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setSparseFactorization(HandleRef self, bool value);

    [DllImport(Library)]
    public static extern int ClpSimplex_factorizationFrequency(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setFactorizationFrequency(HandleRef self, int value);

    [DllImport(Library)]
    public static extern double ClpSimplex_dualBound(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setDualBound(HandleRef self, double value);

    [DllImport(Library)]
    public static extern double ClpSimplex_infeasibilityCost(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setInfeasibilityCost(HandleRef self, double value);

    [DllImport(Library)]
    public static extern int ClpSimplex_perturbation(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setPerturbation(HandleRef self, int value);

    [DllImport(Library)]
    public static extern int ClpSimplex_algorithm(HandleRef self);

    [DllImport(Library)]
    public static extern void ClpSimplex_setAlgorithm(HandleRef self, int value);

    /// <summary>
    /// Frees the native builder; once its rows or columns have been added to a model, the builder
    /// can be released independently of that model.
    /// </summary>
    [DllImport(Library)]
    public static extern void delete_CoinBuild(HandleRef self);

    /// <summary>
    /// Same parallel-array layout as ClpSimplex_addRow, but the row is only collected; it reaches a
    /// model through ClpSimplex_addRows.
    /// </summary>
    [DllImport(Library)]
    public static extern void CoinBuild_addRow(HandleRef self, int numberInRow, int[] columnsInRow, double[] elementsInRow, double rowLower, double rowUpper);

    [DllImport(Library)]
    public static extern void CoinBuild_addColumn(HandleRef self, int numberInColumn, int[] rowsInColumn, double[] elementsInColumn, double columnLower, double columnUpper, double objective);

    [DllImport(Library)]
    public static extern int CoinBuild_numberRows(HandleRef self);

    [DllImport(Library)]
    public static extern int CoinBuild_numberColumns(HandleRef self);

    /// <summary>
    /// Both constructors return a raw pointer that delete_CoinBuild releases.
    /// </summary>
    [DllImport(Library)]
    public static extern IntPtr new_CoinBuild__SWIG_0();

    [DllImport(Library)]
    public static extern IntPtr new_CoinBuild__SWIG_1(int type);

    /// <summary>
    /// Reads CoinUtils' largest double, which Clp treats as infinity; pass it or its negation as a
    /// bound to leave a row or column unbounded on that side.
    /// </summary>
    [DllImport(Library)]
    public static extern double COIN_DBL_MAX_get();
  }
}
