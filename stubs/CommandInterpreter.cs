// Stand-in for the device maker's library IA.Common.StandardCommunication.Tools, which can't be had here:
// reads a device's PID file, a line per command: its hex id, its name and, for a command whose data
// the device pulls in real time, the word Realtime.
using System;
using System.Collections.Generic;

namespace IA.Common.StandardCommunication.Tools
{
    public class CommandDefinition
    {
        public ushort CommandId;
        public CommandStatus CommandType;
    }

    public class CommandInterpreter
    {
        public List<CommandDefinition> CommandList = new List<CommandDefinition>();

        public CommandInterpreter(string pidText)
        {
            foreach (string line in pidText.Split('\n'))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                CommandDefinition definition = new CommandDefinition();
                definition.CommandId = Convert.ToUInt16(words[0], 16);
                definition.CommandType = words.Length > 2 ? Enum.Parse<CommandStatus>(words[2]) : CommandStatus.NonRealtime;
                CommandList.Add(definition);
            }
        }

        public CommandDefinition GetCommandDefinition(ushort commandId)
        {
            return CommandList.Find(definition => definition.CommandId == commandId);
        }
    }
}
