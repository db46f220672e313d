/*
 * Event data carrying a ReaderProfile, set by the constructor and read-only to other code.
 */
using System;

namespace Quasavel.CodeReader.Core
{
	public class ReaderProfileChangedEventArgs : EventArgs
	{
		public ReaderProfileChangedEventArgs(ReaderProfile readerProfile)
		{
			Profile = readerProfile;
		}

		public ReaderProfile Profile { get; private set; }
	}
}
