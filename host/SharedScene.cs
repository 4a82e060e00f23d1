// Part of the host, the stand-in for the Unity player and its scenes: placeholder until its builder is written.
internal static class SharedScene
{
    internal static void Register() { }
}
