using System;
using System.Text;
using Cylatra.Chinese;

namespace Cylatra.Chinese.Example
{
    /// <summary>
    /// Example.exe TEXT [DIRECTION] [PROVIDER]: translates TEXT with the provider given, or with
    /// the one that Configuration/Translate.xml beside it names.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            string direction = args.Length > 1 ? args[1] : "";
            Console.WriteLine(args.Length > 2 ? Translate.AutoTranslate(args[0], direction, args[2]) : Translate.AutoTranslate(args[0], direction));
        }
    }
}
