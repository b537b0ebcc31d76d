using System.Runtime.CompilerServices;

// The Core Server host (CoreServer.exe) hosts the internal UpdateManagerServer.
[assembly: InternalsVisibleTo("CoreServer")]

// The console's tests reach its nodes and dialogs (internal classes) as the console joins them.
[assembly: InternalsVisibleTo("Obvilix.Tests")]
