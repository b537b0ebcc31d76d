/*
 * Declares an empty internal class that holds no members or behavior.
 */
using System;

namespace Obvilix.Console.SDK
{
    class CoreAgenConstants
    {
    }
}
