/// <summary>
/// A decoration: a building the speed-up popup does not take.
/// </summary>
public class CIGDecoration : CIGBuilding
{
}
