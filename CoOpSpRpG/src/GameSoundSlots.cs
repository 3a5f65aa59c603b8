namespace CoOpSpRpG
{
    // Names for slots of SCREEN_MANAGER.GameSounds, which SOUND.init fills with one sound bank cue a
    // slot. A name takes the slot of the code it stands beside where that code plays the same sound
    // by number (the shield hits of Ship, the menu click of Settings, the teleport of
    // HadronTeleportSpell); the others take slots after the highest numbered one.

    public enum GAME_SOUND
    {
        BUTTON = 1,
        shieldHitIn = 5,
        shieldHitMA = 6,
        SWEEP = 114,
    }

    public enum SFX
    {
        CANNON_FIRE = 109,
        EXPLOSION_ROCKET = 110,
        LIGHTNING_CUT = 111,
        MEGA_EXPLOSION = 112,
        WARPZONE = 113,
    }

    public enum SoundCue
    {
        short_teleport = 25,
        matter_shock = 115,
        display_navigate = 116,
    }

    public enum GameSoundType
    {
        hit_hurt = 117,
        missile_launch = 118,
    }

    public enum GameSoundSlot
    {
        PlasmaFire_vary1 = 119,
    }

    public static class soundNames
    {
        public const int menu_click = 1;
    }
}
