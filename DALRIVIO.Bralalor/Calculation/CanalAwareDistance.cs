/*
 * Models a distance as a canal-free part plus a count of Panama and Suez Canal transits, each
 * transit adding a fixed canal length. Only the transit counts and the canal-free distance are
 * stored, so the canal distance and the total are recomputed on every read. Factories take either
 * the canal-free distance or a total that already includes the canals, and subtract the canal
 * lengths in the second case. Boolean overloads turn each flag into zero or one transit and
 * forward to the integer versions.
 */
using Zalvedor.Core.Geo;

namespace DALRIVIO.Bralalor.Calculation;

public class CanalAwareDistance
{
    public static readonly Distance LengthOfPanamaCanal = new(41, Distance.Units.Miles);

    public static readonly Distance LengthOfSuezCanal = new(93, Distance.Units.Miles);

    private readonly int _numberOfTransitsOfPanamaCanal;

    private readonly int _numberOfTransitsOfSuezCanal;

    private readonly Distance _distanceExcludingCanalDistance;

    /// <summary>
    /// Zero transits and a zero canal-free distance, so CanalDistance and the total are zero as
    /// well.
    /// </summary>
    public static readonly CanalAwareDistance Zero =
        FromDistanceExcludingCanalDistance(0, 0, Distance.Zero);

    /// <summary>
    /// Private, so instances come only from the factories, which say whether the given distance
    /// includes the canals.
    /// </summary>
    private CanalAwareDistance(
        int numberOfTransitsOfPanamaCanal,
        int numberOfTransitsOfSuezCanal,
        Distance distanceExcludingCanalDistance)
    {
        _numberOfTransitsOfPanamaCanal = numberOfTransitsOfPanamaCanal;
        _numberOfTransitsOfSuezCanal = numberOfTransitsOfSuezCanal;
        _distanceExcludingCanalDistance = distanceExcludingCanalDistance;
    }

    public int NumberOfTransitsOfPanamaCanal => _numberOfTransitsOfPanamaCanal;

    public int NumberOfTransitsOfSuezCanal => _numberOfTransitsOfSuezCanal;

    /// <summary>
    /// Each transit adds that canal's full length; two Panama transits and one Suez transit give 2
    /// × 41 + 93 = 175 miles.
    /// </summary>
    public Distance CanalDistance =>
            NumberOfTransitsOfPanamaCanal * LengthOfPanamaCanal
                + NumberOfTransitsOfSuezCanal * LengthOfSuezCanal;

    public Distance DistanceExcludingCanalDistance =>
        _distanceExcludingCanalDistance;

    public Distance DistanceIncludingCanalDistance =>
        DistanceExcludingCanalDistance + CanalDistance;

    public static CanalAwareDistance FromDistanceExcludingCanalDistance(
        int numberOfTransitsOfPanamaCanal,
        int numberOfTransitsOfSuezCanal,
        Distance distanceExcludingCanalDistance)
    {
        return new(
            numberOfTransitsOfPanamaCanal,
            numberOfTransitsOfSuezCanal,
            distanceExcludingCanalDistance);
    }

    /// <summary>
    /// Removes the canal lengths before storing; a 1000-mile total with one Panama transit stores
    /// 959 miles.
    /// </summary>
    public static CanalAwareDistance FromDistanceIncludingCanalDistance(
        int numberOfTransitsOfPanamaCanal,
        int numberOfTransitsOfSuezCanal,
        Distance distanceIncludingCanalDistance)
    {
        return new(
            numberOfTransitsOfPanamaCanal,
            numberOfTransitsOfSuezCanal,
            distanceIncludingCanalDistance
                - (numberOfTransitsOfPanamaCanal * LengthOfPanamaCanal)
                - (numberOfTransitsOfSuezCanal * LengthOfSuezCanal));
    }

    /// <summary>
    /// True counts as one transit and false as none, so these overloads cannot express repeated
    /// transits.
    /// </summary>
    public static CanalAwareDistance FromDistanceExcludingCanalDistance(
        bool transitsPanamaCanal,
        bool transitsSuezCanal,
        Distance distanceExcludingCanalDistance)
    {
        return FromDistanceExcludingCanalDistance(
            transitsPanamaCanal ? 1 : 0,
            transitsSuezCanal ? 1 : 0,
            distanceExcludingCanalDistance);
    }

    public static CanalAwareDistance FromDistanceIncludingCanalDistance(
        bool transitsPanamaCanal,
        bool transitsSuezCanal,
        Distance distanceIncludingCanalDistance)
    {
        return FromDistanceIncludingCanalDistance(
            transitsPanamaCanal ? 1 : 0,
            transitsSuezCanal ? 1 : 0,
            distanceIncludingCanalDistance);
    }
}
