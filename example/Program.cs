using System;

public static class Program
{
    /// <summary>The cross-promotion's jsonURL comes from the first argument, else from PROMO_JSON_URL.</summary>
    public static void Main(string[] args)
    {
        Host.Start(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PROMO_JSON_URL") ?? string.Empty);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Host.Execute(line);
        }
    }
}
