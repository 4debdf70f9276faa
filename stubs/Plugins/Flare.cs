// Stand-in for the game engine's lens-flare asset (UnityEngine.Flare), listed with the flare plug-ins: plain, nothing is drawn.
namespace UnityEngine
{
    public class Flare : Object
    {
    }
}
