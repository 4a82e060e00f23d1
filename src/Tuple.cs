/*
 * Read-only pair; outside this assembly it is built through Tuple.New, which infers both types.
 */
using UnityEngine;

public class Tuple<T1, T2>
{
  internal Tuple(T1 first, T2 second)
  {
    First = first;
    Second = second;
  }

  public T1 First { get; private set; }
  public T2 Second { get; private set; }
}

public static class Tuple
{
  public static Tuple<T1, T2> New<T1, T2>(T1 first, T2 second)
  {
    return new Tuple<T1, T2>(first, second);
  }
}
