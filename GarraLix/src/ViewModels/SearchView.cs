/*
 * Runs paged client and job searches against the server, unpaged searches against the local
 * database, and filtered GL code lookups, and keeps the latest result rows for a list to read by
 * index. The constructor fixes the search type and its key, name and ref column names. For clients
 * and jobs it also sets a page size, fetched once from the server and cached on Timesheets.
 * Callers start with GetFirstSet, which stores the search terms and resets paging, then call
 * GetNextSet while MoreSearchData is true. Each call replaces the held rows rather than appending
 * to them. Setting SearchSource discards the held rows and paging, so the next query starts over.
 */
using System;
using System.Linq;
using System.Data;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace GarraLix.ViewModels
{
	public class SearchView
	{
		/// <summary>
		/// Current result rows. This stays null until a query returns a single-table result, and it
		/// keeps its old value when a query fails or returns nothing usable.
		/// </summary>
		private DataTable dt = null;
		private string jobID = null;
		private string clientID = null;
		private int indexCount = 0;
		private string refID = null;
		/// <summary>
		/// Defaults to the server. GetNextSet refuses server searches while the user is not
		/// connected online.
		/// </summary>
		private int searchSource = 1;	// 0 = local db, 1 = server
		/// <summary>
		/// Paging column value of the last row of a full server page, passed back so the server
		/// returns the rows after it. An empty value means start from the first row, or that there
		/// is no further page.
		/// </summary>
		private string previousLastSearchKey = "";

		private string searchType = "";

		/// <summary>
		/// Rows requested per server page. It is -1 until the constructor sets it for clients or
		/// jobs, and it becomes 999999999 once a local client search runs.
		/// </summary>
		private int pagingCount = -1;
		private int minimumPagingCount = 20;
		private string pagingColumn = "";

		private string[] localIndex = new string[] { "", "", "", "", "", "", "", "",
													"", "", "", "", "", "", "", "",
													"", "", "", "", "", "", "", "",
													"", "", "", "", "", "", "", "" };
		private int[] indexCounts = new int[32];

		/// <summary>
		/// Column names read by GetSearchKey, GetSearchName and GetSearchRef. Local queries alias
		/// their columns to the same names, so the accessors work whichever source filled dt.
		/// </summary>
		private string KeyColumn = "";		// (tblClient.ClientID or JobID or GLCodeID)
		private string NameColumn = "";		// (tblClient.SearchName or tblJob.Name or Description)
		private string RefColumn = "";		// (tblClient.ClientRef or tblJob.JobRef or Code)

		public SearchView(string SearchType)
		{
			// Lowercased so the switch matches any casing. An unrecognised type leaves the column
			// names empty, so every later accessor lookup finds nothing.
			searchType = SearchType.ToLower();

			switch (searchType)
			{
				case "clients":
					// Queried only while the shared count is still negative and the user is
					// online. A MaxRowsToReturn of -1 is expected to return one settings row
					// holding PagingCount and PagingColumn, which are then cached for later
					// instances.
					if (Timesheets.clientPagingCount < 0 && Timesheets.CurrentUser.ConnectedOnline)
					{
						DataSet dataSet = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINClientSearch ?@StaffID@?@TSStaffID@?@MaxRowsToReturn@",
							new object[] { Timesheets.CurrentUser.LoginStaffID, Timesheets.CurrentUser.TSStaffID, -1 });

						// Any other result shape leaves the cached values untouched, so a later
						// instance will ask the server again.
						if (dataSet != null && dataSet.Tables.Count == 1 && dataSet.Tables[0].Rows.Count == 1 &&
						dataSet.Tables[0].Columns.Contains("PagingCount") && dataSet.Tables[0].Columns.Contains("PagingColumn"))
						{
							Timesheets.clientPagingCount = Convert.ToInt32(dataSet.Tables[0].Rows[0]["PagingCount"]);
							Timesheets.clientPagingColumn = dataSet.Tables[0].Rows[0]["PagingColumn"].ToString();
						}
					}

					pagingColumn = Timesheets.clientPagingColumn;
					// Never below minimumPagingCount: a cached -1 gives 20, and a cached 50 gives
					// 50.
					pagingCount = (Timesheets.clientPagingCount > minimumPagingCount ? Timesheets.clientPagingCount : minimumPagingCount);

					KeyColumn = "tblClient.ClientID";
					NameColumn = "SearchName";
					RefColumn = "ClientRef";
					break;

				case "jobs":
					if (Timesheets.jobPagingCount < 0 && Timesheets.CurrentUser.ConnectedOnline)
					{
						DataSet dataSet = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINJobSearch ?@StaffID@?@TSStaffID@?@MaxRowsToReturn@",
							new object[] { Timesheets.CurrentUser.LoginStaffID, Timesheets.CurrentUser.TSStaffID, -1 });

						if (dataSet != null && dataSet.Tables.Count == 1 && dataSet.Tables[0].Rows.Count == 1 &&
						dataSet.Tables[0].Columns.Contains("PagingCount") && dataSet.Tables[0].Columns.Contains("PagingColumn"))
						{
							Timesheets.jobPagingCount = Convert.ToInt32(dataSet.Tables[0].Rows[0]["PagingCount"]);
							Timesheets.jobPagingColumn = dataSet.Tables[0].Rows[0]["PagingColumn"].ToString();
						}
					}

					pagingColumn = Timesheets.jobPagingColumn;
					pagingCount = (Timesheets.jobPagingCount > minimumPagingCount ? Timesheets.jobPagingCount : minimumPagingCount);

					KeyColumn = "JobID";
					NameColumn = "tblJob.Name";
					RefColumn = "JobRef";
					break;

				// GL codes are not paged, so pagingCount stays -1 and pagingColumn stays empty.
				case "glcodes":
					KeyColumn = "GLCodeID";
					NameColumn = "Description";
					RefColumn = "Code";
					break;
			}
				
			
				
		}
		

		/// <summary>
		/// Starts a new search with no ref filter. An empty or null term means that field is not
		/// filtered. For GL codes, ClientID carries the description text and JobID the job whose
		/// codes apply.
		/// </summary>
		public void GetFirstSet(string ClientID, string JobID)
		{
			jobID = JobID;
			clientID = ClientID;
			refID = "";
			previousLastSearchKey = "";
			GetNextSet();
		}
		
		/// <summary>
		/// Same as the two-argument form, but also filters on the reference or code text.
		/// </summary>
		public void GetFirstSet(string ClientID, string JobID, string RefID)
		{
			jobID = JobID;
			clientID = ClientID;
			refID = RefID;
			previousLastSearchKey = "";
			GetNextSet();
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside the quoted LIKE literal it is formatted
		/// into. Null becomes empty.
		/// </summary>
		private static string SqlText(string value)
		{
			return (value ?? "").Replace("'", "''");
		}

		/// <summary>
		/// Passes on only text that parses as a long, written as its plain digits. Anything else,
		/// including null or empty, becomes "0": "42" gives "42" and "abc" gives "0".
		/// </summary>
		private static string SqlNumber(string value)
		{
			long number;
			return long.TryParse(value, out number) ? number.ToString() : "0";
		}

		public void GetNextSet()
		{
			DataSet ds = null;
			string userWhere = "";
			indexCount = 0;

			// Returns with dt and the paging key unchanged. The message is shown only when
			// PELNELINUser.DeviceIsOnline is false.
			if (searchSource == 1 && !Timesheets.CurrentUser.ConnectedOnline)
			{
				if (!PELNELINUser.DeviceIsOnline)
					PELNELINGlobal.InfoMessage("Server searches are not allowed when you are working off-line");
				return;
			}

			// Any exception from building or running a query is swallowed. ds then keeps whatever
			// it held, usually null, and the handling below leaves dt unchanged.
			try
			{
				switch (searchType)
				{
					case "clients":
						if (searchSource == 0)
						{
							// Local client search matches the name and ref terms anywhere in the
							// field and excludes suspended clients and ClientID 0. With neither
							// term set, no query runs and dt stays as it was.
							if (!string.IsNullOrEmpty(clientID) && string.IsNullOrEmpty(refID))
								ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select cl_ClientID as [tblClient.ClientID] ,cl_ClientName as [SearchName], cl_ClientRef as [ClientRef] from PELNELINClients where cl_ClientName like ? AND cl_ClientID <> 0 AND ifnull(cl_suspended,0) = 0 order by cl_ClientName",
									new object[] { string.Format("%{0}%", clientID) });
							else if (string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(refID))
								ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select cl_ClientID as [tblClient.ClientID] ,cl_ClientName as [SearchName], cl_ClientRef as [ClientRef] from PELNELINClients where cl_ClientRef like ? AND cl_ClientID <> 0 AND ifnull(cl_suspended,0) = 0 order by cl_ClientName",
									new object[] { string.Format("%{0}%", refID) });
							else if (!string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(refID))
								ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select cl_ClientID as [tblClient.ClientID] ,cl_ClientName as [SearchName], cl_ClientRef as [ClientRef] from PELNELINClients where cl_ClientName like ? AND cl_ClientRef like ? AND cl_ClientID <> 0 AND ifnull(cl_suspended,0) = 0 order by cl_ClientName",
									new object[] { string.Format("%{0}%", clientID), string.Format("%{0}%", refID) });
							// Local results come back whole, so the page size is made effectively
							// unlimited.
							pagingCount = 999999999;
						}
						else
						{
							// With neither term set, userWhere stays empty and the server
							// procedure runs with no extra filter, paged from
							// previousLastSearchKey.
							if (!string.IsNullOrEmpty(clientID) && string.IsNullOrEmpty(refID))
								userWhere = string.Format("tblClient.SearchName like '%{0}%'", SqlText(clientID));
							else if (string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(refID))
								userWhere = string.Format("tblClient.ClientRef like '%{0}%'", SqlText(refID));
							else if (!string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(refID))
								userWhere = string.Format("tblClient.SearchName like '%{0}%' AND tblClient.ClientRef like '%{1}%'", SqlText(clientID), SqlText(refID));

							ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINClientSearch ?@StaffID@?@TSStaffID@?@UserWhere@?@MaxRowsToReturn@?@PreviousLastPagingColumn@",
								new object[] { Timesheets.CurrentUser.LoginStaffID, Timesheets.CurrentUser.TSStaffID, userWhere, pagingCount, previousLastSearchKey });
						}
						break;

					case "jobs":
						if (searchSource == 0)
						{
							// A set client limits the local job search to that client's jobs.
							// Without a client and without any term, no query runs.
							if (clientID.Length > 0)
							{
								if (!string.IsNullOrEmpty(jobID) && string.IsNullOrEmpty(refID))
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_ClientID = ? and job_jobname like ? order by job_JobName",
										new object[] { clientID, string.Format("%{0}%", jobID) });
								else if (string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_ClientID = ? and job_jobref like ? order by job_JobName",
										new object[] { clientID, string.Format("%{0}%", refID) });
								else if (!string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_ClientID = ? and job_jobname like ? and job_jobref like ? order by job_JobName",
										new object[] { clientID, string.Format("%{0}%", jobID), string.Format("%{0}%", refID) });
								else
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_ClientID = ? order by job_JobName",
										new object[] { clientID });
							}
							else
							{
								if (!string.IsNullOrEmpty(jobID) && string.IsNullOrEmpty(refID))
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_jobname like ? order by job_JobName",
										new object[] { string.Format("%{0}%", jobID) });
								else if (string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_jobref like ? order by job_JobName",
										new object[] { string.Format("%{0}%", refID) });
								else if (!string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select job_JobID as [JobID],job_JobName as [tblJob.Name], job_JobRef as [JobRef] from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_jobname like ? and job_jobref like ? order by job_JobName",
										new object[] { string.Format("%{0}%", jobID), string.Format("%{0}%", refID) });
							}
						}
						else
						{
							if (clientID.Length > 0)
							{
								// When a client is set, every server job filter includes the
								// client ID as a number. A non-numeric clientID is sent as 0.
								if (!string.IsNullOrEmpty(jobID) && string.IsNullOrEmpty(refID))
									userWhere = string.Format("tblClient.ClientID = {0} and tblJob.Name like '%{1}%' ", SqlNumber(clientID), SqlText(jobID));
								else if (string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									userWhere = string.Format("tblClient.ClientID = {0} and tblJob.JobRef like '%{1}%' ", SqlNumber(clientID), SqlText(refID));
								else if (!string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									userWhere = string.Format("tblClient.ClientID = {0} and tblJob.Name like '%{1}%' and tblJob.JobRef like '%{2}%' ", SqlNumber(clientID), SqlText(jobID), SqlText(refID));
								else
									userWhere = string.Format("tblClient.ClientID = {0} ", SqlNumber(clientID));
								ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINJobSearch ?@StaffID@?@TSStaffID@?@UserWhere@?@MaxRowsToReturn@?@PreviousLastPagingColumn@",
									new object[] { Timesheets.CurrentUser.LoginStaffID, Timesheets.CurrentUser.TSStaffID, userWhere, pagingCount, previousLastSearchKey });
							}
							else
							{
								if (!string.IsNullOrEmpty(jobID) && string.IsNullOrEmpty(refID))
									userWhere = string.Format("tblJob.Name like '%{0}%' ", SqlText(jobID));
								else if (string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									userWhere = string.Format("tblJob.JobRef like '%{0}%' ", SqlText(refID));
								else if (!string.IsNullOrEmpty(jobID) && !string.IsNullOrEmpty(refID))
									userWhere = string.Format("tblJob.Name like '%{0}%' and tblJob.JobRef like '%{1}%' ", SqlText(jobID), SqlText(refID));

								ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINJobSearch ?@StaffID@?@TSStaffID@?@UserWhere@?@MaxRowsToReturn@?@PreviousLastPagingColumn@",
									new object[] { Timesheets.CurrentUser.LoginStaffID, Timesheets.CurrentUser.TSStaffID, userWhere, pagingCount, previousLastSearchKey });
							}
						}
						break;

					case "glcodes":
						if (searchSource == 0)
						{
							// With no job, only non-chargeable codes with NominalID 0 are listed.
							// With a job, a code must match that job's chargeable flag and, where
							// its NominalID is set, the job's ContNominalID.
							if (string.IsNullOrEmpty(jobID) || string.IsNullOrWhiteSpace(jobID))
								ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select [GLCodeID],[Description],[Code],[IsChargeableExp],[IsNonChargeableExp] FROM ASTGLCodes WHERE IsNonChargeableExp = 1 AND NominalID = 0 order by [Description]");
							else
								ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select [GLCodeID],[Description],[Code],[IsChargeableExp],[IsNonChargeableExp] FROM ASTGLCodes gl1 WHERE EXISTS (SELECT * FROM PELNELINJobs WHERE job_JobID = ? AND ((gl1.IsChargeableExp = 1 AND job_NonChargeable = 0 AND gl1.NominalID > 0 AND gl1.NominalID = job_ContNominalID) OR (gl1.IsNonChargeableExp = 1 AND job_NonChargeable = 1 AND (gl1.NominalID = 0 OR (gl1.NominalID > 0 AND gl1.NominalID = job_ContNominalID))))) order by [Description]", new object[] { jobID });
						}
						else
						{
							// The server returns the job's whole GL code list, and the filtering
							// happens in memory below.
							ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_astexpenseutil ?@function@?@staffid@?@jobid@?@loginid@?@version@",
								new object[] { "GetCanadianGLCodes", Timesheets.CurrentUser.TSStaffID, jobID, Timesheets.CurrentUser.LoginStaffID, 1 });
						}
						// Filters the fetched codes with a DataView row filter, where clientID
						// matches Description and refID matches Code. An empty filter keeps every
						// row. The early return skips the paging step, which does not apply to GL
						// codes.
						if (ds != null && ds.Tables.Count == 1)
						{
							if (!string.IsNullOrEmpty(clientID) && string.IsNullOrEmpty(refID))
								userWhere = string.Format("[Description] like '%{0}%' ", SqlText(clientID));
							else if (string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(refID))
								userWhere = string.Format("[Code] like '%{0}%' ", SqlText(refID));
							else if (!string.IsNullOrEmpty(clientID) && !string.IsNullOrEmpty(refID))
								userWhere = string.Format("[Description] like '%{0}%' and [Code] like '%{1}%' ", SqlText(clientID), SqlText(refID));
							DataView dv = new DataView(ds.Tables[0], userWhere, "", DataViewRowState.CurrentRows);
							dt = dv.ToTable();
							return;
						}
						break;
				}
			}
			catch
			{
			}
			
			// A full page from a server client or job search records the last row's paging column
			// value, so the next call continues after it. A shorter page, or a local search,
			// clears the key, which makes MoreSearchData false. For example, with pagingCount 20,
			// a result of 20 rows stores row 19's value, and a result of 12 rows clears it.
			if (ds != null && ds.Tables.Count == 1)
			{
				dt = ds.Tables[0];

				if (searchSource == 1 && dt.Rows.Count >= pagingCount && (searchType == "clients" || searchType == "jobs"))
				{
					// If the paging column is missing from the result, the key keeps its previous
					// value.
					if (dt.Columns.Contains(pagingColumn))
						previousLastSearchKey = dt.Rows[dt.Rows.Count - 1][pagingColumn].ToString();
				}
				else
					previousLastSearchKey = "";

			}
		}

		/// <summary>
		/// Returns null when no rows are held, the index is past the last row, or the column does
		/// not exist. A database null cell comes back as DBNull.Value.
		/// </summary>
		public object GetColumn(int Index, string Name)
		{
			object ret = null;

			if (dt != null && Index < dt.Rows.Count && dt.Columns.Contains(Name))
				ret = dt.Rows[Index][Name];

			return ret;
		}

		/// <summary>
		/// Uses the same bounds rules as GetColumn, reading NameColumn.
		/// </summary>
		public object GetSearchName(int Index)
		{
			object ret = null;

			if (dt != null && Index < dt.Rows.Count && dt.Columns.Contains(NameColumn))
				ret = dt.Rows[Index][NameColumn];
			
			return ret;
		}
		
		public object GetSearchKey(int Index)
		{
			object ret = null;

			if (dt != null && Index < dt.Rows.Count && dt.Columns.Contains(KeyColumn))
				ret = dt.Rows[Index][KeyColumn];
			
			return ret;
		}

		public object GetSearchRef(int Index)
		{
			object ret = null;

			if (dt != null && Index < dt.Rows.Count && dt.Columns.Contains(RefColumn))
				ret = dt.Rows[Index][RefColumn];
			
			return ret;
		}

		/// <summary>
		/// Returns the row's key in the same way as GetSearchKey. For server results it also allows
		/// a temporary connection and records the client or job in the user's history portfolio
		/// data: clients with "SINGLE", and jobs with an empty client. Local results and GL codes
		/// only return the key.
		/// </summary>
		public object ImportSelectedItem(int Index)
		{
			// gets the key for selected item & adds to local database if applicable
			
			object ret = null;

			if (dt != null && Index < dt.Rows.Count && dt.Columns.Contains(KeyColumn))
			{
				ret = dt.Rows[Index][KeyColumn];

				if (searchSource > 0)
				{
					Timesheets.CurrentUser.AllowTemporaryConnect(true);

					switch (searchType)
					{
						case "clients":

							Timesheets.CurrentUser.AddHistoryPortfolioData(Convert.ToString(ret), "SINGLE", "H");
						
							break;

						case "jobs":
						
							Timesheets.CurrentUser.AddHistoryPortfolioData("", Convert.ToString(ret), "H");
							break;
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Only a local search runs lazily here when no rows are held. A server search must be
		/// started with GetFirstSet or GetNextSet, or Count stays 0.
		/// </summary>
		public int Count
		{
			get
			{
				int result = 0;

				if (dt == null && searchSource == 0)
					GetNextSet();	// if local & not yet retrieved

				if (dt != null)
					result = dt.Rows.Count;

				return result;
			}
		}

		/// <summary>
		/// Changing the source drops the held rows and the paging key, so a following Count on the
		/// local source re-queries with the stored terms.
		/// </summary>
		public int SearchSource
		{
			set
			{
				searchSource = value;
				dt = null;
				previousLastSearchKey = "";
			}
		}

		public string SearchType
		{
			get
			{
				return searchType;
			}
		}
		
		/// <summary>
		/// True only after a full server page was returned and its last paging value was recorded.
		/// </summary>
		public bool MoreSearchData
		{
			get
			{
				return (previousLastSearchKey.Length > 0);
			}
		}

		/// <summary>
		/// While indexCount is below 1, which is the value GetNextSet resets it to, this returns
		/// the total Count whatever sectionIndex is.
		/// </summary>
		public int RowsInSection(int sectionIndex)
		{
			if (indexCount < 1)
				return Count;
			else
				return indexCounts[sectionIndex];
		}
		
		public int IndexCount
		{
			get
			{
				return indexCount;
			}
		}
		
		public string[] AlphabeticIndex
		{
			get
			{
				return localIndex;
			}
		}

	}
}
