/*
 * Enumerates two user modes with implicit values 0 and 1.
 */
using System;

namespace Obvilix.Console.MMC
{
    public enum CreateOrEditConfiguration
    {
        CreateUser,
        EditUser
    }
}
