/*
 * Declares shared enums, small data structs and delegate types for actors, network messages, crew,
 * consoles, economy and dungeons, and holds no logic. Enums without explicit values number their
 * members from 0 in declaration order, so a member's position is its numeric value and inserting
 * or reordering members renumbers every later one.
 */
using System;
using Lidgren.Network;
using CoOpSpRpG.Actors;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
  /// <summary>
  /// Members are 0 to 6 by position, so only appending keeps existing values.
  /// </summary>
  public enum ActorType : uint
  {
    ship,
    shard,
    terrain,
    station,
    environment,
    corrupt,
    ore,
  }
  /// <summary>
  /// Each flag is a distinct power of two so flags can be OR'd together. For example, no_oxygen |
  /// no_heavy is 17, and none is 0, the value when no flag is set.
  /// </summary>
  [Flags]
  public enum ArmorSpawnFlags : uint
  {
    none = 0,
    no_oxygen = 1,
    no_EVA = 2,
    force_heavy = 4,
    force_shields = 8,
    no_heavy = 16,
  }
  /// <summary>
  /// Values are explicit, so reordering members leaves them unchanged. none is 0 and therefore the
  /// default.
  /// </summary>
  public enum BackDropType : byte
  {
    none = 0,
    asteroids = 1,
    nebula = 2,
    sky = 3,
    normal = 4,
    simple_asteroids = 5,
    ice_crystals = 6,
    warm_asteroids = 7,
    blue_dust = 8,
    crimson_fall = 9,
    nebula_asteroids = 10,
    extended_nebula = 11,
  }
  /// <summary>
  /// Stored in a byte, with none at 0 as the default state.
  /// </summary>
  public enum BattleState : byte
  {
    none,
    connecting,
    connected,
    uploading,
    downloading,
    syncing,
    battling,
    disconnecting,
  }
  public enum BeamEffect : ushort
  {
    none,
    graviton,
    lightning,
    volatil,
    leeching,
    distrupting,
    charging,
    shattered,
    volatileLightning,
  }
  public delegate void BeamFired(byte direction, byte index, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle);
  public enum BeamState : ushort
  {
    none,
    charging,
    firing,
    decaying
  }
  /// <summary>
  /// Copying this struct copies the Texture2D and collisionData references, so all copies share the
  /// same texture and the same array.
  /// </summary>
  public struct BulletTemplate
  {
    public UInt16 width, height;
    public float lifeSpan, speed;
    public uint kineticEnergy;
    public Vector2 origin;
    public Microsoft.Xna.Framework.Graphics.Texture2D art;
    public byte[] collisionData;
    public int hitSound, hitInSound;
    public WeaponEffectType effect;
    public bool kinetic;
  }
  public delegate void ChangingShip(Ship ship);
  public delegate void CharEnteredHandler(object sender, CharacterEventArgs e);
  public struct ChatMessage
  {
    public MessageTarget type;
    public ushort source, target;
    public string text;
  }
  public enum ChatMessageType : byte
  {
    introduction,
    logged_out,
    left_local,
    joined_local,
  }
  public struct ClientDirectoryEntry
  {
    public ushort chatID;
    public string name;
  }
  /// <summary>
  /// Backed by a byte, this enum can hold at most 256 values. new_ship is 0, and appending keeps
  /// existing numbers while inserting renumbers everything after the new member.
  /// </summary>
  public enum ClientMessageType : byte
  {
    new_ship,
    remove_ship,
    ship_position,
    start_asset,
    continue_asset,
    assign_ship,
    session_grid,
    sprite_update,
    turret_shot,
    break_update,
    client_mode,
    crew_spots,
    interior_activation,
    ship_stats,
    turret_energy,
    open_cargo,
    item_activation,
    held_item,
    tile_update,
    dock_spots,
    explosion,
    missile_spots,
    missile_launch,
    missile_end,
    monster_types,
    monster_positions,
    dock_performed,
    anim_state,
    set_faction,
    approve_spawn,
    spawn_results,
    asset_hash,
    change_turrets,
    cargo_pods,
    system_activation,
    rewards,
    crew_ejected,
    cargo_ejected,
    name_info,
    map_annotation,
    fire_started,
    ship_unlock,
    player_alert,
    beam_data,
    beam_energy,
    beam_hit,
    hull_query,
    status_effects,
    target_locked,
    progress_info,
    open_shop,
    bullet_hit,
    reload_guns,
    held_aura,
    warp_gate,
    chat_message,
    chatroom_data,
    tile_update_2,
    air_update,
    avatar_data,
    inventory_data,
    play_sound,
    combat_text,
    request_restock,
    ship_value_update,
    party_invite,
    party_data,
    sensors_data,
    transceiver_info,
    travel_drive,
    missile_update,
    server_shipmove,
    station_capture,
    spawn_bullet,
    price_requested,
    station_interaction,
    gui_data,
    module_animations,
    state_toggle,
    dialogue_popup,
    visibility_states,
    name_request,
    crew_interior,
    agent_turned,
    agent_spawning,
    agent_struck,
    shot_spawned,
    bullet_created,
    cargo_request,
    inventory_transfer,
    credits_used,
    set_price,
    cost_query,
    request_art,
    start_spawn,
    request_spawn,
    warp_request,
    enter_cosm,
    crew_spell,
    dialogue_select,
    monster_count_query,
  }
  public enum ClientMode : byte
  {
    observer,
    interior,
    navigation,
    gunner,
    eva,
    spawn,
    logistics,
    inventory,
    tavern,
  }
  public enum CloudType : int
  {
    environment,
    plasma,
  }
  public enum ConduitTier : byte
  {
    T1,
    T3
  }
  /// <summary>
  /// none is 0, the single directions are 1 to 4, the two- and three-way combinations follow, and
  /// try_all is 15. These are plain values, not bit flags, so updown (5) is not up | down.
  /// </summary>
  public enum ConnectDirection : byte
  {
    none,
    up,
    down,
    left,
    right,
    updown,
    leftright,
    upleft,
    upright,
    downleft,
    downright,
    updownleft,
    updownright,
    leftrightup,
    leftrightdown,
    try_all,
  }
  public enum ConsoleCombatPlan : uint
  {
    none,
    reposition,
    charging,
    gain_distance,
    avoid_terrain,
    orbit,
    follow_at_range,
    keep_away,
    use_sinidal,
    retreat,
    use_ram_teleport,
    use_heat_vent,
    use_torpedoes,
    use_distantAoE,
    stationary_mining,
  }
  public enum ConsoleGoalType : uint
  {
    none,
    kill_enemies,
    kill_target,
    reach_destination,
    patrol,
    kill_enemies_patrol,
    escort,
    kill_enemies_escort,
    warp_jump,
    dock_with_target,
    phase_to,
    wander,
    mine_deposit,
    kill_enemies_mining,
  }
  public enum ConsoleState : uint
  {
    idle,
    traveling,
    attacking,
    running,
    defending,
    patrolling,
    escorting,
    warping,
    docked,
    approach_for_dock,
    align_for_dock,
    hunting,
    mining,
  }
  public enum ConsoleType : byte
  {
    navigation,
    gunnery,
    science,
    engineer,
  }
  public enum ConsumableType : byte
  {
    patch,
    extinguish,
    incendium,
    SMALL_AMMO,
  }
  public enum ConversationState : byte
  {
    waiting,
    started,
    cancelled,
    completed,
  }
  /// <summary>
  /// none is 4, not 0, so a default or zeroed ConversationType reads as join_session.
  /// </summary>
  public enum ConversationType : byte
  {
    join_session,
    sync_session,
    sync_ship,
    sync_cosm,
    none,
    simple_sign_in,
    server_profile_download,
  }
  public enum CosmDataType : byte
  {
    crew_update,
    subscription_request,
    subscription_response,
    crew_died,
    all_crew_update,
    right_click,
    left_click,
    console_activation,
    console_free,
    console_acknowledged,
    decompress,
    pix_mod,
    power_levels,
    energy_used,
    rotations_elapsed,
    break_update,
    explosion,
    breath_taken,
    air_generated,
    crew_left,
    ammo_update,
  }
  public delegate void CosmInit(MicroCosm cosm);
  public enum CraftingMaterialType : uint
  {
    none
  }
  public delegate void CrewDied(Crew c);
  public enum CrewInteriorAlert : byte
  {
    fire,
    intruders,
    decompression,
    cargo_lost,
  }
  public delegate void CrewItemUse(Crew source, MicroCosm cosm, Vector2 target, byte[] payload);
  public enum CrewState : byte
  {
    idle,
    moving,
    repairing,
    extinguishing,
    operating,
    looking_for_air,
    dead,
    farming,
    punching,
    attacking,
  }
  /// <summary>
  /// health is a byte, so it ranges from 0 to 255.
  /// </summary>
  public struct CrewSync
  {
    public byte health;
    public float posX, posY, rotation;
  }
  /// <summary>
  /// MAX is 10, and stem through mitraxit_bulk follow it with values 11 to 21.
  /// </summary>
  public enum CrystalType : uint
  {
    iron_bulk,
    collector,
    growth,
    flower,
    lense,
    iron_facet,
    battery,
    root,
    resonator,
    branch,
    MAX,
    stem,
    shell,
    active_root,
    gold_facet,
    gold_bulk,
    titanium_facet,
    titanium_bulk,
    rhodium_facet,
    rhodium_bulk,
    mitraxit_facet,
    mitraxit_bulk,
  }
  public enum CurrencyType : int
  {
    credits,
    dungeon_scrap,
  }
  /// <summary>
  /// none is 0, the default action.
  /// </summary>
  public enum DBActionRequested : int
  {
    none,
    first_load,
    final_save,
    finalized_awaiting_delete,
    loot_lookup,
    write_loot,
    capacity_lookup,
    write_credits,
    write_capacity,
    write_character,
    first_spawn,
    secure_storage_open,
    secure_storage_close,
    planet_trade_lookup,
    pos_trade_lookup,
    planet_trade_exhaust,
    pos_trade_exhaust,
  }
  public enum DamageImpactedMaterialType : byte
  {
    hull,
    armor1,
    armor2,
    shield,
  }
  public enum DataRelation : uint
  {
    none,
    equals,
    not_equals,
    greater_than,
    less_than,
    within_1_of,
  }
  /// <summary>
  /// all_zeros is 0, the value a default DataType takes.
  /// </summary>
  public enum DataType : byte
  {
    all_zeros,
    request_id,
    id_assignment,
    introduction,
    introduction_receipt,
    sync_complete,
    ship_update,
    player_status,
    pix_mod,
    fire_shot,
    change_origin,
    spawn_ai,
    verification_request,
    verification,
    ship_fire_started,
    ship_fire_extinguished,
    ship_shardification,
    shard,
    request_cosm,
    consoles_sync,
    take_console,
    clear_anims,
    explosion,
    dock_mode,
    faction_change,
    ownership_claim,
    dock_requested,
    dock_performed,
    missile_update,
    missile_fired,
    grid_location,
    budget_gained,
    loot_gained,
  }
  public delegate bool DialogueConditions();
  public delegate string DialogueTextMaker();
  /// <summary>
  /// Values 0 to 7 run through the eight neighbours row by row, top to bottom and left to right,
  /// skipping the centre, and none is 8.
  /// </summary>
  public enum Direction : byte
  {
    upleft, up, upright,
    left, right,
    downleft, down, downright,
    none
  }
  /// <summary>
  /// Same as Direction, but no diagonals, so as to define edges of a tile
  /// </summary>
  [Flags]
  public enum DirectionFlags : byte
  {
    /// <summary>
    /// Each edge is its own bit, so edges combine: up | down is 9 and all four edges together are
    /// 15.
    /// </summary>
    none = 0,
    up = 1,
    left = 2,
    right = 4,
    down = 8
  }
  public delegate void DockStatusChanged(bool docked, Ship parent, Ship child);
  public enum DungeonBiome : int
  {
    orange,
    red,
  }
  public enum DungeonEventType : uint
  {
    none,
    phase1_monster_station,
    phase_3_start_discovery,
    static_prespawn,
    pirate_keep,
  }
  public enum DungeonLootGoalType : byte
  {
    core_node,
    hull,
  }
}
