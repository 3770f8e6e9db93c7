/// <summary>
/// What PrototypingAssets_HealthScript.OntakeDamage_STATIC tells its listeners. Nothing in the game
/// raises or reads it yet, so it carries nothing.
/// </summary>
public class EventInfo_OntakeDamage
{
}
