// Stand-in for the web service's controllers: the token endpoint, the account endpoints, the remote SQL
// executor (api/ASTEEWS) with its receipt functions, and the maps web service.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server
{
    /// <summary>The signed-in account behind a bearer token.</summary>
    public class SignedInUser
    {
        public string UserID;
        public string Email;
        public string StaffRef;
        public int StaffID;
    }

    /// <summary>The request body the client sends: its PmsIOInfo serialised field by field.</summary>
    public class PmsRequest
    {
        public List<object> QueryArray = new List<object>();
        public int UserInt1, UserInt2, UserInt3;
        public string UserString1 = "", UserString2 = "", UserString3 = "";

        public static PmsRequest Parse(string json)
        {
            var request = new PmsRequest();
            using (var document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                foreach (JsonProperty property in root.EnumerateObject())
                {
                    switch (property.Name)
                    {
                        case "_queryArray":
                            if (property.Value.ValueKind == JsonValueKind.Array)
                                foreach (JsonElement value in property.Value.EnumerateArray())
                                    request.QueryArray.Add(Value(value));
                            break;
                        case "_userInt1": request.UserInt1 = Convert.ToInt32(Value(property.Value) ?? 0); break;
                        case "_userInt2": request.UserInt2 = Convert.ToInt32(Value(property.Value) ?? 0); break;
                        case "_userInt3": request.UserInt3 = Convert.ToInt32(Value(property.Value) ?? 0); break;
                        case "_userString1": request.UserString1 = Convert.ToString(Value(property.Value)) ?? ""; break;
                        case "_userString2": request.UserString2 = Convert.ToString(Value(property.Value)) ?? ""; break;
                        case "_userString3": request.UserString3 = Convert.ToString(Value(property.Value)) ?? ""; break;
                    }
                }
            }
            return request;
        }

        private static object Value(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Null: case JsonValueKind.Undefined: return null;
                case JsonValueKind.True: return 1L;
                case JsonValueKind.False: return 0L;
                case JsonValueKind.Number: return value.TryGetInt64(out long l) ? (object)l : value.GetDouble();
                case JsonValueKind.String: return value.GetString();
                default: return value.GetRawText();
            }
        }
    }

    public class Service
    {
        private readonly ServerDatabase db;
        private readonly int maxRequestLength;

        public Service(ServerDatabase database, int maxRequestLength)
        {
            db = database;
            this.maxRequestLength = maxRequestLength;
        }

        private static async Task<string> Body(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        private static IResult Error(int status, string message)
        {
            string json = JsonSerializer.Serialize(new Dictionary<string, object> { { "Message", message }, { "ModelState", new Dictionary<string, string[]> { { "", new[] { message } } } } });
            return Results.Content(json, "application/json", Encoding.UTF8, status);
        }

        /// <summary>A statement that failed: 500 to the client (its call returns nothing), the reason on the console.</summary>
        private static IResult Failed(Exception e)
        {
            Console.Error.WriteLine("Server: " + e.Message);
            return Error(500, e.Message);
        }

        private static IResult Json(string json)
        {
            return Results.Content(json, "application/json", Encoding.UTF8);
        }

        #region Sign-in

        /// <summary>
        /// Password grant. The client sends "username=..&password=..&grant_type=password" with HTML-encoded values
        /// under an application/json content type; a proper application/x-www-form-urlencoded body is read too.
        /// </summary>
        public async Task<IResult> Token(HttpRequest request)
        {
            string body = await Body(request);
            var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var fixedOrder = Regex.Match(body, @"^username=(.*?)&password=(.*)&grant_type=([a-z_]+)\s*$", RegexOptions.Singleline);
            bool urlEncoded = (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
            if (fixedOrder.Success && !urlEncoded)
            {
                form["username"] = WebUtility.HtmlDecode(fixedOrder.Groups[1].Value);
                form["password"] = WebUtility.HtmlDecode(fixedOrder.Groups[2].Value);
                form["grant_type"] = fixedOrder.Groups[3].Value;
            }
            else
            {
                foreach (string pair in body.Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        form[WebUtility.UrlDecode(pair.Substring(0, equals))] = WebUtility.HtmlDecode(WebUtility.UrlDecode(pair.Substring(equals + 1)));
                }
            }
            if (!form.TryGetValue("grant_type", out string grant) || grant != "password")
                return Error(400, "The grant type is not supported.");
            form.TryGetValue("username", out string username);
            form.TryGetValue("password", out string password);
            DataTable user = db.Query("select UserID, Email, StaffRef from tblUsers where Email = ? and [Password] = ?", username ?? "", password ?? "");
            if (user.Rows.Count != 1)
                return Error(400, "The user name or password is incorrect.");

            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace('+', '-').Replace('/', '_').TrimEnd('=');
            DateTime issued = DateTime.UtcNow, expires = issued.AddDays(14);
            db.Execute("delete from tblAccessTokens where Expires < ?", issued);
            db.Execute("insert into tblAccessTokens (Token, UserID, Expires) values (?,?,?)", token, user.Rows[0]["UserID"], expires);
            string email = Convert.ToString(user.Rows[0]["Email"]);
            var reply = new Dictionary<string, object>
            {
                { "access_token", token }, { "token_type", "bearer" }, { "expires_in", (int)(expires - issued).TotalSeconds },
                { "userName", email }, { "AccessToken", token }, { "StaffEmail", email }, { "StaffRef", user.Rows[0]["StaffRef"] },
                { ".issued", issued.ToString("R") }, { ".expires", expires.ToString("R") }
            };
            return Json(JsonSerializer.Serialize(reply));
        }

        /// <summary>The account behind the request's bearer token, or null.</summary>
        public SignedInUser Authenticate(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            string token = header.Substring(7).Trim();
            DataTable user = db.Query("select u.UserID, u.Email, u.StaffRef, s.StaffID from tblAccessTokens t join tblUsers u on u.UserID = t.UserID " +
                "left join tblStaff s on s.StaffRef = u.StaffRef where t.Token = ? and t.Expires > ?", token, DateTime.UtcNow);
            if (user.Rows.Count != 1) return null;
            DataRow row = user.Rows[0];
            return new SignedInUser { UserID = Convert.ToString(row["UserID"]), Email = Convert.ToString(row["Email"]), StaffRef = Convert.ToString(row["StaffRef"]), StaffID = row["StaffID"] == DBNull.Value ? 0 : Convert.ToInt32(row["StaffID"]) };
        }

        public IResult UserInfo(HttpRequest request)
        {
            SignedInUser user = Authenticate(request);
            if (user == null) return Error(401, "Authorization has been denied for this request.");
            return Json(JsonSerializer.Serialize(new Dictionary<string, object> { { "Email", user.Email }, { "StaffRef", user.StaffRef }, { "UserID", user.UserID }, { "HasRegistered", true }, { "LoginProvider", null } }));
        }

        public IResult Logout(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            if (Authenticate(request) == null) return Error(401, "Authorization has been denied for this request.");
            db.Execute("delete from tblAccessTokens where Token = ?", header.Substring(7).Trim());
            return Results.Ok();
        }

        /// <summary>
        /// Registration: the staff reference and the staff member's own (legacy) password prove who registers;
        /// the account is made for the staff member's e-mail with the new password.
        /// </summary>
        public async Task<IResult> Register(HttpRequest request)
        {
            var model = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var document = JsonDocument.Parse(await Body(request)))
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                        model[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : "";
            }
            catch (JsonException)
            {
                return Error(400, "The request is invalid.");
            }
            model.TryGetValue("Password", out string password);
            model.TryGetValue("ConfirmPassword", out string confirm);
            model.TryGetValue("StaffRef", out string staffRef);
            model.TryGetValue("StaffPassword", out string staffPassword);
            if (string.IsNullOrEmpty(password) || password.Length < 6)
                return Error(400, "The Password must be at least 6 characters long.");
            if (password != confirm)
                return Error(400, "The password and confirmation password do not match.");
            DataTable staff = db.Query("select StaffRef, Email from tblStaff where StaffRef = ? and ifnull([Password],'') = ?", staffRef ?? "", staffPassword ?? "");
            if (staff.Rows.Count != 1)
                return Error(400, "The staff reference or staff password is incorrect.");
            string email = Convert.ToString(staff.Rows[0]["Email"]);
            if (Convert.ToInt32(db.Scalar("select count(*) from tblUsers where Email = ? or StaffRef = ?", email, staff.Rows[0]["StaffRef"])) > 0)
                return Error(400, "Name " + email + " is already taken.");
            db.Execute("insert into tblUsers (UserID, Email, [Password], StaffRef) values (?,?,?,?)", Guid.NewGuid().ToString(), email, password, staff.Rows[0]["StaffRef"]);
            return Results.Ok();
        }

        #endregion

        #region Remote SQL

        private async Task<(PmsRequest, SignedInUser, IResult)> Open(HttpRequest request, bool anonymousAllowed = false)
        {
            PmsRequest info;
            try
            {
                info = PmsRequest.Parse(await Body(request));
            }
            catch (JsonException)
            {
                return (null, null, Error(400, "The request is invalid."));
            }
            SignedInUser user = Authenticate(request);
            if (user == null && !(anonymousAllowed && info.UserString2 == "GETMAXREQUESTLENGTH"))
                return (null, null, Error(401, "Authorization has been denied for this request."));
            return (info, user, null);
        }

        /// <summary>Runs a raw statement or a procedure call and returns its result sets.</summary>
        private List<DataTable> Run(string sql, List<object> values, SignedInUser user, out int rowsAffected)
        {
            // A procedure's statements run together, not between another request's.
            lock (db.Lock)
                return RunLocked(sql, values, user, out rowsAffected);
        }

        private List<DataTable> RunLocked(string sql, List<object> values, SignedInUser user, out int rowsAffected)
        {
            rowsAffected = 0;
            Call call = Procedures.Parse(sql, values, user, db);
            if (call != null)
            {
                List<DataTable> tables = call.Procedure.Run(call);
                rowsAffected = call.RowsAffected;
                return tables;
            }
            List<DataTable> batch = Procedures.Batch(sql, db, user);
            if (batch != null) return batch;
            if (Regex.IsMatch(sql, @"^\s*(select|with|pragma)\b", RegexOptions.IgnoreCase))
                return new List<DataTable> { db.Query(sql, values.ToArray()) };
            rowsAffected = db.Execute(sql, values.ToArray());
            return new List<DataTable>();
        }

        public async Task<IResult> ExecuteQuery(HttpRequest request)
        {
            var (info, user, denied) = await Open(request);
            if (denied != null) return denied;
            try
            {
                return Json(JsonSerializer.Serialize(DataSetJson.Write(Run(info.UserString2, info.QueryArray, user, out _), info.UserString1)));
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        public async Task<IResult> ExecuteScalar(HttpRequest request)
        {
            var (info, user, denied) = await Open(request);
            if (denied != null) return denied;
            try
            {
                List<DataTable> tables = Run(info.UserString1, info.QueryArray, user, out _);
                object value = tables.Count > 0 && tables[0].Rows.Count > 0 && tables[0].Columns.Count > 0 ? tables[0].Rows[0][0] : null;
                return Json(DataSetJson.Scalar(value));
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        public async Task<IResult> ExecuteNonQuery(HttpRequest request)
        {
            var (info, user, denied) = await Open(request);
            if (denied != null) return denied;
            try
            {
                Run(info.UserString1, info.QueryArray, user, out int rowsAffected);
                return Json(rowsAffected.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                return Failed(e);
            }
        }

        #endregion

        #region Receipts

        /// <summary>
        /// GETMAXREQUESTLENGTH (also before sign-in), PUTRECEIPT whole or in parts keyed by _userString1 and
        /// closed by _userInt2 = 999999999, and GETRECEIPT by WIPID (a negative one is a draft bill).
        /// </summary>
        public async Task<IResult> ExecuteQueryReceipt(HttpRequest request)
        {
            // A request above the reported maximum length is refused, as the host does.
            if (request.ContentLength > maxRequestLength)
                return Error(413, "Maximum request length exceeded.");
            var (info, user, denied) = await Open(request, true);
            if (denied != null) return denied;
            DataTable table;
            try
            {
                switch (info.UserString2)
                {
                    case "GETMAXREQUESTLENGTH":
                        table = Procedures.Row(("MaxRequestLength", (long)maxRequestLength), ("VersionNumber", ServerHost.VersionNumber));
                        break;
                    case "GETRECEIPT":
                        table = db.Query("select ReceiptFile, FileContent from tblReceipts where WipID = ?", info.UserInt3);
                        break;
                    case "PUTRECEIPT":
                        table = PutReceipt(info);
                        break;
                    default:
                        table = Procedures.Row(("ErrorMessage", "Unknown function " + info.UserString2), ("MaxRequestLength", (long)maxRequestLength), ("StackTrace", ""));
                        break;
                }
            }
            catch (Exception e)
            {
                table = Procedures.Row(("ErrorMessage", e.Message), ("MaxRequestLength", (long)maxRequestLength), ("StackTrace", e.StackTrace ?? ""));
            }
            return Json(JsonSerializer.Serialize(DataSetJson.Write(new List<DataTable> { table }, "")));
        }

        private DataTable PutReceipt(PmsRequest info)
        {
            if (info.UserString1.Length > 0 && info.UserInt2 != 999999999)
            {
                db.Execute("insert or replace into tblReceiptParts (UploadKey, PartNo, WipID, Data) values (?,?,?,?)", info.UserString1, info.UserInt1, info.UserInt3, info.UserString3);
                return Procedures.Row(("Status", (long)info.UserInt1));
            }
            string content = info.UserString3;
            if (info.UserString1.Length > 0)
            {
                DataTable parts = db.Query("select Data from tblReceiptParts where UploadKey = ? and WipID = ? order by PartNo", info.UserString1, info.UserInt3);
                content = string.Concat(parts.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["Data"])));
                Convert.FromBase64String(content);
                db.Execute("delete from tblReceiptParts where UploadKey = ?", info.UserString1);
            }
            // The file name comes from the expense the receipt belongs to.
            string fileName = Convert.ToString(db.Scalar("select ReceiptFile from tblWIPExpenses where WIPID = ?", info.UserInt3));
            if (string.IsNullOrEmpty(fileName)) fileName = "receipt_" + info.UserInt3;
            db.Execute("insert or replace into tblReceipts (WipID, ReceiptFile, FileContent) values (?,?,?)", info.UserInt3, Path.GetFileName(fileName), content);
            return Procedures.Row(("Status", info.UserString1.Length > 0 ? 999999999L : 0L));
        }

        #endregion

        #region Maps

        public IResult Directions(HttpRequest request)
        {
            return Json(Maps.Directions(db, request.Query["origin"], request.Query["destination"], request.Query["waypoints"], request.Query["units"]));
        }

        public IResult Autocomplete(HttpRequest request)
        {
            return Json(Maps.Autocomplete(db, request.Query["input"], request.Query["components"]));
        }

        public IResult Geocode(HttpRequest request)
        {
            return Json(Maps.Geocode(db, request.Query["address"], request.Query["place_id"]));
        }

        #endregion
    }
}
