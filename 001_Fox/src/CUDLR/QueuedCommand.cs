/*
 * Holds a CommandAttribute together with an array of string arguments in one value.
 */
namespace CUDLR
{
    internal struct QueuedCommand
    {
		public CommandAttribute command;
        public string[] args;
    }
}
