/*
 * Forwards an exception to CrashExceptionsHandler, adding this build's version number, the
 * "Uninstaller" name and fixed values for the other arguments.
 */
using Ixnevia.Client;
using IxneVia.Client.CommonUtils.Logging;
using System;

namespace RenraRen
{
    public class CrashHelper
    {
        public static void SaveException(Exception i_Exception, string i_SubSystem, string i_ExceptionHash = null)
        {
            CrashExceptionsHandler.SaveException(i_Exception, i_SubSystem, VersionNumber.VERSION_NUMBER, "Uninstaller", null, "", i_ExceptionHash);
        }
    }
}
