/*
 * Penalty kinds by stored number, from minor through match and penalty shot.
 */
namespace MELSAVEL.Util
{
public enum PenaltyType
{
    Minor = 0,
    Double_Minor = 1,
    Major = 2,
    Misconduct = 3,
    Game_Misconduct = 4,
    Match = 5,
    Penalty_Shot = 6
}
}
