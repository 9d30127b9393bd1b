/*
 * Keeps a static registry of live stockpiles, bucketed by pile type and resource. Stockpile adds
 * itself in Start and removes itself in OnDestroy. Callers copy a bucket into their own list with
 * CopyByTypeInto, narrow it with FilterStockpiles, then pick one with GetNearestStockpile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL
{
  public class StockpileDB
  {
    private struct TypeResKey: IEquatable<TypeResKey>
    {
      public Stockpile.PileType pile_type;
      public Stockpile.Resource res;
      public TypeResKey(Stockpile pile) { res = pile.resource_type; pile_type = pile.pile_type; }
      public TypeResKey(Stockpile.PileType pile_type, Stockpile.Resource res)
      {
        this.res = res;
        this.pile_type = pile_type;
      }

      public bool Equals(TypeResKey other)
      {
        return pile_type == other.pile_type && res == other.res;
      }

    }

    private static Dictionary<TypeResKey, List<Stockpile>> key_to_list = new Dictionary<TypeResKey, List<Stockpile>>();

    /// <summary>
    /// Inventory piles never enter the registry, so lookups never return them.
    /// </summary>
    private static bool IsExcludedFromDB(Stockpile pile)
    {
      return pile.pile_type == Stockpile.PileType.INVENTORY;
    }

    public static void Register(Stockpile pile)
    {
      if (IsExcludedFromDB(pile)) return;

      var key = new TypeResKey(pile);

      if (!key_to_list.ContainsKey(key))
      {
        // Buckets are created on first use and remain in the dictionary after they empty.
        key_to_list[key] = new List<Stockpile>(200);
      }
      key_to_list[key].Add(pile);
    }

    public static void Deregister(Stockpile pile)
    {
      if (IsExcludedFromDB(pile)) return;

      // The key is rebuilt from the pile's current type and resource, so both must be unchanged
      // since Register, or the pile stays listed.
      var key = new TypeResKey(pile);

      if (key_to_list.ContainsKey(key))
      {
        key_to_list[key].Remove(pile);
      }
    }

    public static void FilterStockpiles(List<Stockpile> piles, Predicate<Stockpile> filter)
    {
      for (int i = 0; i < piles.Count; i++)
      {
        if (filter.Invoke(piles[i]) == false)
        {
          // Decrementing i re-checks the element that shifted into the removed slot, so none is
          // skipped.
          piles.RemoveAt(i);
          i--;
        }
      }
    }

    public static Stockpile GetNearestStockpile(List<Stockpile> piles,
      Vector3 position, float max_dist=Mathf.Infinity)
    {
      Stockpile res = null;
      float res_dist = max_dist;
      for (int i = 0; i < piles.Count; i++)
      {
        float new_dist = (piles[i].transform.position - position).magnitude;
        // The comparison is strict, so a pile exactly at max_dist is excluded and ties keep the
        // earlier pile. The method returns null if nothing qualifies.
        if (new_dist < res_dist)
        {
          res = piles[i];
          res_dist = new_dist;
        }
      }
      return res;
    }

    public static void CopyByTypeInto(List<Stockpile> outlist, Stockpile.PileType pile_type, Stockpile.Resource res)
    {
      var key = new TypeResKey(pile_type, res);
      List<Stockpile> list;
      // This appends without clearing outlist, and an unknown key adds nothing.
      if(key_to_list.TryGetValue(key, out list))
      {
        outlist.AddRange(list);
      }
    }
  }
}
