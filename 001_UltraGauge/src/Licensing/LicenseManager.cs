#if LICENSING_ENABLED
#region Namespaces
using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Xml.XPath;
using System.Security.Cryptography;

using Microsoft.Win32;

using Configuration;
using UltraGauge;
using UltraGauge.Properties;
#endregion

namespace Licensing
{
#region Class Definitions

    /// <summary>
    /// Handles the licensing of the LanvaVan gadget.
    /// </summary>
    internal class LicenseManager
    {
        #region Construction

        private LicenseManager()
        {
            iv = Encoding.ASCII.GetBytes("IV-PLACEHOLDER!!");
            key = Encoding.ASCII.GetBytes("KEY-PLACEHOLDER-KEY-PLACEHOLDER!");
            trialPeriod = TimeSpan.FromDays(30);
            ProfileNames = new string[] { "", "", "" };
            random = new Random();
            separators = new char[] { ',' };
            serialNumber = "";
            trialMode = true;
            registrationName = "";
            registrationOrganization = "";
            aesAlg = new RijndaelManaged();
            aesAlg.IV = iv;
            aesAlg.Key = key;
        }

        /// <summary>
        /// Gets the single instance of the license manager.
        /// </summary>
        public static LicenseManager GetInstance()
        {
            return instance;
        }

        #endregion

        #region Public methods (LICENSING_ENABLED)

        /// <summary>
        /// Checks the user's registration.
        /// </summary>
        [Conditional("LICENSING_ENABLED")]
        public void CheckLicense()
        {
            try
            {
                processorId = UltraGauge.Hardware.GetProcessorId();
                motherboardId = UltraGauge.Hardware.GetMotherBoardID();
                driveId = "";
                ReadRegistry();
                if (fullyActivated)
                {
                    return;
                }

                var dlg = new ActivationDialog(trialStarted, registrationName, registrationOrganization, serialNumber, activationProfile);
                dlg.ShowDialog();
                if (dlg.Cancelled)
                {
                    Environment.Exit(0);
                }
                if (dlg.TrialMode)
                {
                    trialMode = true;
                    if (!trialStarted)
                    {
                        trialStarted = true;
                        trialStartTime = DateTime.Now;
                    }

                    LanvaVanMessageBox.Show(Resources.Licensing_TrialPeriodRestrictions, "LanvaVan");
                }
                else if (dlg.FullyActivated)
                {
                    trialMode = false;
                    fullyActivated = true;
                }

                registrationName = dlg.RegName;
                registrationOrganization = dlg.Organization;
                serialNumber = dlg.SerialNumber;
                activationProfile = dlg.ActivationProfile;

                WriteRegistry();
            }

            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager.UseResource: " + ex);
                LanvaVanMessageBox.Show("Error checking registration.");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Obtains the user's license.
        /// </summary>
        public string SendActivationRequest(string name, string organization, string serial, int profile)
        {
            HttpWebRequest request = null;
            string requestString = default(string);
            byte[] bytes = default(byte[]);
            Stream requestStream = null;
            WebResponse webResponse;
            BinaryReader br;
            string response;
            string[] strings;
            string responseType;
            string message;

            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(ActivateUrl);
                request.ContentType = "text/plain; charset=us-ascii";
                request.Method = "POST";

                requestString = random.Next().ToString() + "\n"
                    + name + "\n"
                    + organization + "\n"
                    + serial + "\n"
                    + profile + "\n"
                    + processorId
                    + "\n" + motherboardId
                    + "\n" + driveId
                    + "\n" + random.Next();

                bytes = EncryptString(requestString);
                request.ContentLength = bytes.Length;
                requestStream = request.GetRequestStream();
                        
                try
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                finally
                {
                    if (requestStream != null)
                    {
                        requestStream.Dispose();
                    }
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager.ActivateSoftware (request): " + ex);
                return "Request failure: " + ex.Message;
            }

            webResponse = null;
            br = null;
            try
            {
                webResponse = request.GetResponse();
                if (webResponse == null)
                {
                    Trace.WriteLine("LicenseManager.ActivateSoftware: webResponse == null");
                    return "Registration server internal error (code 1).";
                }

                br = new BinaryReader(webResponse.GetResponseStream());

                response = DecryptToString(br.ReadBytes((int)webResponse.ContentLength));
                strings = response.Split(separators);
                if (strings.Length != 4)
                {
                    Trace.WriteLine("LicenseManager.ActivateSoftware: returnStrings.Length != 4");
                    return "Registration server internal error (code 2).";
                }

                responseType = strings[1];
                message = strings[2];
                if (!responseType.Equals("0"))
                {
                    Trace.WriteLine("LicenseManager.ActivateSoftware: message encryption failed");
                    return "Registration server internal error (code 3).";
                }

                if (!message.Equals("SUCCESS"))
                {
                    Trace.WriteLine(message);
                    return message;
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager.ActivateSoftware (check response): " + ex);
                return "Response failure: " + ex.Message;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }

                if (br != null)
                {
                    br.Close();
                }
            }

            Trace.WriteLine("LicenseManager.ActivateSoftware: success");

            return null; // No error was returned.
        }

        /// <summary>
        /// Deactivates the LanvaVan gadget.
        /// </summary>
        [Conditional("LICENSING_ENABLED")]
        public void Deactivate()
        {
            if (!fullyActivated)
            {
                return;
            }
            fullyActivated = false;
            trialMode = true;
            WriteRegistry();

            HttpWebRequest request = null;
            string requestString;
            byte[] bytes;
            Stream requestStream = null;

            try
            {
                request = (HttpWebRequest)HttpWebRequest.Create(DeactivateUrl);
                request.ContentType = "text/plain; charset=us-ascii";
                request.Method = "POST";

                requestString = random.Next().ToString() + "\n"
                    + serialNumber
                    + "\n" + activationProfile
                    + "\n" + processorId
                    + "\n" + motherboardId
                    + "\n" + driveId
                    + "\n" + random.Next();

                bytes = EncryptString(requestString);
                request.ContentLength = bytes.Length;
                requestStream = request.GetRequestStream();
                        
                try
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                finally
                {
                    if (requestStream != null)
                    {
                        requestStream.Dispose();
                    }
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager.DeactivateSoftware (request): " + ex);
                LanvaVanMessageBox.Show("Request failure: " + ex.Message, null);
                return;
            }

            WebResponse webResponse = null;
            BinaryReader br = null;

            try
            {
                webResponse = request.GetResponse();
                if (webResponse == null)
                {
                    Trace.WriteLine("LicenseManager.DeactivateSoftware: webResponse == null");
                    LanvaVanMessageBox.Show("Registration server internal error (code 1).");
                    return;
                }

                br = new BinaryReader(webResponse.GetResponseStream());

                string response = DecryptToString(br.ReadBytes((int)webResponse.ContentLength));
                string[] strings = response.Split(separators);
                if (strings.Length != 4)
                {
                    Trace.WriteLine("LicenseManager.DeactivateSoftware: returnStrings.Length != 4");
                    LanvaVanMessageBox.Show("Registration server internal error (code 2).");
                    return;
                }

                string responseType = strings[1];
                string message = strings[2];
                if (!responseType.Equals("0"))
                {
                    Trace.WriteLine("LicenseManager.DeactivateSoftware: message encryption failed");
                    LanvaVanMessageBox.Show("Registration server internal error (code 3).");
                    return;
                }

                if (!message.Equals("SUCCESS"))
                {
                    Trace.WriteLine(message);
                    LanvaVanMessageBox.Show(message);
                    return;
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager.DeactivateSoftware (response): " + ex);
                LanvaVanMessageBox.Show("Response failure: " + ex.Message);
                return;
            }
            finally
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }

                if (br != null)
                {
                    br.Close();
                }
            }

            Trace.WriteLine("LicenseManager.DeactivateSoftware: success");

            LanvaVanMessageBox.Show("The license was revoked successfully.");
        }

        /// <summary>
        /// Gets the trial mode status.
        /// </summary>
        [Conditional("LICENSING_ENABLED")]
        public void GetTrialMode(ref bool isTrialMode)
        {
            isTrialMode = trialMode;
        }

        /// <summary>
        /// Determines whether LanvaVan is fully activated.
        /// </summary>
        [Conditional("LICENSING_ENABLED")]
        public void GetIsActivated(ref bool fullActivation)
        {
            fullActivation = fullyActivated;
        }

        /// <summary>
        /// Gets the status of the trial mode.
        /// </summary>
        [Conditional("LICENSING_ENABLED")]
        public void GetTrialStatus(ref TimeSpan trialModeUptime, ref string upTimeString, ref bool expired)
        {
            if (!trialMode)
            {
                upTimeString = "Licensed.";
                return;
            }
            if (!trialStarted)
            {
                upTimeString = "Trial mode enabled.";
                return;
            }

            trialModeUptime = DateTime.Now - trialStartTime;

            if (trialModeUptime >= trialPeriod)
            {
                expired = true;

                upTimeString = "Trial mode expired.";
                return;
            }

            TimeSpan timeRemaining = trialPeriod - trialModeUptime;

            upTimeString = "";
            if (timeRemaining.Days > 0)
            {
                int daysRemaining = timeRemaining.Days;
                upTimeString = daysRemaining.ToString() + ((daysRemaining > 1) ? " days " : " day ");
                timeRemaining = new TimeSpan(timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
            }
            upTimeString = upTimeString + string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
        }

        [Conditional("LICENSING_ENABLED")]
        public void EnforceTrial()
        {
            if (trialMode && trialStarted)
            {
                TimeSpan trialModeUptime = default(TimeSpan);
                string uptimeStr = "";
                bool expired = false;
                GetTrialStatus(ref trialModeUptime, ref uptimeStr, ref expired);

                if (expired)
                {
                    try
                    {
                        if (LanvaVanMessageBox.Show(Resources.Licensing_TrialExpired,
                                                     "LanvaVan",
                                                     LanvaVanMessageBox.MessageBoxButton.YesNo)
                            == LanvaVanMessageBox.MessageBoxResult.Yes)
                        {
                            Process.Start(LayoutSettings.Instance().Caption());
                        }
                    }

                    finally
                    {
                        Environment.Exit(0);
                    }
                }
                else if (!TrialExpirationWarningDisplayed)
                {
                    if ((trialPeriod - trialModeUptime).TotalMinutes <= 60)
                    {
                        TrialExpirationWarningDisplayed = true;
                        LanvaVanMessageBox.Show(Resources.Licensing_TrialExpirationWarning + uptimeStr, "LanvaVan");
                    }
                }
            }
        }

        #endregion

        #region Non-public methods (LICENSING_ENABLED) : cryptography

        /// <summary>
        /// Encrypts the specified block of data.
        /// </summary>
        private byte[] EncryptString(string data)
        {
            return EncryptData(Encoding.Default.GetBytes(data));
        }

        /// <summary>
        /// Encrypts the specified block of data.
        /// </summary>
        private byte[] EncryptData(Byte[] data)
        {
            // Create a memory stream.
            using (MemoryStream ms = new MemoryStream())
            {
                // Create a CryptoStream using the memory stream and the
                // AES key.
                using (CryptoStream encStream = new CryptoStream(ms, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    encStream.Write(data, 0, data.Length);
                    encStream.Close();
                    ms.Close();

                    // Return the encrypted buffer.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Used to decrypt a string.
        /// </summary>
        private string DecryptToString(byte[] data)
        {
            byte[] decryptedData = DecryptData(data);

            // Find the end of the data.
            int terminatorPos = Array.IndexOf(decryptedData, (byte)0);
            if (terminatorPos >= 0)
            {
                return Encoding.Default.GetString(decryptedData, 0, terminatorPos);
            }
            else
            {
                return Encoding.Default.GetString(decryptedData);
            }
        }

        /// <summary>
        /// Decrypts the specified stream.
        /// </summary>
        private byte[] DecryptStream(Stream stream)
        {
            using (CryptoStream cs = new CryptoStream(stream, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
            {
                byte[] data = new Byte[stream.Length];

                cs.Read(data, 0, data.Length);

                cs.Close();
                stream.Close();

                return data;
            }
        }

        /// <summary>
        /// Decrypts the specified stream.
        /// </summary>
        private string DecryptStreamToString(Stream stream)
        {
            Byte[] decryptedData = DecryptStream(stream);

            // Find the end of the data.
            int terminatorPos = Array.IndexOf(decryptedData, (byte)0);
            if (terminatorPos >= 0)
            {
                return Encoding.Default.GetString(decryptedData, 0, terminatorPos);
            }
            else
            {
                return Encoding.Default.GetString(decryptedData);
            }
        }

        /// <summary>
        /// Decrypts the specified block of data.
        /// </summary>
        private byte[] DecryptData(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return DecryptStream(ms);
            }
        }

        #endregion

        #region Non-public methods (LICENSING_ENABLED) : preferences I/O

        /// <summary>
        /// Gets the last known registration information.
        /// </summary>
        private void ReadSettingsFile()
        {
            try
            {
                string activationInfoPath = Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), RegistrationFile);

                if (!File.Exists(activationInfoPath))
                {
                    return;
                }

                XPathDocument document = new XPathDocument(activationInfoPath);
                XPathNavigator documentNavigator = document.CreateNavigator();

                XPathNavigator regInfoNode = XMLTools.GetRequiredSingleNode(documentNavigator, RegistrationInfoElement);

                registrationName = XMLTools.GetRequiredStringAttribute(regInfoNode, NameAttribute);
                registrationOrganization = XMLTools.GetRequiredStringAttribute(regInfoNode, OrganizationAttribute);
                serialNumber = XMLTools.GetRequiredStringAttribute(regInfoNode, SerialNumberAttribute);
            }

            catch (Exception ex)
            {
                Trace.WriteLine("LicenseManager.GetVarsFromFile: " + ex);
                registrationName = null;
                registrationOrganization = null;
                serialNumber = null;
            }
        }

        /// <summary>
        /// Gets Setting variables from registry.
        /// </summary>
        private void ReadRegistry()
        {
            try
            {
                trialMode = true;
                trialStarted = false;
                fullyActivated = false;

                RegistryKey LanvaVanKey = Registry.CurrentUser.OpenSubKey(SoftwareKey + "\\" + ApplicationKey, false);
                bool defaultVarsNeeded = false;
                byte[] data = null;
                if (LanvaVanKey == null)
                {
                    defaultVarsNeeded = true;
                }
                else
                {
                    data = LanvaVanKey.GetValue(DataValue) as byte[];
                    if (data == null)
                    {
                        defaultVarsNeeded = true;
                    }
                }
                if (defaultVarsNeeded)
                {
                    ReadSettingsFile();

                    return;
                }

                registrationName = LanvaVanKey.GetValue(RegistrationNameValue) as string;
                registrationOrganization = LanvaVanKey.GetValue(RegistrationOrganizationValue) as string;
                serialNumber = LanvaVanKey.GetValue(SerialNumberValue) as string;
                int? lastActivationProfile = LanvaVanKey.GetValue(ActivationProfileValue) as int?;
                if (lastActivationProfile != null)
                {
                    activationProfile = lastActivationProfile.Value;
                }

                string decryptedString = DecryptToString(data);
                string[] strings = decryptedString.Split(separators);
                if (strings.Length != 10)
                {
                    throw new Exception("Invalid read from registry");
                }
                string applicationName = strings[1];
                string processorID = strings[2];
                string motherboardID = strings[3];
                string thisTrialMode = strings[5];
                string thisTrialStarted = strings[6];
                string thisTrialStartTime = strings[7];
                string thisFullyActivated = strings[8];

                if (!applicationName.Equals("LANVAVAN"))
                {
                    throw new Exception("Unauthorized use of decrypted key");
                }

                if (!processorId.Equals(processorID)
                    || !motherboardId.Equals(motherboardID))
                {
                    LanvaVanMessageBox.MessageBoxResult result = LanvaVanMessageBox.Show(Resources.Licensing_Incomplete_Activation,
                        "LanvaVan",
                        LanvaVanMessageBox.MessageBoxButton.YesNo);
                    if (result == LanvaVanMessageBox.MessageBoxResult.Yes)
                    {
                        Process.Start(LayoutSettings.Instance().Caption());
                    }
                    return;
                }

                trialMode = bool.Parse(thisTrialMode);
                trialStarted = bool.Parse(thisTrialStarted);
                if (trialStarted)
                {
                    trialStartTime = DateTime.Parse(thisTrialStartTime);
                }
                fullyActivated = bool.Parse(thisFullyActivated);
            }

            catch (Exception)
            {
                trialMode = true;
                trialStarted = false;
                fullyActivated = false;
            }
        }

        /// <summary>
        /// Sets registry variables.
        /// </summary>
        private bool WriteRegistry()
        {
            try
            {
                RegistryKey LanvaVanKey = Registry.CurrentUser.OpenSubKey(SoftwareKey, true);
                RegistryKey UltraGaugeKey = LanvaVanKey.OpenSubKey(ApplicationKey, true);
                if (UltraGaugeKey == null)
                {
                    UltraGaugeKey = LanvaVanKey.CreateSubKey(ApplicationKey);
                }
                var thisInstance = random.Next().ToString() + ","
                    + "LANVAVAN" + ","
                    + processorId + "" + ","
                    + motherboardId + "" + ","
                    + driveId + "" + ","
                    + trialMode + "" + ","
                    + trialStarted + "" + ","
                    + trialStartTime + "" + ","
                    + fullyActivated + "" + ","
                    + random.Next();
                byte[] data = EncryptString(thisInstance);

                UltraGaugeKey.SetValue(DataValue, data, RegistryValueKind.Binary);
                UltraGaugeKey.SetValue(RegistrationNameValue, registrationName);
                UltraGaugeKey.SetValue(RegistrationOrganizationValue, registrationOrganization);
                UltraGaugeKey.SetValue(SerialNumberValue, serialNumber);
                UltraGaugeKey.SetValue(ActivationProfileValue, activationProfile);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Public accessors (LICENSING_ENABLED)

        public string GetSerialNumber()
        {
            return serialNumber;
        }

        public TimeSpan GetTrialPeriod()
        {
            return trialPeriod;
        }

        public string GetProfileName()
        {
            return ProfileNames[activationProfile];
        }

        #endregion

        #region Non-public variables (LICENSING_ENABLED)

        static readonly LicenseManager instance = new LicenseManager();

        readonly byte[] iv;
        readonly byte[] key;

        readonly TimeSpan trialPeriod;
        public readonly string[] ProfileNames;

        System.Security.Cryptography.RijndaelManaged aesAlg;
        Random random;
        char[] separators;

        string processorId;
        string motherboardId;
        string driveId;
        string serialNumber;
        bool trialMode;
        bool trialStarted;
        DateTime trialStartTime;
        bool fullyActivated;
        int activationProfile;
        string registrationName;
        string registrationOrganization;
        bool TrialExpirationWarningDisplayed;

        #endregion

        #region Non-public constants

        private static string ActivateUrl { get { return Settings.Default.LicenseServerAddress + "Activate"; } }
        private static string DeactivateUrl { get { return Settings.Default.LicenseServerAddress + "Deactivate"; } }
        private const int TrialExpirationWarningMinutes = 60;

        public const string RegistrationFile = "Settings\\RegistrationInfo.xml";
        private const string RegistrationInfoElement = "RegistrationInfo";
        private const string NameAttribute = "name";
        private const string OrganizationAttribute = "organization";

        private const string SerialNumberAttribute = "serialNumber";

        private const string SoftwareKey = "Software";
        private const string ApplicationKey = "LanvaVan";
        private const string DataValue = "Data";

        private const string RegistrationNameValue = "RegistrationName";
        private const string RegistrationOrganizationValue = "RegistrationOrganization";
        private const string SerialNumberValue = "SerialNumber";
        private const string ActivationProfileValue = "ActivationProfile";

        private const string TrialProfile = "1"; // Trial mode profile
        private const string EndUserProfile = "1"; // End-user profile

        #endregion
    }

    #endregion
}
#endif // LICENSING_ENABLED
