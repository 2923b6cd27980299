// Stand-in for DALRIVIO.Navvie (routing engine): the engine and its world data are not in the source and no package does sea routing.
namespace DALRIVIO.Navvie;

/// <summary>One direction of a sea-lane link; Distance is in nautical miles.</summary>
internal sealed record GraphLink(GraphNode To, double Distance, bool GreatCircle, string[] Tags, bool Unreviewed);
