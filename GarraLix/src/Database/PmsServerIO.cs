using System;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;
using GarraLix.Services;
using ModernHttpClient;
using GarraLix.Interfaces;

using Newtonsoft.Json;
using System.Collections.Generic;

using System.Security;

using System.Threading.Tasks;
using System.Security.Principal;


namespace GarraLix.Database
{
    public class PmsServerIO : IASTDataClient
    {
        public static showLoginDelegate loginFunction = null;
        /// <summary>
        /// Sets the function that is called to display the login form.
        /// Should only be called from the UI discipline as the action will be
        /// handled by the GUI thread.
        /// </summary>
        /// <param name="functionName">The name of the function to call</param>
        public static void SetLoginDisplay(showLoginDelegate functionName)
        {
            loginFunction = functionName;
        }
        public delegate Int32 showLoginDelegate();

        /// <summary>
        /// Calls the function that was specified by SetLoginDisplay method
        /// </summary>
        /// <returns>
        /// -1 = No login form specified
        /// -2 = login form shown and incorrect password entered
        /// 0 = success
        /// </returns>
        public static Int32 ShowLoginForm()
        {
            if (loginFunction != null)
                return loginFunction();
            // No login function specified
            return -1;
        }

        public class WEBServiceGlobal
        {
            public bool connectionError = false;
            // Used to prevent infinite looping of the error handler
            private bool bypassErrorHandler = false;
            public string WebConnect = "";
            public string connectionErrorMessage = "";

            public WEBServiceGlobal(string servername)
            {
                WebConnect = servername;
                if (WebConnect == "")
                    WebConnect = WebServerServiceName;
            }

            public int ShowPmsErrorMessage(object ex)
            {
               if (bypassErrorHandler)
                   return -1;
               return PELNELINGlobal.ShowPmsErrorMessage(ex);
            }

            public void BypassErrorHandler(bool value)
            {
                bypassErrorHandler = value;
            }

            public int DBStatus()
            {
                return 0;
            }

            public string DBMessage()
            {
                return "";
            }
        }

        // Defines the main MTDL website - can be changed during testing
        public static string WebServerServiceName = "https://webtimedl.example/MTDLOauth/";

        public static int getScalarErrorCount = 0;
        public static int getScalarReadCount = 0;
        public static int getScalarSuccessMaxParams = 0;
        public static int getDataSuccessMaxParams = 0;
        public static string lastExceptionError = "";
        public static TokenResponseModel _AccessKey = new TokenResponseModel() { AccessToken = "" };

        // These two string names are used for handling logins with different auth mode
        public static string provider = "";
        public static string providerAuth = "";

        public static string httpErrorMessages = "";
        public static int httpErrorCode = 0;
        public static bool reAuthenticationOption = false;
        private string nullDBString = null;
        private PmsCrypt crypt = new PmsCrypt();
        private string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        public static int testCount = 0;
        public static int maxRequestLength = -1;
        private static int maxChunkSize = 4 * 1024 * 1024;
        public static int[] uploadWipIDList = new int[10];
        public static int[] uploadPartNumber = new int[10];

        public static bool useEncryptedQueries = false;

        private WEBServiceGlobal webServiceGlobal;
        public PmsServerIO()
        {
            webServiceGlobal = new WEBServiceGlobal("");
        }

        public PmsServerIO(string servername)
        {
            webServiceGlobal = new WEBServiceGlobal(servername);
        }
        // -------------------------------------------------
        // Routines to execute a query on the WCF Remote Host

        private System.Data.DataSet ExecuteQuery(PmsIOInfo pmsInfo)
        {
            System.Data.DataSet ds = null;

            try
            {

                ds = GetDataFromHTTPClient(pmsInfo, PmsServerIO.reAuthenticationOption);
            }
            catch (TimeoutException tex)
            {
                webServiceGlobal.ShowPmsErrorMessage(tex);
            }
            catch (Exception ex)
            {
                webServiceGlobal.connectionError = true;
                webServiceGlobal.connectionErrorMessage = ex.Message;
                webServiceGlobal.ShowPmsErrorMessage(ex);
            }
            return ds;
        }

        private async Task<System.Data.DataSet> ExecuteQueryAsync(PmsIOInfo pmsInfo)
        {
            DataSet rtv = null;
            try
            {
                rtv = (System.Data.DataSet)await GetDataFromHTTPClientAsync(pmsInfo);
            }
            catch (TimeoutException tex)
            {
                webServiceGlobal.ShowPmsErrorMessage(tex);
            }
            catch (Exception ex)
            {
                webServiceGlobal.connectionError = true;
                webServiceGlobal.connectionErrorMessage = ex.Message;
                webServiceGlobal.ShowPmsErrorMessage(ex);
            }
            return rtv;
        }


        #region IDBClient Interface implementation

        /// <summary>
        /// Returns a read only DataSet.  Use this method when you only
        /// need to read the data and are not going to update it.
        /// </summary>
        /// <param name="selectStatement">THe query that will be used to retrieve the data</param>
        /// <returns>A DataSet that contains the results of the query</returns>
        public DataSet SelectDataSet(string selectStatement, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = "";
            pmsInfo.UserString2 = selectStatement;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                    if (list[i].GetType() == typeof(System.DateTime))
                    pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);
            }
            return ExecuteQuery(pmsInfo);
        }
        public async Task<DataSet> SelectDataSetASYNC(string selectStatement, params object[] list)
        {
            System.Data.DataSet ds = null;
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = "";
            pmsInfo.UserString2 = selectStatement;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                    if (list[i].GetType() == typeof(System.DateTime))
                        pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);
            }
            ds = await ExecuteQueryAsync(pmsInfo);
            return ds;
        }
        //-------------------------------------------------------
        /// <summary>
        /// Returns a read only DataSet that is given a name.  Use this method when you only
        /// need to read the data and are not going to update it.
        /// </summary>
        /// <param name="datasetName">The name to assign to this dataset.  The MTDL Data.cs file uses the name to identify the dataset.</param>
        /// <param name="selectStatement">THe query that will be used to retrieve the data</param>
        /// <returns>A DataSet that contains the results of the query</returns>
        public DataSet SelectNamedDataSet(string datasetName, string selectStatement, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = datasetName;
            pmsInfo.UserString2 = selectStatement;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                if (list[i].GetType() == typeof(System.DateTime))
                    pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);
            }
            return ExecuteQuery(pmsInfo);
        }
        //------------------------------------------------------------------
        public async Task<DataSet> SelectNamedDataSetASYNC(string datasetName, string selectStatement, params object[] list)
        {
            System.Data.DataSet ds = null;
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = datasetName;
            pmsInfo.UserString2 = selectStatement;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                if (list[i].GetType() == typeof(System.DateTime))
                    pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);
            }
            ds = await ExecuteQueryAsync(pmsInfo);
            return ds;
        }

        /// <summary>
        /// Refresh Access Token
        /// Begins by creating a new refresh token
        /// </summary>
        /// <returns>
        /// -2 = Error - invalid results return by Login Service
        /// -1 = No login form specified
        /// 0 = success
        /// </returns>
        private int RefreshAccessToken()
        {
            int rtv = -1;
            try
            {
                if ((provider == "Star") && (providerAuth.Length > 0))
                {
                    string staffEmail = _AccessKey.StaffEmail;
                    string staffRef = _AccessKey.StaffRef;
                    string result = Login(staffEmail, providerAuth);
                    if (result.Length > 4) // Atleast 5 chars long - Succes
                    {
                        _AccessKey.StaffEmail = staffEmail;
                        _AccessKey.StaffRef = staffRef;
                        rtv = 0;
                    }
                }
            }
            catch
            {
                rtv = -2;
            }
            if (rtv < 0)
                rtv = ShowLoginForm();
            return rtv;
        }

        /// <summary>
        /// Retrieve data from web service.  
        ///
        /// Called by GetDataFromHTTPClient exclusively.  Its main purpose is to remain in a
        /// loop and re-authenticate if specified and an unauthorized error was returned.
        ///
        /// RefreshAccessToken and Login Forms functions are called if that happens.
        /// 
        /// It is important to remember that the HttpClient constructor loads the dll each time it
        /// is called so it's not a good idea to call it more the once per function that requies
        /// a data transfer.
        ///
        /// </summary>
        /// <param name="pmsInfo">Request</param>
        /// <param name="reAuthenticate">True if authentication is to be immediately restored</param>
        /// <returns>Sucessful DataSet or null if a failure occurred</returns>
        private System.Data.DataSet GetDataFromHTTPClient(PmsIOInfo pmsInfo, bool reAuthenticate)
        {
            bool reAuthenticated = false;
            System.Data.DataSet ds = null;
            do
            {
                if (reAuthenticate)
                    PmsServerIO.httpErrorCode = 0;
                ds = GetDataFromHTTPClient(pmsInfo);
                if (PmsServerIO.httpErrorCode == 401)
                {
                    // One refresh per call: a 401 after a good refresh ends the loop.
                    reAuthenticated = reAuthenticate && !reAuthenticated && RefreshAccessToken() >= 0;
                }
            } while (reAuthenticate &&
                     (PmsServerIO.httpErrorCode == 401) &&
                     (reAuthenticated != false));

            return ds;
        }


        /// <summary>
        /// Retrieve Scalar data from web service.  
        ///
        /// Called by GetScalarFromHTTPClient exclusively.  Its main purpose is to remain in a
        /// loop and re-authenticate if specified and an unauthorized error was returned.
        ///
        /// RefreshAccessToken and Login Forms functions are called if that happens.
        /// 
        /// It is important to remember that the HttpClient constructor loads the dll each time it
        /// is called so it's not a good idea to call it more the once per function that requies
        /// a data transfer.
        ///
        /// </summary>
        /// <param name="pmsInfo">Request</param>
        /// <param name="reAuthenticate">True if authentication is to be immediately restored</param>
        /// <returns>Sucessful Scalar data or null if a failure occurred</returns>
        private object GetScalarFromHTTPClient(PmsIOInfo pmsInfo, int timeoutInSeconds, bool reAuthenticate)
        {
            bool reAuthenticated = false;
            object val = null;
            do
            {
                if (reAuthenticate)
                    PmsServerIO.httpErrorCode = 0;
                val = GetScalarFromHTTPClient(pmsInfo, timeoutInSeconds);
                if (PmsServerIO.httpErrorCode == 401)
                {
                    // One refresh per call: a 401 after a good refresh ends the loop.
                    reAuthenticated = reAuthenticate && !reAuthenticated && RefreshAccessToken() >= 0;
                }
            } while (reAuthenticate &&
                     (PmsServerIO.httpErrorCode == 401) &&
                     (reAuthenticated != false));

            return val;
        }

        /// <summary>
        /// Execute a non query on the web service.  
        ///
        /// Called by ExecuteNonQuery exclusively.  Its main purpose is to remain in a
        /// loop and re-authenticate if specified and an unauthorized error was returned.
        ///
        /// RefreshAccessToken and Login Forms functions are called if that happens.
        /// 
        /// It is important to remember that the HttpClient constructor loads the dll each time it
        /// is called so it's not a good idea to call it more the once per function that requies
        /// a data transfer.
        ///
        /// </summary>
        /// <param name="pmsInfo">Request</param>
        /// <param name="reAuthenticate">True if authentication is to be immediately restored</param>
        /// <returns>The number of rows that were affected</returns>
        private int ExecuteNonQueryFromHTTPClient(PmsIOInfo pmsInfo, bool reAuthenticate)
        {
            bool reAuthenticated = false;
            int rows = 0;
            do
            {
                if (reAuthenticate)
                    PmsServerIO.httpErrorCode = 0;
                rows = ExecuteNonQueryFromHTTPClient(pmsInfo);
                if (PmsServerIO.httpErrorCode == 401)
                {
                    // One refresh per call: a 401 after a good refresh ends the loop.
                    reAuthenticated = reAuthenticate && !reAuthenticated && RefreshAccessToken() >= 0;
                }
            } while (reAuthenticate &&
                     (PmsServerIO.httpErrorCode == 401) &&
                     (reAuthenticated != false));

            return rows;
        }

        /// <summary>
        /// Convert PmsIOInfo to a JSON string - This causes the DataSize coming through the web service to be much smaller
        /// The Newtonsoft command seems to serialize the entire string object
        /// </summary>
        /// <param name="T"></param>
        /// <returns></returns>
        private string ToJSON(object T)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(T.GetType());

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, T);
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Retrieves the webresult into a Dataset for our ADODataSet object
        /// </summary>
        /// <param name="pmsInfo">PmsIOInfo class containing all information on query to be continued</param>
        /// <returns>The result of the query on the remote server</returns>
        private System.Data.DataSet GetDataFromHTTPClient(PmsIOInfo pmsInfo)
        {
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                System.Data.DataSet ds = null;  // Returned dataset

                WebConnectionOptions(httpClient);
                string json = ToJSON(pmsInfo);
                if (PmsServerIO.useEncryptedQueries)
                    json = ToJSON(crypt.Encrypt(json, encryptionKey));
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync(!PmsServerIO.useEncryptedQueries ? "api/ASTEEWS/ExecuteQuery" : "api/ASTEEWS/ExecuteQueryX", content).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    if (pmsInfo.QueryArray.Count > PmsServerIO.getDataSuccessMaxParams)
                        PmsServerIO.getDataSuccessMaxParams = pmsInfo.QueryArray.Count;
                    result = (string)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result, typeof(string));
                }
                else
                {
                    ExtractResponseErrors(response);
                }


                try
                {
                    ds = (System.Data.DataSet)JsonConvert.DeserializeObject(result, typeof(System.Data.DataSet));
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

                return ds;
            }
        }
        private async Task<System.Data.DataSet> GetDataFromHTTPClientAsync(PmsIOInfo pmsInfo)
        {
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                System.Data.DataSet ds = null;

                WebConnectionOptions(httpClient);
                string json = ToJSON(pmsInfo);
                if (PmsServerIO.useEncryptedQueries)
                    json = ToJSON(crypt.Encrypt(json, encryptionKey));
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(!PmsServerIO.useEncryptedQueries ? "api/ASTEEWS/ExecuteQuery" : "api/ASTEEWS/ExecuteQueryX", content);
                if (!response.IsSuccessStatusCode)
                    ExtractResponseErrors(response);
                HttpContent bodyContent = response.Content;

                String responseFromServer = await bodyContent.ReadAsStringAsync();

                JsonTextReader reader = new JsonTextReader(new StringReader(responseFromServer));
                string result = "";

                while (reader.Read())
                {
                    if (reader.Value != null)
                    {

                        result = result + reader.Value;
                    }
                }

                try
                {
                    ds = (System.Data.DataSet)JsonConvert.DeserializeObject(result, typeof(System.Data.DataSet));
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

                return ds;
            }
        }

        /// <summary>
        /// Execute Non Query, e.g., insert or update, command
        /// </summary>
        /// <param name="pmsInfo">Request</param>
        /// <returns>The number of rows that were affected by the execute command</returns>
        private int ExecuteNonQueryFromHTTPClient(PmsIOInfo pmsInfo)
        {

            int returnValue = 0;
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);
                string json = ToJSON(pmsInfo);
                if (PmsServerIO.useEncryptedQueries)
                    json = ToJSON(crypt.Encrypt(json, encryptionKey));
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync(!PmsServerIO.useEncryptedQueries ? "api/ASTEEWS/ExecuteNonQuery" : "api/ASTEEWS/ExecuteNonQueryX", content).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    result = response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    ExtractResponseErrors(response);
                }

                try
                {
                    returnValue = (int)JsonConvert.DeserializeObject(result, typeof(int));
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Get Next Number from the Server
        /// </summary>
        /// <param name="pmsInfo"></param>
        /// <returns></returns>
        private int GetNextNumFromHTTPClient(PmsIOInfo pmsInfo)
        {
            int returnValue = 0;
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);
                HttpContent content = new StringContent(ToJSON(pmsInfo), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync("api/ASTEEWS/GetNextNum", content).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {

                    result = response.Content.ReadAsStringAsync().Result;

                }
                else
                {
                    ExtractResponseErrors(response);
                }
                try
                {
                    returnValue = (int)JsonConvert.DeserializeObject(result, typeof(int));
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// GetTshdetailNextnum
        /// </summary>
        /// <param name="pmsInfo"></param>
        /// <returns></returns>
        private int GetTshdetailNextnumFromHTTPClient(PmsIOInfo pmsInfo)
        {
            int returnValue = 0;
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);
                HttpContent content = new StringContent(ToJSON(pmsInfo), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync("api/ASTEEWS/GetTshdetailNextNum", content).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    result = response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    ExtractResponseErrors(response);
                }
                try
                {
                    returnValue = (int)JsonConvert.DeserializeObject(result, typeof(int));
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Retrieves and returns a single value from the database
        /// </summary>
        /// <param name="pmsInfo">Request</param>
        /// <returns>The result of the query on the remote server</returns>
        private object GetScalarFromHTTPClient(PmsIOInfo pmsInfo, int timeoutInSeconds)
        {
            object scalar = null;

            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);
                if (timeoutInSeconds != 0)
                {
                    httpClient.Timeout = new TimeSpan(0, 0, timeoutInSeconds);
                }
                string json = ToJSON(pmsInfo);
                if (PmsServerIO.useEncryptedQueries)
                    json = ToJSON(crypt.Encrypt(json, encryptionKey));
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync(!PmsServerIO.useEncryptedQueries ? "api/ASTEEWS/ExecuteScalar" : "api/ASTEEWS/ExecuteScalarX", content).Result;
                string result = "";
                PmsServerIO.getScalarReadCount++;
                // EXtract the errors for unauthorized codes - 401
                if (response.IsSuccessStatusCode)
                {
                    if (pmsInfo.QueryArray.Count > PmsServerIO.getScalarSuccessMaxParams)
                        PmsServerIO.getScalarSuccessMaxParams = pmsInfo.QueryArray.Count;
                    result = response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    PmsServerIO.getScalarErrorCount++;
                    ExtractResponseErrors(response);
                }



                try
                {
                    scalar = JsonConvert.DeserializeObject(result, typeof(object));
                }
                catch (Exception e)
                {
                    PmsServerIO.lastExceptionError = e.Message;

                    Console.Write(e.Message);
                }

                return scalar;
            }
        }

        /// <summary>
        /// Retrieve data for Receipts and Remittance Advice - Similar to GetDataFromHTTPClient but returns
        /// array with tmp_nextnum returned attached correctly.
        /// </summary>
        /// <returns>The result of the query on the remote server</returns>
        public System.Data.DataSet ReceiptsHTTPClient(string function, int WipID)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString2 = function;
            pmsInfo.UserInt3 = WipID;

            string json = ToJSON(pmsInfo);
            return ReceiptsHTTPClient(json, PmsServerIO.reAuthenticationOption);
        }

        /// <summary>
        /// Retrieve data for Receipts and Remittance Advice - Similar to GetDataFromHTTPClient but returns
        /// array with tmp_nextnum returned attached correctly.
        /// </summary>
        /// <returns>The result of the query on the remote server</returns>
        public System.Data.DataSet ReceiptsHTTPClient(string function, int WipID, string computerName, string b64Data)
        {
            if (PmsServerIO.maxRequestLength == -1)
            {
                // Get maximum request length from web server
                try
                {
                    DataSet ds = ReceiptsHTTPClient("GETMAXREQUESTLENGTH", 0);
                    if ((ds != null) && (ds.Tables.Count == 1) && (ds.Tables[0].Rows.Count == 1) &&
                        ds.Tables[0].Columns.Contains("MaxRequestLength"))
                    {
                        PmsServerIO.maxRequestLength = Convert.ToInt32(ds.Tables[0].Rows[0]["MaxRequestLength"]);
                    }
                }
                catch
                {
                    PmsServerIO.maxRequestLength = PmsServerIO.maxChunkSize;
                }
                finally
                {
                    if (PmsServerIO.maxRequestLength <= 1024)
                        PmsServerIO.maxRequestLength = PmsServerIO.maxChunkSize;
                    PmsServerIO.maxChunkSize = ((PmsServerIO.maxRequestLength / 1024) / 100) * 70 * 1024;
                }
            }

            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString2 = function;
            pmsInfo.UserString3 = b64Data;
            pmsInfo.UserInt3 = WipID;

            string json = ToJSON(pmsInfo);

            // If small enough just send it as before
            if (json.Length <= PmsServerIO.maxChunkSize)
            {

                return ReceiptsHTTPClient(json, PmsServerIO.reAuthenticationOption);
            }

            pmsInfo.UserString1 = string.Format("{0}_{1}", computerName, WipID);
            // Look for the wipid in the upload wipid list to see if we have an upload in progress
            int testNumber = 0;
            for (; (testNumber < 10) && PmsServerIO.uploadWipIDList[testNumber] != WipID; testNumber++)
            { }
            if (testNumber > 9)
            {
                // No upload found for the wipid look for an empty spot in the upload list
                for (testNumber = 0; (testNumber < 10) && PmsServerIO.uploadWipIDList[testNumber] != 0; testNumber++)
                { }
                // All upload list spot are used up
                if (testNumber > 9)
                {
                    testNumber = 0;
                }
                PmsServerIO.uploadWipIDList[testNumber] = WipID;
                PmsServerIO.uploadPartNumber[testNumber] = 0;
            }
            // Send the message in chunks
            pmsInfo.UserInt1 = 0;
            pmsInfo.UserInt2 = (json.Length + PmsServerIO.maxChunkSize - 1) / PmsServerIO.maxChunkSize;
            int offset = 0;
            while (offset < b64Data.Length)
            {
                pmsInfo.UserInt1++;
                int b64Len = b64Data.Length - offset;
                if (b64Len > PmsServerIO.maxChunkSize)
                    b64Len = PmsServerIO.maxChunkSize;
                int preLen = 1024;
                while (true)
                {
                    pmsInfo.UserString3 = b64Data.Substring(offset, b64Len);
                    json = ToJSON(pmsInfo);
                    if (json.Length <= PmsServerIO.maxRequestLength)
                        break;

                    b64Len = b64Len - preLen;
                    if (b64Len <= 0)
                        break;
                }
                if (pmsInfo.UserInt1 > PmsServerIO.uploadPartNumber[testNumber])
                {
                    ReceiptsHTTPClient(json, PmsServerIO.reAuthenticationOption);
                    PmsServerIO.uploadPartNumber[testNumber] = pmsInfo.UserInt1;
                }
                offset += b64Len;
            }
            pmsInfo.UserInt2 = 999999999;
            pmsInfo.UserString3 = "";
            json = ToJSON(pmsInfo);
            // Send the non-1000s message with the last block
            DataSet returnDS = ReceiptsHTTPClient(json, PmsServerIO.reAuthenticationOption);
            PmsServerIO.uploadPartNumber[testNumber] = 0;
            PmsServerIO.uploadWipIDList[testNumber] = 0;
            return returnDS;
        }

        /// <summary>
        /// Retrieve data from web service.  
        ///
        /// Called by ReceiptsHTTPClient exclusively.  Its main purpose is to remain in a
        /// loop and re-authenticate if specified and an unauthorized error was returned.
        ///
        /// RefreshAccessToken and Login Forms functions are called if that happens.
        /// 
        /// It is important to remember that the HttpClient constructor loads the dll each time it
        /// is called so it's not a good idea to call it more the once per function that requies
        /// a data transfer.
        ///
        /// </summary>
        /// <param name="jsonData">Request</param>
        /// <param name="reAuthenticate">True if authentication is to be immediately restored</param>
        /// <returns>Sucessful DataSet or null if a failure occurred</returns>
        private System.Data.DataSet ReceiptsHTTPClient(string jsonData, bool reAuthenticate)
        {
            bool reAuthenticated = false;
            System.Data.DataSet ds = null;
            do
            {
                if (reAuthenticate)
                    PmsServerIO.httpErrorCode = 0;
                ds = ReceiptsHTTPClientCall(jsonData);
                if (PmsServerIO.httpErrorCode == 401)
                {
                    // One refresh per call: a 401 after a good refresh ends the loop.
                    reAuthenticated = reAuthenticate && !reAuthenticated && RefreshAccessToken() >= 0;
                }
            } while (reAuthenticate &&
                     (PmsServerIO.httpErrorCode == 401) &&
                     (reAuthenticated != false));

            return ds;
        }

        /// <summary>
        /// Called by ReceiptsHTTPClient and ReceiptsHTTPClient with extended parameters - contains
        /// the actual server connect exchange
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public DataSet ReceiptsHTTPClientCall(string jsonData)
        {
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                System.Data.DataSet ds = null;

                WebConnectionOptions(httpClient);
                if (PmsServerIO.useEncryptedQueries)
                    jsonData = ToJSON(crypt.Encrypt(jsonData, encryptionKey));
                HttpContent content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync(!PmsServerIO.useEncryptedQueries ? "api/ASTEEWS/ExecuteQueryReceipt" : "api/ASTEEWS/ExecuteQueryReceiptX", content).Result;
                string result = "";
                if (response.IsSuccessStatusCode)
                {
                    result = (string)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result, typeof(string));
                }
                else
                {
                    ExtractResponseErrors(response);
                }


                try
                {
                    ds = (System.Data.DataSet)JsonConvert.DeserializeObject(result, typeof(System.Data.DataSet));
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }

                return ds;
            }
        }
        /// <summary>
        /// Resets the MTDL WebService Connection Pool Count 
        /// </summary>
        public void ResetWebServiceConnections()
        {
            try
            {
                if (!String.IsNullOrEmpty(PmsServerIO.WebServerServiceName))
                    System.Net.ServicePointManager.FindServicePoint(new Uri(PmsServerIO.WebServerServiceName)).CloseConnectionGroup(null);
            }
            catch { }
        }

        private void WebConnectionOptions(HttpClient httpClient)
        {
            WebConnectionOptions(httpClient, PmsServerIO._AccessKey.AccessToken);
        }

        private void WebConnectionOptions(HttpClient httpClient, string accessToken)
        {
            httpClient.BaseAddress = new Uri(PmsServerIO.WebServerServiceName);
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Ensure the bearer access token is attached
            if (accessToken.Length > 4)
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            ServicePoint sp = ServicePointManager.FindServicePoint(httpClient.BaseAddress);
            sp.SetTcpKeepAlive(false, 0, 0); 
        }

        /// <summary>
        /// Gets the value from the query
        /// </summary>
        /// <param name="selectStatement">THe query that will be used to retrieve the data</param>
        /// <returns>The result of the query</returns>
        public object SelectScalar(string selectStatement, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = selectStatement;
            for (int i = 0; i < list.Length; i++)
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                    if (list[i].GetType() == typeof(System.DateTime))
                    pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);

            return GetScalarFromHTTPClient(pmsInfo, 0, PmsServerIO.reAuthenticationOption);
        }

        public object SelectScalarWithTimeout(string selectStatement, int timeoutInSeconds, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = selectStatement;
            for (int i = 0; i < list.Length; i++)
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                    if (list[i].GetType() == typeof(System.DateTime))
                    pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);

            return GetScalarFromHTTPClient(pmsInfo, timeoutInSeconds, PmsServerIO.reAuthenticationOption);
        }

        /// <summary>
        /// Used to execute insert, update, and delete queries
        /// </summary>
        /// <param name="updateCommand">Insert, Update, or Delete query</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string updateCommand, params object[] list)
        {
            PmsIOInfo pmsInfo = new PmsIOInfo();
            pmsInfo.UserString1 = updateCommand;
            for (int i = 0; i < list.Length; i++)
                if (list[i] == DBNull.Value)
                    pmsInfo.QueryArray.Add(nullDBString);
                else
                    if (list[i].GetType() == typeof(System.DateTime))
                    pmsInfo.QueryArray.Add(Convert.ToDateTime(list[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    pmsInfo.QueryArray.Add(list[i]);

            return ExecuteNonQueryFromHTTPClient(pmsInfo, PmsServerIO.reAuthenticationOption);
        }
        /// <summary>
        /// Gets the next number in a locking manner (for multiple users who could get the same number
        /// if they both use the value simultaneously)
        /// </summary>
        /// <param name="tablename">Table name in which we are fetching the next number for</param>
        /// <returns>The next number for the specified table</returns>
        public int GetNextnum(string tablename)
        {
            var pmsIOInfo = new PmsIOInfo(tablename);

            return GetNextNumFromHTTPClient(pmsIOInfo);
        }

        /// <summary>
        /// Gets the next number for the tshdetail table based on uniqueRef and batchNumber
        /// </summary>
        /// <param name="uniqueRef">Stored as serial in Postgres - Not available on HOST</param>
        /// <param name="batchNumber">Batch number for the numbers</param>
        /// <returns>The next number for the tshdetail table since it has a combined primary key</returns>
        public int GetTshdetailNextnum(int uniqueRef, int batchNumber)
        {
            var pmsIOInfo = new PmsIOInfo(uniqueRef, batchNumber);

            return GetTshdetailNextnumFromHTTPClient(pmsIOInfo);
        }

        /// <summary>
        /// Updates the server date in the database's time zone from the Datset's time zone
        /// </summary>
        /// <param name="dataSet">A DataSet</param>
        private void AdjustDSTimeZone(System.Data.DataSet dataSet)
        {
            foreach (DataTable dataTable in dataSet.Tables)
            {
                DataColumnCollection columns = dataTable.Columns;
                int[] dateColumns = new int[columns.Count];
                int dateColumnCount = 0;
                // build an array containing references to all columns of type DateTime
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].DataType == typeof(DateTime))
                    {
                        dateColumns[dateColumnCount] = i;
                        dateColumnCount++;
                    }
                }
                // if the table does not have any columns of type DateTime don't bother checking the rows for values
                if (dateColumnCount > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        switch (dataRow.RowState)
                        {
                            case DataRowState.Unchanged:
                                AdjustDateTimeValues(dataRow, dateColumns, dateColumnCount);
                                dataRow.AcceptChanges();
                                break;
                            case DataRowState.Added:
                                AdjustDateTimeValues(dataRow, dateColumns, dateColumnCount);
                                break;
                            case DataRowState.Modified:
                                AdjustDateTimeValues(dataRow, dateColumns, dateColumnCount);
                                break;
                            case DataRowState.Deleted:
                                dataRow.RejectChanges();
                                AdjustDateTimeValues(dataRow, dateColumns, dateColumnCount);
                                dataRow.AcceptChanges();
                                dataRow.Delete();
                                break;
                            default:
                                throw new ApplicationException("You must add a case statement that handles the new version of the dataset.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the DateTime columns to their new values
        /// </summary>
        /// <param name="row">Row to change</param>
        /// <param name="ColumnNumbers">Array containing the numbers of Date/Time Column </param>
        /// <param name="columnCount">Number of columns that contain Date/Time values</param>
        private void AdjustDateTimeValues(DataRow row, int[] ColumnNumbers, int columnCount)
        {
            for (int i = 0; i < columnCount; i++)
            {
                int columnNumber = ColumnNumbers[i];
                if (row[columnNumber] != DBNull.Value)
                {
                    row[columnNumber] = ((DateTime)row[columnNumber]).ToUniversalTime();
                }
            }
        }

        /// <summary>
        /// Used to start a transaction.  Since it is locking on the server, this method does nothing
        /// </summary>
        /// <returns>zero</returns>
        public int StartTransaction()
        {
            return 0;
        }

        /// <summary>
        /// Used to end a transaction.  Since it is locking on the server, this method does nothing
        /// </summary>
        /// <returns></returns>
        public int EndTransaction(bool rollBack)
        {
            return 0;
        }

        /// <summary>
        /// Called when checking for errors
        /// </summary>
        /// <returns>Zero for no error, positive for a warning, and negative for an error</returns>
        public int ErrorCode()
        {
            return webServiceGlobal.DBStatus();
        }

        /// <summary>
        /// Called when checking for errors
        /// </summary>
        /// <returns>An error message or a blank string if no error message is found</returns>
        public string ErrorMessage()
        {
            return string.Format("PELNELINGlobal={0}, LastError={1}, ScalarRead/Errors={2}/{3}", webServiceGlobal.DBMessage(), PmsServerIO.lastExceptionError,
                PmsServerIO.getScalarReadCount, PmsServerIO.getScalarErrorCount);
        }
        /// <summary>
        /// Called when checking for errors
        /// </summary>
        /// <returns>An exception object that was filled or a null</returns>
        public System.Exception ErrorException()
        {
            return null;
        }

        /// <summary>
        /// Called to clear error conditions
        /// </summary>
        public void ErrorStatusReset()
        {
        }

        /// <summary>
        /// Called to enable or disable the error handler
        /// </summary>
        public bool ErrorHandlerEnabled
        {
            set
            {
                webServiceGlobal.BypassErrorHandler(!value);
            }
        }

        /// <summary>
        /// Calls the Account/Register routine with given parameters in PMS_Shared.Utilities.LoginModel
        /// converted to JSON and sent to the AccountController Register routine.
        /// </summary>
        /// <param name="username">Email ID used for login - email address</param>
        /// <param name="password">Password to induce login</param>
        /// <param name="confirmPassword">Password confirmation field</param>
        /// <param name="staffRef">The Staff ID required to validate the registration</param>
        /// <param name="staffPassword">The Staff ID's password used to validate the registration</param>
        /// <returns>True if registration successful</returns>
        public Boolean Register(string username, string password, string confirmPassword, string staffRef, string staffPassword)
        {
            bool rtv = false;

            RegisterModel rm = new RegisterModel()
            {
                ConfirmPassword = confirmPassword,
                Password = password,
                Email = username,
                StaffRef = staffRef,
                StaffPassword = staffPassword
            };

            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);

                HttpContent content = new StringContent(ToJSON(rm), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync("api/Account/Register", content).Result;
                if (response.IsSuccessStatusCode)
                {
                    string result = (string)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result, typeof(string));
                    rtv = true;
                }
                else
                {
                    ExtractResponseErrors(response);
                }
            }
            return rtv;
        }

        public async Task<string> ObtainLocalAccessToken(RegisterExternalBindingModel model)
        {
            string result = "";
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient, "");
                string requestPathQuery = string.Format("api/Account/ObtainLocalAccessToken?provider={0}&externalAccessToken={1}&staffEmail={2}",
                    WebUtility.UrlEncode(model.Provider), WebUtility.UrlEncode(model.ExternalAccessToken), WebUtility.UrlEncode(model.StaffRef));

                HttpResponseMessage response = await httpClient.GetAsync(requestPathQuery);

                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var taskResult = await response.Content.ReadAsStringAsync();
                        TokenResponseModel tokenResult = JsonConvert.DeserializeObject<TokenResponseModel>(taskResult);
                        result = tokenResult.AccessToken;
                        _AccessKey = tokenResult;
                        return result;
                    }
                    else
                    {
                        ExtractResponseErrors(response);
                    }
                }
                catch
                {
                    throw;
                }
            }
            return null;
        }

        public async Task<string> RegisterExternalAsync(RegisterExternalBindingModel model)
        {
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {

                WebConnectionOptions(httpClient, "");
                HttpContent content = new StringContent(ToJSON(model), System.Text.Encoding.UTF8, "application/json");

                // Instead of using HttpResponseMessage response = httpClient.PostAsync("api/Account/RegisterExternal", content).Result;
                // which blocks thread the following code awaits after the response from the host
                HttpResponseMessage response = await httpClient.PostAsync("api/Account/RegisterExternal", content);
                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var r1 = await response.Content.ReadAsStringAsync();
                        TokenResponseModel tokenResult = JsonConvert.DeserializeObject<TokenResponseModel>(r1);
                        if (tokenResult.AccessToken.Length > 4)
                            _AccessKey = tokenResult;
                        return tokenResult.AccessToken;
                    }
                    else
                    {
                        ExtractResponseErrors(response);
                    }
                }
                catch
                {
                    return response.StatusCode.ToString();
                }
            }
            return null;
        }

        public string ExchangeToken(string exchangeCode, string redirect)
        {
            string rtv = "";
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);
                HttpContent content = new StringContent(
                    string.Format("grant_type=authorization_code&code={0}&redirect_uri={1}",
                    WebUtility.UrlEncode(exchangeCode),
                    WebUtility.UrlEncode(redirect)), System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

                HttpResponseMessage response = httpClient.PostAsync("Token", content).Result;
                if (response.IsSuccessStatusCode)
                {
                    TokenResponseModel tokenResult = JsonConvert.DeserializeObject<TokenResponseModel>(response.Content.ReadAsStringAsync().Result);
                    rtv = tokenResult.AccessToken;
                    _AccessKey = tokenResult;
                }
                else
                {
                    ExtractResponseErrors(response);
                }
            }
            return rtv;
        }

        public string Login(string username, string password)
        {
            string rtv = "";
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);
                HttpContent content = new StringContent(
                    string.Format("username={0}&password={1}&grant_type=password", WebUtility.UrlEncode(username), WebUtility.UrlEncode(password)),
                    System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

                HttpResponseMessage response = httpClient.PostAsync("Token", content).Result;
                if (response.IsSuccessStatusCode)
                {
                    TokenResponseModel tokenResult = JsonConvert.DeserializeObject<TokenResponseModel>(response.Content.ReadAsStringAsync().Result);
                    rtv = tokenResult.AccessToken;
                    _AccessKey = tokenResult;
                }
                else
                {
                    ExtractResponseErrors(response);
                }
            }
            return rtv;
        }

        public Boolean Logout()
        {
            bool rtv = false;

            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient);

                HttpContent content = new StringContent(ToJSON(""), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync("api/Account/Logout", content).Result;
                if (response.IsSuccessStatusCode)
                {
                    _AccessKey.AccessToken = "";
                    rtv = true;
                }
                else
                {
                    ExtractResponseErrors(response);
                }
            }
            return rtv;
        }

        public List<ExternalLoginViewModel> GetExternalLoginProviders()
        {
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient, "");
                HttpResponseMessage response = httpClient.GetAsync("api/Account/ExternalLogins?returnURl=%2F&generateState=true").Result;
                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return (JsonConvert.DeserializeObject<List<ExternalLoginViewModel>>(response.Content.ReadAsStringAsync().Result));
                    }
                    else
                    {
                        ExtractResponseErrors(response);
                    }
                }
                catch (Exception ex)
                {
                    throw new SecurityException("No external providers", ex);
                }
            }
            return null;
        }

        public Object GetUserInfo(string externalAccessToken)
        {

            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                WebConnectionOptions(httpClient, externalAccessToken);

                HttpResponseMessage response = httpClient.GetAsync("api/Account/UserInfo").Result;

                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<UserInfoViewModel>(response.Content.ReadAsStringAsync().Result);
                    }
                    else
                    {
                        ExtractResponseErrors(response);
                    }
                }
                catch
                {
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the Account/Register routine with given parameters in PMS_Shared.Utilities.LoginModel
        /// converted to JSON and sent to the AccountController Register routine.
        /// </summary>
        /// <param name="username">Email ID used for login - email address</param>
        /// <param name="password">Password to induce login</param>
        /// <param name="confirmPassword">Password confirmation field</param>
        /// <param name="staffRef">The Staff ID required to validate the registration</param>
        /// <param name="staffPassword">The Staff ID's password used to validate the registration</param>
        /// <returns>True if registration successful</returns>
        public async Task<Boolean> RegisterAsync(string username, string password, string confirmPassword, string staffRef, string staffPassword)
        {
            using (HttpClient httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {

                RegisterModel rm = new RegisterModel()
                {
                    ConfirmPassword = confirmPassword,
                    Password = password,
                    Email = username,
                    StaffRef = staffRef,
                    StaffPassword = staffPassword
                };

                httpClient.BaseAddress = new Uri(WebServerServiceName);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpContent content = new StringContent(JsonConvert.SerializeObject(rm), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(String.Format("{0}{1}", WebServerServiceName, "api/Account/Register"), content);
                if (response.IsSuccessStatusCode)
                {
                    string result = (string)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result, typeof(string));
                    return true;
                }
                else
                {
                    ExtractResponseErrors(response);
                }
            }
            return false;
        }

        public string ExtractResponseErrors(HttpResponseMessage response)
        {
            string errorString = "";
            string jsonResponsreString = response.Content.ReadAsStringAsync().Result;
            var defaultAnonymousTypeObjectArray = new
            {
                Message = "",
                ModelState = new Dictionary<string, string[]>()
            };

            try
            {
                var responseObject = JsonConvert.DeserializeAnonymousType(
                    jsonResponsreString, defaultAnonymousTypeObjectArray);
                if (responseObject != null)
                {
                    if (responseObject.ModelState != null)
                    {
                        foreach (String[] strings in responseObject.ModelState.Values)
                        {
                            foreach (String s in strings)
                            {
                                if (errorString.Length > 0)
                                    errorString += "\n";
                                errorString += s;
                            }
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    Dictionary<string, string> another = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResponsreString);
                    if (another != null)
                    {
                        foreach (KeyValuePair<string, string> keyValue in another)
                        {
                            if (errorString.Length > 0)
                                errorString += "\n";
                            errorString += keyValue.ToString();
                        }
                    }
                }
                catch { }
            }
            PmsServerIO.httpErrorMessages = errorString;
            PmsServerIO.httpErrorCode = Convert.ToInt32(response.StatusCode);
            return errorString;
        }
        #endregion
    }
}
