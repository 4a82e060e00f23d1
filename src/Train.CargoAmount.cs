/*
 * Tallies cargo units per kind in an array indexed by TypeEnum ordinal, with value equality over
 * the tallies.
 */
using System;

class CargoAmount
{
    private int[] AmountArray;

    internal CargoAmount()
    {
        // Sized by Cargo.Type.Count, so None, whose ordinal is past the end, has no slot; Get and
        // Add guard it.
        AmountArray = new int[Cargo.Type.Count];
    }

    internal void Reset()
    {
        for (int i = 0; i != AmountArray.Length; i++)
        {
            AmountArray[i] = 0;
        }
    }

    internal int Get(Cargo.Type cargoType)
    {
        if (cargoType == Cargo.Type.None)
        {
            UnityEngine.Debug.LogError("Can't get amount of cargo with type Cargo.Type.None");
            return 0;
        }
        return AmountArray[(int)cargoType.CargoTypeEnum];
    }

    internal void Add(Cargo.Type cargoType, int amount)
    {
        if (cargoType != Cargo.Type.None)
        {
            AmountArray[(int)cargoType.CargoTypeEnum] += amount;
        }
    }

    internal void Add(CargoContainer container)
    {
        // Values excludes None, so every real kind is summed from the container and None is
        // skipped.
        foreach (Cargo.Type cargoType in Cargo.Type.Values)
        {
            Add(cargoType, container.GetCargoCount(cargoType));
        }
    }

   

    /// <summary>
    /// Arrays are compared slot by slot, and GetHashCode is built from the same slots.
    /// </summary>
    public override bool Equals(object obj)
    {
        CargoAmount other = obj as CargoAmount;
        if (other == null)
        {
            return false;
        }

        // Both arrays have Cargo.Type.Count slots, so the indexes line up.
        for (int i = 0; i != AmountArray.Length; i++)
        {
            if (AmountArray[i] != other.AmountArray[i])
            {
                return false;
            }
        }
        return true;

    }

    public override int GetHashCode()
    {
        int hash = 0;
        foreach (int amount in AmountArray)
        {
            // Folds the slots in order: [1,2,0,0] gives 1, 33, 1023, then 31713, and equal arrays
            // give equal hashes.
            hash = hash * 31 + amount;
        }
        return hash;
    }
}
