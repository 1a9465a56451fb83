// Stand-in for a catalog game's launcher: the store server compiles it under each catalog
// launcher name. Started, it writes launched.txt beside itself and ends.
class Launcher
{
    static void Main()
    {
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "launched.txt"), System.DateTime.Now.ToString("o"));
    }
}
