// Stand-in for RoR2BepInExPack's GameAssetPathsBetter: the game's Addressables keys src/ names, and one
// idrs<Name>_asset key for each vanilla item display rule set the display tables name.
namespace RoR2BepInExPack.GameAssetPathsBetter
{
    public static class RoR2_Base_Bandit2
    {
        public const string idrsBandit2_asset = "RoR2/Base/Bandit2/idrsBandit2.asset";
    }
    public static class RoR2_Base_Beetle
    {
        public const string idrsBeetle_asset = "RoR2/Base/Beetle/idrsBeetle.asset";
        public const string idrsBeetleGuard_asset = "RoR2/Base/Beetle/idrsBeetleGuard.asset";
        public const string idrsBeetleQueen_asset = "RoR2/Base/Beetle/idrsBeetleQueen.asset";
    }
    public static class RoR2_Base_Bell
    {
        public const string idrsBell_asset = "RoR2/Base/Bell/idrsBell.asset";
    }
    public static class RoR2_Base_Bison
    {
        public const string idrsBison_asset = "RoR2/Base/Bison/idrsBison.asset";
    }
    public static class RoR2_Base_Bomb
    {
        public const string SpiteBomb_prefab = "RoR2/Base/Bomb/SpiteBomb.prefab";
    }
    public static class RoR2_Base_Captain
    {
        public const string matCaptainTazerCore_mat = "RoR2/Base/Captain/matCaptainTazerCore.mat";
        public const string idrsCaptain_asset = "RoR2/Base/Captain/idrsCaptain.asset";
    }
    public static class RoR2_Base_ClayBoss
    {
        public const string idrsClayboss_asset = "RoR2/Base/ClayBoss/idrsClayboss.asset";
    }
    public static class RoR2_Base_ClayBruiser
    {
        public const string idrsClayBruiser_asset = "RoR2/Base/ClayBruiser/idrsClayBruiser.asset";
    }
    public static class RoR2_Base_Commando
    {
        public const string CommandoGrenadeProjectile_prefab = "RoR2/Base/Commando/CommandoGrenadeProjectile.prefab";
        public const string idrsCommando_asset = "RoR2/Base/Commando/idrsCommando.asset";
    }
    public static class RoR2_Base_Common
    {
        public const string MissileProjectile_prefab = "RoR2/Base/Common/MissileProjectile.prefab";
    }
    public static class RoR2_Base_Common_VFX
    {
        public const string matInverseDistortion_mat = "RoR2/Base/Common/VFX/matInverseDistortion.mat";
        public const string matJellyfishLightningLarge_mat = "RoR2/Base/Common/VFX/matJellyfishLightningLarge.mat";
        public const string matOpaqueDust_mat = "RoR2/Base/Common/VFX/matOpaqueDust.mat";
        public const string OmniExplosionVFXQuick_prefab = "RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab";
    }
    public static class RoR2_Base_Croco
    {
        public const string bdCrocoRegen_asset = "RoR2/Base/Croco/bdCrocoRegen.asset";
        public const string idrsCroco_asset = "RoR2/Base/Croco/idrsCroco.asset";
    }
    public static class RoR2_Base_Engi
    {
        public const string idrsEngi_asset = "RoR2/Base/Engi/idrsEngi.asset";
        public const string idrsEngiTurret_asset = "RoR2/Base/Engi/idrsEngiTurret.asset";
        public const string idrsEngiWalkerTurret_asset = "RoR2/Base/Engi/idrsEngiWalkerTurret.asset";
    }
    public static class RoR2_Base_Golem
    {
        public const string idrsGolem_asset = "RoR2/Base/Golem/idrsGolem.asset";
    }
    public static class RoR2_Base_Grandparent
    {
        public const string GrandParentBody_prefab = "RoR2/Base/Grandparent/GrandParentBody.prefab";
        public const string idrsGrandparent_asset = "RoR2/Base/Grandparent/idrsGrandparent.asset";
    }
    public static class RoR2_Base_GreaterWisp
    {
        public const string idrsGreaterWisp_asset = "RoR2/Base/GreaterWisp/idrsGreaterWisp.asset";
    }
    public static class RoR2_Base_HermitCrab
    {
        public const string idrsHermitCrab_asset = "RoR2/Base/HermitCrab/idrsHermitCrab.asset";
    }
    public static class RoR2_Base_Huntress
    {
        public const string idrsHuntress_asset = "RoR2/Base/Huntress/idrsHuntress.asset";
    }
    public static class RoR2_Base_Imp
    {
        public const string idrsImp_asset = "RoR2/Base/Imp/idrsImp.asset";
    }
    public static class RoR2_Base_ImpBoss
    {
        public const string idrsImpBoss_asset = "RoR2/Base/ImpBoss/idrsImpBoss.asset";
    }
    public static class RoR2_Base_Infusion
    {
        public const string matInfusionGlass_mat = "RoR2/Base/Infusion/matInfusionGlass.mat";
    }
    public static class RoR2_Base_Jellyfish
    {
        public const string idrsJellyfish_asset = "RoR2/Base/Jellyfish/idrsJellyfish.asset";
    }
    public static class RoR2_Base_Lemurian
    {
        public const string idrsLemurian_asset = "RoR2/Base/Lemurian/idrsLemurian.asset";
    }
    public static class RoR2_Base_LemurianBruiser
    {
        public const string idrsLemurianBruiser_asset = "RoR2/Base/LemurianBruiser/idrsLemurianBruiser.asset";
    }
    public static class RoR2_Base_Loader
    {
        public const string idrsLoader_asset = "RoR2/Base/Loader/idrsLoader.asset";
    }
    public static class RoR2_Base_Mage
    {
        public const string idrsMage_asset = "RoR2/Base/Mage/idrsMage.asset";
    }
    public static class RoR2_Base_Merc
    {
        public const string idrsMerc_asset = "RoR2/Base/Merc/idrsMerc.asset";
    }
    public static class RoR2_Base_MiniMushroom
    {
        public const string idrsMiniMushroom_asset = "RoR2/Base/MiniMushroom/idrsMiniMushroom.asset";
    }
    public static class RoR2_Base_Nullifier
    {
        public const string idrsNullifier_asset = "RoR2/Base/Nullifier/idrsNullifier.asset";
    }
    public static class RoR2_Base_Parent
    {
        public const string idrsParent_asset = "RoR2/Base/Parent/idrsParent.asset";
    }
    public static class RoR2_Base_RoboBallBoss
    {
        public const string idrsRoboballBoss_asset = "RoR2/Base/RoboBallBoss/idrsRoboballBoss.asset";
        public const string idrsRoboballMini_asset = "RoR2/Base/RoboBallBoss/idrsRoboballMini.asset";
    }
    public static class RoR2_Base_Scav
    {
        public const string idrsScav_asset = "RoR2/Base/Scav/idrsScav.asset";
    }
    public static class RoR2_Base_Shaders
    {
        public const string HGStandard_shader = "RoR2/Base/Shaders/HGStandard.shader";
        public const string HGCloudRemap_shader = "RoR2/Base/Shaders/HGCloudRemap.shader";
        public const string HGIntersectionCloudRemap_shader = "RoR2/Base/Shaders/HGIntersectionCloudRemap.shader";
    }
    public static class RoR2_Base_Titan
    {
        public const string idrsTitan_asset = "RoR2/Base/Titan/idrsTitan.asset";
    }
    public static class RoR2_Base_Toolbot
    {
        public const string idrsToolbot_asset = "RoR2/Base/Toolbot/idrsToolbot.asset";
    }
    public static class RoR2_Base_Treebot
    {
        public const string idrsTreebot_asset = "RoR2/Base/Treebot/idrsTreebot.asset";
    }
    public static class RoR2_Base_Vagrant
    {
        public const string idrsVagrant_asset = "RoR2/Base/Vagrant/idrsVagrant.asset";
    }
    public static class RoR2_Base_Vulture
    {
        public const string idrsVulture_asset = "RoR2/Base/Vulture/idrsVulture.asset";
    }
    public static class RoR2_Base_Wisp
    {
        public const string idrsWisp_asset = "RoR2/Base/Wisp/idrsWisp.asset";
    }
    public static class RoR2_Base_crystalworld
    {
        public const string matTimeCrystalSolid_mat = "RoR2/Base/crystalworld/matTimeCrystalSolid.mat";
    }
    public static class RoR2_DLC1_Gup
    {
        public const string matGupBodySimple_mat = "RoR2/DLC1/Gup/matGupBodySimple.mat";
    }
    public static class RoR2_DLC1_Railgunner
    {
        public const string idrsRailGunner_asset = "RoR2/DLC1/Railgunner/idrsRailGunner.asset";
    }
    public static class RoR2_DLC1_VoidSurvivor
    {
        public const string idrsVoidSurvivor_asset = "RoR2/DLC1/VoidSurvivor/idrsVoidSurvivor.asset";
    }
    public static class RoR2_DLC2_Chef
    {
        public const string idrsChef_asset = "RoR2/DLC2/Chef/idrsChef.asset";
    }
    public static class RoR2_Junk_Incubator
    {
        public const string matParentPod_mat = "RoR2/Junk/Incubator/matParentPod.mat";
    }
}
