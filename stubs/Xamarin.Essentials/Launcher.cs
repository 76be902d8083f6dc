// Stand-in for the Xamarin.Essentials package (the served build throws from every device call):
// instead of opening a browser, the launcher writes the address to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] {uri}");
            return Task.CompletedTask;
        }
    }
}
