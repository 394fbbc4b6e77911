using System.Collections.Generic;
using Rostering;

namespace Rostering2
{
  internal class ResourceAssignment
  {
    internal string Title;
    internal string Key;
    internal double Cost;
    internal Employee2 Primary;
    internal List<Employee2> Alternatives;

    internal ResourceAssignment(string title, string key, Employee2 primary,
                                List<Employee2> alternatives, double cost)
    {
      Title = title;
      Key = key;
      Primary = primary;
      Alternatives = alternatives;
      Cost = cost;
    }
  }
}
