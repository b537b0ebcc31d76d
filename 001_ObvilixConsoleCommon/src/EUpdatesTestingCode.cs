using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Which release channel of the product-updates web service the home page asks: the live one,
    /// or the test or development one.
    /// </summary>
    public enum EUpdatesTestingCode
    {
        live,
        test,
        devt
    }
}
