public enum PenaltyType
{
    Minor_Penalty = 0,
    Double_Minor = 1,
    Major_Penalty = 2,
    Misconduct = 3,
    Game_Misconduct = 4,
    Match_Penalty = 5,
    Penalty_Shot = 6
}
