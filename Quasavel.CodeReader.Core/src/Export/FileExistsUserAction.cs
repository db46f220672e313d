/*
 * Pairs a file path with a FileExistsAction; the Action setter throws ArgumentException for
 * UserIntervention, so only a concrete action can be assigned through it.
 */
using System;

namespace Quasavel.CodeReader.Core.Export
{
    public struct FileExistsUserAction
    {
        private FileExistsAction _action;

        public FileExistsAction Action
        {
            get { return _action; }
            set
            {
                if (value == FileExistsAction.UserIntervention)
                {
                    throw new ArgumentException("The action FileExistsAction.UserIntervention is not valid in this context.");
                }
                _action = value;
            }
        }

        public string FilePath { get; set; }
    }
}
