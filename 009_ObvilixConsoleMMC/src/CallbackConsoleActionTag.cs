/*
 * Wraps a parameterless delegate in a console action tag, so that running the tag just invokes the
 * delegate. The tag is built from either an ActionInfo or a string; when no flags are given they
 * default to LoadinAction or String.
 */
using System;

using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    class CallbackConsoleActionTag : CoreConsoleActionTag
    {
        Action Callback { get; set; }
       
        public CallbackConsoleActionTag(ActionInfo actionInfo, Action action) : base(actionInfo, EActionFlags.LoadinAction)
        {
            this.Callback = action;
        }

         public CallbackConsoleActionTag(ActionInfo actionInfo, EActionFlags flags, Action action)
            : base(actionInfo, flags)
        {
            this.Callback = action;
        }


        public CallbackConsoleActionTag(string actionTag, Action action)
            : base(actionTag, EActionFlags.String)
        {
            this.Callback = action;
        }

        public CallbackConsoleActionTag(string actionTag, EActionFlags flags, Action action)
            : base(actionTag, flags)
        {
            this.Callback = action;
        }

        public void Execute()
        {
            // If the tag was built with a null action, this throws NullReferenceException.
            Callback();
        }
    }
}
