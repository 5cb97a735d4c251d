/*
 * Stores a user's sign-in values (user, secret, token, pin, session id and a remember-me flag)
 * under one current-user registry key. Create builds the encrypted subclass and calls Initialize,
 * which creates the key through CreateRegistryKey and then loads each property through ReadValue.
 * Every public method does nothing until that has succeeded. SaveCredentials and DeleteCredentials
 * write or remove values, using the flag captured at load time to decide what to wipe, while the
 * subclass replaces the key setup and value encoding.
 */
using Microsoft.Win32;
using System;
using System.Text;

namespace EvraVel
{
    public class HPCredential
    {
        protected const string kCredentialUserName = "CU";
        protected const string kCredentialSecretName = "CS";
        protected const string kCredentialTokenName = "CT";
        protected const string kCredentialRememberMe = "CR";
        protected const string kCredentialPinCode = "CP";
        protected const string kCredentialSessionId = "CI";

        protected bool fInitialized;
        protected RegistryKey fRegistryKey;

        /// <summary>
        /// RememberMe as loaded by Initialize; SaveCredentials compares against it so that a change
        /// of the flag wipes everything stored before writing.
        /// </summary>
        protected bool fInitialRememberMe;

        public string User { get; set; }

        public string Secret { get; set; }

        public string Token { get; set; }

        public bool RememberMe { get; set; }

        public string Pin { get; set; }
        public string SessionId { get; set; }

        /// <summary>
        /// The subclass overrides this to prepare its entropy as well, which must happen before any
        /// value is read.
        /// </summary>
        protected virtual bool CreateRegistryKey(string regKeySource)
        {
            fRegistryKey = Registry.CurrentUser.CreateSubKey(regKeySource);
            return (null != fRegistryKey) ? true : false;
        }

        /// <summary>
        /// Runs at most once: later calls just return the current state. The key must exist before
        /// the ReadValue calls, since they read through fRegistryKey.
        /// </summary>
        protected virtual bool Initialize(string regKeySource)
        {
            if (!fInitialized && (fRegistryKey == null))
            {
                if (CreateRegistryKey(regKeySource))
                {
                    User = ReadValue(kCredentialUserName);
                    Secret = ReadValue(kCredentialSecretName);
                    Token = ReadValue(kCredentialTokenName);
                    Pin = ReadValue(kCredentialPinCode);
                    SessionId = ReadValue(kCredentialSessionId);

                    // The flag is read with GetValue rather than ReadValue, matching
                    // SaveCredentials, which writes it with SetValue, so it never goes through the
                    // subclass encoding; a missing flag means on.
                    var rmValue = fRegistryKey.GetValue(kCredentialRememberMe);

                    if (rmValue == null)
                    {
                        RememberMe = true;
                    }
                    else
                    {
                        RememberMe = System.Convert.ToBoolean(rmValue);
                    }
                    fInitialRememberMe = RememberMe;
                }

                fInitialized = (null != fRegistryKey) ? true : false;
            }

            return fInitialized;
        }

        /// <summary>
        /// True when a token is present, or when both pin and session id are; a pin alone is not
        /// enough. Empty counts as absent, which matters because the encrypted subclass reads
        /// missing values as empty strings.
        /// </summary>
        public bool Exists()
        {
            bool found = false;

            if(fInitialized)
            {
                found = ((!String.IsNullOrEmpty(Token)) || ((!String.IsNullOrEmpty(Pin)) && (!String.IsNullOrEmpty(SessionId))));
            }

            return found;
        }

        public void ClearPin()
        {
            if(fInitialized)
            {
                Pin = null;
                SessionId = null;

                fRegistryKey.DeleteValue(kCredentialPinCode, false);
                fRegistryKey.DeleteValue(kCredentialSessionId, false);
            }
        }

        /// <summary>
        /// Always removes the token; with all set it also removes user, secret, flag, pin and
        /// session id, but not the subclass's entropy value. A false second argument makes a
        /// missing value no error.
        /// </summary>
        public void DeleteCredentials( bool all = false)
        {
            if (fInitialized)
            {
                if( all)
                {
                    fRegistryKey.DeleteValue(kCredentialUserName, false);
                    fRegistryKey.DeleteValue(kCredentialSecretName, false);
                    fRegistryKey.DeleteValue(kCredentialRememberMe, false);
                    fRegistryKey.DeleteValue(kCredentialPinCode, false);
                    fRegistryKey.DeleteValue(kCredentialSessionId, false);
               }

                fRegistryKey.DeleteValue(kCredentialTokenName, false);
            }
        }

        /// <summary>
        /// Order matters: a changed or off flag first wipes everything, then the token is written
        /// whatever the flag, and only with remember-me on are the user and, when both exist, pin
        /// and session id written, replacing any stored secret. Example: RememberMe off leaves only
        /// the token stored. A null token makes the subclass's SaveValue return false, which skips
        /// the later writes.
        /// </summary>
        public bool SaveCredentials()
        {
            bool saved = false;

            if (fInitialized)
            {
                try
                {
                    if (fInitialRememberMe != RememberMe || !RememberMe)
                    {
                        DeleteCredentials(true);
                    }

                    if (RememberMe)
                    {
                        fRegistryKey.SetValue(kCredentialRememberMe, RememberMe);
                    }

                    saved = SaveValue(kCredentialTokenName, Token);

                    if (saved && RememberMe)
                    {
                        saved = SaveValue(kCredentialUserName, User);

                        if (saved && !String.IsNullOrEmpty(Pin) && !String.IsNullOrEmpty(SessionId))
                        {
                            fRegistryKey.DeleteValue(kCredentialSecretName, false);

                            saved = SaveValue(kCredentialPinCode, Pin);
                            saved = saved && SaveValue(kCredentialSessionId, SessionId);
                        }
                    }
                }
                catch (Exception)
                {
                    DeleteCredentials(false);
                }
            }

            return saved;
        }

        protected virtual string ReadValue(string name)
        {
            return (string)fRegistryKey.GetValue(name);
        }

        protected virtual bool SaveValue(string name, string value)
        {
            fRegistryKey.SetValue(name, value);

            return true;
        }

        /// <summary>
        /// The result of Initialize is not checked; if the key could not be opened, Exists returns
        /// false and the other methods do nothing.
        /// </summary>
        public static HPCredential Create()
        {
            var hpCreds = new HPEncryptedCredential();

            hpCreds.Initialize(@"Software\HP\HP Print Settings\HP JetAdvantage On Demand");

            return hpCreds;
        }
    }

    /// <summary>
    /// Stores each value written through SaveValue as Windows-protected bytes scoped to the current
    /// user, with extra entropy derived from the user name and a random GUID kept in the same key.
    /// </summary>
    public class HPEncryptedCredential : HPCredential
    {
        private const string kEntropyGuid = "EGuid";
        /// <summary>
        /// SHA-256 hash, set in CreateRegistryKey before Initialize reads any value.
        /// </summary>
        protected byte[] fUserEntropy;

        protected override bool CreateRegistryKey(string regKeySource)
        {
            bool fInit = base.CreateRegistryKey(regKeySource);

            if (fInit)
            {
                // The GUID goes through the base methods so it stays plain text; it cannot be
                // protected with entropy derived from itself.
                string entropyGuid = base.ReadValue(kEntropyGuid);

                if (string.IsNullOrEmpty(entropyGuid))
                {
                    entropyGuid = Guid.NewGuid().ToString();
                    fInit = base.SaveValue(kEntropyGuid, entropyGuid);
                }

                if (fInit)
                {
                    var sha = System.Security.Cryptography.SHA256.Create();

                    // A different user name or a lost GUID gives different entropy, so earlier
                    // protected values can no longer be unprotected.
                    string value = Environment.UserName + entropyGuid;

                    this.fUserEntropy = sha.ComputeHash(StringToArray(value));
                }
            }

            return fInit;
        }

        protected override string ReadValue(string name)
        {
            var value = string.Empty;

            // Missing or empty data returns string.Empty rather than null; a value that fails to
            // unprotect is logged and also read as empty.
            var data = (byte[])fRegistryKey.GetValue(name);
            if (data != null && data.Length > 0)
            {
                try
                {
                    var rawData = System.Security.Cryptography.ProtectedData.Unprotect(data, fUserEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);

                    value = ArrayToString(rawData);
                }
                catch (Exception ex)
                {
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, nameof(HPEncryptedCredential) + "::" + nameof(ReadValue) + "()", ex.Message);
                }
            }
            return value;
        }

        protected override bool SaveValue(string name, string value)
        {
            bool saved = false;

            try
            {
                // A null value writes nothing and returns false, leaving any earlier stored value
                // in place.
                if (value != null)
                {
                    var data = System.Security.Cryptography.ProtectedData.Protect(StringToArray(value), fUserEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);

                    fRegistryKey.SetValue(name, data);

                    saved = true;
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, nameof(HPEncryptedCredential) + "::" + nameof(SaveValue) + "()", ex.Message);
            }

            return saved;
        }

        /// <summary>
        /// UTF-32 uses four bytes per character, so "ab" becomes 8 bytes; ArrayToString uses the
        /// same encoding to round-trip.
        /// </summary>
        protected byte[] StringToArray(string value)
        {
            return Encoding.UTF32.GetBytes(value);
        }

        protected string ArrayToString(byte[] data)
        {
            return Encoding.UTF32.GetString(data);
        }

    }
}
