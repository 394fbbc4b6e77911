namespace BranchAndPrice
{
  /// <summary>
  /// Node of a doubly linked list of master-problem columns. In the shown code ShiftType is used as
  /// an index into employeeGroups.
  /// </summary>
  internal class Column
  {
    internal double Cost;
    internal int[] ShiftIndices;
    internal bool Selected;
    internal int ShiftType;
    internal Column Next;
    internal Column Previous;

    internal Column(double _cost, int[] _shiftIndices, bool _selected, int _shiftType)
    {
      Cost = _cost;
      ShiftIndices = _shiftIndices;
      Selected = _selected;
      ShiftType = _shiftType;
    }
  }

  internal class Bounds
  {
    internal int Index;
    internal double LowerBound;
    internal double UpperBound;

    internal Bounds(int _index, double _lowerBound, double _upperBound)
    {
      Index = _index;
      LowerBound = _lowerBound;
      UpperBound = _upperBound;
    }
  }

  internal class Interval
  {
    internal int Index;
    internal double Low;
    internal double High;

    internal Interval(int _index, double _low, double _high)
    {
      Index = _index;
      Low = _low;
      High = _high;
    }
  }

  internal class IndexedValues
  {
    internal int[] Indices;
    internal double[] Values;

    internal IndexedValues(int[] _indices, double[] _values)
    {
      Indices = _indices;
      Values = _values;
    }
  }

  /// <summary>
  /// Open-addressing set of non-zero ints with a fixed capacity chosen at construction or by
  /// Initialize.
  /// </summary>
  internal class IntHashSet
  {
    private int[] Key;

    internal IntHashSet(int size)
    {
      this.Initialize(size);
    }

    /// <summary>
    /// Replaces the array, discarding every stored key.
    /// </summary>
    internal void Initialize(int size)
    {
      Key = new int[size];
    }

    internal bool Contains(int val)
    {
      // A full table returns -1, which is counted as "present" so callers skip the value rather
      // than loop.
      int j = KeyAddress(val);
      if (j < 0 || Key[j] != 0)
      {
        // Note: j = -1, the Hash Table is full
        return true;
      }
      return false;
    }

    internal void Add(int val)
    {
      int j = KeyAddress(val);
      // Duplicates and a full table are both rejected with the same warning. The table never
      // grows.
      if (j < 0 || Key[j] != 0)
      {
        // Note: j = -1, the Hash Table is full
        System.Console.WriteLine("Warning: Hash table full or trying to add duplicate key.");
        return;
      }
      Key[j] = val;
    }

    private int KeyAddress(int val)
    {
      int arraySize = Key.Length;
      // Slot 0 marks an empty entry, so the value 0 can never be stored and always reads as
      // absent. A negative val gives a negative remainder here and would index outside Key.
      int j = val % arraySize; // compute hash function
      int k = 0;              // probe sequence index
      while (Key[j] != 0 && Key[j] != val)
      { // continue search if value is NOT found
        // Gives up after just over one full pass of linear probing. Returning -1 makes Contains
        // report true and Add refuse the value.
        if (k++ > arraySize)
        {
          return -1;      // Hash Table is full
        }
        else
        {
          j = (j + 1) % arraySize; // next value of probe sequence
        }
      }
      return j;           // the key corresponding to val or an unused key value
    }
  }
}
