using System;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// A product whose installer waits in the server's auto-install folder, named by the
    /// installer's file name.
    /// </summary>
    public class UpdateManagerProduct
    {
        public UpdateManagerProduct(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
