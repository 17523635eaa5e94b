using System;

/// <summary>
/// Does Unity's part for the scripts in src/: builds the objects a scene file would hold, runs the
/// player loop, taps as a player would and prints what is on screen. One job a run.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string job = args.Length > 0 ? args[0] : string.Empty;
        switch (job)
        {
            case "game": return GameJob.Run(args);
            case "groups": return GroupsJob.Run(args);
            case "home": return HomeJob.Run(args);
            case "king": return KingJob.Run(args);
            case "layout": return LayoutJob.Run(args);
            case "okey": return OkeyJob.Run(args);
            case "tavla": return TavlaJob.Run(args);
            case "theme": return ThemeJob.Run(args);
            default:
                Console.WriteLine("usage: dotnet run --project example -- <job>");
                Console.WriteLine("jobs: game, groups, home, king, layout, okey, tavla, theme");
                return 2;
        }
    }
}
