/*
 * Music states: two town tracks with crossfades between them, plus transitions to and from
 * outside.
 */
namespace CuteRPGPack
{
    public enum MusicState
    {
        TownA,
        CrossfadeAtoB,
        TownB,
        CrossfadeBtoA,
        TransitionToOutside,
        Outside,
        TransitionToTown
    }
}
