/*
 * Maps command names to the given command types and creates instances through the supplied
 * resolver function. A type's command name is its type name minus a trailing "Command", and the
 * suffix check ignores case. Create compares names with EqualsIgnoringCase, returns null when no
 * type matches and throws when several do, while CreateAll builds one instance for every type.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Mtc.Commands
{
    public class CommandFactory
    {
        private const string CommandSuffix = "Command";
        private readonly Type[] _commandTypes;
        private readonly Func<Type, object> _resolveCommand;

        public CommandFactory(Type[] commandTypes, Func<Type, object> resolveCommand)
        {
            _commandTypes = commandTypes;
            _resolveCommand = resolveCommand;
        }

        public ICommand[] CreateAll()
        {
            return _commandTypes
                .Select(t => (ICommand)_resolveCommand(t))
                .ToArray();
        }

        public ICommand Create(string name)
        {
            var targetTypes = FindCommandTypes(name);

            if (targetTypes.Length == 0)
                return null;

            // For example, A.HelpCommand and B.HelpCommand both map to "Help" and end up here.
            if (targetTypes.Length > 1)
                throw new ArgumentException(string.Format("Multiple commands with name '{0}' found: {1}", name, string.Join(", ", targetTypes.Select(t => t.FullName))));

            return (ICommand)_resolveCommand(targetTypes[0]);
        }

        public string GetCommandName(Type commandType)
        {
            if (!commandType.Name.EndsWith(CommandSuffix, StringComparison.OrdinalIgnoreCase))
                return "";

            // For HelpCommand this passes 11 - 7 = 4 to Left.
            return commandType.Name.Left(commandType.Name.Length - CommandSuffix.Length);
        }

        private Type[] FindCommandTypes(string name)
        {
            return _commandTypes.Where(t => GetCommandName(t).EqualsIgnoringCase(name)).ToArray();
        }
    }
}
