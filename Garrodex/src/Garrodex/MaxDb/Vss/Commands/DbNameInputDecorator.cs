/*
 * Makes sure a command has a database name before the wrapped handler runs. It fetches the local
 * MaxDB databases, where a lookup failure is tolerated only when database validation is off, and
 * offers the first one as default. It prompts until the name is non-blank, upper-cases it and,
 * with validation on, rejects names not in the list. With validation on the name is checked once
 * more after the loop, which covers a name given on the command line, and an unknown name then
 * throws InvalidDataException.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Garrodex.MaxDb.Vss.Commands
{
    internal class DbNameInputDecorator<TCommand> : ConsoleCommandHandler<TCommand>
        where TCommand : ConsoleCommand
    {
        private readonly IAsyncCommandHandler<TCommand> _handler;
       
        private readonly ILocalDatabaseLocator _dbLocator;

        public DbNameInputDecorator(IAsyncCommandHandler<TCommand> handler, ILocalDatabaseLocator dbLocator)
        {
            _handler = handler;
           
            _dbLocator = dbLocator;
        }

        public override async Task HandleAsync(TCommand command)
        {
            // Stays empty when the lookup fails with validation off, which also makes VerifyDbName
            // accept any name.
            var dbList = new DatabaseInfo[0];

            // if db validation is off db list = empty
            // otherwise db list shall be retrieved. exception shall be thrown on fail
            try
            {
                dbList = (await _dbLocator.GetLocalDatabasesAsync()).ToArray();
            }
            catch (Exception)
            {
                // db validation is off => simply ignore exception
                if (!command.NoDbValidation)
                    throw;
            }

            // With an empty list this gives a default entry whose DbName is null, which selects
            // the plain prompt without a default below.
            DatabaseInfo defaultDb = dbList.FirstOrDefault();

            // read DB name until a non-empty name is entered (validated only if db validation is not off)
            while (string.IsNullOrWhiteSpace(command.DatabaseName))
            {
                if (defaultDb.DbName != null)
                    command.DatabaseName = ConsoleHelper.ReadInputWithDefault(defaultDb.DbName,
                        "Enter database name: ");
                else
                {
                    Console.Write("Enter database name: ");
                    command.DatabaseName = Console.ReadLine();
                }

                // Names are compared in upper case, so "mydb" becomes "MYDB"; the null-conditional
                // covers a null from ReadLine, which keeps the loop asking.
                command.DatabaseName = command.DatabaseName?.ToUpperInvariant();

                // With throws false an unknown name comes back as "", so the loop asks again
                // instead of failing.
                if (!command.NoDbValidation)
                    command.DatabaseName = VerifyDbName(command.DatabaseName, dbList, false);
            }

            // verify DB name at last time (but only if db validation is not off)
            if (!command.NoDbValidation)
                command.DatabaseName = VerifyDbName(command.DatabaseName?.ToUpperInvariant(), dbList, true);

            await _handler.HandleAsync(command).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts the name when the list is empty or holds an exact, case-sensitive match;
        /// otherwise prints the error and a table of local databases, then throws or returns ""
        /// depending on throws.
        /// </summary>
        private string VerifyDbName(string name, DatabaseInfo[] dbList, bool throws)
        {
            // An empty list accepts any name, so a lookup that found no databases turns validation
            // off here.
            if (dbList.Length == 0 || dbList.FirstOrDefault(x => x.DbName == name).DbName != null)
                return name;


            var org = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Invalid database name '" + name + "'");
            }
            finally
            {
                Console.ForegroundColor = org;
            }

            Console.WriteLine("\nlocal MaxDb databases:");
            Console.WriteLine("\tName\tDB-Root                                          Version");
            Console.WriteLine("\t----------------------------------------------------------------");
            foreach (var dbInfo in dbList)
            {
                Console.WriteLine($"\t{dbInfo.DbName}\t{dbInfo.DbRoot}\t\t{dbInfo.Version}");
            }

            Console.WriteLine();

            // True only for the final check after the prompt loop.
            if (throws)
                throw new InvalidDataException("Invalid database name '" + name + "'");

            return "";
        }
    }
}
