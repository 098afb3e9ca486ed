/*
 * Keeps a server process running: Main calls Initialize, which prints startup messages and calls
 * Restart, which launches the executable, waits for it to exit, logs the exit to the console and a
 * file, and launches it again. If the executable cannot be started, the Win32Exception thrown by
 * Start sends control to Error, which prints a message and never returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

class Restarter
{
    static void Initialize()
    {
        Console.CursorVisible = false;
        Console.Title = "SnowLight V3 Auto-Restarter";
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.Write("[");
        string date = DateTime.Now.ToString();
        Console.Write(date + "] ");
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.WriteLine("Comprobando que exista el emulador...");
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.Write("[");
        string startDate = DateTime.Now.ToString();
        Console.Write(startDate + "] ");
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write("Iniciando SnowLight V3...");
        Console.WriteLine();

        // Control does not come back from here, since Restart either loops or ends in Error.
        Restart();
    }

    static void Error()
    {
        Console.Beep();
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.Write("[");
        string date = DateTime.Now.ToString();
        Console.Write(date + "] ");
        Console.ForegroundColor = ConsoleColor.Red;
        Console.Write("SnowLight V3 no fue encontrado, coloca el Restarter en la carpeta en la que se encuentre el .exe de SnowLight");
        // Spins forever so the process never exits and the error stays on screen.
        while (true)
        {
        }
        
    }

    static void Main()
    {
        Initialize();
    }

    static void Restart()
    {
        try
        {
            // Each restart is one more turn of this loop, so the cycle only ends when an exception
            // reaches the catch below.
            while (true)
            {
                // Disposed at the end of each turn, so process handles do not pile up across
                // restarts.
                using var server = new Process();
                // A relative name; if no such file can be found, Start throws the Win32Exception
                // caught below.
                server.StartInfo.FileName = "snowlight v3.exe";
                server.Start();
                // Blocks until the server exits; any exit code leads to a restart.
                server.WaitForExit();
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.Write("[");
                string date = DateTime.Now.ToString();
                Console.Write(date + "] ");
                Console.ForegroundColor = ConsoleColor.Green;
                Console.Write("SnowLight V3 se ha cerrado, reiniciando...\n");
                StreamWriter log;
                // Both branches end up adding to the file; the first only runs when there is
                // nothing to overwrite yet.
                if (!File.Exists("RestarterLog.ini"))
                {
                    log = new StreamWriter("RestarterLog.ini");
                }
                else
                {
                    log = File.AppendText("RestarterLog.ini");
                }
                string logDate = DateTime.Now.ToString();

                log.WriteLine("[" + logDate + "]SnowLight V3 Cayó o fue cerrado");
                // Closing on every turn writes the entry out at once rather than holding it in a
                // buffer.
                log.Close();
                Console.Beep();
            }
        }
        catch (Win32Exception)
        {
            // Only a failure to start the server ends up here; any other error, such as one while
            // writing the log, is left to show itself.
            Error();
        }

   
    }  
}
