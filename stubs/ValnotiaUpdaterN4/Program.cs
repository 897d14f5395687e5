// STAND-IN: the maker's updater program (ValnotiaUpdaterN4.exe), which VALNOTIA's csUpdater starts
// from its own folder when the activation service names another version. Not the maker's
// program: it downloads and installs nothing, it only says what the updater would do.
using System;

namespace ValnotiaUpdaterN4
{
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine("ValnotiaUpdaterN4 (yerine geçen): üreticinin güncelleyicisi güncel VALNOTIA sürümünü bu klasöre kurardı.");
            return 0;
        }
    }
}
