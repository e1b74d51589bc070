using System.Collections.Generic;

namespace MELSAVEL.Shared
{
    /// <summary>The result sets of one command over several tables.</summary>
    public class DatabaseModel
    {
        public List<Game.Model> Games { get; set; }
        public List<League.Model> Leagues { get; set; }
        public List<Goal.Model> Goals { get; set; }
        public List<Shootout.Model> Shootouts { get; set; }
    }
}
