/*
 * Lists the animation states a character can be shown in.
 */
namespace JalmeTro
{
    public enum CharacterAnimation
    {
        Standing,
        Walking,
        ChargingJump,
        Jumping,
        LyingOnFloor,
        Drilling,
        Hovering
    }
}
