using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The form in which the product-updates web service answers the home page's request.
    /// </summary>
    public enum EUpdatesResponseType
    {
        XML,
        HTML
    }
}
