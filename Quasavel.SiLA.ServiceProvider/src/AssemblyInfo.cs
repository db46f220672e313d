using System.Runtime.CompilerServices;

// The tests build state machine contexts and commands directly.
[assembly: InternalsVisibleTo("Quasavel.Tests")]
