/*
 * Starts the host with command-line flags, then runs each standard-input line as a command until
 * input ends or quit is requested.
 */
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.Start(Array.IndexOf(args, "--cheats") >= 0, Array.IndexOf(args, "--exhibition") >= 0);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            string output;
            try
            {
                output = Host.Run(line);
            }
            catch (Exception e)
            {
                // A failing command is reported and the loop continues.
                output = line + ": " + e.Message;
            }
            if (output.Length > 0) Console.WriteLine(output);
        }
    }
}
