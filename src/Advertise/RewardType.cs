/// <summary>
/// What a rewarded ad gives. AdButton casts the int its button passes (set in the Inspector), so the
/// order of the members is those ints: NONE 0, ADD_GOLD 1, HEAL_UP 2, SKIP_CRAFT 3, ADD_RESOURCES 4,
/// PLAYER_RESPAWN 5.
/// </summary>
public enum RewardType
{
    NONE,
    ADD_GOLD,
    HEAL_UP,
    SKIP_CRAFT,
    ADD_RESOURCES,
    PLAYER_RESPAWN
}
