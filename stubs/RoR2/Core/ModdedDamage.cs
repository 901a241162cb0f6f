// Stand-in for the field R2API's DamageAPI adds to the game's BlastAttack: its modded damage types,
// one bit each, which BlastAttack.Fire copies into every DamageInfo it deals.
namespace RoR2
{
    public partial class BlastAttack
    {
        public ulong moddedDamageTypes;
    }
}
