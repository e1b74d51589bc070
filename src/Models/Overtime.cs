/// <summary>
/// Overtime formats: three- or five-player shootouts, or 5v5, 4v4, 3v3 play.
/// </summary>
public enum Overtime
{
    Shootout_3_Man = 0,
    Shootout_5_man = 1,
    Overtime_5_v_5 = 2,
    Overtime_4_v_4 = 3,
    Overtime_3_v_3 = 4
}
