/*
 * Represents a quantity of one cargo kind bound for one station, drawn from a closed set of shared
 * kinds. Each Type pairs a TypeEnum with the Train.Type that carries it; Peek splits units off a
 * Cargo, and Add merges units in when kind and destination match.
 */
using UnityEngine;
class Cargo
{
    internal const string GAME_OBJECT_TAG = "Cargo";

    internal class Type {
        /// <summary>
        /// Counts the real kinds in Values, matching TypeEnum ordinals 0 to 3; None falls outside.
        /// </summary>
        internal const int Count = 4;
        internal Type(TypeEnum cargoTypeEnum, Train.Type trainType) {
            CargoTypeEnum = cargoTypeEnum;
            TrainType = trainType;
        }

        internal Train.Type TrainType { get; private set; }

        internal TypeEnum CargoTypeEnum { get; private set; }

        internal enum TypeEnum {
            Passanger,
            Coal,
            Oil,
            Container,
            None
        }
        // Define pass type object
        internal static Type Passanger = new Type(TypeEnum.Passanger, Train.Type.Civic);

        // Define cargo types
        internal static Type Coal = new Type(TypeEnum.Coal, Train.Type.Cargo);
        internal static Type Oil = new Type(TypeEnum.Oil, Train.Type.Cargo);
        internal static Type Container = new Type(TypeEnum.Container, Train.Type.Cargo);

        internal static Type None = new Type(TypeEnum.None, Train.Type.None);

        // This is an array of all the types
        internal static Type[] Values = new Type[] { Passanger, Coal, Oil, Container };

        // Convert the type enum to the above predefined object
        internal static Type Get(TypeEnum enumValue)
        {
            // Returns the shared instances; Type defines no equality of its own, so the == checks
            // in Add rely on getting these same objects.
            switch (enumValue) {
                case TypeEnum.Passanger:     return Passanger;
                case TypeEnum.Coal:          return Coal;
                case TypeEnum.Oil:           return Oil;
                case TypeEnum.Container:     return Container;
                case TypeEnum.None:          return None;
            }
            return None;
        }
 

    }


    internal Cargo(Type type, int count, Station destination) {
        CargoType = type;
        Count = count;
        DestStation = destination;
    }

    internal Type CargoType { get; private set; }

    internal int Count { get; private set; }
    
    internal Station DestStation { get; private set; }

    /// <summary>
    /// The new Cargo takes min(count, Count) units and this one loses them: Count 10 with Peek(4)
    /// leaves 6 here, and Peek(15) takes all 10 and leaves 0.
    /// </summary>
    internal Cargo Peek(int count) 
    {
        int minCount = Mathf.Min(count, Count);
        Cargo peek = new Cargo(CargoType, minCount, DestStation);
        Count -= minCount;
        return peek;
    }

    internal bool Add(Cargo cargo)
    {
        // On a merge the argument keeps its own Count; only this entry grows.
        if (cargo.CargoType == CargoType && cargo.DestStation == DestStation)
        {
            Count += cargo.Count;
            return true;
        }
        return false;
    }

    internal bool Add(Cargo.Type cargoType, Station destStation, int count)
    {
        if (cargoType == CargoType && destStation == DestStation)
        {
            Count += count;
            return true;
        }
        return false;
    }
}
