using System;
using System.Security.Cryptography;
using System.Text;

using Infrastructure.Common.Enums;

using Logging;

using Microsoft.Win32;

namespace Server
{
    ///<summary>
    ///Holds the venue's Server key between the Server PC's restarts. The key only otherwise reaches this
    ///machine from a running Lordalia KVM, which a venue's Server does not necessarily have. The value is
    ///encrypted to the machine so a copied registry key is useless elsewhere.
    ///</summary>
    internal static class ServerKeyStore
    {
        private const String VALUE_NAME = "ServerKeyProtected";

        ///<summary>Binds the ciphertext to the venue it belongs to</summary>
        private const String ENTROPY_PREFIX = "Lordalia:ServerKey:";



        ///<summary>
        ///Returns the persisted key or an empty string when there is none to hand
        ///</summary>
        public static String Load(Int32 pVenueID)
        {
            if (pVenueID <= 0)
            {
                return String.Empty;
            }

            //A machine may have been set up under either registry view, so both are checked
            String protectedValue = readValue(RegistryView.Registry32, pVenueID);
            if (String.IsNullOrWhiteSpace(protectedValue))
            {
                protectedValue = readValue(RegistryView.Registry64, pVenueID);
            }

            if (String.IsNullOrWhiteSpace(protectedValue))
            {
                return String.Empty;
            }

            try
            {
                Byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(protectedValue), buildEntropy(pVenueID), DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Stored Server key could not be read and will be requested again", ex);
                return String.Empty;
            }
        }

        ///<summary>
        ///Persists the key, indicating whether it was actually stored
        ///</summary>
        public static Boolean Save(Int32 pVenueID, String pServerKey)
        {
            if (pVenueID <= 0)
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(pServerKey))
            {
                return false;
            }

            try
            {
                Byte[] keyBytes = Encoding.UTF8.GetBytes(pServerKey.Trim());
                Byte[] protectedBytes = ProtectedData.Protect(keyBytes, buildEntropy(pVenueID), DataProtectionScope.LocalMachine);

                return writeValue(pVenueID, System.Convert.ToBase64String(protectedBytes));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Server key could not be persisted, a login will be needed after the next restart", ex);
                return false;
            }
        }

        ///<summary>
        ///Removes the persisted key so a stale one is never handed on after being rejected
        ///</summary>
        public static void Clear(Int32 pVenueID)
        {
            if (pVenueID <= 0)
            {
                return;
            }

            //A key written under one registry view is not visible to the other
            deleteValue(RegistryView.Registry32, pVenueID);
            deleteValue(RegistryView.Registry64, pVenueID);
        }

        private static void deleteValue(RegistryView pView, Int32 pVenueID)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, pView))
                using (RegistryKey subKey = baseKey.OpenSubKey(buildSubKeyPath(pVenueID), true))
                {
                    if (subKey == null)
                    {
                        return;
                    }

                    //throwOnMissingValue = false so a venue that never provisioned is not an exception
                    subKey.DeleteValue(VALUE_NAME, false);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.LogToFile, "Stale Server key could not be removed from the registry", ex);
            }
        }

        private static Byte[] buildEntropy(Int32 pVenueID)
        {
            return Encoding.UTF8.GetBytes(ENTROPY_PREFIX + pVenueID.ToString());
        }

        ///<summary>
        /// SOFTWARE\Lordalia\LO{venueId}\Server
        ///</summary>
        private static String buildSubKeyPath(Int32 pVenueID)
        {
            return @"SOFTWARE\Lordalia\LO" + pVenueID.ToString() + @"\Server";
        }

        private static String readValue(RegistryView pView, Int32 pVenueID)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, pView))
                using (RegistryKey subKey = baseKey.OpenSubKey(buildSubKeyPath(pVenueID), false))
                {
                    if (subKey == null)
                    {
                        return String.Empty;
                    }

                    Object value = subKey.GetValue(VALUE_NAME);
                    return value == null ? String.Empty : value.ToString();
                }
            }
            catch
            {
                //Not readable under this view
                return String.Empty;
            }
        }

        private static Boolean writeValue(Int32 pVenueID, String pProtectedValue)
        {
            String subKeyPath = buildSubKeyPath(pVenueID);

            //Existing values are overwritten in whichever view they already live in, otherwise the new
            //key would be shadowed by the stale one and never used. New venues default to 64 bit.
            if (writeToView(RegistryView.Registry32, subKeyPath, pProtectedValue, false))
            {
                return true;
            }

            if (writeToView(RegistryView.Registry64, subKeyPath, pProtectedValue, false))
            {
                return true;
            }

            return writeToView(RegistryView.Registry64, subKeyPath, pProtectedValue, true);
        }

        private static Boolean writeToView(RegistryView pView, String pSubKeyPath, String pProtectedValue, Boolean pCreate)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, pView))
            using (RegistryKey subKey = pCreate ? baseKey.CreateSubKey(pSubKeyPath) : baseKey.OpenSubKey(pSubKeyPath, true))
            {
                if (subKey == null)
                {
                    return false;
                }

                subKey.SetValue(VALUE_NAME, pProtectedValue, RegistryValueKind.String);
                return true;
            }
        }
    }
}
