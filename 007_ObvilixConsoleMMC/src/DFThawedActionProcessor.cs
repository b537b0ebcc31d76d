/*
 * Runs a thaw-then-reboot action against one workstation as a worker-thread procedure and reports
 * the outcome through the action info's Done callback. Before contacting the machine it reads the
 * workstation's stored status from the datastore and refuses the action when seed, expired or
 * maintenance state is recorded. Otherwise it encrypts the customization code, calls the remote
 * GetDFTime method with it, and passes the returned time stamp to the remote RebootThawed method.
 * The result starts as a generic failure and each step that yields a more specific outcome
 * overwrites it, so a path that stops early reports the last result set.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Tasks.Workstation.Execution;
using Obvilix.Console.SDK.Datastore;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// DFThawedActionProcessor derives ActionProcessor base class
    /// </summary>
    internal class DFThawedActionProcessor : ActionProcessor
    {
        /// <summary>
        /// DFThawedActionProcessor Constructor
        /// </summary>
        /// <param name="actionId">ActionId</param>
        /// <param name="wmiHelper">WmiHelper</param>
        /// <param name="i_coreServer">CoreServer</param> 
        public DFThawedActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(wmiHelper)
        {
            // Returned unchanged by the ActionId property; the base constructor receives the
            // network communication helper.
            m_thisActionId = actionId;
            // Used here only to create the datastore access helpers that the three status checks
            // query.
            m_OwnerServer = i_coreServer; 
        }
        #region Public Methods
        /// <summary>
        /// Process the Action(In this case Thaw)
        /// </summary>
        /// <param name="actionThreadProcInfoObj">actionThreadProcInfoObj</param>
        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            // The thread argument must be an ActionThreadProcInfo; for any other object this cast
            // throws InvalidCastException before Done is reached.
            ActionThreadProcInfo actionInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            // Default outcome: a path that exits without a more specific result reports this
            // generic failure, for example when the action id does not match or GetDFTime returns
            // an empty time.
            TaskActionResult result = new DFLoadinActionResult(DFLoadinActionFailureCode.failed);
            CommunicationResult retVal = null;
            
            FrozenActionParams thisParams = (FrozenActionParams)actionInfo.TaskActionParams;
            // The && chain short-circuits in a fixed order: seed mode, then expiry, then
            // maintenance, then the action id. Each status check overwrites result only when it
            // returns true, so the first matching state decides the reported message and the later
            // checks never run.
            if ((!WorkstationIsInSeedMode(actionInfo.WorkstationId, ref result )) && (!IsWorkstationExpired(actionInfo.WorkstationId,ref result )) && (!WorkstationIsInMaintenaceMode(actionInfo.WorkstationId,ref result ))
                && (thisParams.ActionId.Equals(DFLoadInConstants.RebootThawedActionId))
                &&  thisParams != null)
            {
                string encryptedCustCode = null;
                try
                {
                    System.Text.Encoding oEncoding = null;
                    oEncoding = new System.Text.ASCIIEncoding();
                    // initialize with 0s
                    byte[] bOutput = new byte[500];
                    // Encrypts the customization code, passing it as both inputs, into the
                    // 500-byte buffer, and returns the number of bytes written.
                    int bOutputLen = DFLoadInConstants.ShlEncrypt(thisParams.strCustomizationCode, thisParams.strCustomizationCode, bOutput);
                    // Only the first bOutputLen bytes are decoded as ASCII. A length of 0 gives an
                    // empty string, and a negative length makes GetString throw, which leaves
                    // encryptedCustCode null.
                    encryptedCustCode = oEncoding.GetString(bOutput, 0, bOutputLen);
                    
                }
                catch (Exception e)
                {
                    // A failure during encryption is only traced; the null code then falls through
                    // to the InvalidCustomizationCode result below.
                    m_tracer.Trace("Execption Caught: " + e.Message + " Looks like DFShl.dll is deleted.");
                }
                if (string.IsNullOrEmpty(encryptedCustCode))
                {
                    // Empty or missing encryption output skips both remote calls.
                    result = new DFLoadinActionResult(DFLoadinActionFailureCode.InvalidCustomizationCode);
                }
                else
                {
                    bool successfulFirstExec = false;
                    // execute the GetDFTime method
                    object[] GetDFTimeOutParams;
                    // Remote inputs are passed as a flat name, type, value triple.
                    object[] GetDFTimeInParams = new object[3] { "CustCode", "string", encryptedCustCode };
                    retVal = NetComm.InvokeRemoteMethod(actionInfo.WorkstationId, actionInfo.ConnectionInfo, "root\\Obvilix|DeepFreeze|", "GetDFTime", GetDFTimeInParams, out GetDFTimeOutParams);
                    // On a transport failure the communication result becomes the outcome, and
                    // successfulFirstExec stays false, so RebootThawed is never attempted.
                    if (retVal.Failed)
                    {
                        result = TaskActionResult.CreateTaskCommunicationResult(retVal);
                    }
                    else
                    {
                        try
                        {
                            // The remote method reports its own status in the ResultCode output.
                            // Only no_failure lets the second call proceed; any other code is
                            // mapped to a result.
                            int ret = (int)NetComm.RetrieveParamValue(GetDFTimeOutParams, "ResultCode");
                            if (ret != (int)DFLoadinActionFailureCode.no_failure)
                            {
                                GetActionResultFromResultCode(ret, ref result);
                            }
                            else
                            {
                                successfulFirstExec = true;
                            }
                        }
                        catch (Exception e)
                        {
                            // If ResultCode is missing or not an int, result is still the generic
                            // failure set at the start, and the reboot is skipped.
                            m_tracer.Trace("Execption Caught: " + e.Message + ": RetrieveParamValue raised an exception, Ignoring the exc as we have already initialized result.");
                        }
                    }
                    // iff the previous is successful
                    // call the rebootthawed with the retrieved time
                    if (successfulFirstExec)
                    {
                        // retrieve the time               
                        string strTimeStamp = (string)NetComm.RetrieveParamValue(GetDFTimeOutParams, "DFTime");
                        // DFTime is the time stamp returned by GetDFTime. If it is empty, no
                        // reboot is requested and result remains the generic failure.
                        if (!string.IsNullOrEmpty(strTimeStamp))
                        {
                            object[] out_params;
                            object[] inparams = new object[3] { "DFTime", "string", strTimeStamp };
                            // Uses the same namespace and triple format as GetDFTime, but now
                            // sends the retrieved time instead of the customization code.
                            retVal = NetComm.InvokeRemoteMethod(actionInfo.WorkstationId, actionInfo.ConnectionInfo, "root\\Obvilix|DeepFreeze|", "RebootThawed", inparams, out out_params);
                            if (retVal.Failed)
                            {
                                result = TaskActionResult.CreateTaskCommunicationResult(retVal);
                            }
                            else
                            {
                                try
                                {
                                    if (out_params != null)
                                    {
                                        int ret = (int)NetComm.RetrieveParamValue(out_params, "ResultCode");

                                        // Here even no_failure goes through the mapping, which is
                                        // how a successful reboot replaces the default failure.
                                        GetActionResultFromResultCode(ret, ref result);
                                    }
                                    else
                                    {
                                        // A call that returns no output parameters at all is
                                        // treated as a generic failure.
                                        result = new DFLoadinActionResult(DFLoadinActionFailureCode.failed);
                                    }

                                }
                                catch (Exception e)
                                {
                                    m_tracer.Trace("Execption Caught: " + e.Message + ": RetrieveParamValue raised an exception, Ignoring the exc as we have already initialized result.");
                                }

                            }
                        }
                    }
                }
            }
            try
            {
                // Codes 8000 through 8054 are rebuilt as a fresh DFLoadinActionResult through the
                // enum cast; anything outside that range, such as a communication result, is
                // handed to Done as is. For example, 8054 is rebuilt while 8055 is passed
                // unchanged.
                if (result.ResultCode > 7999 && result.ResultCode < 8055)
                {
                    TaskActionResult ReturnResult = new DFLoadinActionResult((DFLoadinActionFailureCode)result.ResultCode);
                    actionInfo.Done(ReturnResult);
                }
                else
                {
                    actionInfo.Done(result);
                }
            }
            catch (Exception e)
            {
                // An exception raised by Done is only traced and does not propagate to the thread.
                m_tracer.Trace("Exception Caught: " + e.Message + "If ResultCode Range about Ignore this we laready initialized ActionResult : ");
            }
        }

        /// <summary>
        /// Returns REBOOT Thawed ActionId
        /// </summary>
        public override ActionId ActionId
        {
            get
            {
                // Returns the id supplied to the constructor.
                return m_thisActionId;
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Translates a remote ResultCode into a result object that replaces the caller's result
        /// through the ref parameter. Each of the ten listed codes, no_failure included, maps to a
        /// new result carrying that same code. Any other value, including enum members such as
        /// DFActionExpiryMessage that the switch does not list, collapses to the generic failed
        /// result.
        /// </summary>
        private void GetActionResultFromResultCode(int i_ResultCode, ref TaskActionResult i_result)
        {

            switch (i_ResultCode)
            {
                case (int)DFLoadinActionFailureCode.no_failure:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.no_failure);
                    break;
                case (int)DFLoadinActionFailureCode.InvalidCustomizationCode:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.InvalidCustomizationCode);
                    break;
                case (int)DFLoadinActionFailureCode.InternalWbemCallFailed:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.InternalWbemCallFailed);
                    break;
                case (int)DFLoadinActionFailureCode.InternalDFCallFailed:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.InternalDFCallFailed);
                    break;
                case (int)DFLoadinActionFailureCode.DFInitializationError:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.DFInitializationError);
                    break;
                case (int)DFLoadinActionFailureCode.DFComputerAlreadyThawed:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.DFComputerAlreadyThawed);
                    break;
                case (int)DFLoadinActionFailureCode.DFComputerAlreadyFrozen:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.DFComputerAlreadyFrozen);
                    break;
                case (int)DFLoadinActionFailureCode.InvalidTimeStamp:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.InvalidTimeStamp);
                    break;
                case (int)DFLoadinActionFailureCode.EnryptionFailed:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.EnryptionFailed);
                    break;
                case (int)DFLoadinActionFailureCode.DecryptionFailed:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.DecryptionFailed);
                    break;
                default:
                    i_result = new DFLoadinActionResult(DFLoadinActionFailureCode.failed);
                    break;
            }
        }

        /// <summary>
        ///  A method to determine if the workstation is thrown in expired mode
        /// </summary>
        /// <param name="i_selectedWorkstations"></param>
        /// <param name="i_TaskActionResult"></param>
        /// <returns></returns>
        private bool IsWorkstationExpired(WorkstationId i_selectedWorkstations, ref TaskActionResult i_TaskActionResult)
        {
            // Stays false unless a stored status has the expiry bit. It is also the value returned
            // when the lookup throws, so an unreadable status lets the action continue.
            bool isWksExpired = false;
            // A null workstation is treated as not expired, and the caller's result is left
            // untouched.
            if (i_selectedWorkstations == null)
            {
                return isWksExpired;
            }
            try
            {

                // The datastore query takes a list, so the single workstation is wrapped in a
                // one-element list.
                List<WorkstationId> workstationList = new List<WorkstationId>();
                //Adding Workstationlist to List
                workstationList.Add(i_selectedWorkstations);
                DataStoreAccessHelper DataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper();
                StatusDataResult statusDataResult = DataStoreAccessHelper.GetStatusData(workstationList);
                foreach (WorkstationStatus status in statusDataResult.Data.Values)
                {
                    // Reads the status item stored under the shared status key; a missing item, a
                    // null value or a DBNull value is skipped.
                    StatusItem thisstatusItem = status[DFLoadInConstants.m_sidDFStatus];
                    //Check if status is not null and thisStatusItem.Value is not null and DBNull
                    if ((thisstatusItem != null) && (thisstatusItem.Value != null) && !(thisstatusItem.Value is System.DBNull))
                    {
                        // TryParse leaves 0 if the value's text is not an integer, and 0 has no
                        // flag set.
                        int DFStatus = 0;
                        //Using Int.TryParse to convert string to Int.
                        Int32.TryParse(thisstatusItem.Value.ToString(), out DFStatus);
                        //check if expired bit is Set.
                        DFStatus &= 67108864;
                        // After masking, DFStatus is either 0 or 67108864 (bit 26). For example,
                        // 67108880 masks to 67108864 and, as long as that differs from the FALSE
                        // constant, marks the workstation expired. Any one status entry with the
                        // bit set is enough.
                        if (DFStatus != (int)CommonDefinition.BooleanConstants.FALSE)
                        {
                            isWksExpired = true;
                        }

                    }
                }
                if (isWksExpired == true)
                {
                    // The message result is written only when expiry is found, so a workstation
                    // that is not expired leaves the caller's result unchanged.
                    i_TaskActionResult = new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionExpiryMessage);
                }

            }
            catch (Exception e)
            {
                // Lookup failures are logged and the method returns false.
                m_tracer.Trace("Exception caught: " + e.Message + ": Exception Ignored. Looks like wks is already uninstalled or never installed. StatusItems is null. Ignoring the Exception");
            }
            return (isWksExpired);

        }
        /// <summary>
        /// A method to determine if the workstation is in Maintenance mode.
        /// </summary>
        /// <param name="i_selectedWorkstations"></param>
        /// <param name="i_TaskActionResult"></param>
        /// <returns></returns>
        private bool WorkstationIsInMaintenaceMode(WorkstationId i_selectedWorkstations, ref TaskActionResult i_TaskActionResult)
        {
            // Uses the same lookup as the expiry check but tests bit 24 (16777216). A false return
            // leaves the caller's result untouched.
            bool isWksInMaintainance = false;
            if (i_selectedWorkstations == null)
            {
                return isWksInMaintainance;
            }
            try
            {

                List<WorkstationId> workstationList = new List<WorkstationId>();
                //Adding Workstationlist to List
                workstationList.Add(i_selectedWorkstations);
                DataStoreAccessHelper DataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper();
                StatusDataResult statusDataResult = DataStoreAccessHelper.GetStatusData(workstationList);
                foreach (WorkstationStatus status in statusDataResult.Data.Values)
                {
                    StatusItem thisstatusItem = status[DFLoadInConstants.m_sidDFStatus];
                    //Check if status is not null and thisStatusItem.Value is not null and DBNull
                    if ((thisstatusItem != null) && (thisstatusItem.Value != null) && !(thisstatusItem.Value is System.DBNull))
                    {
                        int DFStatus = 0;
                        //Using Int.TryParse to convert string to Int.
                        Int32.TryParse(thisstatusItem.Value.ToString(), out DFStatus);
                        //check if maintenance bit is Set.
                        DFStatus &= 16777216;
                        // Example: 16777232 (16777216 + 16) masks to 16777216, so it counts as
                        // maintenance mode.
                        if (DFStatus != (int)CommonDefinition.BooleanConstants.FALSE)
                        {
                            isWksInMaintainance = true;
                        }
                    }
                }
                if (isWksInMaintainance == true)
                {
                    // Written only when the bit was found. Because the caller checks maintenance
                    // last, this message appears only when seed mode and expiry were both absent.
                    i_TaskActionResult = new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionMaintenanceModeMSg);
                }
            }
            catch (Exception e)
            {
                // A lookup that throws reports false here, so the caller continues with the remote
                // calls.
                m_tracer.Trace("Exception caught: " + e.Message + ": Exception Ignored. Looks like wks is already uninstalled or never installed. StatusItems is null. Ignoring the Exception");
            }
            return (isWksInMaintainance);

        }
        /// <summary>
        /// Determines whether a given workstation is 'in seed mode' via the Datastore
        /// by retrieving its DFStatus and checking the Seed flag
        /// </summary>
        /// <param name="i_selectedWorkstations"></param>
        /// <param name="i_TaskActionResult"></param>
        /// <returns>true if in seed mode, false otherwise</returns>
        private bool WorkstationIsInSeedMode(WorkstationId  i_selectedWorkstations, ref TaskActionResult i_TaskActionResult)
        {
            // Unlike the other two checks, seed mode compares the whole status value with 16
            // exactly rather than testing a bit.
            bool isWksInSeedMode = false;
            if (i_selectedWorkstations == null)
            {
                return isWksInSeedMode;
            }
            try
            {

                List<WorkstationId> workstationList = new List<WorkstationId>();
                //Adding Workstationlist to List
                workstationList.Add(i_selectedWorkstations);
                DataStoreAccessHelper DataStoreAccessHelper = m_OwnerServer.CreateDataStoreAccessHelper();
                StatusDataResult statusDataResult = DataStoreAccessHelper.GetStatusData(workstationList);
                foreach (WorkstationStatus status in statusDataResult.Data.Values)
                {
                    StatusItem thisstatusItem = status[DFLoadInConstants.m_sidDFStatus];
                    //Check if status is not null and thisStatusItem.Value is not null and DBNull
                    if ((thisstatusItem != null) && (thisstatusItem.Value != null) && !(thisstatusItem.Value is System.DBNull))
                    {
                        int DFStatus = 0;
                        //Using Int.TryParse to convert string to Int.
                        Int32.TryParse(thisstatusItem.Value.ToString(), out DFStatus);
                        //check if SeedMode is enabled.
                        if (DFStatus == 16)
                        {
                            // A value of exactly 16 matches, while 17 or 16777232 do not, even
                            // though both include 16.
                            isWksInSeedMode = true;
                        }

                    }
                }
                if (isWksInSeedMode == true)
                {
                    // Seed mode is checked first in the caller's chain, so this message takes
                    // precedence over expiry and maintenance.
                    i_TaskActionResult = new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionSeedModeMessage);
                }
            }
            catch (Exception e)
            {
                // Lookup failures are logged and reported as not in seed mode.
                m_tracer.Trace("Exception caught: " + e.Message + ": Exception Ignored. Looks like wks is already uninstalled or never installed. StatusItems is null. Ignoring the Exception");
            }
            return (isWksInSeedMode);

        }
        #endregion Private Methods

        #region Private Fields
        /// <summary>
        /// ActionId
        /// </summary>
        private ActionId m_thisActionId;
        /// <summary>
        /// For Tracing
        /// </summary>
        private Common.Tracing m_tracer = new Common.Tracing("DFLoadin", "DFFrozenActionProcessor");
        /// <summary>
        /// Onwer of this Action.
        /// </summary>
        private ICoreServer m_OwnerServer; 
        #endregion Private Fields
    }
}
