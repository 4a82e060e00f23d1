/*
 * Holds per-station generation weights for civic and cargo trains and serves normalized copies of
 * them. The constructor passes each non-empty raw array through MathUtil.Collection.CheckMin with
 * a 0.1 minimum, then rescales it into a separate normalized array. Getters return normalized
 * values by station index, and return 1 when there is no data or the index is too large. Check
 * compares the raw array lengths with the real station counts.
 */
using UnityEngine;

public class StationParameters
{    
    /// <summary>
    /// The raw weights as supplied; their lengths serve as the station counts.
    /// </summary>
    float[] CivicGenerationFactor;    
    float[] CargoGenerationFactor;

    /// <summary>
    /// Null when the matching raw array is null or empty, which makes the getters return 1.
    /// </summary>
    float[] CivicGenerationFactorNorm;
    float[] CargoGenerationFactorNorm;

    internal StationParameters(
        float[] civicGenerationFactor,
        float[] cargoGenerationFactor)
    {
        CivicGenerationFactor = civicGenerationFactor;
        CargoGenerationFactor = cargoGenerationFactor;
        InitGenerationFactor();
    }

    /// <summary>
    /// A missing array counts as zero stations, and any other train type logs an error and returns
    /// 0.
    /// </summary>
    internal int GetStationCount(Train.Type trainType)
    {
        if (trainType == Train.Type.Cargo)
        {
            return CargoGenerationFactor == null ? 0 : CargoGenerationFactor.Length;
        }
        else if (trainType == Train.Type.Civic)
        {
            return CivicGenerationFactor == null ? 0 : CivicGenerationFactor.Length;
        }
        Debug.LogError("Invalid station type: " + trainType);
        return 0;
    }

    internal float GetCivicGenerationFactor(int index)
    {
        if (CivicGenerationFactorNorm == null)
        {
            return 1.0f;
        }
        // For example, with three factors, index 3 logs an error and returns 1.
        if (CivicGenerationFactorNorm.Length <= index)
        {
            Debug.LogError("Index " + index + " is too big. Max value is: " + (CivicGenerationFactorNorm.Length - 1));
            return 1.0f;
        }
        return CivicGenerationFactorNorm[index];
    }
    internal float GetCargoGenerationFactor(int index)
    {
        if (CargoGenerationFactorNorm == null)
        {
            return 1.0f;
        }
        if (CargoGenerationFactorNorm.Length <= index)
        {
            Debug.LogError("Index " + index + " is too big. Max value is: " + (CargoGenerationFactorNorm.Length - 1));
            return 1.0f;
        }
        return CargoGenerationFactorNorm[index];
    }

    internal float GetGenerationFactor(int index, Train.Type trainType)
    {
        if (trainType == Train.Type.Civic)
        {
            return GetCivicGenerationFactor(index);
        }
        else if (trainType == Train.Type.Cargo)
        {
            return GetCargoGenerationFactor(index);
        }
        Debug.LogError("Bad train type: " + trainType);
        return 1.0f;
    }

    internal void Check(int numCivicStations, int numCargoStations)
    {
        // Only non-null arrays are checked, so a missing array never reports a mismatch.
        if (CivicGenerationFactor != null &&
            CivicGenerationFactor.Length != numCivicStations)
        {
            Debug.LogError("CivicGenerationFactor.Length != Num Civic Stations");
        }
        if (CargoGenerationFactor != null &&
            CargoGenerationFactor.Length != numCargoStations)
        {
            Debug.LogError("CargoGenerationFactor.Length != Num Cargo Stations");
        }
    }

    static float MinGenerationFactor = 0.1f;
    /// <summary>
    /// Scales each entry by the array length divided by Summ's result. If that result is the plain
    /// sum, then {1, 2, 1} gives a factor of 0.75 and becomes {0.75, 1.5, 0.75}, which averages 1.
    /// </summary>
    void NormalizeArray(float[] norm, float[] orig)
    {
        MathUtil.Collection.CheckMin(orig, MinGenerationFactor);
        var sum = MathUtil.Collection.Summ(orig);
        var factor = orig.Length / sum;
        for (int i = 0; i != orig.Length; ++i)
        {
            norm[i] = orig[i] * factor;
        }
    }

    /// <summary>
    /// Missing civic factors log an error, while missing cargo factors are silent. In both cases
    /// the normalized array stays null, so the getters return 1.
    /// </summary>
    void InitGenerationFactor()
    {
        if (CivicGenerationFactor != null && CivicGenerationFactor.Length > 0)
        {   
            CivicGenerationFactorNorm = new float[CivicGenerationFactor.Length];
            NormalizeArray(CivicGenerationFactorNorm, CivicGenerationFactor);   
        }
        else
        {
            Debug.LogError("No generation factors for civic stations.");
        }

        if (CargoGenerationFactor != null && CargoGenerationFactor.Length > 0)
        {
            CargoGenerationFactorNorm = new float[CargoGenerationFactor.Length];
            NormalizeArray(CargoGenerationFactorNorm, CargoGenerationFactor);
        }
        else
        {
        }
    }
}
