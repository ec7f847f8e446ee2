using System;

namespace Core.LibV2;

public class LogService
{
    public void Error(string message, Exception ex, string source)
    {
        // A null exception prints an empty message part instead of throwing.
        Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} ERROR [{1}] {2} {3}", DateTime.Now, source, message, ex?.Message);
    }
}
