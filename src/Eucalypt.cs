/*
 * Starts the server: builds a settings dictionary from a key=value file, creates the database
 * manager, loads the rank rights, texts and recycler prizes, then accepts players forever with one
 * thread each. The managers' Init calls must come after dbManager is set, because each of them
 * gets its client from it.
 */
namespace Holo
{
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Holo.Virtual.Users;

    // The program's start: reads the settings, opens the database, loads the managers and serves players on the game port.
    public static class Eucalypt
    {
        /// <summary>
        /// Set once by Main before any manager loads; the managers, rooms and users all get their
        /// database clients from it.
        /// </summary>
        public static DatabaseManager dbManager;

        public static void Main(string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            // The path is the first argument, or settings.ini in the working directory; lines
            // without = are skipped, and a later duplicate key overwrites an earlier one.
            foreach (string line in File.ReadAllLines(args.Length > 0 ? args[0] : "settings.ini"))
            {
                // Splits at the first = only, so a value such as the password may itself contain
                // =.
                string[] pair = line.Split('=', 2);
                if (pair.Length == 2)
                {
                    settings[pair[0].Trim()] = pair[1].Trim();
                }
            }
            // A missing db.* key throws here, before anything is loaded.
            dbManager = new DatabaseManager("Server=" + settings["db.host"] + ";Port=" + settings["db.port"] + ";User ID=" + settings["db.user"] + ";Password=" + settings["db.password"] + ";Database=" + settings["db.name"]);
            Managers.rankManager.Init();
            Managers.stringManager.Init();
            Managers.recyclerManager.Init();
            using (DatabaseClient client = dbManager.GetClient())
            {
                Config.enableWelcomeMessage = client.getString("SELECT sval FROM system_config WHERE skey = 'welcomemessage_enable'") == "1";
            }
            TcpListener listener = new TcpListener(IPAddress.Any, int.Parse(settings["game.port"]));
            listener.Start();
            Out.WriteLine("Listening for players on port " + settings["game.port"]);
            // Each connection gets the next number, starting at 1. AcceptSocket blocks until a
            // player connects, so the loop has no end of its own, and the background threads don't
            // keep the process alive.
            for (int ShockwaveID = 1; ; ShockwaveID++)
            {
                virtualUser user = new virtualUser(ShockwaveID, listener.AcceptSocket());
                new Thread(user.run) { IsBackground = true }.Start();
            }
        }
    }

    // The settings read from the database at start.
    public static class Config
    {
        public static bool enableWelcomeMessage;
    }

    // The server's log, on the console.
    public static class Out
    {
        public static void WriteLine(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }
    }
}
