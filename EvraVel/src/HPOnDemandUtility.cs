/*
 * Static helpers: two methods deserialize a JSON object and return one top-level member as a
 * dictionary or an ArrayList, one reads an HTTP response body into a string, and the rest create
 * or delete a directory and read a string from the current user's registry hive. Except for
 * BuildStringFromResponse, each method catches exceptions and logs them through
 * HPProgram.OnDemandLog instead of throwing. No state is kept between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Web.Script.Serialization;

namespace EvraVel
{
    public class HPOnDemandUtility
    {
        // Parse JSON payload data and return as a Dictionary object. 
        public static Dictionary<string, object> ParseJSONPayload(string jsonString, string jsonElementName)
        {
            // Stays null when the member is absent, is not a JSON object, or the input is null or
            // not a JSON object, since every such failure lands in the catch below.
            Dictionary<string, object> elementList = null;

            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> dictionary = serializer.Deserialize<Dictionary<string, object>>(jsonString);
                if (dictionary.ContainsKey(jsonElementName))
                {
                    // JavaScriptSerializer turns nested JSON objects into Dictionary<string,
                    // object>, so this cast works only for an object member; a member holding an
                    // array or number throws InvalidCastException and is logged.
                    elementList = (Dictionary<string, object>)dictionary[jsonElementName];
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HPOnDemandUtlity::ParseAppsPayload()", "Exception caught: " + ex.Message);
            }
            return elementList;
        }

        // Parse JSON payload data - for array elements - returns an array list. 
        public static ArrayList ParseJSONPayloadAsArrayList(string jsonString, string jsonElementName)
        {
            ArrayList elementList = null;

            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> dictionary = serializer.Deserialize<Dictionary<string, object>>(jsonString);
                if (dictionary.ContainsKey(jsonElementName))
                {
                    // Nested JSON arrays come back from JavaScriptSerializer as ArrayList, so a
                    // member holding an object or scalar fails this cast and null is returned.
                    elementList = (ArrayList)dictionary[jsonElementName];
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HPOnDemandUtlity::ParseJSONPayloadAsArrayList()", "Exception caught: " + ex.Message);
            }
            return elementList;
        }

        // Build and return a string from web response
        public static string BuildStringFromResponse(HttpWebResponse response)
        {
            string stringFromResponse = null;

            // ContentLength is -1 when the length is unknown, for example on a chunked reply, and
            // the body is then read to its end. For an empty body null is returned.
            if (response.ContentLength != 0)
            {
                StringBuilder responseString = new StringBuilder();
                Byte[] rBuff = new Byte[8192];
                // The body is UTF-8; the decoder keeps a character split across two reads whole.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                Stream responseStream = response.GetResponseStream();
                int count = 0;
                do
                {
                    // Read returns 0 only at the end of the stream, which ends the loop; a
                    // 10000-byte body is read as 8192 bytes, then 1808, then 0.
                    count = responseStream.Read(rBuff, 0, rBuff.Length);
                    if (count > 0)
                    {
                        char[] chars = new char[decoder.GetCharCount(rBuff, 0, count)];
                        decoder.GetChars(rBuff, 0, count, chars, 0);
                        responseString.Append(chars);
                    }
                } while (count > 0);

                stringFromResponse = responseString.ToString();
            }
            // The response is closed here on both the empty-body and the read path.
            response.Close();
            return stringFromResponse;
        }

        // Create a folder/directory if not existing
        public static bool CreateDirectory(string dirName)
        {
            try
            {
                // Directory.CreateDirectory also creates any missing parent folders.
                if (!string.IsNullOrWhiteSpace(dirName) &&(!Directory.Exists(dirName)))
                {
                    Directory.CreateDirectory(dirName);
                }
            }
            catch (Exception ex) 
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandUtility::CreateDirectory()", ex.Message);
            }

            // Success is judged by whether the folder exists afterwards, so a folder that was
            // already there gives true, and a blank name or a failed create gives false.
            if (!string.IsNullOrWhiteSpace(dirName) && (Directory.Exists(dirName)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Cleanup a directory
        public static void CleanupDirectory(string dirName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(dirName) && (Directory.Exists(dirName)))
                {
                    // The recursive flag removes all files and subfolders; if one item cannot be
                    // removed, the error is logged and what was already deleted stays deleted.
                    Directory.Delete(dirName, true);
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandUtility::CleanupDirectory()", ex.Message);
            }
        }

        // Return a string value stored in registry
        public static string GetRegistryStringValue(string key, string valueName)
        {
            // Blank arguments, a missing key or a non-string value leave this empty; a value name
            // absent from an existing key makes GetValue return null, so null is returned then.
            string regValue = string.Empty;
            if ((!string.IsNullOrWhiteSpace(key)) && (!string.IsNullOrWhiteSpace(valueName)))
            {
                try
                {
                    // The key path is taken relative to HKEY_CURRENT_USER and opened read-only;
                    // OpenSubKey returns null when the key does not exist.
                    using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
                    {
                        if (regKey != null)
                        {
                            regValue = (string)regKey.GetValue(valueName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, "HPOnDemandUtility::GetRegistryStringValue()", ex.Message);
                }
            }
            return regValue;
        }
    }
}
