/*
 * Kinds of game and permission, each numbered explicitly from 0.
 */
namespace MELSAVEL.Util
{
    public enum GameType
    {
        Regular_Season = 0,
        Playoff = 1,
        Exhibition = 2,
        Tournament = 3
    }

    public enum PermissionType
    {
        Admin = 0,
        League_Manager = 1,
        Organization_Manager = 2,
        Team_Manager = 3
    }
}
