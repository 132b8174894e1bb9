// Stand-in for Valheim's Console: runs typed command lines, cheat commands only with cheats on, prints to standard output.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Console : MonoBehaviour
{
    public class ConsoleCommand
    {
        public readonly bool IsCheat;
        readonly Action<string[]> m_action;

        public ConsoleCommand(string command, string description, Action<string[]> action, bool isCheat = false)
        {
            m_action = action;
            IsCheat = isCheat;
            commands[command] = this;
        }

        internal void RunAction(string[] args) => m_action(args);
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public static Console instance;
    public bool m_cheat;

    void Awake() => instance = this;

    /// <summary>
    /// Writes the line to standard output, while Valheim's Console shows it in the in-game console
    /// window.
    /// </summary>
    public void Print(string text) => System.Console.WriteLine(text);

    public void TryRunCommand(string text)
    {
        string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0], out ConsoleCommand command)) Print("Unknown command " + args[0]);
        else if (command.IsCheat && !m_cheat) Print("Cheats are not enabled: " + args[0] + " is a cheat command");
        else command.RunAction(args);
    }
}
