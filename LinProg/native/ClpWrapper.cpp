// Native glue between the LinProg proxies (ClpWrapper.cs) and COIN-OR Clp: one C function per
// entry point the proxies call, each forwarding to the real ClpSimplex or CoinBuild.
#include <exception>
#include <string>
#include <vector>
#include "ClpSimplex.hpp"
#include "CoinBuild.hpp"
#include "CoinError.hpp"
#include "CoinFinite.hpp"

// A C++ exception must not unwind into managed code. The glue catches it and hands its message to
// the managed callback, which keeps it pending until the proxy checks SWIGPendingException.
typedef void (*PendingExceptionCallback)(const char *message);
static PendingExceptionCallback pendingExceptionCallback = 0;

static void SetPendingException(const char *message) {
  if (pendingExceptionCallback)
    pendingExceptionCallback(message);
}

#define CATCH_PENDING \
  catch (CoinError &e) { \
    SetPendingException((e.className() + "::" + e.methodName() + ": " + e.message()).c_str()); \
  } catch (std::exception &e) { \
    SetPendingException(e.what()); \
  } catch (...) { \
    SetPendingException("Unknown exception in Clp"); \
  }

// Clp 1.17.6 (Debian's package) puts the rows or columns of a CoinBuild into its matrix twice
// (coin-or/Clp issue #130), so addRows fails and a solve after addColumns throws. The glue hands
// the build's rows or columns to the array forms of addRows/addColumns instead. tryPlusMinusOne and
// checkDuplicates only pick the matrix storage and count duplicates, so they are not passed on,
// and 0 is returned.
static int AddRows(ClpSimplex *model, const CoinBuild &build) {
  int number = build.numberRows();
  std::vector<double> lower(number), upper(number), elements;
  std::vector<CoinBigIndex> starts(1, 0);
  std::vector<int> columns;
  for (int i = 0; i < number; i++) {
    const int *indices;
    const double *values;
    int count = build.row(i, lower[i], upper[i], indices, values);
    columns.insert(columns.end(), indices, indices + count);
    elements.insert(elements.end(), values, values + count);
    starts.push_back(static_cast<CoinBigIndex>(columns.size()));
  }
  model->addRows(number, lower.data(), upper.data(), starts.data(), columns.data(), elements.data());
  return 0;
}

static int AddColumns(ClpSimplex *model, const CoinBuild &build) {
  int number = build.numberColumns();
  std::vector<double> lower(number), upper(number), objective(number), elements;
  std::vector<CoinBigIndex> starts(1, 0);
  std::vector<int> rows;
  for (int i = 0; i < number; i++) {
    const int *indices;
    const double *values;
    int count = build.column(i, lower[i], upper[i], objective[i], indices, values);
    rows.insert(rows.end(), indices, indices + count);
    elements.insert(elements.end(), values, values + count);
    starts.push_back(static_cast<CoinBigIndex>(rows.size()));
  }
  model->addColumns(number, lower.data(), upper.data(), objective.data(), starts.data(), rows.data(), elements.data());
  return 0;
}

extern "C" {

void SWIGRegisterPendingExceptionCallback(PendingExceptionCallback callback) {
  pendingExceptionCallback = callback;
}

void delete_ClpSimplex(void *self) {
  delete (ClpSimplex *)self;
}

void *new_ClpSimplex__SWIG_0(unsigned int emptyMessages) {
  return new ClpSimplex(emptyMessages != 0);
}

void *new_ClpSimplex__SWIG_1() {
  return new ClpSimplex();
}

int ClpSimplex_readMps__SWIG_0(void *self, const char *filename, unsigned int keepNames, unsigned int ignoreErrors) {
  return ((ClpSimplex *)self)->readMps(filename, keepNames != 0, ignoreErrors != 0);
}

int ClpSimplex_readMps__SWIG_1(void *self, const char *filename, unsigned int keepNames) {
  return ((ClpSimplex *)self)->readMps(filename, keepNames != 0);
}

int ClpSimplex_readMps__SWIG_2(void *self, const char *filename) {
  return ((ClpSimplex *)self)->readMps(filename);
}

void ClpSimplex_resize(void *self, int newNumberRows, int newNumberColumns) {
  ((ClpSimplex *)self)->resize(newNumberRows, newNumberColumns);
}

void ClpSimplex_deleteRows(void *self, int number, const int *whichRows) {
  ((ClpSimplex *)self)->deleteRows(number, whichRows);
}

void ClpSimplex_addRow(void *self, int numberInRow, const int *columnsInRow, const double *elementsInRow, double rowLower, double rowUpper) {
  ((ClpSimplex *)self)->addRow(numberInRow, columnsInRow, elementsInRow, rowLower, rowUpper);
}

void ClpSimplex_deleteColumns(void *self, int number, const int *whichColumns) {
  ((ClpSimplex *)self)->deleteColumns(number, whichColumns);
}

void ClpSimplex_deleteRowsAndColumns(void *self, int numberRows, const int *whichRows, int numberColumns, const int *whichColumns) {
  ((ClpSimplex *)self)->deleteRowsAndColumns(numberRows, whichRows, numberColumns, whichColumns);
}

void ClpSimplex_addColumn(void *self, int numberInColumn, const int *rowsInColumn, const double *elementsInColumn, double columnLower, double columnUpper, double objective) {
  ((ClpSimplex *)self)->addColumn(numberInColumn, rowsInColumn, elementsInColumn, columnLower, columnUpper, objective);
}

int ClpSimplex_addRows__SWIG_0(void *self, void *buildObject, unsigned int tryPlusMinusOne, unsigned int checkDuplicates) {
  try {
    return AddRows((ClpSimplex *)self, *(CoinBuild *)buildObject);
  } CATCH_PENDING
  return 0;
}

int ClpSimplex_addRows__SWIG_1(void *self, void *buildObject, unsigned int tryPlusMinusOne) {
  try {
    return AddRows((ClpSimplex *)self, *(CoinBuild *)buildObject);
  } CATCH_PENDING
  return 0;
}

int ClpSimplex_addRows__SWIG_2(void *self, void *buildObject) {
  try {
    return AddRows((ClpSimplex *)self, *(CoinBuild *)buildObject);
  } CATCH_PENDING
  return 0;
}

int ClpSimplex_addColumns__SWIG_0(void *self, void *buildObject, unsigned int tryPlusMinusOne, unsigned int checkDuplicates) {
  try {
    return AddColumns((ClpSimplex *)self, *(CoinBuild *)buildObject);
  } CATCH_PENDING
  return 0;
}

int ClpSimplex_addColumns__SWIG_1(void *self, void *buildObject, unsigned int tryPlusMinusOne) {
  try {
    return AddColumns((ClpSimplex *)self, *(CoinBuild *)buildObject);
  } CATCH_PENDING
  return 0;
}

int ClpSimplex_addColumns__SWIG_2(void *self, void *buildObject) {
  try {
    return AddColumns((ClpSimplex *)self, *(CoinBuild *)buildObject);
  } CATCH_PENDING
  return 0;
}

void ClpSimplex_modifyCoefficient__SWIG_0(void *self, int row, int column, double newElement, unsigned int keepZero) {
  ((ClpSimplex *)self)->modifyCoefficient(row, column, newElement, keepZero != 0);
}

void ClpSimplex_modifyCoefficient__SWIG_1(void *self, int row, int column, double newElement) {
  ((ClpSimplex *)self)->modifyCoefficient(row, column, newElement);
}

int ClpSimplex_writeMps__SWIG_0(void *self, const char *filename, int formatType, int numberAcross, double objSense) {
  return ((ClpSimplex *)self)->writeMps(filename, formatType, numberAcross, objSense);
}

int ClpSimplex_writeMps__SWIG_1(void *self, const char *filename, int formatType, int numberAcross) {
  return ((ClpSimplex *)self)->writeMps(filename, formatType, numberAcross);
}

int ClpSimplex_writeMps__SWIG_2(void *self, const char *filename, int formatType) {
  return ((ClpSimplex *)self)->writeMps(filename, formatType);
}

int ClpSimplex_writeMps__SWIG_3(void *self, const char *filename) {
  return ((ClpSimplex *)self)->writeMps(filename);
}

int ClpSimplex_numberRows(void *self) {
  return ((ClpSimplex *)self)->numberRows();
}

int ClpSimplex_getNumRows(void *self) {
  return ((ClpSimplex *)self)->getNumRows();
}

int ClpSimplex_numberColumns(void *self) {
  return ((ClpSimplex *)self)->numberColumns();
}

int ClpSimplex_getNumCols(void *self) {
  return ((ClpSimplex *)self)->getNumCols();
}

double ClpSimplex_primalTolerance(void *self) {
  return ((ClpSimplex *)self)->primalTolerance();
}

void ClpSimplex_setPrimalTolerance(void *self, double value) {
  ((ClpSimplex *)self)->setPrimalTolerance(value);
}

double ClpSimplex_dualTolerance(void *self) {
  return ((ClpSimplex *)self)->dualTolerance();
}

void ClpSimplex_setDualTolerance(void *self, double value) {
  ((ClpSimplex *)self)->setDualTolerance(value);
}

double ClpSimplex_primalObjectiveLimit(void *self) {
  return ((ClpSimplex *)self)->primalObjectiveLimit();
}

void ClpSimplex_setPrimalObjectiveLimit(void *self, double value) {
  ((ClpSimplex *)self)->setPrimalObjectiveLimit(value);
}

double ClpSimplex_dualObjectiveLimit(void *self) {
  return ((ClpSimplex *)self)->dualObjectiveLimit();
}

void ClpSimplex_setDualObjectiveLimit(void *self, double value) {
  ((ClpSimplex *)self)->setDualObjectiveLimit(value);
}

double ClpSimplex_presolveTolerance(void *self) {
  return ((ClpSimplex *)self)->presolveTolerance();
}

int ClpSimplex_numberIterations(void *self) {
  return ((ClpSimplex *)self)->numberIterations();
}

void ClpSimplex_setNumberIterations(void *self, int numberIterationsNew) {
  ((ClpSimplex *)self)->setNumberIterations(numberIterationsNew);
}

int ClpSimplex_solveType(void *self) {
  return ((ClpSimplex *)self)->solveType();
}

void ClpSimplex_setSolveType(void *self, int type) {
  ((ClpSimplex *)self)->setSolveType(type);
}

int ClpSimplex_maximumIterations(void *self) {
  return ((ClpSimplex *)self)->maximumIterations();
}

void ClpSimplex_setMaximumIterations(void *self, int value) {
  ((ClpSimplex *)self)->setMaximumIterations(value);
}

double ClpSimplex_maximumSeconds(void *self) {
  return ((ClpSimplex *)self)->maximumSeconds();
}

void ClpSimplex_setMaximumSeconds(void *self, double value) {
  ((ClpSimplex *)self)->setMaximumSeconds(value);
}

void ClpSimplex_setMaximumWallSeconds(void *self, double value) {
  ((ClpSimplex *)self)->setMaximumWallSeconds(value);
}

unsigned int ClpSimplex_hitMaximumIterations(void *self) {
  return ((ClpSimplex *)self)->hitMaximumIterations();
}

int ClpSimplex_status(void *self) {
  return ((ClpSimplex *)self)->status();
}

int ClpSimplex_problemStatus(void *self) {
  return ((ClpSimplex *)self)->problemStatus();
}

void ClpSimplex_setProblemStatus(void *self, int problemStatusNew) {
  ((ClpSimplex *)self)->setProblemStatus(problemStatusNew);
}

int ClpSimplex_secondaryStatus(void *self) {
  return ((ClpSimplex *)self)->secondaryStatus();
}

void ClpSimplex_setSecondaryStatus(void *self, int newstatus) {
  ((ClpSimplex *)self)->setSecondaryStatus(newstatus);
}

unsigned int ClpSimplex_isAbandoned(void *self) {
  return ((ClpSimplex *)self)->isAbandoned();
}

unsigned int ClpSimplex_isProvenOptimal(void *self) {
  return ((ClpSimplex *)self)->isProvenOptimal();
}

unsigned int ClpSimplex_isProvenPrimalInfeasible(void *self) {
  return ((ClpSimplex *)self)->isProvenPrimalInfeasible();
}

unsigned int ClpSimplex_isProvenDualInfeasible(void *self) {
  return ((ClpSimplex *)self)->isProvenDualInfeasible();
}

unsigned int ClpSimplex_isPrimalObjectiveLimitReached(void *self) {
  return ((ClpSimplex *)self)->isPrimalObjectiveLimitReached();
}

unsigned int ClpSimplex_isDualObjectiveLimitReached(void *self) {
  return ((ClpSimplex *)self)->isDualObjectiveLimitReached();
}

unsigned int ClpSimplex_isIterationLimitReached(void *self) {
  return ((ClpSimplex *)self)->isIterationLimitReached();
}

double ClpSimplex_optimizationDirection(void *self) {
  return ((ClpSimplex *)self)->optimizationDirection();
}

double ClpSimplex_getObjSense(void *self) {
  return ((ClpSimplex *)self)->getObjSense();
}

void ClpSimplex_setOptimizationDirection(void *self, double value) {
  ((ClpSimplex *)self)->setOptimizationDirection(value);
}

double *ClpSimplex_primalRowSolution(void *self) {
  return ((ClpSimplex *)self)->primalRowSolution();
}

double *ClpSimplex_primalColumnSolution(void *self) {
  return ((ClpSimplex *)self)->primalColumnSolution();
}

double *ClpSimplex_dualRowSolution(void *self) {
  return ((ClpSimplex *)self)->dualRowSolution();
}

double *ClpSimplex_dualColumnSolution(void *self) {
  return ((ClpSimplex *)self)->dualColumnSolution();
}

void ClpSimplex_setObjectiveCoefficient(void *self, int elementIndex, double elementValue) {
  ((ClpSimplex *)self)->setObjectiveCoefficient(elementIndex, elementValue);
}

void ClpSimplex_setColumnLower(void *self, int elementIndex, double elementValue) {
  ((ClpSimplex *)self)->setColumnLower(elementIndex, elementValue);
}

void ClpSimplex_setColumnUpper(void *self, int elementIndex, double elementValue) {
  ((ClpSimplex *)self)->setColumnUpper(elementIndex, elementValue);
}

void ClpSimplex_setColumnBounds(void *self, int elementIndex, double lower, double upper) {
  ((ClpSimplex *)self)->setColumnBounds(elementIndex, lower, upper);
}

void ClpSimplex_setRowLower(void *self, int elementIndex, double elementValue) {
  ((ClpSimplex *)self)->setRowLower(elementIndex, elementValue);
}

void ClpSimplex_setRowUpper(void *self, int elementIndex, double elementValue) {
  ((ClpSimplex *)self)->setRowUpper(elementIndex, elementValue);
}

void ClpSimplex_setRowBounds(void *self, int elementIndex, double lower, double upper) {
  ((ClpSimplex *)self)->setRowBounds(elementIndex, lower, upper);
}

double ClpSimplex_objectiveScale(void *self) {
  return ((ClpSimplex *)self)->objectiveScale();
}

void ClpSimplex_setObjectiveScale(void *self, double value) {
  ((ClpSimplex *)self)->setObjectiveScale(value);
}

double ClpSimplex_rhsScale(void *self) {
  return ((ClpSimplex *)self)->rhsScale();
}

void ClpSimplex_setRhsScale(void *self, double value) {
  ((ClpSimplex *)self)->setRhsScale(value);
}

void ClpSimplex_scaling__SWIG_0(void *self, int mode) {
  ((ClpSimplex *)self)->scaling(mode);
}

void ClpSimplex_scaling__SWIG_1(void *self) {
  ((ClpSimplex *)self)->scaling();
}

void ClpSimplex_unscale(void *self) {
  ((ClpSimplex *)self)->unscale();
}

int ClpSimplex_scalingFlag(void *self) {
  return ((ClpSimplex *)self)->scalingFlag();
}

double ClpSimplex_getSmallElementValue(void *self) {
  return ((ClpSimplex *)self)->getSmallElementValue();
}

void ClpSimplex_setSmallElementValue(void *self, double value) {
  ((ClpSimplex *)self)->setSmallElementValue(value);
}

double ClpSimplex_objectiveValue(void *self) {
  return ((ClpSimplex *)self)->objectiveValue();
}

void ClpSimplex_setObjectiveValue(void *self, double value) {
  ((ClpSimplex *)self)->setObjectiveValue(value);
}

double ClpSimplex_getObjValue(void *self) {
  return ((ClpSimplex *)self)->getObjValue();
}

void ClpSimplex_setLogLevel(void *self, int value) {
  ((ClpSimplex *)self)->setLogLevel(value);
}

int ClpSimplex_logLevel(void *self) {
  return ((ClpSimplex *)self)->logLevel();
}

int ClpSimplex_readLp__SWIG_0(void *self, const char *filename, double epsilon) {
  return ((ClpSimplex *)self)->readLp(filename, epsilon);
}

int ClpSimplex_readLp__SWIG_1(void *self, const char *filename) {
  return ((ClpSimplex *)self)->readLp(filename);
}

int ClpSimplex_initialSolve(void *self) {
  return ((ClpSimplex *)self)->initialSolve();
}

int ClpSimplex_initialDualSolve(void *self) {
  return ((ClpSimplex *)self)->initialDualSolve();
}

int ClpSimplex_initialPrimalSolve(void *self) {
  return ((ClpSimplex *)self)->initialPrimalSolve();
}

int ClpSimplex_initialBarrierSolve(void *self) {
  return ((ClpSimplex *)self)->initialBarrierSolve();
}

int ClpSimplex_initialBarrierNoCrossSolve(void *self) {
  return ((ClpSimplex *)self)->initialBarrierNoCrossSolve();
}

int ClpSimplex_dual__SWIG_0(void *self, int ifValuesPass, int startFinishOptions) {
  return ((ClpSimplex *)self)->dual(ifValuesPass, startFinishOptions);
}

int ClpSimplex_dual__SWIG_1(void *self, int ifValuesPass) {
  return ((ClpSimplex *)self)->dual(ifValuesPass);
}

int ClpSimplex_dual__SWIG_2(void *self) {
  return ((ClpSimplex *)self)->dual();
}

int ClpSimplex_primal__SWIG_0(void *self, int ifValuesPass, int startFinishOptions) {
  return ((ClpSimplex *)self)->primal(ifValuesPass, startFinishOptions);
}

int ClpSimplex_primal__SWIG_1(void *self, int ifValuesPass) {
  return ((ClpSimplex *)self)->primal(ifValuesPass);
}

int ClpSimplex_primal__SWIG_2(void *self) {
  return ((ClpSimplex *)self)->primal();
}

int ClpSimplex_nonlinearSLP(void *self, int numberPasses, double deltaTolerance) {
  return ((ClpSimplex *)self)->nonlinearSLP(numberPasses, deltaTolerance);
}

int ClpSimplex_barrier__SWIG_0(void *self, unsigned int crossover) {
  return ((ClpSimplex *)self)->barrier(crossover != 0);
}

int ClpSimplex_barrier__SWIG_1(void *self) {
  return ((ClpSimplex *)self)->barrier();
}

int ClpSimplex_reducedGradient__SWIG_0(void *self, int phase) {
  return ((ClpSimplex *)self)->reducedGradient(phase);
}

int ClpSimplex_reducedGradient__SWIG_1(void *self) {
  return ((ClpSimplex *)self)->reducedGradient();
}

int ClpSimplex_cleanup(void *self, int cleanupScaling) {
  return ((ClpSimplex *)self)->cleanup(cleanupScaling);
}

double ClpSimplex_moveTowardsPrimalFeasible(void *self) {
  return ((ClpSimplex *)self)->moveTowardsPrimalFeasible();
}

int ClpSimplex_writeBasis__SWIG_0(void *self, const char *filename, unsigned int writeValues, int formatType) {
  return ((ClpSimplex *)self)->writeBasis(filename, writeValues != 0, formatType);
}

int ClpSimplex_writeBasis__SWIG_1(void *self, const char *filename, unsigned int writeValues) {
  return ((ClpSimplex *)self)->writeBasis(filename, writeValues != 0);
}

int ClpSimplex_writeBasis__SWIG_2(void *self, const char *filename) {
  return ((ClpSimplex *)self)->writeBasis(filename);
}

int ClpSimplex_readBasis(void *self, const char *filename) {
  return ((ClpSimplex *)self)->readBasis(filename);
}

int ClpSimplex_tightenPrimalBounds__SWIG_0(void *self, double factor, int doTight, unsigned int tightIntegers) {
  return ((ClpSimplex *)self)->tightenPrimalBounds(factor, doTight, tightIntegers != 0);
}

int ClpSimplex_tightenPrimalBounds__SWIG_1(void *self, double factor, int doTight) {
  return ((ClpSimplex *)self)->tightenPrimalBounds(factor, doTight);
}

int ClpSimplex_tightenPrimalBounds__SWIG_2(void *self, double factor) {
  return ((ClpSimplex *)self)->tightenPrimalBounds(factor);
}

int ClpSimplex_tightenPrimalBounds__SWIG_3(void *self) {
  return ((ClpSimplex *)self)->tightenPrimalBounds();
}

int ClpSimplex_crash(void *self, double gap, int pivot) {
  return ((ClpSimplex *)self)->crash(gap, pivot);
}

int ClpSimplex_startup__SWIG_0(void *self, int ifValuesPass, int startFinishOptions) {
  return ((ClpSimplex *)self)->startup(ifValuesPass, startFinishOptions);
}

int ClpSimplex_startup__SWIG_1(void *self, int ifValuesPass) {
  return ((ClpSimplex *)self)->startup(ifValuesPass);
}

void ClpSimplex_finish__SWIG_0(void *self, int startFinishOptions) {
  ((ClpSimplex *)self)->finish(startFinishOptions);
}

void ClpSimplex_finish__SWIG_1(void *self) {
  ((ClpSimplex *)self)->finish();
}

unsigned int ClpSimplex_statusOfProblem__SWIG_0(void *self, unsigned int initial) {
  return ((ClpSimplex *)self)->statusOfProblem(initial != 0);
}

unsigned int ClpSimplex_statusOfProblem__SWIG_1(void *self) {
  return ((ClpSimplex *)self)->statusOfProblem();
}

void ClpSimplex_defaultFactorizationFrequency(void *self) {
  ((ClpSimplex *)self)->defaultFactorizationFrequency();
}

unsigned int ClpSimplex_primalFeasible(void *self) {
  return ((ClpSimplex *)self)->primalFeasible();
}

unsigned int ClpSimplex_dualFeasible(void *self) {
  return ((ClpSimplex *)self)->dualFeasible();
}

unsigned int ClpSimplex_sparseFactorization(void *self) {
  return ((ClpSimplex *)self)->sparseFactorization();
}

void ClpSimplex_setSparseFactorization(void *self, unsigned int value) {
  ((ClpSimplex *)self)->setSparseFactorization(value != 0);
}

int ClpSimplex_factorizationFrequency(void *self) {
  return ((ClpSimplex *)self)->factorizationFrequency();
}

void ClpSimplex_setFactorizationFrequency(void *self, int value) {
  ((ClpSimplex *)self)->setFactorizationFrequency(value);
}

double ClpSimplex_dualBound(void *self) {
  return ((ClpSimplex *)self)->dualBound();
}

void ClpSimplex_setDualBound(void *self, double value) {
  ((ClpSimplex *)self)->setDualBound(value);
}

double ClpSimplex_infeasibilityCost(void *self) {
  return ((ClpSimplex *)self)->infeasibilityCost();
}

void ClpSimplex_setInfeasibilityCost(void *self, double value) {
  ((ClpSimplex *)self)->setInfeasibilityCost(value);
}

int ClpSimplex_perturbation(void *self) {
  return ((ClpSimplex *)self)->perturbation();
}

void ClpSimplex_setPerturbation(void *self, int value) {
  ((ClpSimplex *)self)->setPerturbation(value);
}

int ClpSimplex_algorithm(void *self) {
  return ((ClpSimplex *)self)->algorithm();
}

void ClpSimplex_setAlgorithm(void *self, int value) {
  ((ClpSimplex *)self)->setAlgorithm(value);
}

void delete_CoinBuild(void *self) {
  delete (CoinBuild *)self;
}

void CoinBuild_addRow(void *self, int numberInRow, const int *columnsInRow, const double *elementsInRow, double rowLower, double rowUpper) {
  ((CoinBuild *)self)->addRow(numberInRow, columnsInRow, elementsInRow, rowLower, rowUpper);
}

void CoinBuild_addColumn(void *self, int numberInColumn, const int *rowsInColumn, const double *elementsInColumn, double columnLower, double columnUpper, double objective) {
  ((CoinBuild *)self)->addColumn(numberInColumn, rowsInColumn, elementsInColumn, columnLower, columnUpper, objective);
}

int CoinBuild_numberRows(void *self) {
  return ((CoinBuild *)self)->numberRows();
}

int CoinBuild_numberColumns(void *self) {
  return ((CoinBuild *)self)->numberColumns();
}

void *new_CoinBuild__SWIG_0() {
  return new CoinBuild();
}

void *new_CoinBuild__SWIG_1(int type) {
  return new CoinBuild(type);
}

double COIN_DBL_MAX_get() {
  return COIN_DBL_MAX;
}

}
