/// <summary>
/// Standings tiebreaker criteria: goals against, goals for, goal differential and PIM.
/// </summary>
public enum Tiebreakers
{
    Goals_Against = 0,
    Goals_For = 1,
    Goal_Differential = 2,
    PIM = 3
}
