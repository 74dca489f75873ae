using System.Collections.Generic;
using PrisaDex.MLInfrastructure.Exceptions;

namespace PrisaDex.Zenneria.Commands
{
	/// <summary>
	/// A dictionary of <see cref="Ls346ScpiCommand"/> that are associated with an <see cref="Ls346OutputChannel"/>.
	/// </summary>
	public class OutputCommandDictionary : Dictionary<Ls346OutputChannel, List<Ls346ScpiCommand>>
	{
		/// <summary>
		/// This method returns the first item of a specific <see cref="Ls346ScpiCommand"/> command type in the 
		///		<see cref="Ls346OutputChannel"/> entry in the dictionary.
		/// </summary>
		/// <typeparam name="T">The type of <see cref="Ls346ScpiCommand"/> item to retrieve.</typeparam>
		/// <param name="outputChannel">The <see cref="Ls346OutputChannel"/> to retrieve.</param>
		/// <returns>The first item of type <see cref="{T}"/>.</returns>
		/// <exception cref="OperationFailedException">
		///		This exception is thrown if the item is not found within the dictionary.
		/// </exception>
		public T GetCommand<T>(Ls346OutputChannel outputChannel) where T : Ls346ScpiCommand
		{
			// An output with no entry gives null, but an output whose list holds no T throws.
			// Callers must cope with both results.
			if (!TryGetValue(outputChannel, out var value))
			{
				return null;
			}

			// The first command in list order that is a T, or derives from one, is returned.
			var requestedCommand = value.Find(command => command is T) as T;

			if (requestedCommand == null)
			{
				throw new OperationFailedException("Unable to find command in output command dictionary.");
			}

			return requestedCommand;
		}
	}
}
