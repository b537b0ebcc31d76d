using System.Runtime.CompilerServices;

// The Core Server host (CoreServer.exe) hosts the internal UpdateManagerServer.
[assembly: InternalsVisibleTo("CoreServer")]
