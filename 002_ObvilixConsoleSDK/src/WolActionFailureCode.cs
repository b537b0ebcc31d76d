namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Returns values corresponding to the result of a WOL action. If failures is available, 
    /// that will be passed as an out parameter corresponding to each wol failure with the particular reason.     
    /// </summary>
    public enum WolActionFailureCode
    {
        /// <summary>
        /// Invalid action , check error code 
        /// </summary>
        not_valid,
        
        /// <summary>
        /// Command on agent  failed
        /// </summary>
        failed,
        
        /// <summary>
        /// WOL has been called and completed its operation.
        /// </summary>
 	    no_failure,
    }
    
    /// <summary>
    /// Returns values corresponding to the result of a WOL count.
    /// </summary>
    public enum WolSendSuccess
    {
        /// <summary>
        /// Invalid action
        /// </summary>        
        invalid = -1,
                
        /// <summary>
        /// Command failed on all computers
        /// </summary>
        AllFailed = 0,
        
        /// <summary>
        /// Command succeeded on some computers
        /// </summary>        
        SomeSucceeded = 1 ,

        /// <summary>
        /// Command succeeded on all computers
        /// </summary>        
        AllSucceeded = 2
    }
}
