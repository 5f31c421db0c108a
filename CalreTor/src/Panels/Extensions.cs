/*
 * Returns the key of the first entry whose value equals val, or default(K) when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreTor.Panels
{
  public static class Extensions
  {
    public static K FindFirstKeyByValue<K, V>(this Dictionary<K, V> dict, V val)
    {
      return dict.FirstOrDefault(entry => EqualityComparer<V>.Default.Equals(entry.Value, val)).Key;
    }
  }
}
