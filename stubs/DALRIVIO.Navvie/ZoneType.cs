// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
namespace DALRIVIO.Navvie;

public enum ZoneType
{
    EmissionControlArea,
    FreeboardZone,
    PiracyZone,
    SpecialAreaMarpolAnnex1,
    Seca = EmissionControlArea,
    Loadline = FreeboardZone,
    Piracy = PiracyZone,
    Marpol = SpecialAreaMarpolAnnex1
}
