// Stand-in for RoR2's teams (TeamIndex, TeamComponent, TeamMask).
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public partial class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            TeamComponent team = gameObject.GetComponent<TeamComponent>();
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public struct TeamMask
    {
        public byte a;

        public static TeamMask all => new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;

        public void AddTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a |= (byte)(1 << (int)teamIndex);
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex);
        }

        // Every team but the given one and the neutral team.
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            mask.RemoveTeam(TeamIndex.Neutral);
            return mask;
        }
    }
}
