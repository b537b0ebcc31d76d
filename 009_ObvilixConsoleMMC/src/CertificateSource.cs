/*
 * Enumerates two certificate origins with explicit values 0 and 1.
 */
using System;

namespace Obvilix.Console.MMC
{
    public enum CertificateSource
    {
        CreateNew = 0,
        Import = 1
    }
}
