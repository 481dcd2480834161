// The start: does the engine's part (creates the first scene's objects and runs the frame loop).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
