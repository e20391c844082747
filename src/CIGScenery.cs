using LanvoRix;

/// <summary>
/// The island's own scenery (trees, rocks): it stands from the start and shows no labels.
/// </summary>
public class CIGScenery : Scenery
{
}
