/// <summary>
/// Season start periods by stored value, with None meaning no start set.
/// </summary>
public enum SeasonStart
{
    None = 0,
    Fall = 1,
    Winter = 2,
    Spring = 3,
    Summer = 4
}
