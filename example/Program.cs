/*
 * Stores each Name=Value argument as a string value under a current-user registry key. It then
 * runs one RalvirioFunctions job on the remaining words: either it builds a query and prints its
 * SQL text, or it converts a log file and prints the result message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using CaldeRia;

//Plays the host application's part: its settings in the registry, then one job of RalvirioFunctions
class Program
{
    static int Main(string[] args)
    {
        List<string> words = new List<string>();
        using (RegistryKey settings = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\PageSetup"))
        {
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                // An argument that starts with '=' has its equals sign at index 0, so it is kept
                // as a word rather than a setting.
                if (equals > 0)
                    settings.SetValue(arg.Substring(0, equals), arg.Substring(equals + 1));
                else
                    words.Add(arg);
            }
        }

        RalvirioFunctions functions = new RalvirioFunctions();
        if (words.Count >= 2 && words[0] == "query")
        {
            string checkDate = words.Count > 2 ? words[2] : "";
            Console.WriteLine(functions.Query_Builder(words[1], checkDate, 0, "") ? functions.mySQL : "No query was built");
        }
        else if (words.Count >= 3 && words[0] == "convert")
        {
            // Both the log's path and its text are passed, and the optional flags are found
            // anywhere among the words.
            Console.WriteLine(functions.ConvertAll(words[2], File.ReadAllText(words[1]), 0, 0, false, false,
                words.Contains("wireless"), words.Contains("merge"), words[1], words.Contains("sql")));
        }
        else
        {
            Console.WriteLine("usage: query <folder> [checkDate] | convert <logfile> <code> [wireless] [merge] [sql]; Name=Value sets a registry setting");
            return 1;
        }
        return 0;
    }
}
